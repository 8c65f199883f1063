/*
 * Holds the same lesson digest fields as LessonDigest except DayCode. It is a plain class with no
 * data-contract attributes and no constructor from a query result. Every value is set through
 * public setters, and members that are not set keep their defaults.
 */
namespace SelteRia.Model.Daily
{
    public class LessonDigestCycle
    {
        /// <summary>
        /// CalendarID and Date are non-nullable, so an instance where they are not set reports zero
        /// and DateTime.MinValue.
        /// </summary>
        public int CalendarID { get; set; }
        public DateTime Date { get; set; }
        /// <summary>
        /// Names and types match their LessonDigest counterparts, so values copy across without
        /// conversion.
        /// </summary>
        public int? TimeframeOrderNo { get; set; }
        public string GroupRowID { get; set; }
        public string FacultyCode { get; set; }
        public string FacultyGroupCode { get; set; }

        public int? RollClassID { get; set; }
        public string RollClassCode { get; set; }
        public string RollClassName { get; set; }
        public int? RollClassOrder { get; set; }
        public int? MRCGID { get; set; }

        public int? ClassID { get; set; }
        public string ClassCode { get; set; }
        public string ClassName { get; set; }
        public int? ClassOrder { get; set; }

        public int? TeacherID { get; set; }
        public string TeacherCode { get; set; }

        public int? RoomID { get; set; }
        public string RoomCode { get; set; }
        public string RoomName { get; set; }
        public int? RoomOrder { get; set; }
        public int? RoomSite { get; set; }

        public int? YardDutyID { get; set; }
        public string YardDutyCode { get; set; }
        public int? YardDutyAreaID { get; set; }
        public string YardDutyArea { get; set; }
        public int? YardDutyOrder { get; set; }

        public int? Students { get; set; }

        public int? MeetingID { get; set; }
        public string MeetingCode { get; set; }
        public string MeetingArea { get; set; }
        public int? MeetingOrder { get; set; }

        public int? Order { get; set; }

        public decimal? Load { get; set; }

        public LessonDigestCycle()
        {
        }
    }
}
