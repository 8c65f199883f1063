/*
 * Plain record of a student's preference for an option, carrying both GUID identifiers and codes.
 * It is placed by sub-grid, line, preference and lesson numbers.
 */
using System;

namespace SelteRia.Model.IOMapping
{
    public class Preference
    {
        public Guid MyGuid { get; set; }
        public Guid StudentID { get; set; }
        public Guid OptionID { get; set; }
        /// <summary>
        /// Nullable, so a preference can exist without a class.
        /// </summary>
        public Guid? ClassID { get; set; }
        public string StudentCode { get; set; }
        public string OptionCode { get; set; }
        public int SubGridNo { get; set; }
        public int LineNo { get; set; }
        public int PreferenceNo { get; set; }
        public int LessonNo { get; set; }
        public string RollClassCode { get; set; }
        public string LessonRollClassCode { get; set; }
        public string ClassCode { get; set; }
        public string LessonType { get; set; }
        public string LessonPriority { get; set; }
    }
}
