/*
 * Lists the users linked to one school. It checks the requestor's access, loads matching users
 * from the authentication and primary databases, and pairs records that share a UserID. Each pair
 * is then projected to a reduced view.
 */
using AutoMapper;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using SelteRia.DBData.Authentication;
using SelteRia.DBData.Primary;
using SelteRia.Messaging;
using SelteRia.Model;
using AuthType = SelteRia.DBData.Authentication.Model;
using PrimaryType = SelteRia.DBData.Primary.Model;

namespace SelteRia.Business
{
    public partial class UserData
    {
        public static async Task<IEnumerable<Model.User>> GetUsersForSchool(int schoolId, int requestorId)
        {
            // This check runs before either database context is opened, so no user data is read
            // until it completes.
            await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);

            using SelteRia.DBData.Primary.TDSContext dbContext = new SelteRia.DBData.Primary.TDSContext(TDSContext.ConnectionType.Primary, false, true);
            using AuthContext authContext = await AuthContext.GetContext();

            // Loads the users whose school list contains schoolId, along with their admin and
            // support records. ToArrayAsync runs the query at once, so the later join works on
            // in-memory arrays rather than across the two databases.
            var authUsers = await authContext.Users
                .Include(a => a.AdminUser)
                .Include(a => a.SupportUser)
                .Include(a => a.Schools)
                .Where(a => a.Schools.Any(b => b.SchoolID == schoolId))
                .ToArrayAsync();
            // IsDeleted != true also keeps rows where IsDeleted is null. Recycled users are left
            // out.
            var primaryUsers = await dbContext.Users
                .Include(a => a.Person)
                .ThenInclude(a => a.PersonEmailAddresses)
                .ThenInclude(a => a.EmailAddress)
                .Include(a => a.Person)
                .ThenInclude(a => a.PersonAddresses)
                .ThenInclude(a => a.Address)
                .Include(a => a.Person)
                .ThenInclude(a => a.PersonNumbers)
                .ThenInclude(a => a.Number)
                .Include(a => a.Person)
                .ThenInclude(a => a.Users)
                .Include(a => a.Person)
                .ThenInclude(a => a.Teachers)
                .Include(a => a.Person)
                .ThenInclude(a => a.Students)
                .Include(a => a.Person)
                .ThenInclude(a => a.SchoolPeople)
                .Include(a => a.UserRole_Memberships)
                .ThenInclude(a => a.UserRole)
                .Include(a => a.UserSystemAccessUsers)
                .ThenInclude(a => a.System)
                .Where(a => a.Person.SchoolPeople.Any(b => b.SchoolID == schoolId) && a.RecycledOn == null && a.IsDeleted != true)
                .ToArrayAsync();

            IEnumerable<DBData.Authentication.Model.User> authUsersFiltered = authUsers;
            // This is an inner join, so a user appears only if both databases have a matching
            // record. For example, auth IDs {1,2,3} and primary IDs {2,3,4} give pairs for 2 and 3
            // only. A UserID repeated on either side yields one pair per combination.
            IEnumerable<Model.User.UserProjectType> returnData = from a in authUsersFiltered
                                                                 join b in primaryUsers
                                                                 on a.UserID equals b.UserID
                                                                 select new Model.User.UserProjectType(a, b);
            // AsQueryable lets Cutdown (the limited view) be applied as an expression to the in-memory results.
            return returnData.AsQueryable().Select(Model.User.Cutdown).ToArray();
        }


    }
}
