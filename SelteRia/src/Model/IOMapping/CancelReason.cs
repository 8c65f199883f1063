/*
 * Maps cancellation reasons between stored records and an exchange form. Reading takes a
 * dictionary keyed by Guid and uses each key as CancellationReasonID. Writing ignores the incoming
 * Order. It numbers reasons by their position in the input and stamps school, calendar and audit
 * fields.
 */
using SelteRia.DBData.Primary.Model;
using static ZenvaFen.DatesAndTimes;

namespace SelteRia.Model.IOMapping;

public class CancelReason
{
    //gui
    public Guid CancellationReasonID { get; set; }
    //string
    public string Code { get; set; }
    //string
    public string Name { get; set; }
    //int
    public int? Order { get; set; }

    public static CancelReason Map(DO_CancellationReason data, Guid key)
    {
        return new CancelReason
        {
            CancellationReasonID = key,
            Code = data.Code,
            Name = data.Name,
            Order = data.Order
        };
    }

    /// <summary>
    /// Order comes from orderNo, not from data.Order, and CancellationReasonID is not carried over.
    /// </summary>
    public static DO_CancellationReason Map(CancelReason data, int schoolId, int calendarId, int orderNo, int userId)
    {
        return new DO_CancellationReason
        {
            SchoolID = schoolId,
            CalendarID = calendarId,
            Code = data.Code,
            Name = data.Name,
            Order = orderNo,
            CreatedBy = userId,
            CreatedOn = Now,
            EditedBy = userId,
            EditedOn = Now
        };
    }

    public static IEnumerable<CancelReason> Map(Dictionary<Guid, DO_CancellationReason> data)
    {
        var output = new List<CancelReason>();
        foreach (var item in data)
        {
            output.Add(Map(item.Value, item.Key));
        }
        return output;
    }

    public static IEnumerable<DO_CancellationReason> Map(IEnumerable<CancelReason> data, int schoolId, int calendarId, int userId)
    {
        // cnt++ passes the current value and then increments it, so the first item gets Order 1
        // and the second gets 2.
        int cnt = 1;
        var output = new List<DO_CancellationReason>();
        foreach (var item in data)
        {
            output.Add(Map(item, schoolId, calendarId, cnt++, userId));
        }
        return output;
    }
}
