/*
 * Marks a period as unavailable to a meeting and gives the reason as text.
 */
using System;

namespace SelteRia.Model.IOMapping
{
    public class MeetingUnavailable
    {
        public Guid MeetingID { get; set; }
        public Guid PeriodID { get; set; }
        public string Reason { get; set; }
    }
}
