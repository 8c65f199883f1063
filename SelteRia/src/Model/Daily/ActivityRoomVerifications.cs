/*
 * Holds serializable groupings of calendar activity days, rooms, teachers and timeframes, several
 * plain containers of entity collections, and BulletinMessage, which copies fields to and from a
 * DO_BulletinMessage row. BulletinMessage keeps the row it was built from, and each read of
 * BulletinMessageData writes every property back onto that same instance, creating one first if
 * none is held. RefreshIDs then pulls the row's Id back into ID, so it must run only after a row
 * is held.
 */
using System.Runtime.Serialization;
using SelteRia.DBData.Primary.Model;

namespace SelteRia.Model.Daily
{
    /// <summary>
    /// The three collections are independent lists; nothing here ties a day, room and timeframe
    /// together, so any matching is up to the code that reads them.
    /// </summary>
    [DataContract]
    public class ActivityRoomVerifications
    {
        [DataMember]
        public IEnumerable<CalendarActivityDay> Days { get; set; }
        [DataMember]
        public IEnumerable<CalendarActivityRoom> Rooms { get; set; }
        [DataMember]
        public IEnumerable<CalendarActivityTimeframe> Timeframes { get; set; }
    }

    /// <summary>
    /// Same shape as ActivityRoomVerifications, with teachers in place of rooms.
    /// </summary>
    [DataContract]
    public class ActivityTeacherVerifications
    {
        [DataMember]
        public IEnumerable<CalendarActivityDay> Days { get; set; }
        [DataMember]
        public IEnumerable<CalendarActivityTeacher> Teachers { get; set; }
        [DataMember]
        public IEnumerable<CalendarActivityTimeframe> Timeframes { get; set; }
    }

    /// <summary>
    /// This and the four containers below carry no attributes or logic. LessonCancellations appears
    /// in both the student and teacher containers, and TeacherReplacements in both the
    /// emergency-teacher and teacher ones, so the same kind of record can travel in more than one
    /// container.
    /// </summary>
    public class BaseEmergencyTeacherDOData
    {
        public IEnumerable<EmergencyTeacher> EmergencyTeachers { get; set; }
        public IEnumerable<EmergencyTeacherAvailability> EmergencyTeacherAvailabilities { get; set; }
        public IEnumerable<TeacherReplacement> TeacherReplacements { get; set; }
    }

    public class BaseReasonData
    {
        public IEnumerable<RoomAvailabilityReason> AvailabilityReasons { get; set; }
        public IEnumerable<TeacherAbsenceReason> AbsenceReasons { get; set; }
        public IEnumerable<CancellationReason> CancelReasons { get; set; }
    }

    public class BaseRoomDOData
    {
        public IEnumerable<RoomAvailability> RoomAvailabilities { get; set; }
        public IEnumerable<RoomReplacement> RoomReplacements { get; set; }
        public IEnumerable<RoomExtension> RoomExtensions { get; set; }
    }

    public class BaseStudentDOData
    {
        public IEnumerable<StudentAttendanceChange> StudentAttendanceChanges { get; set; }
        public IEnumerable<LessonCancellation> LessonCancellations { get; set; }
    }

    public class BaseTeacherDOData
    {
        public IEnumerable<TeacherAbsence> TeacherAbsences { get; set; }
        public IEnumerable<LessonCancellation> LessonCancellations { get; set; }
        public IEnumerable<YardDutyCancellation> YardDutyCancellations { get; set; }
        public IEnumerable<TeacherReplacement> TeacherReplacements { get; set; }
        public IEnumerable<TeacherUncounted> TeacherUncounteds { get; set; }
    }

