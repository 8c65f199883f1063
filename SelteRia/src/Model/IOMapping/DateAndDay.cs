/*
 * Holds a date double with its day index and cycle number. All three are nullable, but Map always
 * sets them from its three arguments.
 */
using SelteRia.DBData.Primary.Model;
using ZenvaFen;

namespace SelteRia.Model.IOMapping;

public class DateAndDay
{
    public double? Date { get; set; }
    public int? DayIndex { get; set; }
    public int? CycleNo { get; set; }

    public static DateAndDay Map(double date, int dayIndex, int cycleNo)
    {
        return new()
        {
            Date = date,
            DayIndex = dayIndex,
            CycleNo = cycleNo
        };
    }
}
