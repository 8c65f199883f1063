/*
 * Pairs a faculty code with an optional group. Group is nullable, while Code is expected to be
 * set.
 */
using System.Runtime.Serialization;

namespace SelteRia.Model.Daily
{
    [DataContract]
    public class ReplacementTeacherDetailsFaculty
    {
        [DataMember]
        public string Code { get; set; } = null!;

        [DataMember]
        public string? Group { get; set; }
    }
}
