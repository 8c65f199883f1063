/*
 * Groups student records with subject records so both travel as one object.
 */
using System.Collections.Generic;

namespace SelteRia.Model.StudentOptions
{
    public class FileBundle
    {
        public IEnumerable<SO_Student> Students { get; set; }
        public IEnumerable<SO_Subject> Subjects { get; set; }
    }
}
