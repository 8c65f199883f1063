/*
 * Gathers what is shown about one candidate replacement teacher: identity and names, a decimal
 * priority, two ordering values, an emergency flag, faculty memberships, per-timeframe details and
 * a statistics block. It carries no logic. Faculties, TimeframeDetails and Statistics start as
 * null until assigned.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace SelteRia.Model.Daily
{
    [DataContract]
    public class ReplacementTeacherDetails
    {
        [DataMember]
        public int TeacherID { get; set; }

        [DataMember]
        public string Code { get; set; } = null!;

        [DataMember]
        public string FirstName { get; set; } = null!;

        [DataMember]
        public string MiddleName { get; set; } = null!;

        [DataMember]
        public string LastName { get; set; } = null!;

        [DataMember]
        public decimal Priority { get; set; }

        [DataMember]
        public int Order { get; set; }

        [DataMember]
        public bool IsEmergency { get; set; }

        [DataMember]
        public int CourseOrder { get; set; }

        /// <summary>
        /// Both collections are IEnumerable, so a lazily built sequence assigned here runs again on
        /// every enumeration, including the one done by a serialiser.
        /// </summary>
        [DataMember]
        public IEnumerable<ReplacementTeacherDetailsFaculty> Faculties { get; set; } = null!;

        [DataMember]
        public IEnumerable<TeacherTimeframeDetailItem> TimeframeDetails { get; set; } = null!;

        [DataMember]
        public ReplacementTeacherStats Statistics { get; set; } = null!;
    }
}
