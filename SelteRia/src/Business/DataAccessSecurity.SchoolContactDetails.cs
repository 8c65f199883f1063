/*
 * Guards single school address, email and number records, and lists of district related courses.
 * Each method skips the check for admins and for empty or non-positive input. Otherwise it opens a
 * primary context and runs one query for a requested record owned by a school or district where
 * the requestor is not a person. Finding one throws UnauthorizedAccessException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.Concurrent;
using System.Threading.Tasks;
using System.Linq.Expressions;
using Microsoft.EntityFrameworkCore;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;

namespace SelteRia.Business 
{
    public partial class DataAccessSecurity
    {


        /// <summary>
        /// A zero or negative id skips the check entirely. The single-record checks below follow
        /// the same pattern.
        /// </summary>
        public static async Task Check_Access_School_Address(int addressId, int requestorId)
        {
            if (addressId > 0)
            {
                if (!await AuthenticationData.CheckHasAdmin(requestorId))
                {
                    // Admin status is checked before the context is opened, so for admins no
                    // primary database query runs here.
                    using(TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
                    {
                        // The subquery lists the SchoolIDs of SchoolPeople rows joined to the
                        // requestor's Users row on PersonID. An address is reported only when it
                        // exists and its SchoolID is absent from that list, so an unknown
                        // addressId passes without an exception.
                        if (await (from q in db.Addresses
                                   where q.ID.Equals(addressId)
                                   where !(from u in db.SchoolPeople
                                          join v in db.Users on u.PersonID equals v.PersonID
                                          where v.UserID.Equals(requestorId)
                                          select u.SchoolID).Contains(q.SchoolID)
                                   select q.ID).AnyAsync())
                        {
                            throw new UnauthorizedAccessException($"You do not have access to the People Address Record {addressId}");
                        }
                    }
                }
            }
        }

        public static async Task Check_Access_School_Email(int emailId, int requestorId)
        {
            if (emailId > 0)
            {
                if (!await AuthenticationData.CheckHasAdmin(requestorId))
                {
                    using(TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
                    {
                        // This has the same shape as the address check, run against Emails. With
                        // the requestor at schools {2, 4}, an email row in school 4 gives no
                        // result and passes, while one in school 9 is returned and denies.
                        if (await (from q in db.Emails
                                   where q.ID.Equals(emailId)
                                   where !(from u in db.SchoolPeople
                                          join v in db.Users on u.PersonID equals v.PersonID
                                          where v.UserID.Equals(requestorId)
                                          select u.SchoolID).Contains(q.SchoolID)
                                   select q.ID).AnyAsync())
                        {
                            throw new UnauthorizedAccessException($"You do not have access to the People Email Record {emailId}");
                        }
                    }
                }
            }
        }

        public static async Task Check_Access_School_Number(int numberId, int requestorId)
        {
            if (numberId > 0)
            {
                if (!await AuthenticationData.CheckHasAdmin(requestorId))
                {
                    using(TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
                    {
                        // Numbers are matched the same way; only the table and the exception text
                        // differ from the address and email checks.
                        if (await (from q in db.Numbers
                                   where q.ID.Equals(numberId)
                                   where !(from u in db.SchoolPeople
                                          join v in db.Users on u.PersonID equals v.PersonID
                                          where v.UserID.Equals(requestorId)
                                          select u.SchoolID).Contains(q.SchoolID)
                                   select q.ID).AnyAsync())
                        {
                            throw new UnauthorizedAccessException($"You do not have access to the People Number Record {numberId}");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Access here is decided by district membership through DistrictPeople, not by school.
        /// </summary>
        public static async Task Check_Access_District_RelatedCourses(IEnumerable<int> ids, int requestorId)
        {
            // This check validates a list rather than a single record, and an empty list skips it.
            if (ids.Any())
            {
                if (!await AuthenticationData.CheckHasAdmin(requestorId))
                {
                    using(TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
                    {
                        // Each requested course's DistrictID is compared with the DistrictIDs of
                        // the requestor's DistrictPeople rows. For example, membership in district
                        // 12 alone and a course in district 15 yields a row and throws.
                        if (await (from q in db.RelatedCourses
                                   where ids.Contains(q.ID)
                                   where !(from u in db.DistrictPeople
                                          join v in db.Users on u.PersonID equals v.PersonID
                                          where v.UserID.Equals(requestorId)
                                          select u.DistrictID).Contains(q.DistrictID.Value)
                                   select q.ID).AnyAsync())
                        {
                            // The message lists the requested IDs comma-separated through
                            // ArrayToString.
                            throw new UnauthorizedAccessException($"You do not have access to the District Related Courses {ArrayToString(ids)}");
                        }
                    }
                }
            }
        }
    }
}
