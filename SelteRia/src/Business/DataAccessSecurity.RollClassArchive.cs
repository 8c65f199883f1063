/*
 * Throws UnauthorizedAccessException unless a requestor may see the given roll-class archives; the
 * single-id overload just wraps its id in an array. Admins pass without a database query, while
 * other requestors pass only if each archive's school is one of their schools, found through
 * SchoolPeople.
 */
using SelteRia.DBData.Primary.Model;
using SelteRia.Business;
using SelteRia.DBData.Primary;
using Microsoft.EntityFrameworkCore;
using ZenvaFen.Security;

namespace SelteRia.Business;

public partial class DataAccessSecurity
{
    public static async Task CheckHasAccessOnRollClassArchives(int id, int requestorId) => await CheckHasAccessOnRollClassArchives(new int[] { id }, requestorId);
    public static async Task CheckHasAccessOnRollClassArchives(IEnumerable<int> ids, int requestorId)
    {
        // An empty id list returns at once, with no admin check and no query.
        if (ids.Any())
        {
            var isAdmin = await AuthenticationData.CheckHasAdmin(requestorId);

            if (isAdmin is false)
            {
                using var db = new TDSContext(TDSContext.ConnectionType.Primary);

                // Ids with no matching archive row do not cause a failure.
                var tdRecord = await (
                
                    from t1 in db.Archive_RollClasses
                    join t2 in db.Archive_TDs
                        on t1.Archive_TDID equals t2.ID
                    where ids.Contains(t1.ID) && !(
                        from t3 in db.SchoolPeople
                        join t4 in db.Users
                            on t3.PersonID equals t4.PersonID
                        where t4.UserID.Equals(requestorId)
                        select t3.SchoolID
                    ).Contains(t2.SchoolID)
                    select t1.ID
                ).AnyAsync();

                // Any one archive outside the requestor's schools denies the whole set.
                if (tdRecord)
                    throw new UnauthorizedAccessException($"You do not have access to the Roll Class Archives {ArrayToString(ids.ToArray())}");
            }
        }
    }
}
