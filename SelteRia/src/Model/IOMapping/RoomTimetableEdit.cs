/*
 * Pairs a course, class group, period and room by Guid, with no behaviour.
 */
using System;

namespace SelteRia.Model.IOMapping
{
    public class RoomTimetableEdit
    {
        public Guid CourseID { get; set; }
        public Guid ClassGroupID { get; set; }
        public Guid PeriodID { get; set; }
        public Guid RoomID { get; set; }
    }
}
