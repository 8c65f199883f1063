/*
 * Holds one yard duty cancellation as plain settable values: an identifier, date, load, day,
 * period and area numbers, teacher code, session number and precedes flag.
 */
namespace SelteRia.Model.IOMapping
{
    public class YDCancellation
    {
        public Guid MyGuid { get; set; }
        public DateTime DateOf { get; set; }
        public int Load { get; set; }
        public int DayNo { get; set; }
        public int PeriodNo { get; set; }
        public int AreaNo { get; set; }
        public string TeacherCode { get; set; }
        public bool Precedes { get; set; }
        public int SessionNo { get; set; }
    }
}
