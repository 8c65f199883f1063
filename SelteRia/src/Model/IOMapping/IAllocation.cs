/*
 * Internal contract for allocation records identified by Guid IDs, with a Manual flag.
 */
using System;

namespace SelteRia.Model.IOMapping
{
    internal interface IAllocation
    {
        Guid AllocationID { get; set; }
        Guid ClassGroupID { get; set; }
        Guid PeriodID { get; set; }
        bool Manual { get; set; }
    }
}
