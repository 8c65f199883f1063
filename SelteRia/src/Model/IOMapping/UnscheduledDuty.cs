/*
 * Holds one duty entry as plain properties: number, code, name and integer load. It is tied to a
 * teacher by both ID and code.
 */
namespace SelteRia.Model.IOMapping
{
    public class UnscheduledDuty
    {
        public Guid MyGuid { get; set; }
        public Guid TeacherID { get; set; }
        public int No { get; set; }
        public string Code { get; set; }
        public string Name { get; set; }
        public int Load { get; set; }
        public string TeacherCode { get; set; }
    }
}
