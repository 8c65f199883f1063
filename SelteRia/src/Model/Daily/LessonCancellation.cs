/*
 * Wraps one stored lesson-cancellation record in a data-contract model. The constructor that takes
 * a record copies its fields in and keeps the record. The LessonCancellationData getter writes
 * current values back into that record and returns it, and RefreshIDs copies the record's Id into
 * ID. Unlike the availability and load models, Date is cut to the day on the way out rather than
 * on the way in, and every property has a public setter.
 */
using Newtonsoft.Json;
using System.Runtime.Serialization;
using SelteRia.DBData.Primary.Model;

namespace SelteRia.Model.Daily
{
    [DataContract]
    public class LessonCancellation
    {
        /// <summary>
        /// Null until the constructor that takes a record, or the first read of
        /// LessonCancellationData, sets it.
        /// </summary>
        private DO_LessonCancellation lessonCancellation;

        /// <summary>
        /// Reuses and overwrites the held record on every read, so callers share one instance.
        /// </summary>
        internal DO_LessonCancellation LessonCancellationData
        {
            get
            {
                if (lessonCancellation == null)
                    lessonCancellation = new DO_LessonCancellation();

                lessonCancellation.Id = ID;
                lessonCancellation.CalendarID = CalendarID;
                lessonCancellation.CalendarActivityTimeframeID = CalendarActivityTimeframeID;
                // Drops any time part: a Date holding 09:15 is written as midnight of the same
                // day.
                lessonCancellation.Date = Date.Date;
                lessonCancellation.TimeframeOrderNo = TimeframeOrderNo;
                lessonCancellation.GroupRowID = GroupRowID;
                lessonCancellation.CancellationReasonID = CancellationReasonID;
                lessonCancellation.CreatedOn = CreatedOn;
                lessonCancellation.CreatedBy = CreatedBy;
                lessonCancellation.EditedOn = EditedOn;
                lessonCancellation.EditedBy = EditedBy;
                lessonCancellation.RecycledOn = RecycledOn;
                lessonCancellation.RecycledBy = RecycledBy;

                return lessonCancellation;
            }
        }

        /// <summary>
        /// Internal, so callers outside the assembly cannot test for a held record.
        /// </summary>
        internal bool HasData { get { return lessonCancellation != null; } }

        [DataMember]
        [JsonProperty("Id")]
        public int ID { get; set; }
        [DataMember]
        public int CalendarID { get; set; }
        [DataMember]
        public int? CalendarActivityTimeframeID { get; set; }
        [DataMember]
        public DateTime Date { get; set; }
        [DataMember]
        public int TimeframeOrderNo { get; set; }
        [DataMember]
        public string GroupRowID { get; set; }
        [DataMember]
        public int CancellationReasonID { get; set; }
        [DataMember]
        public int Order { get; set; }
        /// <summary>
        /// Order and MRCGID are serialized but are neither read from nor written to the record.
        /// </summary>
        [DataMember]
        public int MRCGID { get; set; }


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

        public LessonCancellation()
        {
        }

        public LessonCancellation(DO_LessonCancellation lessonCancellation)
            : this()
        {
            ID = lessonCancellation.Id;
            CalendarID = lessonCancellation.CalendarID;
            CalendarActivityTimeframeID = lessonCancellation.CalendarActivityTimeframeID;
            // Copied with its time part intact; truncation happens only when writing back.
            Date = lessonCancellation.Date;
            TimeframeOrderNo = lessonCancellation.TimeframeOrderNo;
            GroupRowID = lessonCancellation.GroupRowID;
            CancellationReasonID = lessonCancellation.CancellationReasonID;
            CreatedOn = DateTime.SpecifyKind(lessonCancellation.CreatedOn, DateTimeKind.Utc);
            CreatedBy = lessonCancellation.CreatedBy;
            EditedOn = DateTime.SpecifyKind(lessonCancellation.EditedOn, DateTimeKind.Utc);
            EditedBy = lessonCancellation.EditedBy;
            // Null stays null. Otherwise the value is relabeled as UTC without being shifted.
            RecycledOn = lessonCancellation.RecycledOn != null ? DateTime.SpecifyKind(lessonCancellation.RecycledOn.Value, DateTimeKind.Utc) : null;
            RecycledBy = lessonCancellation.RecycledBy;

            this.lessonCancellation = lessonCancellation;
        }
        /// <summary>
        /// Throws if no record is held yet, for example right after the parameterless constructor.
        /// </summary>
        internal void RefreshIDs()
        {
            ID = lessonCancellation.Id;
        }
    }
}
