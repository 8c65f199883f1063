/*
 * Pairs the per-teacher replacement rows with a sequence of ReplacementTeacherDetails in one
 * serializable package. Both sequences are null until set.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace SelteRia.Model.Daily
{
    [DataContract]
    public class TeacherReplacementsPackage
    {
        [DataMember]
        public IEnumerable<TeacherReplacementDetails> Replacements { get; set; }
        [DataMember]
        public IEnumerable<ReplacementTeacherDetails> Availables { get; set; }
    }
}
