/*
 * Reads the lesson cancellations belonging to one school, either as objects or as a count. Both
 * methods await the school access check for the requestor first, then open a primary-connection
 * context and inner-join cancellations to calendars on CalendarID, keeping rows whose calendar's
 * DOF has the given SchoolID. The list method wraps each row in a LessonCancellation, while the
 * count method counts the same filtered set.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Data;
using System.Linq;
using System.Net.Mail;
using System.Threading.Tasks;
using AutoMapper;
using Microsoft.EntityFrameworkCore;
using SelteRia.DBData.Primary.Model;
using SelteRia.DBData.Primary;
using SelteRia.Model.Daily;
using System.Transactions;
using ZenvaFen;

namespace SelteRia.Business.DailyOrganiser
{
    public partial class LessonCancellationData
    {
        /// <summary>
        /// Get All Lesson Cancellations for a School
        /// </summary>
        public static async Task<IEnumerable<LessonCancellation>> GetAllForSchoolAsync(int schoolId, int requestorId)
        {
            // If this check throws, no query runs.
            await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);

            List<LessonCancellation> cancellations = new List<LessonCancellation>();
            using (TDSContext useDb = new TDSContext(TDSContext.ConnectionType.Primary, false, false))
            {
                // The inner join drops cancellations with no matching calendar, and ToArrayAsync
                // loads the rows before the context is disposed.
                DO_LessonCancellation[] dbCancellations = await useDb.DO_LessonCancellations.Join(useDb.DO_Calendars, p => p.CalendarID, q => q.Id, (p, q) => new { p, q }).Where(q => q.q.DOF.SchoolID.Equals(schoolId)).Select(p => p.p).ToArrayAsync();
                foreach (DO_LessonCancellation g in dbCancellations)
                {
                    LessonCancellation c = new LessonCancellation(g);
                    cancellations.Add(c);
                }
            }

            // A school with no cancellations yields an empty array.
            return cancellations.ToArray();
        }

        /// <summary>
        /// Get the count of all Lesson Cancellations for a school.
        /// </summary>
        public static async Task<int> GetAllCountForSchoolAsync(int schoolId, int requestorId)
        {
            await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);

            int cancellationsCount = 0;
            using (TDSContext useDb = new TDSContext(TDSContext.ConnectionType.Primary, false, false))
            {
                // This uses the same join and filter as the list query, so the count matches its
                // length for the same data.
                cancellationsCount = await useDb.DO_LessonCancellations.Join(useDb.DO_Calendars, p => p.CalendarID, q => q.Id, (p, q) => new { p, q }).Where(q => q.q.DOF.SchoolID.Equals(schoolId)).Select(p => p.p).CountAsync();
            }

            return cancellationsCount;
        }
    }
}
