/*
 * Carries one row of the lesson digest as a serializable model built from a
 * DO_GetLessonDigestResult. The constructor copies each field across one to one, with no date or
 * UTC handling, and keeps no reference to its source. Fields come in groups for roll class, class,
 * teacher, room, yard duty and meeting. Apart from CalendarID and Date, every field is nullable or
 * a string, so a value missing in the result stays null here.
 */
using System.Runtime.Serialization;
using SelteRia.DBData.Primary.SPModels;

namespace SelteRia.Model.Daily
{
    [DataContract]
    public class LessonDigest
    {
        [DataMember]
        public int CalendarID { get; set; }
        [DataMember]
        public DateTime Date { get; set; }
        [DataMember]
        public string DayCode { get; set; }
        /// <summary>
        /// Nullable, so a row need not name a timeframe.
        /// </summary>
        [DataMember]
        public int? TimeframeOrderNo { get; set; }
        [DataMember]
        public string GroupRowID { get; set; }
        [DataMember]
        public string FacultyCode { get; set; }
        [DataMember]
        public string FacultyGroupCode { get; set; }

        [DataMember]
        public int? RollClassID { get; set; }
        [DataMember]
        public string RollClassCode { get; set; }
        [DataMember]
        public string RollClassName { get; set; }
        [DataMember]
        public int? RollClassOrder { get; set; }
        /// <summary>
        /// Nullable here, while LessonCancellation carries a non-nullable int of the same name.
        /// </summary>
        [DataMember]
        public int? MRCGID { get; set; }

        [DataMember]
        public int? ClassID { get; set; }
        [DataMember]
        public string ClassCode { get; set; }
        [DataMember]
        public string ClassName { get; set; }
        [DataMember]
        public int? ClassOrder { get; set; }

        [DataMember]
        public int? TeacherID { get; set; }
        [DataMember]
        public string TeacherCode { get; set; }

        [DataMember]
        public int? RoomID { get; set; }
        [DataMember]
        public string RoomCode { get; set; }
        [DataMember]
        public string RoomName { get; set; }
        [DataMember]
        public int? RoomOrder { get; set; }
        [DataMember]
        public int? RoomSite { get; set; }

        [DataMember]
        public int? YardDutyID { get; set; }
        [DataMember]
        public string YardDutyCode { get; set; }
        [DataMember]
        public int? YardDutyAreaID { get; set; }
        [DataMember]
        public string YardDutyArea { get; set; }
        [DataMember]
        public int? YardDutyOrder { get; set; }

        [DataMember]
        public int? Students { get; set; }

        [DataMember]
        public int? MeetingID { get; set; }
        [DataMember]
        public string MeetingCode { get; set; }
        [DataMember]
        public string MeetingArea { get; set; }
        [DataMember]
        public int? MeetingOrder { get; set; }

        [DataMember]
        public int? Order { get; set; }

        /// <summary>
        /// Decimal, so fractional load values are copied without rounding.
        /// </summary>
        [DataMember]
        public decimal? Load { get; set; }

        /// <summary>
        /// Leaves every property at its default: null for nullable and string members, zero for
        /// CalendarID and DateTime.MinValue for Date.
        /// </summary>
        public LessonDigest()
        {

        }

        /// <summary>
        /// Does not chain to the parameterless constructor. A null digest throws
        /// NullReferenceException on the first read.
        /// </summary>
        public LessonDigest(DO_GetLessonDigestResult digest)
        {
            CalendarID = digest.CalendarID;
            // Keeps any time part the result carries, unlike the models that cut Date to the day.
            Date = digest.Date;
            DayCode = digest.DayCode;
            TimeframeOrderNo = digest.TimeframeOrderNo;
            GroupRowID = digest.GroupRowID;
            FacultyCode = digest.FacultyCode;
            FacultyGroupCode = digest.FacultyGroupCode;

            RollClassID = digest.RollClassID;
            RollClassCode = digest.RollClassCode;
            RollClassName = digest.RollClassName;
            RollClassOrder = digest.RollClassOrder;
            MRCGID = digest.MRCGID;

            ClassID = digest.ClassID;
            ClassCode = digest.ClassCode;
            ClassName = digest.ClassName;
            ClassOrder = digest.ClassOrder;

            TeacherID = digest.TeacherID;
            TeacherCode = digest.TeacherCode;

            RoomID = digest.RoomID;
            RoomCode = digest.RoomCode;
            RoomName = digest.RoomName;
            RoomOrder = digest.RoomOrder;
            RoomSite = digest.RoomSite;

            YardDutyID = digest.YardDutyID;
            YardDutyCode = digest.YardDutyCode;
            YardDutyAreaID = digest.YardDutyAreaID;
            YardDutyArea = digest.YardDutyArea;
            YardDutyOrder = digest.YardDutyOrder;

            Students = digest.Students;

            MeetingID = digest.MeetingID;
            MeetingCode = digest.MeetingCode;
            MeetingArea = digest.MeetingArea;
            MeetingOrder = digest.MeetingOrder;

            Order = digest.Order;

            Load = digest.Load;
        }
    }
}
