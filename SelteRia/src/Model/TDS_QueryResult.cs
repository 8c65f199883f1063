/*
 * A plain result holder that pairs an integer value with an owner and a school ID.
 */
namespace SelteRia.Model
{
    public class TDS_QueryResult
    {
        public int Value { get; set; }
        public string Owner { get; set; }
        public int SchoolID { get; set; }
    }
}
