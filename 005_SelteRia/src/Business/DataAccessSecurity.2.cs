using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using SelteRia.DBData.Primary;

namespace SelteRia.Business
{
    public partial class DataAccessSecurity
    {
		public static async Task CheckStudentLessonsArchiveAccess(IEnumerable<int> ids, int requestorId)
		{
            await CheckArchiveStudentLessonSecurity(requestorId, ids);
        }
		public static async Task CheckStudentsArchiveAccess(int itemId, int requestorId) => await CheckStudentsArchiveAccess(new int[] { itemId }, requestorId);
        public static async Task CheckStudentsArchiveAccess(IEnumerable<int> ids, int requestorId)
        {
            await CheckArchiveTestDeliveryAccess(requestorId, ids);
        }
        public static async Task CheckTeachersArchiveAccess(int itemId, int requestorId) => await CheckTeachersArchiveAccess(new int[] { itemId }, requestorId);
        public static async Task CheckTeachersArchiveAccess(IEnumerable<int> ids, int requestorId)
        {
            await CheckCanAccessTeacherArchiveDetail(ids, requestorId);
        }
        public static async Task CheckTimetableEditsArchiveAccess(int itemId, int requestorId) => await CheckTimetableEditsArchiveAccess(new int[] { itemId }, requestorId);
        public static async Task CheckTimetableEditsArchiveAccess(IEnumerable<int> ids, int requestorId)
        {
            await VerifyAccessToMultipleTimetableEditArchives(ids, requestorId);
        }
        public static async Task CheckUnscheduledDutiesArchiveAccess(int itemId, int requestorId) => await CheckUnscheduledDutiesArchiveAccess(new int[] { itemId }, requestorId);
        public static async Task CheckUnscheduledDutiesArchiveAccess(IEnumerable<int> ids, int requestorId)
        {
            await AssertUnscheduledDuty_Archive_Access(ids, requestorId);
        }
		public static async Task CheckYardDutiesArchiveAccess(int itemId, int requestorId) => await CheckYardDutiesArchiveAccess(new int[] { itemId }, requestorId);
		public static async Task CheckYardDutiesArchiveAccess(IEnumerable<int> ids, int requestorId)
		{
            if (ids.Any() && !await AuthenticationData.CheckHasAdmin(requestorId))
            {
                using TDSContext db = new(TDSContext.ConnectionType.Primary);
                var schoolIds = RequestorSchoolIDs(db, requestorId);
                if (await (from p in db.Archive_YardDuties
                           join q in db.Archive_TDs on p.Archive_TDID equals q.ID
                           where ids.Contains(p.ID) && !schoolIds.Contains(q.SchoolID)
                           select p.ID).AnyAsync())
                    throw new UnauthorizedAccessException($"You do not have access to the Yard Duties Archives {ArrayToString(ids)}");
            }
        }
		public static async Task CheckYardDutyAreasArchiveAccess(int itemId, int requestorId) => await CheckYardDutyAreasArchiveAccess(new int[] { itemId }, requestorId);
		public static async Task CheckYardDutyAreasArchiveAccess(IEnumerable<int> ids, int requestorId)
		{
			// The yard duty areas are not preset in the archive UI, so just skip altogether
			return;
		}
		public static async Task CheckYardDutySessionsArchiveAccess(int itemId, int requestorId) => await CheckYardDutySessionsArchiveAccess(new int[] { itemId }, requestorId);
		public static async Task CheckYardDutySessionsArchiveAccess(IEnumerable<int> ids, int requestorId)
		{
            // The yard duty sessions are not preset in the archive UI, so just skip altogether
			return;
		}
		public static async Task CheckYearLevelsArchiveAccess(int itemId, int requestorId) => await CheckYearLevelsArchiveAccess(new int[] { itemId }, requestorId);
		public static async Task CheckYearLevelsArchiveAccess(IEnumerable<int> ids, int requestorId)
		{
			// The year levels are not preset in the archive UI, so just skip altogether
			return;
		}
		public static async Task CheckTimetablesArchiveAccess(int itemId, int requestorId) => await CheckTimetablesArchiveAccess(new int[] { itemId }, requestorId);
        public static async Task CheckTimetablesArchiveAccess(IEnumerable<int> ids, int requestorId)
        {
            if (ids.Any() && !await AuthenticationData.CheckHasAdmin(requestorId))
            {
                using TDSContext db = new(TDSContext.ConnectionType.Primary);
                var schoolIds = RequestorSchoolIDs(db, requestorId);
                if (await (from p in db.Archive_Timetables
                           join q in db.Archive_TDs on p.Archive_TDID equals q.ID
                           where ids.Contains(p.ID) && !schoolIds.Contains(q.SchoolID)
                           select p.ID).AnyAsync())
                    throw new UnauthorizedAccessException($"You do not have access to the Timetables Archives {ArrayToString(ids)}");
            }
        }

