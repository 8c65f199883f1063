/*
 * Reads archived timetable data: one method gathers a teacher's archived base data for a date, the
 * other counts archived group unavailabilities for one archive. Each awaits an access check first,
 * then opens and disposes its own TDSContext.
 */
using System.Linq;
using System.Threading.Tasks;
using SelteRia.DBData.Primary;
using SelteRia.Model.TDArchive;

namespace SelteRia.Business
{
    public partial class TDArchiveData
    {
        public static async Task<BaseArchiveData> GetBaseArchiveData(int calendarId, DateTime selectedDate, string teacherCode, int requestorId)
        {
            // Awaited before any database work, so the context is opened only after the check.
            await DataAccessSecurity.CheckCalendarAccess(calendarId, requestorId);

            var baseData = new BaseArchiveData();

            using var db = new TDSContext();
            var validArchives = await GetValidArchivesAll(calendarId, db);
            // The archive in force is the latest starting on or before selectedDate; the next is
            // the earliest starting after it. Either may be null, giving an open bound below.
            var lastArchive = validArchives.Where(a => a.StartDate <= selectedDate).OrderByDescending(a => a.StartDate).FirstOrDefault();
            var nextArchive = validArchives.Where(a => a.StartDate > selectedDate).OrderBy(a => a.StartDate).FirstOrDefault();

            // The window ends the day before the next archive starts, e.g. a next start of 10
            // March gives 9 March.
            var data = await db.StoredProcedures.SA_ReplacementTimetableForTeacher(calendarId, selectedDate, teacherCode, lastArchive?.StartDate, nextArchive?.StartDate.AddDays(-1));

            // One procedure call returns nine result sets, read one type at a time into arrays.
            baseData.Timetables     = data.GetResult<TDS_TimetablesArchive>().ToArray();
            baseData.Classes        = data.GetResult<TDS_ClassesArchive>().ToArray();
            baseData.Courses        = data.GetResult<TDS_CoursesArchive>().ToArray();
            baseData.ClassGroups    = data.GetResult<TDS_ClassGroupsArchive>().ToArray();
            baseData.RollClasses    = data.GetResult<TDS_RollClassesArchive>().ToArray();
            baseData.YardDutyAreas  = data.GetResult<TDS_YardDutyAreasArchive>().ToArray();
            baseData.MRCGs          = data.GetResult<TDS_MRCGArchive>().ToArray();
            baseData.MRCGClassGroups = data.GetResult<TDS_MRCGClassGroupsArchive>().ToArray();
            baseData.StudentLessons = data.GetResult<TDS_StudentLessonsArchive>().ToArray();
            
            return baseData;
        }

        public static async Task<int> GetTDArchiveGroupUnavailablesCount(int tdArchiveId, int userId)
        {
            await DataAccessSecurity.CheckTDArchivesAccessAsync(tdArchiveId, userId);

            var count = 0;

            using (var db = new TDSContext())
            {
                // Counts unavailability rows whose class group belongs to the given archive; 0
                // when none match.
                count = (from p in db.Archive_GroupUnavailables
                         join q in db.Archive_ClassGroups on p.ClassGroupID equals q.ID
                         where q.Archive_TDID.Equals(tdArchiveId)
                         orderby p.ClassGroupID, p.PeriodID
                         select p).Count();
            }

            return count;
        }
    }
}
