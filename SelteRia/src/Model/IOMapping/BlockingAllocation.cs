/*
 * Pairs an allocation ID with a class group ID and period ID, plus a Manual flag.
 */
using System;

namespace SelteRia.Model.IOMapping
{
    public class BlockingAllocation : IAllocation
    {
        public Guid AllocationID { get; set; }
        public Guid ClassGroupID { get; set; }
        public Guid PeriodID { get; set; }
        public bool Manual { get; set; }
    }
}
