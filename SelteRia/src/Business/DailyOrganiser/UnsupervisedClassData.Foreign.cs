/*
 * Counts a school's late lessons for one calendar, after a school-access check. The count has two
 * parts: archived teacher-absence lessons whose registrations on the absence date include a late
 * code, and unsupervised-class notes whose time is exactly midnight. Both parts use one primary
 * connection.
 */
using static SelteRia.Business.ImportExport;
using Microsoft.EntityFrameworkCore;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;
using SelteRia.Logging;
using SelteRia.Model.Daily;
using SelteRia.Model.Timetabling;
using ZenvaFen;
using ZenvaFen.Security.Errors;

namespace SelteRia.Business.DailyOrganiser
{
    public partial class UnsupervisedClassData
    {
        public static async Task<int> GetUnsupervisedClassCount(int schoolId, int calendarId, int requestorId)
        {
            await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);
            using (var connection = new TDSContext(TDSContext.ConnectionType.Primary, false))
            {

                var totalLateLessons = 0;

                var archivedLessons = connection.DO_TeacherAbsences
                    .Where(p => p.SchoolID == schoolId && p.CalendarID == calendarId)
                    .Where(p => p.Archive_LessonDigestID == p.Archive_LessonDigest.Id).ToArray();
                foreach (var item in archivedLessons)
                {
                    var regs = item.Archive_LessonDigest.RegistrationsHappening_v103X(item.Date);
                    // Each absence adds at most one, however many late registrations it has.
                    if (regs.Any(p => p.RegstrationCharacterCodeID == TLUIds.TLUItem.LATE)) totalLateLessons += 1;
                }

                // Notes are matched by WeekID against calendarId. The midnight test runs in memory
                // after the notes load: a note at 09:15 is dropped and one at 00:00 is counted.
                var noteLinks = (await connection.DO_NoteLinks.Where(p => p.Link == (int)NoteLink.UnsupervisedClasses && p.SchoolID == schoolId && p.WeekID == calendarId).Select(p => p.DO_Note).ToArrayAsync())
                    .Where(p => p.DateTime.Date == p.DateTime).ToArray();
                totalLateLessons += noteLinks.Count();
                return totalLateLessons;
            }
        }
    }
}
