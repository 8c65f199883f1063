/*
 * Wraps a DO_TeacherReplacement database record as a serializable daily model and copies fields in
 * both directions. The DO constructor copies the record's values in, marks the audit timestamps as
 * UTC and keeps the record itself. TeacherReplacementData later writes this object's current
 * values back onto that same cached record, creating an empty one on first use if none was kept.
 * RefreshIDs then reads the record's Id back into ID. Both constructors start Duplicates as an
 * empty list.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using SelteRia.DBData.Primary.Model;

namespace SelteRia.Model.Daily
{
    [DataContract]
    public class TeacherReplacement
    {
        /// <summary>
        /// Cached record shared by the DO constructor, TeacherReplacementData and RefreshIDs. It
        /// stays null for an object built with the parameterless constructor until
        /// TeacherReplacementData is first read.
        /// </summary>
        private DO_TeacherReplacement teacherReplacement;

        internal DO_TeacherReplacement TeacherReplacementData
        {
            // Returns the same cached instance on every call, so changes a caller makes to it are
            // kept. Each read, however, overwrites the copied fields again from this object's
            // current property values.
            get
            {
                if (teacherReplacement == null)
                {
                    teacherReplacement = new DO_TeacherReplacement();
                }
                teacherReplacement.Id = this.ID;
                teacherReplacement.TeacherAbsenceID = this.TeacherAbsenceID;
                teacherReplacement.DuplicateTeacherReplacementID = this.DuplicateTeacherReplacementID;
                teacherReplacement.GroupRowID = this.GroupRowID;
                teacherReplacement.YardDutyAreaCode = this.YardDutyAreaCode;
                teacherReplacement.ReplacementTeacherCode = this.ReplacementTeacherCode;
                teacherReplacement.NotRequired = this.NotRequired;
                teacherReplacement.Count = this.Count;
                teacherReplacement.CountEdit = this.CountEdit;
                teacherReplacement.Editted = this.Editted;
                teacherReplacement.Uncount = this.Uncount;
                teacherReplacement.InitialLoad = this.Load;
                teacherReplacement.Load = this.Load;
                teacherReplacement.InLieu = this.InLieu; ;

                teacherReplacement.Notes = this.Notes;
                teacherReplacement.Obsolete = this.Obsolete;
                teacherReplacement.TimeframeIndexes = this.TimeframeIndexes;
                teacherReplacement.CreatedOn = this.CreatedOn;
                teacherReplacement.CreatedBy = this.CreatedBy;
                teacherReplacement.EditedOn = this.EditedOn;
                teacherReplacement.EditedBy = this.EditedBy;
                teacherReplacement.RecycledOn = this.RecycledOn;
                teacherReplacement.RecycledBy = this.RecycledBy;
                return teacherReplacement;
            }
        }

        internal bool HasData
        {
            // Reading TeacherReplacementData creates the record, so after that read this returns
            // true even for an object that never came from the database. Check it before reading
            // that property.
            get
            {
                return teacherReplacement != null;
            }
        }

        /// <summary>
        /// The JSON name is Id, while the data contract name stays ID.
        /// </summary>
        [DataMember][JsonProperty("Id")]
        public int ID { get; set; }

        /// <summary>
        /// Carries no DataMember, so contract-based serialization leaves it out, unlike the
        /// properties around it.
        /// </summary>
        public int CalendarID { get; set; }
        [DataMember]
        public DateTime Date { get; set; }
        [DataMember]
        public int TimeframeOrderNo { get; set; }
        [DataMember]
        public int TeacherAbsenceID { get; set; }
        [DataMember]
        public int CalendarActivityTeacherID { get; set; }

        [DataMember]
        public int? DuplicateTeacherReplacementID { get; set; }

        [DataMember]
        public string GroupRowID { get; set; }

        [DataMember]
        public string YardDutyAreaCode { get; set; }

        [DataMember]
        public string ReplacementTeacherCode { get; set; }

        [DataMember]
        public bool NotRequired { get; set; }

        [DataMember]
        public decimal Load { get; set; }
        [DataMember]
        public decimal InitialLoad { get; set; }
        [DataMember]
        public decimal Count { get; set; }

        [DataMember]
        public decimal? CountEdit { get; set; }

        [DataMember]
        public bool Editted { get; set; }
        [DataMember]
        public decimal Uncount { get; set; }

        [DataMember]
        public decimal InLieu { get; set; }

        [DataMember]
        public string Notes { get; set; }
        [DataMember]
        public bool Obsolete { get; set; }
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

        /// <summary>
        /// Child replacements, set to an empty list by the constructors. DataContractSerializer
        /// does not run constructors, so after such deserialization this is null if the payload
        /// omits it.
        /// </summary>
        [DataMember]
        public List<TeacherReplacement> Duplicates { get; set; }

        public TeacherReplacement()
        {
            this.Duplicates = new List<TeacherReplacement>();
        }

        public TeacherReplacement(DBData.Primary.Model.DO_TeacherReplacement teacherReplacement) : this()
        {
            this.ID = teacherReplacement.Id;
            this.TeacherAbsenceID = teacherReplacement.TeacherAbsenceID;
            this.DuplicateTeacherReplacementID = teacherReplacement.DuplicateTeacherReplacementID;
            this.GroupRowID = teacherReplacement.GroupRowID;
            this.YardDutyAreaCode = teacherReplacement.YardDutyAreaCode;
            this.ReplacementTeacherCode = teacherReplacement.ReplacementTeacherCode;
            this.NotRequired = teacherReplacement.NotRequired;
            this.Load = teacherReplacement.Load;
            this.InitialLoad = teacherReplacement.InitialLoad;
            this.InLieu = teacherReplacement.InLieu;
            this.Editted = teacherReplacement.Editted;
            this.Uncount = teacherReplacement.Uncount;
            this.Count = teacherReplacement.Count;
            this.CountEdit = teacherReplacement.CountEdit;
            this.Notes = teacherReplacement.Notes;
            this.Obsolete = teacherReplacement.Obsolete;
            this.TimeframeIndexes = teacherReplacement.TimeframeIndexes;
            // SpecifyKind only relabels the value as UTC without shifting the clock, so 09:00 read
            // from the record stays 09:00, now marked UTC.
            this.CreatedOn = DateTime.SpecifyKind(teacherReplacement.CreatedOn, DateTimeKind.Utc);
            this.CreatedBy = teacherReplacement.CreatedBy;
            this.EditedOn = DateTime.SpecifyKind(teacherReplacement.EditedOn, DateTimeKind.Utc);
            this.EditedBy = teacherReplacement.EditedBy;
            // A null RecycledOn stays null; only a present value is relabelled as UTC.
            this.RecycledOn = teacherReplacement.RecycledOn.HasValue ? DateTime.SpecifyKind(teacherReplacement.RecycledOn.Value, DateTimeKind.Utc) : null;
            this.RecycledBy = teacherReplacement.RecycledBy;
            // Kept so that TeacherReplacementData and RefreshIDs work on this same record and
            // HasData returns true.
            this.teacherReplacement = teacherReplacement;
        }

        internal void RefreshIDs()
        {
            // Reads the cached record directly, so it throws NullReferenceException if neither the
            // DO constructor nor TeacherReplacementData has run on this object.
            this.ID = teacherReplacement.Id;
        }
    }
}
