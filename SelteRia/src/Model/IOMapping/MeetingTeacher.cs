/*
 * Pairs a meeting id with a teacher id and carries no other data.
 */
using System;

namespace SelteRia.Model.IOMapping
{
    public class MeetingTeacher
    {
        public Guid MeetingID { get; set; }
        public Guid TeacherID { get; set; }
    }
}
