/*
 * Marks one teacher as available or not for one period, both by ID, with a free-text reason. It
 * has no logic.
 */
using SelteRia.DBData.Primary.Model;
using SelteRia.Model.Daily;

namespace SelteRia.Model.IOMapping
{
    public class TeacherUnavailable
    {
        public Guid TeacherID { get; set; }
        public Guid PeriodID { get; set; }
        public string Reason { get; set; }
        public bool Unavailable { get; set; }
        

    }
}
