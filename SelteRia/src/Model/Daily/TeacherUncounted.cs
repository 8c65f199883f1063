/*
 * Serializable record of an uncounted amount for one teacher on one calendar date, built from a
 * DO_TeacherUncounted record. The DO constructor copies every field across, marks CreatedOn and
 * EditedOn as UTC, and keeps the record in a private field. The parameterless constructor leaves
 * every property at its default.
 */
using System;
using System.Runtime.Serialization;
using SelteRia.DBData.Primary.Model;
using Newtonsoft.Json;

namespace SelteRia.Model.Daily
{
    [DataContract]
    public class TeacherUncounted
    {
        private DO_TeacherUncounted teacherUncounted;

        [DataMember][JsonProperty("Id")]
        public int ID { get; set; }
        [DataMember]
        public int CalendarID { get; set; }
        [DataMember]
        public DateTime Date { get; set; }
        [DataMember]
        public int TeacherID { get; set; }
        [DataMember]
        public decimal Uncounted { get; set; }

        /// <summary>
        /// Nullable, so a record can lack a cycle limit, and null is distinct from zero.
        /// </summary>
        [DataMember]
        public decimal? CycleLimit { get; set; }

        [DataMember]
        public DateTime CreatedOn { get; set; }
        [DataMember]
        public int CreatedBy { get; set; }
        [DataMember]
        public DateTime EditedOn { get; set; }
        [DataMember]
        public int EditedBy { get; set; }

        public TeacherUncounted() { }

        public TeacherUncounted(DO_TeacherUncounted teacherUncounted):this()
        {
            this.ID = teacherUncounted.Id;
            this.CalendarID = teacherUncounted.CalendarID;
            // Date is copied without SpecifyKind, so its Kind stays as read from the record while
            // the audit times below become UTC.
            this.Date = teacherUncounted.Date;
            this.TeacherID = teacherUncounted.TeacherID;
            this.Uncounted = teacherUncounted.Uncounted;
            this.CycleLimit = teacherUncounted.CycleLimit;
            // SpecifyKind only relabels the value as UTC and does not shift the clock time.
            this.CreatedOn = DateTime.SpecifyKind(teacherUncounted.CreatedOn, DateTimeKind.Utc);
            this.CreatedBy = teacherUncounted.CreatedBy;
            this.EditedOn = DateTime.SpecifyKind(teacherUncounted.EditedOn, DateTimeKind.Utc);
            this.EditedBy = teacherUncounted.EditedBy;
            this.teacherUncounted = teacherUncounted;
        }
    }
}
