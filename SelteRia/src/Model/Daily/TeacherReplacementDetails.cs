/*
 * Groups the replacement rows for one teacher: an ID, a code and names, two order numbers, and a
 * Replacements sequence of TeacherReplacementItem rows. It holds no logic, and every member stays
 * at its default until a caller sets it.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace SelteRia.Model.Daily
{
    [DataContract]
    public class TeacherReplacementDetails
    {
        [DataMember]
        public int TeacherID { get; set; }

        [DataMember]
        public string Code { get; set; }

        [DataMember]
        public string FirstName { get; set; }

        [DataMember]
        public string MiddleName { get; set; }

        [DataMember]
        public string LastName { get; set; }
        [DataMember]
        public int TeacherOrder { get; set; }
        [DataMember]
        public int TimeframeOrderNo { get; set; }
        [DataMember]
        public IEnumerable<TeacherReplacementItem> Replacements { get; set; }
    }
}
