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

        /// <summary>
        /// Gets a paginated list of schools with optional sorting and filtering.
        /// </summary>
        /// <param name="pageIndex">Page index</param>
        /// <param name="pageSize">Number of results displayed per page</param>
        /// <param name="sortExpression">Sorting fields and direction</param>
        /// <param name="filterExpression">Fields to search and respective search values</param>
        /// <returns>Returns a list of schools</returns>
        public static async Task<IEnumerable<TDS_School>> GetAll(int requestorId, int pageIndex, int pageSize, SchoolSort sortExpression = null, SchoolFilter filterExpression = null)
        {
            var schools = new List<TDS_School>();

            // Paging applies only when pageIndex is 0 or more and pageSize is 1 or more. For
            // example, pageIndex -1 or pageSize 0 returns every matching school.
            bool toPage = pageIndex >= 0 && pageSize > 0;

            bool canSchool = await DataAccessSecurity.CheckSchoolAccess(requestorId);

            // A requester without school access gets an empty list, not an error.
            if (!canSchool)
            {
                return schools;
            }

            using var db = new TDSContext(TDSContext.ConnectionType.Primary);

            var query = from school in db.Schools
                        select new
                        {
                            TDS_School = new TDS_School(school),
                            School = school,
                            Channels = school.SchoolDistricts!.Select(x => new TDS_Channel(x.District!.Channel!.Id, x.District!.Channel!.Label)).Distinct()
                        };

            // Filtering, then sorting, then paging must stay in this order. Paging first would
            // filter or sort only a single page, and pages would not follow the requested order.
            query = SchoolFilter.Query(query, filterExpression);

            query = SchoolSort.Query(query, sortExpression);

            if (toPage)
            {
                query = query.Pagination(pageIndex, pageSize);
            }

            if (query.Any())
            {
                foreach (var q in query)
                {
                    // Fully populate the school object with its child objects
                    SchoolPopulateChildrenObjects(db, q.School);

                    schools.Add(q.TDS_School);
                }
            }

            return schools;
        }

        #endregion

        /// <summary>
        /// This loads only relations whose RecycledOn is null, one query per list plus one per
        /// related row. A list is created only when at least one relation exists. Otherwise it is
        /// left as it was.
        /// </summary>
        private static void SchoolPopulateChildrenObjects(TDSContext db, School school)
        {
            // People
            foreach (var item in (from relation in db.SchoolContacts where relation.SchoolID == school!.ID where relation.RecycledOn == null select relation).ToList())
            {
                school.Contacts ??= new List<SchoolContact>();

                // If the person is recycled this gives null, but the relation is still added with
                // a null Person. The same holds for addresses, emails and phones below.
                var person = (from p in db.People where p.ID == item.ContactID where p.RecycledOn == null select p).FirstOrDefault();
                item.Person = person;

                school.Contacts.Add(item);
            }

            // Addresses
            foreach (var item in (from relation in db.SchoolAddresses where relation.SchoolID == school!.ID where relation.RecycledOn == null select relation).ToList())
            {
                school.Addresses ??= new List<School_Address_Relation>();

                var address = (from a in db.Addresses where a.ID == item.AddressID where a.RecycledOn == null select a).FirstOrDefault();
                item.Address = address;

                school.Addresses.Add(item);
            }

            // Emails
            foreach (var item in (from relation in db.SchoolEmailAddresses where relation.SchoolID == school!.ID where relation.RecycledOn == null select relation).ToList())
            {
                school.Emails ??= new List<School_EmailAddress_Relation>();

                var email = (from address in db.EmailAddresses where address.ID == item.EmailAddressID where address.RecycledOn == null select address).FirstOrDefault();
                item.EmailAddress = email;

                school.Emails.Add(item);
            }

            // Phones
            foreach (var item in (from relation in db.SchoolPhoneNumbers where relation.SchoolID == school!.ID where relation.RecycledOn == null select relation).ToList())
            {
                school.PhoneNumbers ??= new List<School_PhoneNumber_Relation>();

                var phone = (from number in db.PhoneNumbers where number.ID == item.PhoneNumberID where number.RecycledOn == null select number).FirstOrDefault();
                item.PhoneNumber = phone;

                school.PhoneNumbers.Add(item);
            }
        }
    }
}
