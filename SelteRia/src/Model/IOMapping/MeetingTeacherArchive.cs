/*
 * Extends a meeting and teacher pair with its own key, the meeting's number, code and name, the
 * teacher's code and a load.
 */
using System;

namespace SelteRia.Model.IOMapping
{
    public class MeetingTeacherArchive
    {
        public Guid Key { get; set; }
        public Guid MeetingID { get; set; }
        public Guid TeacherID { get; set; }
        public int MeetingNo { get; set; }
        public string MeetingCode { get; set; }
        public string MeetingName { get; set; }
        public string TeacherCode { get; set; }
        public int Load { get; set; }
    }
}
