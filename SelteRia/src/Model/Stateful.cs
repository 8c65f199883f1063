/*
 * Holds the CurrentStatus enum that SOF uses for both its Status and its PublishStatus. The
 * members run from Normal, Processing and Error through a long series of Publishing stages, ending
 * with Unknown. Values serialize through Newtonsoft.Json as member names rather than numbers.
 */
using Newtonsoft.Json;

namespace SelteRia.Model;

public class Stateful
{
    /// <summary>
    /// Newtonsoft's StringEnumConverter writes Processing as the string "Processing" instead of 1;
    /// System.Text.Json does not read this attribute.
    /// </summary>
    [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
    public enum CurrentStatus
    {
        /// <summary>
        /// No member has an explicit value, so each is numbered by position from 0. SOF casts
        /// stored integers to this enum, so inserting or reordering members shifts the meaning of
        /// every stored number after that point.
        /// </summary>
        Normal,
        Processing,
        Error,
        WaitingForBackground,
        LinkingFiles,
        PublishingFileInfo,
        PublishingStudentGroup,
        PublishingStudentSet,
        PublishingStudent,
        PublishingTeacher,
        PublishingTeacherFaculties,
        PublishingTeacherUnavailables,
        PublishingTimetable,
        PublishingSubject,
        PublishingSubjectFaculties,
        PublishingPreferenceGroup,
        PublishingPreference,
        PublishingRestriction,
        PublishingView,
        PublishingLine,
        PublishingRoom,
        PublishingRoomUnavailables,
        PublishingRoomEdits,
        PublishingRoomReplacement,
        PublishingDayPeriod,
        PublishingOption,
        PublishingClass,
        PublishingStudentClass,
        PublishingStudentCompletedSubject,
        PublishingCourses,
        PublishingCourseTeachers,
        PublishingCourseRooms,
        PublishingCourseInstances,
        PublishingConstraint,
        PublishingNewRoom,
        PublishingAttendanceChange,
        PublishingYDCancellation,
        PublishingActivity,
        PublishingActivityDay,
        PublishingActivityPeriod,
        PublishingActivityRollClass,
        PublishingActivityRoom,
        PublishingActivityYardDuty,
        PublishingActivityTeacher,
        PublishingActivityTeacherRoomLink,
        PublishingActivityStudent,
        PublishingActivityProcess,
        PublishingCycleDates,
        PublishingUnsupervisedClasses,
        PublishingLessonCancellation,
        PublishingNotices,
        PublishingEmergencyTeachers,
        PublishingSettings,
        PublishingStatisticsFiles,
        PublishingTeacherArchives,
        PublishingDates,
        PublishingBulletins,
        PublishingReminder,
        PublishingLoadAdjust,
        PublishingAbsenceReason,
        PublishingCancelReason,
        PublishingAvailabilityReason,
        PublishingTeacherAbsence,
        PublishingTimetableDay,
        PublishingEmergencyTeacherAvailability,
        PublishingEmergencyTeacherYDAvailability,
        PublishingTeacherReplacement,
        PublishingTeacherYDReplacement,
        PublishingFaculties,
        PublishingTimetableEdit,
        PublishingMeeting,
        PublishingMeetingTeacher,
        PublishingMeetingInstances,
        PublishingMeetingUnavailables,
        PublishingYardDuty,
        PublishingRoomAvailability,
        PublishingActivityAdditionals,
        PublishingYardDutyArea,
        PublishingYardDutyUnavailable,
        PublishingYardDutyAreaUnavailable,
        PublishingUnscheduledDuties,
        PublishingYearLevels,
        PublishingRollClasses,
        PublishingRollClassGroups,
        PublishingRollClassGroupAllocations,
        PublishingRollClassGroupUnavailables,
        PublishingMultiRollClassGroups,
        PublishingMultiRollClassGroupLinks,
        PublishingCleanup,
        /// <summary>
        /// The 90 members from Normal to here take values 0 to 89, so Unknown, the last member, is
        /// 90.
        /// </summary>
        PublishingTeacherStatistics,
        /// <summary>
        /// No stage known, as when an error is set on a file that was not publishing.
        /// </summary>
        Unknown
    }
}
