/*
 * Holds a school year label with its start and end dates, and no logic.
 */
namespace SelteRia.Model.IOMapping
{
    public class TimetableInformation
    {
        public string SchoolYear { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        
    }
}
