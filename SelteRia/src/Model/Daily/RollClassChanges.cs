/*
 * Summarises one roll class with counts of room replacements, teacher replacements and students
 * moved in and out. Unlike the surrounding types, it carries no DataContract attributes.
 */
namespace SelteRia.Model.Daily
{
    public class RollClassChanges
    {
        public int RollClassID { get; set; }

        public string Code { get; set; } = null!;

        public string Name { get; set; } = null!;

        public int TotalRoomReplacements { get; set; }

        public int TotalStudentsMovedIn { get; set; }

        public int TotalStudentsMovedOut { get; set; }

        public int TotalTeacherReplacements { get; set; }
    }
}
