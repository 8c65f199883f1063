/*
 * Links one teacher ID to one area ID, with no flag or reason.
 */
namespace SelteRia.Model.IOMapping
{
    public class YardDutyAreaUnavailable
    {
        public Guid YardDutyAreaID { get; set; }
        public Guid TeacherID { get; set; }
    }
}
