/*
 * Carries one replacement record as plain properties with no logic: a date, day and period number,
 * absent and replacing teacher codes, room and class codes, counts and notes. Teachers, rooms and
 * classes are referenced by string code rather than by ID.
 */
using SelteRia.Model.Daily;

namespace SelteRia.Model.IOMapping
{
    public class TeacherReplacement
    {
        public Guid MyGuid { get; set; }
        public DateTime DateOf { get; set; }
        public int Count { get; set; }
        public int Load { get; set; }
        public int DayNo { get; set; }
        public int PeriodNo { get; set; }
        public string ReplacementTeacherCode { get; set; }
        public int Row { get; set; }
        public string Notes { get; set; }
        public string AbsentTeacherCode { get; set; }
        public string RoomCode { get; set; }
        public string RollClassCode { get; set; }
        public string ClassCode { get; set; }
        public int InLieu { get; set; }
        public bool Repeated { get; set; }

    }
}
