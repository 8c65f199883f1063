/*
 * Links a room to a period by Guid, with a free-text reason.
 */
using System;

namespace SelteRia.Model.IOMapping
{
    public class RoomUnavailable
    {
        public Guid RoomID { get; set; }
        public Guid PeriodID { get; set; }
        public string Reason { get; set; }
    }
}
