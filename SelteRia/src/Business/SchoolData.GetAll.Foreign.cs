/*
 * Returns schools as TDS_School objects, after checking that the requestor may see schools.
 * SchoolFilter and SchoolSort narrow and order a projection that carries, for each school, its
 * TDS_School, its entity and its district channels. The query can then be paged. For each result,
 * the entity gets its contacts, addresses, e-mails and phone numbers loaded from their relation
 * tables, with recycled rows skipped. One context serves the main query and every child lookup.
 */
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
    public partial class SchoolData
    {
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
            // This list is returned empty when the requestor lacks access.
            var schools = new List<TDS_School>();

            // Paging applies only with a non-negative index and a positive size. For example, a
            // pageSize of 0 returns every matching school.
            bool toPage = pageIndex >= 0 && pageSize > 0;

            bool canSchool = await DataAccessSecurity.CheckSchoolAccess(requestorId);

            if (!canSchool)
            {
                return schools;
            }

            using var db = new TDSContext(TDSContext.ConnectionType.Primary);

            var query = from school in db.Schools
                        select new
                        {
                            // Channels holds the distinct channels of the school's districts, so
                            // filters and sorts can use them next to the entity.
                            TDS_School = new TDS_School(school),
                            School = school,
                            Channels = school.SchoolDistricts!.Select(x => new TDS_Channel(x.District!.Channel!.Id, x.District!.Channel!.Label)).Distinct()
                        };

            query = SchoolFilter.Query(query, filterExpression);

            query = SchoolSort.Query(query, sortExpression);

            if (toPage)
            {
                query = query.Pagination(pageIndex, pageSize);
            }

            // Any() runs the query once and the foreach runs it again, so the database is queried
            // twice when schools exist.
            if (query.Any())
            {
                foreach (var q in query)
                {
                    // Fully populate the school object with its child objects
                    SchoolPopulateChildrenObjects(db, q.School);

                    // Adds the TDS_School built in the projection. It was built before the
                    // children were loaded onto q.School.
                    schools.Add(q.TDS_School);
                }
            }

            return schools;
        }

        /// <summary>
        /// Handles the four relation kinds the same way. It reads the school's non-recycled
        /// relation rows, then looks up each linked row in its own query. A recycled or absent
        /// linked row leaves that navigation null, but the relation is still added.
        /// </summary>
        private static void SchoolPopulateChildrenObjects(TDSContext db, School school)
        {
            // People
            foreach (var item in (from relation in db.SchoolContacts where relation.SchoolID == school!.ID where relation.RecycledOn == null select relation).ToList())
            {
                // The list is created only when a relation row exists. A school with none keeps
                // whatever the property already held.
                school.Contacts ??= new List<SchoolContact>();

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
