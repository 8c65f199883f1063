using Microsoft.EntityFrameworkCore;

using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;

namespace SelteRia.Business
{
    public partial class DataAccessSecurity
    {
        public static async Task AssertClientSystemAccess(IEnumerable<int> ids, int requestorId)
        {
            // Empty input and administrators return without opening a database context.
            if (ids.Any())
                if (!await AuthenticationData.CheckHasAdmin(requestorId))
                {
                    using var db = new TDSContext(TDSContext.ConnectionType.Primary);

                    // True when any requested system belongs to a school the requestor is not
                    // linked to via SchoolPeople and Users; SchoolID 0 means no school and is
                    // never restricted.
                    var result = await db.ClientSystems.Where(q => ids.Contains(q.ID) &&
                        q.SchoolID != 0 &&
                        !(from u in db.SchoolPeople
                         join v in db.Users on u.PersonID equals v.PersonID
                         select new {u, v})
                        .Where(q => q.v.UserID == requestorId)
                        .Select(q => q.u.SchoolID)
                        .Contains(q.SchoolID)).AnyAsync();

                    if (result)
                        throw new UnauthorizedAccessException($"You do not have access to the client systems {ArrayToString(ids)}");
                }
        }
    }
}