    [DataContract]
    public class BulletinMessage
    {
        /// <summary>
        /// Json.NET writes this property as "Id", while the data contract keeps the member name
        /// "ID".
        /// </summary>
        [DataMember, Newtonsoft.Json.JsonProperty("Id")]
        public int ID { get; set; }
        [DataMember]
        public int CalendarID { get; set; }
        [DataMember]
        public string Heading { get; set; }
        [DataMember]
        public string Content { get; set; }
        [DataMember]
        public bool OnNewPage { get; set; }
        [DataMember]
        public bool Active { get; set; }
        [DataMember]
        public int Order { get; set; }
        /// <summary>
        /// The audit fields below can be read by anyone but set only inside this assembly or by
        /// derived classes.
        /// </summary>
        [DataMember]
        public DateTime CreatedOn { get; protected internal set; }
        [DataMember]
        public int CreatedBy { get; protected internal set; }
        [DataMember]
        public DateTime EditedOn { get; protected internal set; }
        [DataMember]
        public int EditedBy { get; protected internal set; }
        [DataMember]
        public DateTime? RecycledOn { get; protected internal set; }
        [DataMember]
        public int? RecycledBy { get; protected internal set; }

        /// <summary>
        /// Backing row, set by the row constructor or created on the first read of
        /// BulletinMessageData.
        /// </summary>
        private DO_BulletinMessage bulletinMessage;
        /// <summary>
        /// Returns the same row object on every read, overwritten with the current values, so a
        /// reference taken earlier also sees later changes.
        /// </summary>
        internal DO_BulletinMessage BulletinMessageData
        {
            get
            {
                if (bulletinMessage == null)
                {
                    bulletinMessage = new DO_BulletinMessage();
                }

                bulletinMessage.Id = ID;
                bulletinMessage.CalendarID = CalendarID;
                bulletinMessage.Heading = Heading;
                bulletinMessage.Content = Content;
                bulletinMessage.OnNewPage = OnNewPage;
                bulletinMessage.Active = Active;
                bulletinMessage.Order = Order;
                bulletinMessage.CreatedOn = CreatedOn;
                bulletinMessage.CreatedBy = CreatedBy;
                bulletinMessage.EditedOn = EditedOn;
                bulletinMessage.EditedBy = EditedBy;
                bulletinMessage.RecycledOn = RecycledOn;
                bulletinMessage.RecycledBy = RecycledBy;

                return bulletinMessage;
            }
        }
        /// <summary>
        /// True once a row is held, which includes after the first read of BulletinMessageData, not
        /// only after construction from a row.
        /// </summary>
        public bool HasData => bulletinMessage != null;

        public BulletinMessage()
        {

        }

        /// <summary>
        /// SpecifyKind marks the dates as UTC without shifting them: 09:00 Unspecified becomes
        /// 09:00 Utc. A null RecycledOn stays null. The row is kept so later writes go back onto
        /// it.
        /// </summary>
        public BulletinMessage(DO_BulletinMessage bulletinMessage) : this()
        {
            ID = bulletinMessage.Id;
            CalendarID = bulletinMessage.CalendarID;
            Heading = bulletinMessage.Heading;
            Content = bulletinMessage.Content;
            OnNewPage = bulletinMessage.OnNewPage;
            Active = bulletinMessage.Active;
            Order = bulletinMessage.Order;
            CreatedOn = DateTime.SpecifyKind(bulletinMessage.CreatedOn, DateTimeKind.Utc);
            CreatedBy = bulletinMessage.CreatedBy;
            EditedOn = DateTime.SpecifyKind(bulletinMessage.EditedOn, DateTimeKind.Utc);
            EditedBy = bulletinMessage.EditedBy;
            RecycledOn = bulletinMessage.RecycledOn != null ? DateTime.SpecifyKind((DateTime)bulletinMessage.RecycledOn, DateTimeKind.Utc) : null;
            RecycledBy = bulletinMessage.RecycledBy;

            this.bulletinMessage = bulletinMessage;
        }

        /// <summary>
        /// Needs a held row (HasData); otherwise bulletinMessage is null and this throws.
        /// </summary>
        internal void RefreshIDs()
        {
            ID = bulletinMessage.Id;
        }
    }
}
