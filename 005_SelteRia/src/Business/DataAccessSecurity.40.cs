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
        /// Empty ids skip every check. Administrators are passed without a query. Otherwise the
        /// call throws if any requested archive period belongs to a school the requestor is not
        /// linked to. ids is enumerated more than once, so it should be a materialized collection.
        /// </summary>
        public static async Task Check_Access_School_PeriodArchives(int id, int requestorId) => await Check_Access_School_PeriodArchives(new int[] { id }, requestorId);
        public static async Task Check_Access_School_PeriodArchives(IEnumerable<int> ids, int requestorId)
        {
            if (ids.Any())
            {
                if (!await AuthenticationData.CheckHasAdmin(requestorId))
                {
                    using(TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
                    {
                        // The subquery gives the school ids linked to the requestor's person. The
                        // whole test runs as one database query, and only ids found in
                        // Archive_Periods with a matching Archive_TD are tested.
                        if (await (from p in db.Archive_Periods
                                   join q in db.Archive_TDs on p.Archive_TDID equals q.ID
                                   where ids.Contains(p.ID)
                                   && !(from u in db.SchoolPeople
                                          join v in db.Users on u.PersonID equals v.PersonID
                                          where v.UserID.Equals(requestorId)
                                          select u.SchoolID).Contains(q.SchoolID)
                                   select p.ID).AnyAsync())
                        {
                            // The message lists every requested id, not only the refused ones.
                            throw new UnauthorizedAccessException($"You do not have access to the Periods Archives {ArrayToString(ids)}");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Every requested person must share at least one school with the requestor. An id with no
        /// such link fails, whether or not the person exists.
        /// </summary>
        public static async Task Check_Access_School_Person(IEnumerable<int> ids, int requestorId)
        {
            if (ids.Any())
            {
                if (!await AuthenticationData.CheckHasAdmin(requestorId))
                {
                    using(TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
                    {
                        // Distinct keeps the result small when a person shares several schools
                        // with the requestor.
                        List<int> accessibleIds = await (from sp in db.SchoolPeople
                                   where ids.Contains(sp.PersonID)
                                   && (from u in db.SchoolPeople
                                          join v in db.Users on u.PersonID equals v.PersonID
                                          where v.UserID.Equals(requestorId)
                                          select u.SchoolID).Contains(sp.SchoolID)
                                   select sp.PersonID).Distinct().ToListAsync();

                        // Except also removes duplicates. For example, ids {4, 7, 7} with
                        // accessible {4} leave {7}, so the call throws. With accessible {4, 7}
                        // nothing is left and the call returns.
                        if (ids.Except(accessibleIds).Any())
                        {
                            throw new UnauthorizedAccessException($"You do not have access to the School Users for Person ID {ArrayToString(ids)}");
                        }
                    }
                }
            }
        }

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
                    using(TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
                    {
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
            if (ids.Any())
            {
                if (!await AuthenticationData.CheckHasAdmin(requestorId))
                {
                    using(TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
                    {
                        if (await (from q in db.RelatedCourses
                                   where ids.Contains(q.ID)
                                   where !(from u in db.DistrictPeople
                                          join v in db.Users on u.PersonID equals v.PersonID
                                          where v.UserID.Equals(requestorId)
                                          select u.DistrictID).Contains(q.DistrictID.Value)
                                   select q.ID).AnyAsync())
                        {
                            throw new UnauthorizedAccessException($"You do not have access to the District Related Courses {ArrayToString(ids)}");
                        }
                    }
                }
            }
        }
    }
}
