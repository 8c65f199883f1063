/*
 * Mutable IAllocation record linking a class group and a period by Guid, with roll class code and
 * block, day and period numbers, and a Manual flag.
 */
using System;

namespace SelteRia.Model.IOMapping
{
    public class Allocation : IAllocation
    {
        #region IAllocation implementation
        public Guid AllocationID { get; set; }
        public Guid ClassGroupID { get; set; }
        public Guid PeriodID { get; set; }
        public string RollClassCode { get; set; }
        public string RollClassBlock { get; set; }
        public int DayNo { get; set; }
        public int PeriodNo { get; set; }
        public bool Manual { get; set; }
        #endregion IAllocation implementation

        /// <summary>
        /// Every property keeps its default: empty Guids, null strings, zeros and false.
        /// </summary>
        public Allocation()
        {
        }
    }
}
