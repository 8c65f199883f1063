/*
 * Holds two serializable flags, IncludeTeachers and IncludeStudents, both set to false by the
 * constructor.
 */
using System.Runtime.Serialization;

namespace SelteRia.SortingAndFiltering
{
    [DataContract]
    public class UserIncludeSet
    {
        [DataMember]
        public bool IncludeTeachers { get; set; }

        [DataMember]
        public bool IncludeStudents { get; set; }

        public UserIncludeSet()
        {
            this.IncludeTeachers = false; ;
            this.IncludeStudents = false;
        }
    }
}
