/*
 * Pairs a teacher absence reason data object (DO_TeacherAbsenceReason) with a serializable model.
 * The constructor copies the columns in and marks audit times as UTC. TeacherAbsenceReasonData
 * copies the properties back into one cached data object on each read, and RefreshIDs pulls a
 * newly assigned Id from that object. Audit properties have protected internal setters, so only
 * this assembly and derived types can assign them.
 */
using Newtonsoft.Json;
using System;
using System.Runtime.Serialization;
using SelteRia.DBData.Primary.Model;

namespace SelteRia.Model.Daily
{
    [DataContract]
    public class TeacherAbsenceReason
    {
        /// <summary>
        /// Cached data object, set by the constructor or on the first read of
        /// TeacherAbsenceReasonData and reused from then on.
        /// </summary>
        DO_TeacherAbsenceReason teacherAbsenceReason;
        internal DO_TeacherAbsenceReason TeacherAbsenceReasonData
        {
            get
            {
                if (teacherAbsenceReason == null)
                    teacherAbsenceReason = new DO_TeacherAbsenceReason();

                // Overwrites every mapped column on each read, so property values win over
                // anything set directly on the data object.
                teacherAbsenceReason.Id = ID;
                teacherAbsenceReason.SchoolID = SchoolID;
                teacherAbsenceReason.CalendarID = CalendarID;
                teacherAbsenceReason.Code = Code;
                teacherAbsenceReason.Name = Name;
                teacherAbsenceReason.Counted = Counted;
                teacherAbsenceReason.Order = Order;
                teacherAbsenceReason.CreatedOn = CreatedOn;
                teacherAbsenceReason.CreatedBy = CreatedBy;
                teacherAbsenceReason.EditedOn = EditedOn;
                teacherAbsenceReason.EditedBy = EditedBy;
                teacherAbsenceReason.RecycledOn = RecycledOn;
                teacherAbsenceReason.RecycledBy = RecycledBy;

                return teacherAbsenceReason;
            }
        }
        /// <summary>
        /// Unlike TeacherAbsence.HasData, this only checks that a backing object exists: it is true
        /// after the DO constructor or after any read of TeacherAbsenceReasonData, even when ID is
        /// 0.
        /// </summary>
        public bool HasData
        {
            get
            {
                return teacherAbsenceReason != null;
            }
        }

        [DataMember]
        [JsonProperty("Id")]
        public int ID { get; set; }
        /// <summary>
        /// SchoolID and CalendarID are nullable, and null is copied through unchanged in both
        /// directions.
        /// </summary>
        [DataMember]
        public int? SchoolID { get; set; }
        [DataMember]
        public int? CalendarID { get; set; }
        [DataMember]
        public string Code { get; set; }
        [DataMember]
        public string Name { get; set; }
        [DataMember]
        public bool Counted { get; set; }
        [DataMember]
        public int Order { get; set; }
        /// <summary>
        /// Serialized with the model, but neither the constructor nor TeacherAbsenceReasonData
        /// reads or writes it.
        /// </summary>
        [DataMember]
        public bool IsDeleted { get; set; }

        /// <summary>
        /// Within this class, only the DO constructor assigns these audit values.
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

        public TeacherAbsenceReason()
        { }

        public TeacherAbsenceReason(DO_TeacherAbsenceReason teacherAbsenceReason)
            : this()
        {
            this.ID = teacherAbsenceReason.Id;
            this.SchoolID = teacherAbsenceReason.SchoolID;
            this.CalendarID = teacherAbsenceReason.CalendarID;
            this.Code = teacherAbsenceReason.Code;
            this.Name = teacherAbsenceReason.Name;
            this.Counted = teacherAbsenceReason.Counted;
            this.Order = teacherAbsenceReason.Order;
            // SpecifyKind labels the stored time as UTC without converting it; below, a null
            // RecycledOn stays null.
            this.CreatedOn = DateTime.SpecifyKind(teacherAbsenceReason.CreatedOn, DateTimeKind.Utc);
            this.CreatedBy = teacherAbsenceReason.CreatedBy;
            this.EditedOn = DateTime.SpecifyKind(teacherAbsenceReason.EditedOn, DateTimeKind.Utc);
            this.EditedBy = teacherAbsenceReason.EditedBy;
            this.RecycledOn = teacherAbsenceReason.RecycledOn == null ? null : DateTime.SpecifyKind(teacherAbsenceReason.RecycledOn.Value, DateTimeKind.Utc);
            this.RecycledBy = teacherAbsenceReason.RecycledBy;

            // The caller's object becomes the backing object, so later reads of
            // TeacherAbsenceReasonData write into it.
            this.teacherAbsenceReason = teacherAbsenceReason;
        }

        /// <summary>
        /// Reads Id from the backing object, for example after it was assigned elsewhere; this
        /// throws if no backing object exists yet.
        /// </summary>
        internal void RefreshIDs()
        {
            this.ID = teacherAbsenceReason.Id;
        }
    }
}
