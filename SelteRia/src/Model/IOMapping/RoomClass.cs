/*
 * Data holder linking a room, period and day number to a roll class, block and order.
 */
namespace SelteRia.Model.IOMapping
{
    public class RoomClass
    {
        public string RoomCode { get; set; }
        public string PeriodCode { get; set; }
        public int DayNo { get; set; }
        public string RollClass { get; set; }
        public string Block { get; set; }
        public int Order { get; set; }
    }
}
