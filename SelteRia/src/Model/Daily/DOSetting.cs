/*
 * Maps a stored DO_DOSetting row to and from a serializable model. The constructor that takes an
 * entity copies its columns and flattens the optional Calendar's dates, weekday flags and day
 * ordering into plain properties with defaults. It also keeps the entity. DOSettingData later
 * writes the model's editable fields back onto that same entity, creating a new one if none is
 * held. RefreshIDs pulls the entity's Id back into ID.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using SelteRia.DBData.Primary.Model;

namespace SelteRia.Model.Daily
{
    [DataContract]
    public class DOSetting
    {
        DO_DOSetting dOSetting;
        /// <summary>
        /// Each read overwrites the held entity's own columns from the current property values and
        /// returns the same instance, so later reads pick up later edits. Calendar-derived
        /// properties such as StartDate, the Use flags, Continuous and StartDayOrder are never
        /// written back.
        /// </summary>
        internal DO_DOSetting DOSettingData
        {
            get
            {
                if (dOSetting == null)
                {
                    dOSetting = new DO_DOSetting();
                }
                dOSetting.Id = ID;
                dOSetting.SchoolID = SchoolID;
                // Once the entity holds a calendar, 0 is written as 0 rather than null. For
                // example, an entity with CalendarID 5 and a model set to 0 stores 0, while an
                // entity holding null stores null.
                dOSetting.CalendarID = CalendarID == 0 && !dOSetting.CalendarID.HasValue ? null : CalendarID;
                dOSetting.DateFormat = DateFormat;
                dOSetting.EmergencyTeacherSpareField1 = EmergencyTeacherSpareField1;
                dOSetting.EmergencyTeacherSpareField2 = EmergencyTeacherSpareField2;
                dOSetting.EmergencyTeacherSpareField3 = EmergencyTeacherSpareField3;
                dOSetting.EmergencyTeacherTitle = EmergencyTeacherTitle;
                dOSetting.CreatedOn = CreatedOn;
                dOSetting.CreatedBy = CreatedBy;
                dOSetting.EditedOn = EditedOn;
                dOSetting.EditedBy = EditedBy;
                dOSetting.RecycledOn = RecycledOn;
                dOSetting.RecycledBy = RecycledBy;
                return dOSetting;
            }
        }
        /// <summary>
        /// False after the parameterless constructor until DOSettingData is first read, and true
        /// whenever an entity was passed to the constructor.
        /// </summary>
        public bool HasData => dOSetting != null;
        [DataMember]
        [JsonProperty("Id")]
        public int ID { get; set; }
		[DataMember]
		public int SchoolID { get; set; }
        [DataMember]
        public int CalendarID { get; set; }
        [DataMember]
        public int? CampusID { get; set; }
        [DataMember]
        public int? TermDatesID { get; set; }
        [DataMember]
        public DateTime StartDate { get; set; }
        [DataMember]
        public DateTime EndDate { get; set; }
        [DataMember]
        public string DateFormat { get; set; }
        [DataMember]
        public bool UseMonday { get; set; }
        [DataMember]
        public bool UseTuesday { get; set; }
        [DataMember]
        public bool UseWednesday { get; set; }
        [DataMember]
        public bool UseThursday { get; set; }
        [DataMember]
        public bool UseFriday { get; set; }
        [DataMember]
        public bool UseSaturday { get; set; }
        [DataMember]
        public bool UseSunday { get; set; }
        [DataMember]
        public string EmergencyTeacherSpareField1 { get; set; }
        [DataMember]
        public string EmergencyTeacherSpareField2 { get; set; }
        [DataMember]
        public string EmergencyTeacherSpareField3 { get; set; }
        [DataMember]
        public string EmergencyTeacherTitle { get; set; }
        [DataMember]
        public int StartDayOrder { get; set; }
        [DataMember]
        public bool Continuous { get; set; }
        /// <summary>
        /// Audit fields can be set only within the assembly or by subclasses, and the entity-taking
        /// constructor fills them from the entity.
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
        public DOSetting() { }
        public DOSetting(DO_DOSetting dOSetting) : this()
        {
			ID = dOSetting.Id;
			SchoolID = dOSetting.SchoolID;
			// A null CalendarID becomes 0, and the getter writes null back while it is still 0.
			CalendarID = dOSetting.CalendarID.GetValueOrDefault();
			CampusID = dOSetting.Calendar?.CampusID;
			TermDatesID = dOSetting.Calendar?.TermDatesID;
            DateFormat = dOSetting.DateFormat;
			// Without a calendar, both dates are DateTime.MinValue. SpecifyKind only relabels the
			// kind as UTC and does not convert the time.
			StartDate = DateTime.SpecifyKind(dOSetting.Calendar?.StartDate ?? DateTime.MinValue, DateTimeKind.Utc);
			EndDate = DateTime.SpecifyKind(dOSetting.Calendar?.EndDate ?? DateTime.MinValue, DateTimeKind.Utc);
            // A missing calendar leaves every weekday flag and Continuous false and StartDayOrder
            // at 0.
            UseMonday = dOSetting.Calendar?.UseMonday ?? false;
			UseTuesday = dOSetting.Calendar?.UseTuesday ?? false;
			UseWednesday = dOSetting.Calendar?.UseWednesday ?? false;
			UseThursday = dOSetting.Calendar?.UseThursday ?? false;
			UseFriday = dOSetting.Calendar?.UseFriday ?? false;
			UseSaturday = dOSetting.Calendar?.UseSaturday ?? false;
			UseSunday = dOSetting.Calendar?.UseSunday ?? false;
            Continuous = dOSetting.Calendar?.Continuous ?? false;
            StartDayOrder = dOSetting.Calendar?.FirstTimetableDayOrderNo ?? 0;
			EmergencyTeacherSpareField1 = dOSetting.EmergencyTeacherSpareField1;
            EmergencyTeacherSpareField2 = dOSetting.EmergencyTeacherSpareField2;
            EmergencyTeacherSpareField3 = dOSetting.EmergencyTeacherSpareField3;
            EmergencyTeacherTitle = dOSetting.EmergencyTeacherTitle;
            CreatedOn = DateTime.SpecifyKind(dOSetting.CreatedOn, DateTimeKind.Utc);
            CreatedBy = dOSetting.CreatedBy;
            EditedOn = DateTime.SpecifyKind(dOSetting.EditedOn, DateTimeKind.Utc);
            EditedBy = dOSetting.EditedBy;
            RecycledOn = dOSetting.RecycledOn.HasValue ? DateTime.SpecifyKind(dOSetting.RecycledOn.Value, DateTimeKind.Utc) : null;
            RecycledBy = dOSetting.RecycledBy;
            // The entity is kept so that DOSettingData updates it in place and RefreshIDs can read
            // from it.
            this.dOSetting = dOSetting;
        }
        /// <summary>
        /// Copies the held entity's Id into ID. It needs an entity from the wrapping constructor or
        /// an earlier DOSettingData read, because dOSetting is null otherwise.
        /// </summary>
        internal void RefreshIDs()
        {
            ID = dOSetting.Id;
        }
    }
}
