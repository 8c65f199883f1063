/*
 * Verifies that a requestor may access the given MRCG archive records and throws
 * UnauthorizedAccessException otherwise. Admins pass without a query; other users must be linked,
 * through SchoolPeople and Users, to the school of each record's TD archive.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using SelteRia.DBData.Primary;

namespace SelteRia.Business {
    public partial class DataAccessSecurity {
        public static async Task CheckHasMRCGAccessAsync(int id, int requestorId) => await CheckHasMRCGAccessAsync(new int[] { id }, requestorId);
        public static async Task CheckHasMRCGAccessAsync(IEnumerable<int> ids, int requestorId) {
            // An empty ID list returns at once, with no admin lookup or database query.
            if (ids.Any()) {
                if (!await AuthenticationData.CheckHasAdmin(requestorId)) {
                    using (var db = new TDSContext(TDSContext.ConnectionType.Primary)) {
                        // A single requested ID whose TD archive school is outside the requestor's
                        // schools fails the whole batch; IDs that match no joined record are not
                        // checked.
                        if (await (
							from p in db.Archive_MRCGs
							join q in db.Archive_TDs on p.Archive_TDID equals q.ID
							where ids.Contains(p.ID) && !(
								from u in db.SchoolPeople
								join v in db.Users on u.PersonID equals v.PersonID
								where v.UserID == requestorId
								select u.SchoolID
							).Contains(q.SchoolID)
							select p.ID
						).AnyAsync()) {
                            // The message lists every requested ID, not only the rejected ones.
                            throw new UnauthorizedAccessException(string.Format("You do not have access to the MRCG Archives {0}", ArrayToString(ids)));
                        }
                    }
                }
            }
        }
    }
}
