/*
 * Records a meeting placed in a period, adding its own key, the meeting's number and code, and the
 * day and period numbers.
 */
using System;

namespace SelteRia.Model.IOMapping
{
    public class MeetingAllocationArchive
    {
        public Guid Key { get; set; }
        public Guid MeetingID { get; set; }
        public Guid PeriodID { get; set; }
        public int MeetingNo { get; set; }
        public string  MeetingCode { get; set; }
        public int DayNo { get; set; }
        public int PeriodNo { get; set; }
        public bool Manual { get; set; }
    }
}
