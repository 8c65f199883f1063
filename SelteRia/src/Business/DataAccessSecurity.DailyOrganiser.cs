/*
 * Access checks used by the daily organiser. Most entries turn a single id into a one-element
 * array and await the list form, so single and list calls share one rule and one message. The
 * three list checks written here follow one pattern: skip empty lists and administrators, take the
 * requestor's school ids from RequestorSchoolIDs on the same context, then throw
 * UnauthorizedAccessException if any requested row's calendar is in another school. Nothing is
 * returned, and completing without an exception is the grant.
 */
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SelteRia.DBData.Primary;

namespace SelteRia.Business
{
    /// <summary>
    /// The access checks the daily organiser calls: single-id forms of the list checks, and the
    /// checks of the daily rows that are reached through their calendar's school.
    /// </summary>
    public partial class DataAccessSecurity
    {
        /// <summary>
        /// Each wrapper awaits the list overload, so an exception from the list check reaches the
        /// caller unchanged. The one-element array never triggers the empty-list shortcut.
        /// </summary>
        public static async Task CanAccessBulletin(int id, int requestorId) => await CanAccessBulletin(new int[] { id }, requestorId);
        public static async Task ValidateUserAccessToCalendarActivities(int id, int requestorId) => await ValidateUserAccessToCalendarActivities(new int[] { id }, requestorId);
        public static async Task CheckAccessCalendarActivityDays(int id, int requestorId) => await CheckAccessCalendarActivityDays(new int[] { id }, requestorId);
        public static async Task ValidateUserAccessToCalendarActivityRollClasses(int id, int requestorId) => await ValidateUserAccessToCalendarActivityRollClasses(new int[] { id }, requestorId);
        public static async Task CheckCalendarActivityRoomAccess(int id, int requestorId) => await CheckCalendarActivityRoomAccess(new int[] { id }, requestorId);
        public static async Task ValidateAccessCalendarActivityStudentIdsAsync(int id, int requestorId) => await ValidateAccessCalendarActivityStudentIdsAsync(new int[] { id }, requestorId);
        public static async Task CheckCalendarActivityTeacherAccess(int id, int requestorId) => await CheckCalendarActivityTeacherAccess(new int[] { id }, requestorId);
        public static async Task ValidataUserOwnsDOCalendarActivityTeacherRoomLinkArchives(int id, int requestorId) => await ValidataUserOwnsDOCalendarActivityTeacherRoomLinkArchives(new int[] { id }, requestorId);
        public static async Task CheckCalendarDayEditAccess(int id, int requestorId) => await CheckCalendarDayEditAccess(new int[] { id }, requestorId);
        public static async Task RequestorCanAccessCancellationReasons(int id, int requestorId) => await RequestorCanAccessCancellationReasons(new int[] { id }, requestorId);
        public static async Task AssertUserHasAccessToDOSettings(int id, int requestorId) => await AssertUserHasAccessToDOSettings(new int[] { id }, requestorId);
        public static async Task CheckEmergencyTeacherAccess(int id, int requestorId) => await CheckEmergencyTeacherAccess(new int[] { id }, requestorId);
        public static async Task CheckAccessToEmergencyTeacherAvailability(int id, int requestorId) => await CheckAccessToEmergencyTeacherAvailability(new int[] { id }, requestorId);
        public static async Task CheckReminderMessage(int id, int requestorId) => await CheckReminderMessage(new int[] { id }, requestorId);
        public static async Task EnsureAccessToDoRoomAvailabilityReasons(int id, int requestorId) => await EnsureAccessToDoRoomAvailabilityReasons(new int[] { id }, requestorId);
        public static async Task ValidateAccessToRoomAvailabilityReplacementForUpdateAsync(int id, int requestorId) => await ValidateAccessToRoomAvailabilityReplacementForUpdateAsync(new int[] { id }, requestorId);
        public static async Task CheckUserHasAccessTeacherAbsencesAsync(int id, int requestorId) => await CheckUserHasAccessTeacherAbsencesAsync(new int[] { id }, requestorId);
        public static async Task ValidateDOTeacherAbsenceReasonAccess(int id, int requestorId) => await ValidateDOTeacherAbsenceReasonAccess(new int[] { id }, requestorId);
        public static async Task CheckTeacherBatch(int id, int requestorId) => await CheckTeacherBatch(new int[] { id }, requestorId);
        public static async Task CheckUserHasAccess_TeacherReplacements(int id, int requestorId) => await CheckUserHasAccess_TeacherReplacements(new int[] { id }, requestorId);
        public static async Task CheckUnsupervisedClassAccessAsync(int id, int requestorId) => await CheckUnsupervisedClassAccessAsync(new int[] { id }, requestorId);
        public static async Task DataAccessSecurityYardDutyCancellation(int id, int requestorId) => await DataAccessSecurityYardDutyCancellation(new int[] { id }, requestorId);
        public static async Task CheckLoadAdjustmentAccess(int id, int requestorId) => await CheckLoadAdjustmentAccess(new int[] { id }, requestorId);

