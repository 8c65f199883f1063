/*
 * Serializable statistics for one teacher identified by Code instead of a numeric ID. It carries
 * the in-lieu and used values, UsedUCy, and the short-named decimals shared with TeacherSummary,
 * but no priority, load or day slots. CL and OL are nullable, so an unset value serializes as
 * null.
 */
using System.Runtime.Serialization;

namespace SelteRia.Model.Daily
{
    [DataContract]
    public class TeacherStats
    {
        [DataMember]
        public string Code { get; set; }

        [DataMember]
        public decimal InLieu { get; set; }

        [DataMember]
        public decimal UsedInLieu { get; set; }

        [DataMember]
        public decimal UCy { get; set; }

        [DataMember]
        public decimal UsedUCy { get; set; }

        [DataMember]
        public decimal UR { get; set; }
        [DataMember]
        public decimal C { get; set; }
        [DataMember]
        public decimal U { get; set; }

        [DataMember]
        public decimal CU { get; set; }

        [DataMember]
        public decimal TC { get; set; }

        [DataMember]
        public decimal? CL { get; set; }

        [DataMember]
        public decimal? OL { get; set; }
    }
}
