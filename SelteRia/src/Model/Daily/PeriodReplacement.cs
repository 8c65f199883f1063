/*
 * Describes one replacement entry for a period on a calendar date and timetable day. It names the
 * replacement and reference teachers, the load, count and in-lieu figures, and audit stamps. It
 * carries no logic. Outside the assembly, ID and the created and edited stamps can be set only by
 * subclasses. The recycle stamps can be set only inside the assembly.
 */
using System;
using System.Runtime.Serialization;

namespace SelteRia.Model.Daily
{

    [DataContract]
    public class PeriodReplacement
    {
        [DataMember]
        public int ID { get; protected internal set; }
        [DataMember]
        public int CalendarID { get; set; }
        [DataMember]
        public DateTime Date { get; set; }
        [DataMember]
        public string TimetableDayCode { get; set; } = null!;

        [DataMember]
        public string? PeriodCode { get; set; }
        [DataMember]
        public string? RollClassCode { get; set; }
        [DataMember]
        public string? Block { get; set; }
        [DataMember]
        public int Row { get; set; }

        [DataMember]
        public string? ReplacementTeacherCode { get; set; }
        [DataMember]
        public string? ReferenceTeacherCode { get; set; }

        /// <summary>
        /// Load and Index are double, not decimal, so arithmetic on them is binary floating point.
        /// </summary>
        [DataMember]
        public double Load { get; set; }
        [DataMember]
        public int Count { get; set; }
        [DataMember]
        public int InLieu { get; set; }

        [DataMember]
        public string? Notes { get; set; }
        [DataMember]
        public double Index { get; set; }
        [DataMember]
        public bool NotRequired { get; set; }

        [DataMember]
        public string? ActivityCode { get; set; }

        [DataMember]
        public int Order { get; set; }

        [DataMember]
        public DateTime CreatedOn { get; protected internal set; }
        [DataMember]
        public int CreatedBy { get; protected internal set; }
        [DataMember]
        public DateTime EditedOn { get; protected internal set; }
        [DataMember]
        public int EditedBy { get; protected internal set; }
        [DataMember]
        public int? RecycledBy { get; internal set; }
        [DataMember]
        public DateTime? RecycledOn { get; internal set; }
    }
}
