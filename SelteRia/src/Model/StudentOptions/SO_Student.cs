/*
 * Extends Student with a file ID, preferences and do-not-assign rows. The new Order hides
 * Student.Order, so references typed as Student still read the base value.
 */
using System.Collections.Generic;

namespace SelteRia.Model.StudentOptions
{
    public class SO_Student : Student
    {
        public int FileID { get; set; }
        public long StudentID { get; set; }
        public new int Order { get; set; }
        public IEnumerable<SO_Preference> Preferences { get; set; }
        public IEnumerable<SO_DoNotAssign> DoNotAssigns { get; set; }
    }
}
