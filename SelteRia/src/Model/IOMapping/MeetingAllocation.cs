/*
 * Places a meeting in a period and flags whether this was done by hand.
 */
using System;

namespace SelteRia.Model.IOMapping
{
    public class MeetingAllocation
    {
        public Guid MeetingID { get; set; }
        public Guid PeriodID { get; set; }
        public bool Manual { get; set; }
    }
}
