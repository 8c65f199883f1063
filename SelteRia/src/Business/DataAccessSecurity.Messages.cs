/*
 * Checks that a non-admin requestor may see every requested message and throws
 * UnauthorizedAccessException otherwise. The requestor's school IDs are read from the
 * authentication context first. That context is disposed before the messaging context opens, and
 * the IDs are then used as an in-memory list inside the messaging query.
 */
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SelteRia.DBData.Authentication;
using SelteRia.DBData.Authentication.Model;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;
using System.Linq.Expressions;

namespace SelteRia.Business
{
    public partial class DataAccessSecurity
    {
        public static async Task CheckSchoolAccess(int requestorId, IEnumerable<Guid> ids)
        {
            if (ids.Any())
            {
                if (!await AuthenticationData.CheckHasAdmin(requestorId))
                {
                    long[] schoolIds = new long[0];
                    using (var authentication = await AuthContext.GetContext(false))
                    {
                        schoolIds = await authentication.Users.Include(a => a.Schools).Where(a => a.UserID == requestorId).SelectMany(a => a.Schools.Select(b => b.SchoolID)).ToArrayAsync();
                    }
                    using (var dbMessages = new TDSContext(TDSContext.ConnectionType.Messaging, false, false))
                    {
                        // Only recipient rows of Type 0 count, and a message matches if one of
                        // them names the requestor or the message belongs to one of the
                        // requestor's schools. Distinct matches are compared with distinct
                        // requested IDs, so {A, A, B} needs two matches, and an unknown ID lowers
                        // the match count and denies.
                        var messageCheck = await dbMessages.Messaging_Messages.Join(dbMessages.Messaging_Recipients, a => a.Id, b => b.MessageId, (a, b) => new { a, b }).Where(a => ids.Contains(a.a.Id) && a.b.Type == 0 && (a.b.RecipientID == requestorId || schoolIds.Contains(a.a.SchoolID))).Select(a => a.a.Id).Distinct().CountAsync() == ids.Distinct().Count();

                        if (!messageCheck)
                            throw new UnauthorizedAccessException(string.Format("You do not have access to the messages {0}", ArrayToString(ids)));
                    }
                }
            }
        }
    }
}
