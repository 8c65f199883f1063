/*
 * Flags school users for a forced password change. It awaits an access check for the requestor,
 * then loads authentication-side users linked to the school. It inner-joins them by UserID with
 * primary-database users of that school that are neither recycled nor deleted. Each matching
 * authentication user gets PasswordUpdate set, and only the authentication context is saved.
 */
using AutoMapper;
using Fido2NetLib;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using System;
using System.Buffers.Text;
using System.Buffers;
using System.Collections.Concurrent;
using System.Data;
using System.Dynamic;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography;
using System.Threading.Tasks;
using System.Web;
using SelteRia.Business;
using SelteRia.DBData.Authentication.Model;
using SelteRia.DBData.Authentication;
using SelteRia.DBData.Primary.Model;
using SelteRia.DBData.Primary;
using SelteRia.DBData;
using SelteRia.Model;
using ZenvaFen;
using SelteRia;
using HtmlAgilityPack;

namespace SelteRia.Business
{
    public partial class UserData
    {
        // CHANGE USER PASSWORD
        public async Task MassExpireAllUserPasswords(int requestorId, int schoolId)
        {
            // Awaited before either context is opened, so no data is read until the check
            // finishes.
            await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);
            // get all users associated with the requested school
            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary, false, true))
            using (AuthContext authDb = await AuthContext.GetContext(false))
            {
                // get authContext users linked to the requested school
                var query = authDb.Users.Include(a => a.AdminUser).Include(a => a.SupportUser).Include(a => a.Schools).Where(a => a.Schools.Any(b => b.SchoolID == schoolId));
                // The query is materialized because the join spans two separate contexts, so it
                // has to run in memory rather than as one database query.
                var userDigestas = (await query.ToArrayAsync()).AsEnumerable();
                // This is an inner join that keeps the left side, so authentication users with no
                // active primary match are skipped. If several primary rows shared a UserID, that
                // user would appear more than once, which only repeats the flag assignment.
                var joined = userDigestas.Join((await db.Users.Include(a => a.Person).ThenInclude(a => a.PersonEmailAddresses).ThenInclude(a => a.EmailAddress).Include(a => a.Person).ThenInclude(a => a.PersonAddresses).ThenInclude(a => a.Address).Include(a => a.Person).ThenInclude(a => a.PersonNumbers).ThenInclude(a => a.Number).Include(a => a.Person).ThenInclude(a => a.Users).Include(a => a.Person).ThenInclude(a => a.Teachers).Include(a => a.Person).ThenInclude(a => a.Students).Include(a => a.Person).ThenInclude(a => a.SchoolPeople).Include(a => a.UserRole_Memberships).ThenInclude(a => a.UserRole).Include(a => a.UserSystemAccessUsers).ThenInclude(a => a.System).Where(a => a.Person.SchoolPeople.Any(b => b.SchoolID == schoolId) && !a.RecycledOn.HasValue && !a.IsDeleted).ToArrayAsync()), a => a.UserID, b => b.UserID, (lft, rght) => lft).ToArray();
                userDigestas = null;
                foreach (DBData.Authentication.Model.User currUser in joined)
                {
                    // The flag is persisted only if authDb tracks these entities as they were
                    // loaded.
                    currUser.PasswordUpdate = true;
                }
                // Only authDb is saved; the primary context is used for filtering alone.
                await authDb.SaveChangesAsync();
            }

            return;
        }

    }
}
