/*
 * Serializable set of switches for an import into a staffing file. They choose which base data and
 * which kinds of groups to bring in, whether existing groups are overwritten, and whether subjects
 * are matched by code or by name.
 */
using Newtonsoft.Json;
using System.Runtime.Serialization;

namespace SelteRia.Model.Staffing
{
    [DataContract]
    public class ST_ImportOptions
    {
        /// <summary>
        /// Newtonsoft JSON writes these values by name, so they appear as "Code" or "Name" instead
        /// of 0 or 1.
        /// </summary>
        [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        public enum SubjectMatchType
        {
            Code,
            Name,
        }

        /// <summary>
        /// Held as a long, whereas ST_File.ID is an int.
        /// </summary>
        [DataMember]
        public long FileId { get; set; }

        [DataMember]
        public SubjectMatchType MatchSubjectOn { get; set; }

        [DataMember]
        public bool ImportBaseData { get; set; }

        [DataMember]
        public bool ImportConcurrentGroups { get; set; }

        [DataMember]
        public bool OverwriteExistingGroups { get; set; }

        [DataMember]
        public bool PreserveIntegrity { get; set; }

        [DataMember]
        public bool ImportAllocations { get; set; }

        [DataMember]
        public bool ImportBaseYearLevels { get; set; }

        [DataMember]
        public bool ImportBaseFaculties { get; set; }

        [DataMember]
        public bool ImportBaseTeachers { get; set; }

        [DataMember]
        public bool ImportBaseSubjects { get; set; }

        [DataMember]
        public bool ImportBaseUnscheduledDuties { get; set; }

        [DataMember]
        public bool AllClassConstraints { get; set; }

        [DataMember]
        public bool ImportCCGs { get; set; }

        [DataMember]
        public bool ImportSTCGs { get; set; }

        [DataMember]
        public bool ImportBCGs { get; set; }

        [DataMember]
        public bool ImportSCGs { get; set; }

        [DataMember]
        public bool ImportSemesterisation { get; set; }
    }
}
