/*
 * Converts stored calendar-activity timeframe records to and from an exchange form that describes
 * a yard duty session. That form holds the session code, its Precedes flag and session number, and
 * the 1-based position of the session's period. Reading joins timeframe to session to period and
 * keeps the first entry matching the record's TimeframeOrderNo. The date-keyed batch overload
 * first picks, per record, the timeframe, session and period sets in effect on that activity day.
 * Writing finds the day by its Guid key. When no order number is given, it resolves one through
 * TDArchiveData from the session code, session number and Precedes flag.
 */
using SelteRia.Business;
using SelteRia.DBData.Primary.Model;
using SelteRia.Model.TDArchive;
using static ZenvaFen.DatesAndTimes;

namespace SelteRia.Model.IOMapping;

public class CalendarActivityTimeframeYardDuty
{
    public Guid CalendarActivityDayID { get; set; }
    public int? TimeframeOrderNo { get; set; }
    public string YardDutySessionCode { get; set; }
    public bool Precedes { get; set; }
    public int PeriodNo { get; set; }
    public int SessionNo { get; set; }

    /// <summary>
    /// Both joins are inner joins. A timeframe with no matching yard duty session drops out, and so
    /// does a session whose PeriodID matches no period. If nothing matches the order number, the
    /// result is null, not an object with empty values. PeriodNo is the 1-based index in the period
    /// list sorted by DayOrder then Order: a period at index 4 gives 5.
    /// </summary>
    public static CalendarActivityTimeframeYardDuty Map(DO_CalendarActivityTimeframe data, IEnumerable<TimeframeArchive> timeframeLookup, IEnumerable<TDS_YardDutySessionsArchive> yardDutyLookup, IEnumerable<TDS_PeriodsArchive> periodLookup, Guid activityDayGuid)
    {
        return timeframeLookup
            .Join(yardDutyLookup, a => a.YardDutySessionId, b => b.ID, (a, b) => new { a, b })
            .Join(periodLookup, a => a.b.PeriodID, c => c.ID, (a, c) => new { a, c })
            .Where(a => a.a.a.Order == data.TimeframeOrderNo)
            .Select(
                a => new CalendarActivityTimeframeYardDuty
                {
                    CalendarActivityDayID = activityDayGuid,
                    TimeframeOrderNo = data.TimeframeOrderNo,
                    YardDutySessionCode = a.a.b?.Code ?? "",
                    Precedes = a.a.b?.Precedes ?? false,
                    PeriodNo = a.c != null
                        ? periodLookup
                            .OrderBy(b => b.DayOrder)
                            .ThenBy(c => c.Order)
                            .ToList()
                            .IndexOf(a.c)
                        + 1
                        : 0,
                    SessionNo = a.a.b?.SessionNo ?? 1
                }
            ).FirstOrDefault();
    }

    /// <summary>
    /// Stores the integer Id of the day whose CalendarActivityDayKey matches. A null
    /// TimeframeOrderNo is translated only after the day code for that calendar, date and user has
    /// been fetched. Both values are then passed together with the session code, SessionNo and
    /// Precedes.
    /// </summary>
    public static async Task<DO_CalendarActivityTimeframe> Map(CalendarActivityTimeframeYardDuty data, IEnumerable<DO_CalendarActivityDay> activityDays, int calendarId, int userId)
    {
        var day = activityDays.Where(p => p.CalendarActivityDayKey.Equals(data.CalendarActivityDayID)).FirstOrDefault();
        return new DO_CalendarActivityTimeframe
        {
            CalendarActivityDayID = day.Id,
            TimeframeOrderNo = data.TimeframeOrderNo ?? await TDArchiveData.Timeframes_TranslateDayYardDutySessionCodes(calendarId, day.Date, await TDArchiveData.GetDayCode(calendarId, day.Date, userId), data.YardDutySessionCode, data.SessionNo, data.Precedes),
            CreatedBy = userId,
            CreatedOn = Now,
            EditedBy = userId,
            EditedOn = Now
        };
    }

    /// <summary>
    /// The single-record Map may return null, so the list keeps one entry per input, and unmatched
    /// records appear as null. Every CalendarActivityDayID must be a key in activityDaysIdLookup.
    /// </summary>
    public static IEnumerable<CalendarActivityTimeframeYardDuty> Map(
        IEnumerable<DO_CalendarActivityTimeframe> data,
        IEnumerable<TimeframeArchive> timeframeLookup,
        IEnumerable<TDS_YardDutySessionsArchive> yardDutyLookup,
        IEnumerable<TDS_PeriodsArchive> periodLookup,
        Dictionary<int, Guid> activityDaysIdLookup)
    {
        var output = new List<CalendarActivityTimeframeYardDuty>();
        foreach (var item in data)
        {
            output.Add(Map(item, timeframeLookup, yardDutyLookup, periodLookup, activityDaysIdLookup[item.CalendarActivityDayID]));
        }
        return output;
    }

    public static IEnumerable<CalendarActivityTimeframeYardDuty> Map(
        IEnumerable<DO_CalendarActivityTimeframe> data,
        IEnumerable<DO_CalendarActivityDay> activityDays,
        Dictionary<DateTime, IEnumerable<TimeframeArchive>> timeframeLookup,
        Dictionary<DateTime, IEnumerable<TDS_YardDutySessionsArchive>> yardDutyLookup,
        Dictionary<DateTime, IEnumerable<TDS_PeriodsArchive>> periodLookup,
        Dictionary<int, Guid> activityDaysIdLookup)
    {
        var output = new List<CalendarActivityTimeframeYardDuty>();
        foreach (var item in data)
        {
            // activityDays must hold a day with this Id.
            var date = activityDays.Where(a => a.Id.Equals(item.CalendarActivityDayID)).FirstOrDefault().Date;
            // The three keys are chosen separately by LookupKey, each the latest one on or before
            // the day's date.
            var timeframeKey = LookupKey(timeframeLookup.Keys.ToArray(), date);
            var yardDutyKey = LookupKey(yardDutyLookup.Keys.ToArray(), date);
            var periodKey = LookupKey(periodLookup.Keys.ToArray(), date);

            output.Add(
                Map(item, timeframeLookup[timeframeKey], yardDutyLookup[yardDutyKey], periodLookup[periodKey], activityDaysIdLookup[item.CalendarActivityDayID])
            );
        }
        return output;
    }

    public static async Task<IEnumerable<DO_CalendarActivityTimeframe>> Map(IEnumerable<CalendarActivityTimeframeYardDuty> data, IEnumerable<DO_CalendarActivityDay> activityDays, int calendarId, int userId)
    {
        var result = new List<DO_CalendarActivityTimeframe>();
        // Items are awaited one at a time, so the translation calls run one after another.
        foreach (var item in data.OrderBy(p => p.CalendarActivityDayID)) //order by to make testing nicer
        {
            result.Add(await Map(item, activityDays, calendarId, userId));
        }
        return result;
    }

    /// <summary>
    /// Returns the latest key not after startDate, else the earliest key; throws
    /// on no keys.
    /// </summary>
    private static DateTime LookupKey(DateTime[] keys, DateTime startDate)
    {
        var result = keys.Where(a => a <= startDate).OrderByDescending(a => a).FirstOrDefault();
        // When no key is on or before the date, FirstOrDefault gives default(DateTime), and the
        // earliest key is used instead.
        if (result == default(DateTime))
        {
            result = keys.Min();
        }
        return result;
    }
}
