/*
 * Holds per-class totals of room replacements, teacher replacements and students moved in and out,
 * together with the class id, code and name.
 */
namespace SelteRia.Model.Daily
{
    public class ClassChanges
    {
        public int ClassID { get; set; }
        public string Code { get; set; }
        public string Name { get; set; }
        public int TotalRoomReplacements { get; set; }
        public int TotalStudentsMovedIn { get; set; }
        public int TotalStudentsMovedOut { get; set; }
        public int TotalTeacherReplacements { get; set; }
    }
}
