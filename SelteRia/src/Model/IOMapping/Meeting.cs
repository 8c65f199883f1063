/*
 * Holds a meeting's id, number, code, name and load, together with its teachers and the periods it
 * cannot use.
 */
using System;
using System.Collections.Generic;

namespace SelteRia.Model.IOMapping
{
    public class Meeting
    {
        public Guid MyGuid { get; set; }
        public int No { get; set; }
        public string Code { get; set; }
        public string Name { get; set; }
        public int Load { get; set; }
        public IEnumerable<MeetingTeacher> MeetingTeachers { get; set; }
        public IEnumerable<MeetingUnavailable> MeetingPeriodsUnavailable { get; set; }
    }
}
