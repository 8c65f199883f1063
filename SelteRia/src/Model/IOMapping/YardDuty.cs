/*
 * Holds one duty assignment as plain properties: the area and session each by ID and number, the
 * teacher by ID and code, and the day and period numbers. Load is a decimal here, unlike the int
 * Load on Timetable and UnscheduledDuty.
 */
using SelteRia.Model.Daily;

namespace SelteRia.Model.IOMapping
{
    public class YardDuty
    {
        public Guid MyGuid { get; set; }
        public Guid YardDutyAreaID { get; set; }
        public int AreaNo { get; set; }
        public Guid YardDutySessionID { get; set; }
        public int SessionNo { get; set; }
        public string SessionName { get; set; }
        public Guid TeacherID { get; set; }
        public string TeacherCode { get; set; }
        public int DayNo { get; set; }
        public int PeriodNo { get; set; }
        public bool Precedes { get; set; }
        public decimal Load { get; set; }   
    }

   
}
