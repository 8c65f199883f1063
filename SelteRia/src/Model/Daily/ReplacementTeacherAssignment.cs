/*
 * Links a replacement, by its ID, to the code of the teacher assigned to it, with an
 * AllInComposite flag carried alongside.
 */
using System.Runtime.Serialization;

namespace SelteRia.Model.Daily
{
    [DataContract]
    public class ReplacementTeacherAssignment
    {
        [DataMember]
        public int ReplacementID { get; set; }

        [DataMember]
        public string TeacherCode { get; set; } = null!;

        [DataMember]
        public bool AllInComposite { get; set; } 
    }
}
