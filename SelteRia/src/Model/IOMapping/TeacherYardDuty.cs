/*
 * Ties a teacher code to a duty code, an area code and name, a day and a session number. It has no
 * IDs and no logic.
 */
using SelteRia.Model.Daily;

namespace SelteRia.Model.IOMapping
{
    public class TeacherYardDuty
    {
        public string TeacherCode { get; set; }
        public string YardDutyCode { get; set; }
        public int SessionNo { get; set; }
        public bool Precedes { get; set; }
        public int DayNo { get; set; }
        public string AreaCode { get; set; }
        public string AreaName { get; set; }
    }
}
