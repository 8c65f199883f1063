/*
 * Serializable count of preferences for a subject and group pair, where either ID may be null. It
 * is filled either by setters or by copying the three values from a WP_GetSubjectsResult row.
 */
using System.Runtime.Serialization;
using SelteRia.DBData.Primary.SPModels;

namespace SelteRia.Model.WebPreferences
{
    [DataContract]
    public class WP_SubjectPreferences
    {
        [DataMember]
        public long? WP_SubjectID { get; set; }
        [DataMember]
        public long? WP_GroupID { get; set; }
        [DataMember]
        public int Count { get; set; }

        public WP_SubjectPreferences()
        {

        }

        /// <summary>
        /// Copies the row's subject ID, group ID and count as they are, and the row must be
        /// non-null.
        /// </summary>
        public WP_SubjectPreferences(WP_GetSubjectsResult subject)
        {
            this.WP_SubjectID = subject.WP_SubjectID;
            this.WP_GroupID = subject.WP_GroupID;
            this.Count = subject.Count;
        }
    }
}