        public static async Task CheckEmailServerAccess(int emailServerId, int requestorId) => await CheckEmailServerAccess([emailServerId], requestorId);
        public static async Task CheckEmailServerAccess(IEnumerable<int> ids, int requestorId)
        {
            await SecurityCheck_EmailServer(ids, requestorId);
        }


        public static async Task CheckSystemAdminAccess(int requestorId)
        {
            var admin = await AuthenticationData.CheckHasAdmin(requestorId);

            if (!admin)
            {
                throw new UnauthorizedAccessException("You do not have access to the requested content");
            }
        }

        public static async Task CheckSupportAccess(int requestorId)
        {
            var admin = (await AuthenticationData.CheckHasAdmin(requestorId)
                        || await AuthenticationData.CheckHasSupport(requestorId));

            if (!admin)
            {
                throw new UnauthorizedAccessException("You do not have access to the requested content");
            }
        }

        public static async Task CheckSTFileAccess(int fileId, int requestorId) => await CheckSTFileAccess(new int[] { fileId }, requestorId);
        public static async Task CheckSTFileAccess(IEnumerable<int> ids, int requestorId)
        {
            await CheckHasSTFileAccess(requestorId, ids);
        }

        public static async Task CheckSTTeacherAccess(int itemId, int requestorId) => await CheckSTTeacherAccess(new int[] { itemId }, requestorId);
        public static async Task CheckSTTeacherAccess(IEnumerable<int> ids, int requestorId)
        {
            await Check_ST_Teacher_ID(ids, requestorId);
        }
        public static async Task CheckSTSubjectAccess(int itemId, int requestorId) => await CheckSTSubjectAccess(new int[] { itemId }, requestorId);
        public static async Task CheckSTFacultyAccess(int itemId, int requestorId) => await CheckSTFacultyAccess(new int[] { itemId }, requestorId);
        public static async Task CheckSTFacultyAccess(IEnumerable<int> ids, int requestorId)
        {
            await VerifySTFacultyAccess(ids, requestorId);
        }
        public static async Task CheckSTClassAccess(int itemId, int requestorId) => await CheckSTClassAccess(new int[] { itemId }, requestorId);
        public static async Task CheckSTClassAccess(IEnumerable<int> ids, int requestorId)
        {
            if (ids.Any() && !await AuthenticationData.CheckHasAdmin(requestorId))
            {
                using TDSContext db = new(TDSContext.ConnectionType.Primary);
                var schoolIds = RequestorSchoolIDs(db, requestorId);
                if (await db.ST_Classes.AnyAsync(p => ids.Contains(p.ID) && !schoolIds.Contains(p.ST_File.SchoolID)))
                    throw new UnauthorizedAccessException($"You do not have access to the ST classes {ArrayToString(ids)}");
            }
        }

        public static async Task CheckSTYearLevelAccess(long itemId, int requestorId) => await CheckSTYearLevelAccess(new long[] { itemId }, requestorId);
        public static async Task CheckSTYearLevelAccess(IEnumerable<long> ids, int requestorId)
        {
            await AssertProjectIDAccessByYearLevelID(ids, requestorId);
        }
        public static async Task CheckSTConstraintAccess(int itemId, int requestorId) => await CheckSTConstraintAccess(new int[] { itemId }, requestorId);
        public static async Task CheckSTConstraintAccess(IEnumerable<int> ids, int requestorId)
        {
            await CheckHasSTConstraintAccess(requestorId, ids);
        }

