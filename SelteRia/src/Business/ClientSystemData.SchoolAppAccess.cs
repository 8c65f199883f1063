/*
 * Decides what access a user has to one client system's app at one school. Client system 1, or a
 * user for whom the support or admin check passes, gets Access at once. Otherwise the database is
 * asked whether the user holds the system directly or through a role, and whether the school has a
 * live subscription to it.
 */
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;
using ZenvaFen;

namespace SelteRia.Business
{
    public partial class ClientSystemData
    {
        public static async Task<SchoolAppAccessResponse> GetSchoolAppAccess(int userId, int clientSystemId, int schoolId)
        {
            SchoolAppAccessResponse result = SchoolAppAccessResponse.NoAccess;

            // Client system 1 skips both permission lookups and the database query.
            bool isAppAdminOrSchoolSupport = clientSystemId == 1;

            if (!isAppAdminOrSchoolSupport)
                isAppAdminOrSchoolSupport = await AuthenticationData.CheckHasSupport(userId);

            if (!isAppAdminOrSchoolSupport)
                isAppAdminOrSchoolSupport = await AuthenticationData.CheckHasAdmin(userId);

            if (isAppAdminOrSchoolSupport)
                return SchoolAppAccessResponse.Access;

            using TDSContext dbContext = new TDSContext(TDSContext.ConnectionType.Primary);


            // Direct grants and role grants are merged, then left-joined to the school's
            // unexpired, unrecycled subscriptions on system id. A grant without a subscription
            // gives NoSubscription, and one with a subscription gives Access. Only the first row
            // is used, and no grant at all leaves null, which becomes NoAccess.
            result = dbContext.UserSystemAccesses.Where(a => a.UserID.Equals(userId) && a.SystemID.Equals(clientSystemId) && a.RecycledOn.HasValue.Equals(false)).Select(a => new
            {
                UserId = a.UserID,
                SystemId = a.SystemID
            }).Union(dbContext.UserRole_Memberships.Join(dbContext.UserRole_Apps, a => a.UserRoleID, b => b.UserRoleID, (a, b) => new { a, b }).Where(a => a.a.UserID.Equals(userId) && a.b.ClientSystemID.Equals(clientSystemId)).Select(a => new
            {
                UserId = a.a.UserID,
                SystemId = a.b.ClientSystemID
            })).GroupJoin(dbContext.ProductSubscriptions.Where(a => a.SchoolID.Equals(schoolId) && a.ExpiryDate > DatesAndTimes.Now && a.RecycledOn.HasValue.Equals(false)), a => a.SystemId, b => b.ClientSystemID, (a, b2) => new { a, b2 }).SelectMany(a => a.b2.DefaultIfEmpty(), (a, b) => b == null ? (SchoolAppAccessResponse?)SchoolAppAccessResponse.NoSubscription : SchoolAppAccessResponse.Access).FirstOrDefault().GetValueOrDefault(SchoolAppAccessResponse.NoAccess);

            return result;
        }
    }
}
