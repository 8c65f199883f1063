/*
 * Flattens one timetable slot into plain properties. The roll class, class, room, teacher and
 * period each appear as an ID, and all but the period also as a code, next to the day and period
 * numbers. Row, top row and bottom row values and an integer load are carried alongside.
 */
using SelteRia.Model.Daily;

namespace SelteRia.Model.IOMapping
{
    public class Timetable
    {
        public Guid TimetableID { get; set; }
        public string MRCGCode { get; set; }
        public Guid RollClassID { get; set; }
        public string RollClassCode { get; set; }
        public string RollClassBlock { get; set; }
        public Guid PeriodID { get; set; }
        public int DayNo { get; set; }
        public int PeriodNo { get; set; }
        public Guid ClassID { get; set; }
        public string ClassCode { get; set; }
        public Guid RoomID { get; set; }
        public string RoomCode { get; set; }
        public Guid TeacherID { get; set; }
        public string TeacherCode { get; set; }
        public int Row { get; set; }
        public int TopRow { get; set; }
        public int BottomRow { get; set; }
        public int Load { get; set; }
        
    }
}
