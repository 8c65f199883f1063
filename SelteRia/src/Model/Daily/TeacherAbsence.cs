/*
 * Wraps a teacher absence record of type DO_TeacherAbsence in a serializable model with one public
 * property per column. Data flows in once, in the constructor, which also trims the date to a day
 * and marks audit times as UTC. It flows back out on every read of TeacherAbsenceData, which
 * pushes the current property values into one cached data object. GetTeacherAbsenceData adds
 * creation and edit stamps to records whose ID is not yet positive, and RefreshIDs pulls a newly
 * assigned Id back from that same cached object.
 */
using Newtonsoft.Json;
using System;
using System.Runtime.Serialization;
using ZenvaFen;
using SelteRia.DBData.Primary.Model;

namespace SelteRia.Model.Daily
{
    [DataContract]
    public class TeacherAbsence
    {
        /// <summary>
        /// Backing data object: either the one passed to the constructor or one created on the
        /// first read of TeacherAbsenceData; the same instance is reused afterwards, so anyone
        /// holding it sees later syncs.
        /// </summary>
        DO_TeacherAbsence teacherAbsence;
        internal DO_TeacherAbsence TeacherAbsenceData            
        {
            get
            {
                // A model built with the parameterless constructor gets its data object here;
                // HasData and RefreshIDs dereference this field, so they rely on it having been
                // set.
                if (teacherAbsence == null)
                    teacherAbsence = new DO_TeacherAbsence();

                // Every column is overwritten on each read, so the public properties, not the data
                // object, are the source of truth; edits made directly to the returned object are
                // lost on the next read.
                teacherAbsence.Id = ID;
                teacherAbsence.CalendarID = CalendarID;
                teacherAbsence.Date = Date;
                teacherAbsence.TimeframeOrderNo = TimeframeOrderNo;
                teacherAbsence.TeacherCode = TeacherCode;
                teacherAbsence.TeacherAbsenceReasonID = TeacherAbsenceReasonID;
                teacherAbsence.Counted = Counted;
                teacherAbsence.Load = Load;
                teacherAbsence.IsYardDuty = IsYardDuty;
                teacherAbsence.CalendarActivityTeacherID = CalendarActivityTeacherID;
                teacherAbsence.CalendarActivityTimeframeID = CalendarActivityTimeframeID;
                teacherAbsence.AllDay = AllDay;
                teacherAbsence.TimeframeIndexes = TimeframeIndexes;
                teacherAbsence.CreatedOn = CreatedOn;
                teacherAbsence.CreatedBy = CreatedBy;
                teacherAbsence.EditedOn = EditedOn;
                teacherAbsence.EditedBy = EditedBy;
                teacherAbsence.RecycledOn = RecycledOn;
                teacherAbsence.RecycledBy = RecycledBy;

                return teacherAbsence;
            }
        }

        /// <summary>
        /// Reading TeacherAbsenceData first both syncs the properties and ensures the backing
        /// object exists before HasData reads it. A record with ID 0 gets userID as creator and
        /// editor and DatesAndTimes.Now as both times; a record with ID 42 is returned with its
        /// audit fields exactly as copied from the properties.
        /// </summary>
        public DO_TeacherAbsence GetTeacherAbsenceData(int userID)
        {
            var data = TeacherAbsenceData;
            if (HasData)
                return data;

            data.CreatedBy = userID;
            data.CreatedOn = DatesAndTimes.Now;
            data.EditedBy = userID;
            data.EditedOn = DatesAndTimes.Now;

            return data;
        }

        /// <summary>
        /// True when the backing object's Id is positive; because TeacherAbsenceData copies ID into
        /// it, this mirrors ID &gt; 0 once that getter has run.
        /// </summary>
        internal bool HasData 
        { 
            get
            {
                return teacherAbsence.Id > 0;
            }
        }
        

        /// <summary>
        /// Serialized to JSON under the name Id, matching the data object's column, while the C#
        /// name stays ID.
        /// </summary>
        [DataMember]
        [JsonProperty("Id")]
        public int ID { get; set; }
        [DataMember]
        public int CalendarID { get; set; }
        [DataMember]
        public DateTime Date { get; set; }
        [DataMember]
        public int TimeframeOrderNo { get; set; }
        [DataMember]
        public string TeacherCode { get; set; }
        [DataMember]
        public int TeacherAbsenceReasonID { get; set; }
        [DataMember]
        public decimal Counted { get; set; }
        [DataMember]
        public decimal Load { get; set; }
        [DataMember]
        public bool IsYardDuty { get; set; }
        [DataMember]
        public int? CalendarActivityTeacherID { get; set; }
        [DataMember]
        public int? CalendarActivityTimeframeID { get; set; }        
        [DataMember]
        public bool AllDay { get; set; }
        [DataMember]
        public long TimeframeIndexes { get; set; }
        [DataMember]
        public DateTime CreatedOn { get; set; }
        [DataMember]
        public int CreatedBy { get; set; }
        [DataMember]
        public DateTime EditedOn { get; set; }
        [DataMember]
        public int EditedBy { get; set; }
        [DataMember]
        public DateTime? RecycledOn { get; set; }
        [DataMember]
        public int? RecycledBy { get; set; }

        public TeacherAbsence()
        { }

        public TeacherAbsence(DO_TeacherAbsence teacherAbsence)
            :this()
        {
            this.ID = teacherAbsence.Id;
            this.CalendarID = teacherAbsence.CalendarID;
            // Keeps only the calendar day, so a stored time of 14:30 becomes midnight of the same
            // day.
            this.Date = teacherAbsence.Date.Date;
            this.TimeframeOrderNo = teacherAbsence.TimeframeOrderNo;
            this.TeacherCode = teacherAbsence.TeacherCode;
            this.TeacherAbsenceReasonID = teacherAbsence.TeacherAbsenceReasonID;
            this.Counted = teacherAbsence.Counted;
            this.Load = teacherAbsence.Load;
            this.IsYardDuty = teacherAbsence.IsYardDuty;
            this.CalendarActivityTeacherID = teacherAbsence.CalendarActivityTeacherID;
            this.CalendarActivityTimeframeID = teacherAbsence.CalendarActivityTimeframeID;
            this.AllDay = teacherAbsence.AllDay;
            this.TimeframeIndexes = teacherAbsence.TimeframeIndexes;
            // SpecifyKind relabels the value as UTC without shifting it, so a stored 09:30 stays
            // 09:30 but now carries DateTimeKind.Utc.
            this.CreatedOn = DateTime.SpecifyKind(teacherAbsence.CreatedOn, DateTimeKind.Utc);
            this.CreatedBy = teacherAbsence.CreatedBy;
            this.EditedOn = DateTime.SpecifyKind(teacherAbsence.EditedOn, DateTimeKind.Utc);
            this.EditedBy = teacherAbsence.EditedBy;
            // A null value passes through as null; only a present value is relabeled as UTC.
            this.RecycledOn = teacherAbsence.RecycledOn == null ? null : DateTime.SpecifyKind(teacherAbsence.RecycledOn.Value, DateTimeKind.Utc);
            this.RecycledBy = teacherAbsence.RecycledBy;

            // The caller's object becomes the backing object, not a copy, so the next
            // TeacherAbsenceData read writes the property values into that same instance.
            this.teacherAbsence = teacherAbsence;
        }

        /// <summary>
        /// Picks up an Id set on the backing object after it was handed out; if no backing object
        /// exists yet, the field access throws NullReferenceException.
        /// </summary>
        internal void RefreshIDs()
        {
            this.ID = teacherAbsence.Id;
        }
    }
}
