/*
 * Holds an area's code, name and integer site number under a GUID key.
 */
namespace SelteRia.Model.IOMapping
{
    public class YardDutyArea
    {
        public Guid MyGuid { get; set; }
        public string Code { get; set; }
        public string Name { get; set; }
        public int Site { get; set; }
    }
}
