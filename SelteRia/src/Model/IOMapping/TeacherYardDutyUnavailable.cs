/*
 * Flags a teacher as unavailable or not for one session, both by ID.
 */
namespace SelteRia.Model.IOMapping
{
    public class TeacherYardDutyUnavailable
    {
        public Guid YardDutySessionID { get; set; }
        public Guid TeacherID { get; set; }
        public bool Unavailable { get; set; }

        
    }
}
