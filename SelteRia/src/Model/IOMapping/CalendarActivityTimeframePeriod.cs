/*
 * Converts stored calendar-activity timeframe records to and from an exchange form that names a
 * period by code and by position instead of by timeframe order number. Reading matches each
 * record's TimeframeOrderNo to a timeframe, joins it to its period, and copies the period code and
 * its 1-based position in the period list sorted by DayOrder then Order. The date-keyed batch
 * overload first picks, per record, the timeframe and period sets in effect on that activity day.
 * Writing finds the day by its Guid key and, when no order number is given, resolves one from the
 * period code through TDArchiveData.
 */
using SelteRia.Business;
using SelteRia.DBData.Primary.Model;
using SelteRia.Model.TDArchive;
using static ZenvaFen.DatesAndTimes;

namespace SelteRia.Model.IOMapping;

public class CalendarActivityTimeframePeriod
{
    public Guid CalendarActivityDayID { get; set; }
    public int? TimeframeOrderNo { get; set; }
    public string PeriodCode { get; set; }
    public int PeriodNo { get; set; }

    /// <summary>
    /// Joins timeframes to periods on PeriodId and takes the first pair whose timeframe Order
    /// equals the record's TimeframeOrderNo. With no match, PeriodCode is "" and PeriodNo is 0.
    /// Otherwise the period is found with IndexOf in the list sorted by DayOrder then Order: a
    /// period at index 2 of that list gives PeriodNo 3.
    /// </summary>
    public static CalendarActivityTimeframePeriod Map(DO_CalendarActivityTimeframe data, IEnumerable<TimeframeArchive> timeframeLookup, IEnumerable<TDS_PeriodsArchive> periodLookup, Guid activityDayGuid)
    {
        var output = timeframeLookup
            .Join(periodLookup, a => a.PeriodId, b => b.ID, (a, b) => new { a, b })
            .Where(a => a.a.Order == data.TimeframeOrderNo)
            .Select(a => a.b)
            .FirstOrDefault();

        return new CalendarActivityTimeframePeriod
        {
            CalendarActivityDayID = activityDayGuid,
            TimeframeOrderNo = data.TimeframeOrderNo,
            PeriodCode = output?.Code ?? "",
            PeriodNo = output != null
                ? periodLookup
                    .OrderBy(a => a.DayOrder)
                    .ThenBy(a => a.Order)
                    .ToList()
                    .IndexOf(output)
                + 1
                : 0
        };
    }

    /// <summary>
    /// Finds the activity day whose CalendarActivityDayKey equals the exchange Guid and stores that
    /// day's integer Id. A given TimeframeOrderNo is kept; if it is null, the day code for that
    /// calendar, date and user is fetched first, then passed with PeriodCode to the translation
    /// call.
    /// </summary>
    public static async Task<DO_CalendarActivityTimeframe> Map(CalendarActivityTimeframePeriod data, IEnumerable<DO_CalendarActivityDay> activityDays, int calendarId, int userId)
    {
        var day = activityDays.Where(p => p.CalendarActivityDayKey.Equals(data.CalendarActivityDayID)).FirstOrDefault();
        return new DO_CalendarActivityTimeframe
        {
            CalendarActivityDayID = day.Id,
            TimeframeOrderNo = data.TimeframeOrderNo ?? await TDArchiveData.Timeframes_TranslateDayPeriodCodes(calendarId, day.Date, await TDArchiveData.GetDayCode(calendarId, day.Date, userId), data.PeriodCode, 0, false),

            CreatedBy = userId,
            CreatedOn = Now,
            EditedBy = userId,
            EditedOn = Now
        };
    }


    /// <summary>
    /// Every record's CalendarActivityDayID must be a key in activityDaysIdLookup, or the indexer
    /// throws KeyNotFoundException.
    /// </summary>
    public static IEnumerable<CalendarActivityTimeframePeriod> Map(
        IEnumerable<DO_CalendarActivityTimeframe> data,
        IEnumerable<TimeframeArchive> timeframeLookup,
        IEnumerable<TDS_PeriodsArchive> periodLookup,
        Dictionary<int, Guid> activityDaysIdLookup)
    {
        var output = new List<CalendarActivityTimeframePeriod>();
        foreach (var item in data)
        {
            output.Add(Map(item, timeframeLookup, periodLookup, activityDaysIdLookup[item.CalendarActivityDayID]));
        }
        return output;
    }

    public static IEnumerable<CalendarActivityTimeframePeriod> Map(
        IEnumerable<DO_CalendarActivityTimeframe> data,
        IEnumerable<DO_CalendarActivityDay> activityDays,
        Dictionary<DateTime, IEnumerable<TimeframeArchive>> timeframeLookup,
        Dictionary<DateTime, IEnumerable<TDS_PeriodsArchive>> periodLookup,
        Dictionary<int, Guid> activityDaysIdLookup)
    {
        var output = new List<CalendarActivityTimeframePeriod>();
        foreach (var item in data)
        {
            // activityDays must hold a day with this integer Id; the day's date decides which
            // archive sets apply.
            var date = activityDays.Where(a => a.Id.Equals(item.CalendarActivityDayID)).FirstOrDefault().Date;
            // Timeframe and period keys are chosen separately, so one record may use sets taken
            // from different keys. With keys K1 < K2, a day between them uses K1, and a day before
            // K1 also uses K1 through the fallback in LookupKey.
            var timeframeKey = LookupKey(timeframeLookup.Keys.ToArray(), date);
            var periodKey = LookupKey(periodLookup.Keys.ToArray(), date);

            output.Add(
                Map(item, timeframeLookup[timeframeKey], periodLookup[periodKey], activityDaysIdLookup[item.CalendarActivityDayID])
            );
        }
        return output;
    }

    public static async Task<IEnumerable<DO_CalendarActivityTimeframe>> Map(IEnumerable<CalendarActivityTimeframePeriod> data, IEnumerable<DO_CalendarActivityDay> activityDays, int calendarId, int userId)
    {
        var result = new List<DO_CalendarActivityTimeframe>();
        // Items are awaited one at a time, so the TDArchiveData calls run one after another.
        foreach (var item in data.OrderBy(p => p.CalendarActivityDayID)) //order by to make testing nicer
        {
            result.Add(await Map(item, activityDays, calendarId, userId));
        }
        return result;
    }

    /// <summary>
    /// Picks the archive set in effect on startDate; it takes the latest key not after
    /// the date.
    /// </summary>
    private static DateTime LookupKey(DateTime[] keys, DateTime startDate)
    {
        var result = keys.Where(a => a <= startDate).OrderByDescending(a => a).FirstOrDefault();
        // FirstOrDefault yields default(DateTime) when no key is on or before the date. In that
        // case the earliest key is used, so a day before every archive set still gets the oldest
        // one.
        if (result == default(DateTime))
        {
            result = keys.Min();
        }
        return result;
    }
}
