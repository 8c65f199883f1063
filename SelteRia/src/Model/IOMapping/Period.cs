/*
 * Describes one timetable period: its day by number and id, its number, code, name, load, index,
 * Guid, start and end times, and flags for doubles, triples, quadruples and site moves.
 */
using System;

namespace SelteRia.Model.IOMapping
{
    public class Period
    {
        public bool Doubles { get; set; }
        public bool Triples { get; set; }
        public bool Quadruples { get; set; }
        public int DayNo { get; set; }
        public Guid DayID { get; set; }
        public int PeriodNo { get; set; }
        public bool SiteMove { get; set; }
        public string PeriodName { get; set; }
        public int Load { get; set; }
        public int Index { get; set; }
        public string PeriodCode { get; set; }
        public Guid MyGuid { get; set; }
        public TimeSpan StartTime { get; set; }
        public TimeSpan EndTime { get; set; }
    }
}