        public static async Task CheckTTFileAccess(int itemId, int requestorId) => await CheckTTFileAccess(new int[] { itemId }, requestorId);
        public static async Task CheckTTFileAccess(IEnumerable<int> ids, int requestorId)
        {
            await CheckTtFile(ids, requestorId);
        }
        public static async Task CheckTTDayAccess(long itemId, int requestorId) => await CheckTTDayAccess(new long[] { itemId }, requestorId);
        public static async Task CheckTTDayAccess(IEnumerable<long> ids, int requestorId)
        {
            await CheckAccessTTDays(ids, requestorId);
        }
        public static async Task CheckTTPeriodAccess(long itemId, int requestorId) => await CheckTTPeriodAccess(new long[] { itemId }, requestorId);
        public static async Task CheckTTPeriodAccess(IEnumerable<long> ids, int requestorId)
        {
            await CheckLocationPeriodAccess(ids, requestorId);
        }
        public static async Task CheckTTRoomAccess(long itemId, int requestorId) => await CheckTTRoomAccess(new long[] { itemId }, requestorId);
        public static async Task CheckTTRoomAccess(IEnumerable<long> ids, int requestorId)
        {
            if (ids.Any() && !await AuthenticationData.CheckHasAdmin(requestorId))
            {
                using TDSContext db = new(TDSContext.ConnectionType.Primary);
                var schoolIds = RequestorSchoolIDs(db, requestorId);
                if (await db.TT_Rooms.AnyAsync(p => ids.Contains(p.ID) && !schoolIds.Contains(p.TT_File.SchoolID)))
                    throw new UnauthorizedAccessException($"You do not have access to the TT rooms {ArrayToString(ids)}");
            }
        }
        public static async Task CheckTTFacultyAccess(long itemId, int requestorId) => await CheckTTFacultyAccess(new long[] { itemId }, requestorId);
        public static async Task CheckTTFacultyAccess(IEnumerable<long> ids, int requestorId)
        {
            await HasAccessToTTFaculties(ids, requestorId);
        }
        public static async Task CheckTTSubjectAccess(long itemId, int requestorId) => await CheckTTSubjectAccess(new long[] { itemId }, requestorId);
        public static async Task CheckTTSubjectAccess(IEnumerable<long> ids, int requestorId)
        {
            await CheckUserHasAccessAsync_SubjectIDs(ids, requestorId);
        }
        public static async Task CheckTTTeacherAccess(long itemId, int requestorId) => await CheckTTTeacherAccess(new long[] { itemId }, requestorId);
        public static async Task CheckTTTeacherAccess(IEnumerable<long> ids, int requestorId)
        {
            await CheckTTTeacherReadAccess(ids, requestorId);
        }
        public static async Task CheckTTStudentAccess(long itemId, int requestorId) => await CheckTTStudentAccess(new long[] { itemId }, requestorId);
        public static async Task CheckTTStudentAccess(IEnumerable<long> ids, int requestorId)
        {
            await CheckAllTTStudents(ids, requestorId);
        }
        public static async Task CheckTTYearLevelAccess(long itemId, int requestorId) => await CheckTTYearLevelAccess(new long[] { itemId }, requestorId);
        public static async Task CheckTTYearLevelAccess(IEnumerable<long> ids, int requestorId)
        {
            await CheckAccess_TT_YearLevel(ids, requestorId);
        }
        public static async Task CheckTTYardDutyAreaAccess(long itemId, int requestorId) => await CheckTTYardDutyAreaAccess(new long[] { itemId }, requestorId);
        public static async Task CheckTTYardDutyAreaAccess(IEnumerable<long> ids, int requestorId)
        {
            await CheckTTYardDutyAreaAllowed(ids, requestorId);
        }
        public static async Task CheckTTYardDutySessionAccess(long itemId, int requestorId) => await CheckTTYardDutySessionAccess(new long[] { itemId }, requestorId);
        public static async Task CheckTTYardDutySessionAccess(IEnumerable<long> ids, int requestorId)
        {
            await AccessTTYardDutySession(ids, requestorId);
        }
        public static async Task CheckTTRollClassAccess(long itemId, int requestorId) => await CheckTTRollClassAccess(new long[] { itemId }, requestorId);
        public static async Task CheckTTRollClassAccess(IEnumerable<long> ids, int requestorId)
        {
            if (ids.Any() && !await AuthenticationData.CheckHasAdmin(requestorId))
            {
                using TDSContext db = new(TDSContext.ConnectionType.Primary);
                var schoolIds = RequestorSchoolIDs(db, requestorId);
                if (await db.TT_RollClasses.AnyAsync(p => ids.Contains(p.ID) && !schoolIds.Contains(p.TT_File.SchoolID)))
                    throw new UnauthorizedAccessException($"You do not have access to the TT roll classes {ArrayToString(ids)}");
            }
        }
        public static async Task CheckTTClassAccess(long itemId, int requestorId) => await CheckTTClassAccess(new long[] { itemId }, requestorId);
        public static async Task CheckTTCourseAccess(long itemId, int requestorId) => await CheckTTCourseAccess(new long[] { itemId }, requestorId);
        public static async Task CheckTTCourseAccess(IEnumerable<long> ids, int requestorId)
        {
            await CheckTTCourseId(ids, requestorId);
        }
        public static async Task CheckTTRollClassGroupAccess(long itemId, int requestorId) => await CheckTTRollClassGroupAccess(new long[] { itemId }, requestorId);
        public static async Task CheckTTRollClassGroupAccess(IEnumerable<long> ids, int requestorId)
        {
            await CheckHasAccessToRollClassGroup(ids, requestorId);
        }
        public static async Task CheckTTMultiRollClassGroupAccess(long itemId, int requestorId) => await CheckTTMultiRollClassGroupAccess(new long[] { itemId }, requestorId);
        public static async Task CheckTTMultiRollClassGroupAccess(IEnumerable<long> ids, int requestorId)
        {
            await CheckMultiRollClassGroupAccess(ids, requestorId);
        }
    }
}
