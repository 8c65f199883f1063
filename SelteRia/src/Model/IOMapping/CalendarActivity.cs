/*
 * Holds one calendar activity's data as plain settable properties, with no behaviour of its own.
 * The nullable types let values be left unset, and the class checks nothing it stores.
 */
using System;

namespace SelteRia.Model.IOMapping
{
    public partial class CalendarActivity
    {
        public int Id { get; set; }
        /// <summary>
        /// Sits beside the integer Id as a second identifier; nothing here links or checks the two
        /// against each other.
        /// </summary>
        public Guid CalendarActivityID { get; set; }
        public string Code { get; set; }
        public string Name { get; set; }
        public int ActivityType { get; set; }
        public Guid? LessonCancelReasonID { get; set; }
        public string CancelCode { get; set; }
        public Guid? AbsenceReasonID { get; set; }
        public string AbsenceCode { get; set; }
        public Guid? RoomAvailabilityReasonID { get; set; }
        public bool? TeachersAbsent { get; set; }
        public bool? RoomsUnavailable { get; set; }
        public bool? CancelLessons { get; set; }
        public bool? CancelMRCGs { get; set; }
        public bool? CancelComposites { get; set; }
        public bool? Available { get; set; }
        public int? RoomsNeeded { get; set; }
        /// <summary>
        /// Stored apart from RoomsNeeded, and nothing here keeps the two in step.
        /// </summary>
        public bool? RoomsNeededBool { get; set; }
        public string Note { get; set; }
        public string Teachers { get; set; }
        public string RollClasses { get; set; }
        public int AddTeachers { get; set; }
        /// <summary>
        /// Start and end each come as a nullable date, day number and period name; no order or
        /// agreement between them is enforced here.
        /// </summary>
        public DateTime? StartDate { get; set; }
        public int? StartDayNo { get; set; }
        public string StartPeriodName { get; set; }
        public DateTime? EndDate { get; set; }
        public int? EndDayNo { get; set; }
        public string EndPeriodName { get; set; }
    }
}
