/*
 * Plain record tying a student code to an option code and class code at a sub-grid, line,
 * preference and lesson position.
 */
using System;

namespace SelteRia.Model.IOMapping
{
    public class RestrictedSubject
    {
        public Guid MyGuid { get; set; }
        public string StudentCode { get; set; }
        public string OptionCode { get; set; }
        public int SubGridNo { get; set; }
        public int LineNo { get; set; }
        public int PreferenceNo { get; set; }
        public int LessonNo { get; set; }
        public string ClassCode { get; set; }       
    }
}
