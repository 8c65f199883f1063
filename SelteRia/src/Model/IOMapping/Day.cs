/*
 * Holds a day's numeric Id, name, code, number and a Guid, with no logic.
 */
using System;

namespace SelteRia.Model.IOMapping
{
    public class Day
    {
        public long Id { get; set; }
        public string DayName { get; set; }
        public string DayCode { get; set; }
        public int DayNo { get; set; }
        public Guid MyGuid { get; set; }
    }
}
