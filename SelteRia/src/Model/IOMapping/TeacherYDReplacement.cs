/*
 * Holds one replacement record as plain properties, keyed by date, day, period, area and session
 * numbers. It also carries the absent and replacing teacher codes, an absence code, a load and
 * flags. Teachers are referenced here by code, not by ID, and there is no logic.
 */
namespace SelteRia.Model.IOMapping
{
    public class TeacherYDReplacement
    {
        public Guid MyGuid { get; set; }
        public DateTime DateOf { get; set; }
        public int Count { get; set; }
        public int DayNo { get; set; }
        public int PeriodNo { get; set; }
        public int AreaNo { get; set; }
        public string ReplacementTeacherCode { get; set; }
        public string AbsentTeacherCode { get; set; }
        public int Load { get; set; }
        public bool Precedes { get; set; }
        public bool AbsenceCounted { get; set; }
        public int SessionNo { get; set; }
        public string Note { get; set; }
        public int InLieu { get; set; }
        public string AbsenceCode { get; set; }
        public bool Repeated { get; set; }

    }
}
