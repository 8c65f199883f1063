/*
 * Three GetLessonCancellations overloads read lesson cancellation rows from the primary database
 * and wrap each one in a LessonCancellation model. Each overload first awaits an access check for
 * the requestor. It then joins cancellations to calendars on CalendarID and filters in one of
 * three ways: by the calendar's school and recycled state, by those plus an exact date, or by
 * teacher calendars. A fresh context is opened per call and disposed before the model array is
 * returned.
 */
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;
using SelteRia.Model.Daily;

namespace SelteRia.Business.DailyOrganiser
{
    public partial class LessonCancellationData
    {
        public async Task<IEnumerable<LessonCancellation>> GetLessonCancellations(int schoolId, bool notRecycled, int requestorId)
        {
            // The check is awaited before the context is opened, so the query runs only once it
            // completes without throwing.
            await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);

            List<LessonCancellation> lessonCancellations = new List<LessonCancellation>();

            using (TDSContext context = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                DO_LessonCancellation[] do_lessonCancellations;

                do_lessonCancellations = await context.DO_LessonCancellations
                    .Join(context.DO_Calendars, p => p.CalendarID, q => q.Id, (p, q) => new {p, q })
                    .Where(q => q.q.DOF.SchoolID.Equals(schoolId) && (q.p.RecycledOn == null) == notRecycled)
                    .Select(p => p.p)
                    .ToArrayAsync();

                foreach (DO_LessonCancellation do_lessonCancellation in do_lessonCancellations)
                {
                    lessonCancellations.Add(new LessonCancellation(do_lessonCancellation));
                }
            }

            return lessonCancellations.ToArray();
        }

        public async Task<IEnumerable<LessonCancellation>> GetLessonCancellations(int schoolId, DateTime date, bool notRecycled, int requestorId)
        {
            await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);

            List<LessonCancellation> lessonCancellations = new List<LessonCancellation>();

            using (TDSContext context = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                DO_LessonCancellation[] do_lessonCancellations;

                do_lessonCancellations = await context.DO_LessonCancellations
                    .Join(context.DO_Calendars, p => p.CalendarID, q => q.Id, (p, q) => new { p, q })
                    .Where(q => q.q.DOF.SchoolID.Equals(schoolId) && (q.p.RecycledOn == null) == notRecycled && q.p.Date.Equals(date))
                    .Select(p => p.p)
                    .ToArrayAsync();

                foreach (DO_LessonCancellation do_lessonCancellation in do_lessonCancellations)
                {
                    lessonCancellations.Add(new LessonCancellation(do_lessonCancellation));
                }
            }

            return lessonCancellations.ToArray();
        }

        public async Task<IEnumerable<LessonCancellation>> GetLessonCancellations(int[] teacherIds, int requestorId)
        {
            await DataAccessSecurity.CheckTeacherAccess(teacherIds, requestorId);

            List<LessonCancellation> lessonCancellations = new List<LessonCancellation>();

            using (TDSContext context = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                DO_LessonCancellation[] do_lessonCancellations;

                do_lessonCancellations = await context.DO_LessonCancellations
                    .Join(context.DO_Calendars, p => p.CalendarID, q => q.Id, (p, q) => new { p, q })
                    .Where(q => context.DO_TeacherDetails.Any(t => t.CalendarID == q.q.Id && teacherIds.Contains(t.TeacherID)) && q.p.RecycledOn == null)
                    .Select(p => p.p)
                    .ToArrayAsync();

                foreach (DO_LessonCancellation do_lessonCancellation in do_lessonCancellations)
                {
                    lessonCancellations.Add(new LessonCancellation(do_lessonCancellation));
                }
            }

            return lessonCancellations.ToArray();
        }
    }
}
