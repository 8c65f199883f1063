/*
 * Access guards for archive, ST, TT and email records. Each takes the requestor's user ID and a
 * set of record IDs and throws UnauthorizedAccessException when the requestor may not see one of
 * them; otherwise it returns quietly. Single-ID overloads wrap the ID in a one-element array and
 * await the list form, and most list forms forward to a named check. Where the rule is written out
 * here it is the same each time: an empty list returns at once, admins pass, and otherwise one
 * query looks for a requested row whose school is not among the requestor's schools. The yard duty
 * area, yard duty session and year level archive checks accept everything.
 */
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
		public static async Task CheckStudentLessonsArchiveAccess(int itemId, int requestorId) => await CheckStudentLessonsArchiveAccess(new int[] { itemId }, requestorId);
		public static async Task CheckStudentLessonsArchiveAccess(IEnumerable<int> ids, int requestorId)
		{
            // The callee takes requestorId first and ids second, the reverse of this method.
            await CheckArchiveStudentLessonSecurity(requestorId, ids);
        }
		public static async Task CheckStudentsArchiveAccess(int itemId, int requestorId) => await CheckStudentsArchiveAccess(new int[] { itemId }, requestorId);
        public static async Task CheckStudentsArchiveAccess(IEnumerable<int> ids, int requestorId)
        {
            // Same reversed argument order as the student lessons check.
            await CheckArchiveStudentsAccess(requestorId, ids);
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
            // The && order means an empty list skips the admin lookup and admins never open a
            // context. An archive yard duty's school is read from its Archive_TDs row, so a yard
            // duty whose Archive_TDID matches no TD drops out of the join and is not refused.
            if (ids.Any() && !await AuthenticationData.CheckHasAdmin(requestorId))
            {
                using TDSContext db = new(TDSContext.ConnectionType.Primary);
                var schoolIds = RequestorSchoolIDs(db, requestorId);
                // Example: for IDs {5, 9}, where duty 5 is in one of the requestor's schools and
                // duty 9 is in another school, the query is true and the exception lists both IDs.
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
            // Same rule as the yard duty archive check, with Archive_Timetables joined to
            // Archive_TDs for the SchoolID.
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

        /// <summary>
        /// The list form forwards to SecurityCheck_EmailServer, where servers without a SchoolID
        /// always pass.
        /// </summary>
        public static async Task CheckEmailServerAccess(int emailServerId, int requestorId) => await CheckEmailServerAccess([emailServerId], requestorId);
        public static async Task CheckEmailServerAccess(IEnumerable<int> ids, int requestorId)
        {
            await SecurityCheck_EmailServer(ids, requestorId);
        }


        /// <summary>
        /// A role check alone: no records are involved, and only admins get through.
        /// </summary>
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
            // || awaits CheckHasSupport only when the requestor is not an admin; either role is
            // enough to pass.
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
            // The callee takes requestorId before ids.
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
            // ST classes are judged by their ST_File's SchoolID. IDs that match no class are not
            // refused, so an unknown ID passes.
            if (ids.Any() && !await AuthenticationData.CheckHasAdmin(requestorId))
            {
                using TDSContext db = new(TDSContext.ConnectionType.Primary);
                var schoolIds = RequestorSchoolIDs(db, requestorId);
                if (await db.ST_Classes.AnyAsync(p => ids.Contains(p.ID) && !schoolIds.Contains(p.ST_File.SchoolID)))
                    throw new UnauthorizedAccessException($"You do not have access to the ST classes {ArrayToString(ids)}");
            }
        }

        /// <summary>
        /// Year level IDs are long here, unlike the int IDs of the other ST checks.
        /// </summary>
        public static async Task CheckSTYearLevelAccess(long itemId, int requestorId) => await CheckSTYearLevelAccess(new long[] { itemId }, requestorId);
        public static async Task CheckSTYearLevelAccess(IEnumerable<long> ids, int requestorId)
        {
            await AssertProjectIDAccessByYearLevelID(ids, requestorId);
        }
        public static async Task CheckSTConstraintAccess(int itemId, int requestorId) => await CheckSTConstraintAccess(new int[] { itemId }, requestorId);
        public static async Task CheckSTConstraintAccess(IEnumerable<int> ids, int requestorId)
        {
            // The callee takes requestorId before ids.
            await CheckHasSTConstraintAccess(requestorId, ids);
        }

        public static async Task CheckTTFileAccess(int itemId, int requestorId) => await CheckTTFileAccess(new int[] { itemId }, requestorId);
        public static async Task CheckTTFileAccess(IEnumerable<int> ids, int requestorId)
        {
            await CheckTtFile(ids, requestorId);
        }
        /// <summary>
        /// TT checks take long IDs; an int argument converts implicitly to the long overload.
        /// </summary>
        public static async Task CheckTTDayAccess(long itemId, int requestorId) => await CheckTTDayAccess(new long[] { itemId }, requestorId);
        public static async Task CheckTTDayAccess(IEnumerable<long> ids, int requestorId)
        {
            await CheckAccessTTDays(ids, requestorId);
        }
        public static async Task CheckTTPeriodAccess(long itemId, int requestorId) => await CheckTTPeriodAccess(new long[] { itemId }, requestorId);
        public static async Task CheckTTPeriodAccess(IEnumerable<long> ids, int requestorId)
        {
            await ConfirmTTPeriodIDs(ids, requestorId);
        }
        public static async Task CheckTTRoomAccess(long itemId, int requestorId) => await CheckTTRoomAccess(new long[] { itemId }, requestorId);
        public static async Task CheckTTRoomAccess(IEnumerable<long> ids, int requestorId)
        {
            // TT rooms take their school from their TT_File, with the same empty-list, admin and
            // unknown-ID behaviour as the ST class check.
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
            // Forwards to CheckAllTTStudents, which compares each student's TT_File SchoolID with
            // the requestor's schools.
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
            // TT roll classes follow the TT room rule, through TT_RollClasses.TT_File.SchoolID.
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
    

        /// <summary>
        /// CheckTTYardDutyAreaAccess forwards here. Unlike the other inline checks, this one opens
        /// TDSContext through its parameterless constructor and builds the requestor's schools
        /// inline from SchoolPeople joined to Users rather than through RequestorSchoolIDs. The
        /// brace-less nesting limits the context's scope to the single query.
        /// </summary>
        public static async Task CheckTTYardDutyAreaAllowed(IEnumerable<long> ids, int requestorId)
        {
            if (ids.Any())
                if (!await AuthenticationData.CheckHasAdmin(requestorId))
                    using (TDSContext db = new TDSContext())
                        if (await db.TT_YardDutyAreas.Where(p => ids.Contains(p.ID) && !(from u in db.SchoolPeople join v in db.Users on u.PersonID equals v.PersonID where v.UserID == requestorId select u.SchoolID).Contains(p.TT_File.SchoolID)).AnyAsync())
                            throw new UnauthorizedAccessException(String.Format($"You do not have access to the TT Yard Duty Area {ArrayToString(ids)}"));
        }
    

        /// <summary>
        /// CheckTTStudentAccess forwards here. It has the same shape as the Students check, keyed
        /// on TT_Students and their file's school.
        /// </summary>
        public static async Task CheckAllTTStudents(IEnumerable<long> ids, int requestorId)
        {
            // An empty list returns before the admin lookup, with no database call.
            if (ids.Any())
            {
                var isAdmin = await AuthenticationData.CheckHasAdmin(requestorId);
                if (!isAdmin)
                {
                    using var db = new TDSContext(TDSContext.ConnectionType.Primary);
                    // Only existing rows are tested, so ids with no TT_Students row pass. A row
                    // fails when its file's SchoolID is not among the requestor's schools, found
                    // by joining SchoolPeople to Users on PersonID.
                    var hasNoAccess = await db.TT_Students.AnyAsync(p => ids.Contains(p.ID) && db.SchoolPeople.Join(db.Users,
                        u => u.PersonID, v => v.PersonID, (u, v) => new { u, v })
                        .Where(v => v.v.UserID == requestorId)
                        .Select(h0 => h0.u.SchoolID).Contains(p.TT_File.SchoolID) == false);
                    if (hasNoAccess)
                        throw new UnauthorizedAccessException($"You do not have access to the TT Student {ArrayToString(ids)}");
                }
            }
        }
    

        /// <summary>
        /// Throws UnauthorizedAccessException when a non-admin requests any email server tied to a school
        /// they are not linked to. Servers with no SchoolID, and ids that match no row, never cause a
        /// refusal.
        /// </summary>
        private static async Task SecurityCheck_EmailServer(IEnumerable<int> ids, int requestorId) {
                        // An empty id list returns at once, with no admin lookup and no database query.
                        if (ids.Any()) {
                            if (!(await AuthenticationData.CheckHasAdmin(requestorId))) {
                                // The requestor's schools come from SchoolPeople joined to Users on
                                // PersonID, and the whole test runs as one AnyAsync query. The error
                                // message lists every requested id, not only the refused ones.
                                using (SelteRia.DBData.Primary.TDSContext db = new (SelteRia.DBData.Primary.TDSContext.ConnectionType.Primary, false, false)) 
                                    if (await db.EmailServers.Where(p => ids.Contains(p.Id) && p.SchoolID.HasValue &&
                                        !db.SchoolPeople
                                          .Join(db.Users, u => u.PersonID, v => v.PersonID, (u, v) => new { u, v })
                                          .Where(h => h.v.UserID == requestorId)
                                          .Select(u => u.u.SchoolID)
                                          .Contains(p.SchoolID.Value)).AnyAsync()) throw new UnauthorizedAccessException(String.Format("You do not have access to the email server {0}", ArrayToString(ids)));
                            }
                        }


        }

        /// <summary>
        /// Same rule as SecurityCheck_EmailServer, applied to EmailTemplates, whose school column is named
        /// SchoolId.
        /// </summary>
        private static async Task SecurityCheck_EmailTemplate(IEnumerable<int> ids, int requestorId) {
                        // The refusal message names email templates and lists every requested ID.
                        if (ids.Any()) {
                            if (!(await AuthenticationData.CheckHasAdmin(requestorId))) {
                                using (SelteRia.DBData.Primary.TDSContext db = new (SelteRia.DBData.Primary.TDSContext.ConnectionType.Primary, false, false)) 
                                    if (await db.EmailTemplates.Where(p => ids.Contains(p.Id) && p.SchoolId.HasValue &&
                                        !db.SchoolPeople
                                          .Join(db.Users, u => u.PersonID, v => v.PersonID, (u, v) => new { u, v })
                                          .Where(h => h.v.UserID == requestorId)
                                          .Select(u => u.u.SchoolID)
                                          .Contains(p.SchoolId.Value)).AnyAsync()) throw new UnauthorizedAccessException(String.Format("You do not have access to the email template {0}", ArrayToString(ids)));
                            }
                        }


        }
    

        /// <summary>
        /// Reached from CheckSTTeacherAccess through both its single-ID and list overloads.
        /// </summary>
        public static async Task Check_ST_Teacher_ID(IEnumerable<int> ids, int requestorId)
        {
            // An empty list returns without the admin lookup. ids is enumerated again by the query
            // and the message, so it should yield the same items each time.
            if (ids.Any() && !await AuthenticationData.CheckHasAdmin(requestorId)) //Admins don't have to follow this rule
            {
                using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
                {
                    // Refuses if any requested teacher's file belongs to a school not linked to
                    // the requestor through SchoolPeople and Users. IDs with no matching row never
                    // cause a refusal.
                    if (await db.ST_Teachers.Where(p => ids.Contains(p.ID) && !db.SchoolPeople.Join(db.Users, u => u.PersonID, v => v.PersonID, (u, v) => new { u, v }).Where(v => v.v.UserID.Equals(requestorId)).Select(u => u.u.SchoolID).Contains(p.ST_File.SchoolID)).AnyAsync())
                        throw new UnauthorizedAccessException(string.Format("You do not have access to the ST Teacher {0}", ArrayToString(ids)));
                }
            }
        }
    }
}
