using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;
using SelteRia.Model;
using SelteRia.Model.Email;
using SelteRia.SortingAndFiltering;
using SelteRia.DBData.Authentication;
using Model = SelteRia.DBData.Primary.Model;

namespace SelteRia.Business
{
    /// <summary>
    /// This file contains all functions related to a school entity
    /// </summary>
    public partial class SchoolData
    {
        #region Created Functions

        /// <summary>
        /// Gets all contacts associated with a school.
        /// </summary>
        /// <param name="schoolId">The ID of the school.</param>
        /// <param name="notRecycled">Indicates whether to include only non-recycled contacts.</param>
        /// <returns>An enumerable collection of contacts associated with the school.</returns>
        public static async Task<IEnumerable<TDS_Contact>> GetAllForSchool(int schoolId, bool notRecycled, int requestorId)
        {
            // This check runs before the database context is opened, so it applies before any
            // contact rows are read.
            await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);

            var contacts = new List<TDS_Contact>();

            // A contact is kept only when both the school link and the person match the recycled
            // state. With notRecycled true, RecycledOn must be null on both; with false, both must
            // be set. Deleted people are always left out.
            using (var db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                // Query to get contacts associated with the school
                var query = from p in db.SchoolContacts
                            join c in db.People on p.ContactID equals c.ID
                            where p.SchoolID == schoolId && (p.RecycledOn != null) != notRecycled &&
                                  (c.RecycledOn != null) != notRecycled && !c.IsDeleted
                            select new { Person = c, Contact = p };

                // If any contacts are found, map them to the TDS_Contact model
                if (query.Any())
                {
                    // The query runs once for Any and again here. When nothing matches, an empty
                    // list is returned, never null.
                    foreach (var q in query)
                    {
                        contacts.Add(new TDS_Contact(q.Person, q.Contact));
                    }
                }
            }

            return contacts;
        }

        /// <summary>
        /// Gets all educational organizations (schools) from the AuthenticationData database.
        /// </summary>
        /// <returns>An enumerable collection of TDS_School objects.</returns>
        public static async Task<IEnumerable<TDS_School>> GetAll(int requestorId)
        {
            // Admin is checked before support, so a requester with both roles gets every school.
            var isAdmin = await AuthenticationData.CheckHasAdmin(requestorId);
            var isSupport = await AuthenticationData.CheckHasSupport(requestorId);

            using (var db = await AuthContext.GetContext())
            {
                // If user is assigned to everything then all schools are returned        
                if (isAdmin)
                {
                    return await db.Schools.Select(TDS_School.AuthSchool).ToArrayAsync();
                }
                else if (isSupport)
                {
                    return await db.Schools.Where(a => a.SupportAccess).Select(TDS_School.AuthSchool).ToArrayAsync();
                }

                else
                {
                    // This is an expression tree, so the filter is translated into the database
                    // query. The inner lambda reuses the name a for a user row, which hides the
                    // outer school parameter.
                    Expression<Func<SelteRia.DBData.Authentication.Model.School, bool>> OnlyAccesibleSchools = (a => a.Users.Any(a => a.UserID == requestorId));

                    // Fetch and map the results to the TDS_School model
                    return await db.Schools.Where(OnlyAccesibleSchools).Select(TDS_School.AuthSchool).ToArrayAsync();
                }
            }
        }


        #endregion

    }
}