        /// <summary>
        /// CheckRequestorHasAccess takes the requestor first and the ids second, the reverse of
        /// every other check here, so the arguments must not be swapped when editing these two
        /// lines.
        /// </summary>
        public static async Task CheckCalendarActivityPeriodAccess(int id, int requestorId) => await CheckRequestorHasAccess(requestorId, new int[] { id });
        public static async Task CheckCalendarActivityPeriodAccess(IEnumerable<int> ids, int requestorId) => await CheckRequestorHasAccess(requestorId, ids);

        /// <summary>
        /// This single-id form sits beside its list overload, so both share the rule defined just
        /// below.
        /// </summary>
        public static async Task CheckLessonCancellationAccess(int id, int requestorId) => await CheckLessonCancellationAccess(new int[] { id }, requestorId);

        /// <summary>
        /// An exception is thrown if the requestor does not have access to the school of the calendar of any of the lesson cancellations
        /// </summary>
        public static async Task CheckLessonCancellationAccess(IEnumerable<int> ids, int requestorId)
        {
            // The && short-circuits, so an empty list returns before the admin lookup, and
            // administrators return before a context is opened.
            if (ids.Any() && !await AuthenticationData.CheckHasAdmin(requestorId))
            {
                using TDSContext db = new(TDSContext.ConnectionType.Primary);
                // schoolIds comes from the same context as the query below and is used inside the
                // AnyAsync predicate to test each requested row's school.
                var schoolIds = RequestorSchoolIDs(db, requestorId);
                // Example: ids {10, 11}, where cancellation 11's calendar is in school 5 and the
                // requestor's schools are {1, 2}. Row 11 satisfies the predicate, so the call
                // throws and the message names both ids. Ids with no row are ignored.
                if (await db.DO_LessonCancellations.AnyAsync(p => ids.Contains(p.Id) && !schoolIds.Contains(p.Calendar.SchoolID)))
                    throw new UnauthorizedAccessException($"You do not have access to the lesson cancellations {ArrayToString(ids)}");
            }
        }

        /// <summary>
        /// As with lesson cancellations, the single id is passed on as a one-element array.
        /// </summary>
        public static async Task CheckRoomAvailabilityAccess(int id, int requestorId) => await CheckRoomAvailabilityAccess(new int[] { id }, requestorId);

        /// <summary>
        /// An exception is thrown if the requestor does not have access to the school of the calendar of any of the room availabilities
        /// </summary>
        public static async Task CheckRoomAvailabilityAccess(IEnumerable<int> ids, int requestorId)
        {
            // Same pattern as lesson cancellations, applied to room availabilities through their
            // Calendar's SchoolID.
            if (ids.Any() && !await AuthenticationData.CheckHasAdmin(requestorId))
            {
                using TDSContext db = new(TDSContext.ConnectionType.Primary);
                var schoolIds = RequestorSchoolIDs(db, requestorId);
                // One query answers the whole list, and a single room availability outside the
                // requestor's schools refuses all of them.
                if (await db.DO_RoomAvailabilities.AnyAsync(p => ids.Contains(p.Id) && !schoolIds.Contains(p.Calendar.SchoolID)))
                    throw new UnauthorizedAccessException($"You do not have access to the room availabilities {ArrayToString(ids)}");
            }
        }

        public static async Task CheckStudentAttendanceChangeAccess(int id, int requestorId) => await CheckStudentAttendanceChangeAccess(new int[] { id }, requestorId);

        /// <summary>
        /// An exception is thrown if the requestor does not have access to the school of the calendar of any of the student attendance changes
        /// </summary>
        public static async Task CheckStudentAttendanceChangeAccess(IEnumerable<int> ids, int requestorId)
        {
            // Same pattern again for student attendance changes: the empty-list and admin
            // shortcuts return before any context exists.
            if (ids.Any() && !await AuthenticationData.CheckHasAdmin(requestorId))
            {
                using TDSContext db = new(TDSContext.ConnectionType.Primary);
                var schoolIds = RequestorSchoolIDs(db, requestorId);
                // The refusal names every requested id, so the message does not say which change
                // failed.
                if (await db.DO_StudentAttendanceChanges.AnyAsync(p => ids.Contains(p.Id) && !schoolIds.Contains(p.Calendar.SchoolID)))
                    throw new UnauthorizedAccessException($"You do not have access to the student attendance changes {ArrayToString(ids)}");
            }
        }

    }
}
