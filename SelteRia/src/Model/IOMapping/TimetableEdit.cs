/*
 * Describes one timetable change by class group and period ID, with day and period numbers and
 * roll class details. Type and ItemCode are plain strings, so nothing here checks what kind of
 * item is meant.
 */
using SelteRia.Model.Daily;

namespace SelteRia.Model.IOMapping
{
    public class TimetableEdit
    {
        public Guid MyGuid { get; set; }
        public Guid ClassGroupID { get; set; }
        public Guid PeriodID { get; set; }
        public string Type { get; set; }
        public int Row { get; set; }
        public string ItemCode { get; set; }
        public string RollClassCode { get; set; }
        public string RollClassBlock { get; set; }
        public int DayNo { get; set; }
        public int PeriodNo { get; set; }
    }
}
