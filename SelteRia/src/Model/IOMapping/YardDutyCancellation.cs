/*
 * Turns archived yard-duty cancellation records into flat export rows, filling in session, period,
 * day, area and cancellation reason from lookup collections the caller supplies. The single-record
 * Map follows a chain: timeframe order to session, session to period, and period to day. Each step
 * depends on the one before, and a broken link yields fixed defaults. The sequence overload calls
 * it once per record with the same lookups, which are enumerated again on every call.
 */
using SelteRia.DBData.Primary.Model;
using SelteRia.Model.TDArchive;

namespace SelteRia.Model.IOMapping
{
    public class YardDutyCancellation
    {
        public Guid ID { get; set; }
        public DateTime Date { get; set; }
        public int TimeframeOrderNo { get; set; }
        /// <summary>
        /// Order of the first area whose Name equals the record's AreaName, or 0 when none does.
        /// </summary>
        public int AreaNo { get; set; }
        public string AreaName { get; set; }
        public string YardDutyCode { get; set; }
        /// <summary>
        /// 1-based position of the resolved day in dayLookup's enumeration order, or 1 when no day
        /// is found.
        /// </summary>
        public int DayNo { get; set; }
        public string PeriodCode { get; set; }
        /// <summary>
        /// 1-based position of the period among all periods sorted by DayOrder then Order, or 0
        /// when unresolved; with two periods on the first day, the first period of the second day
        /// gets 3.
        /// </summary>
        public int PeriodNo { get; set; }
        public bool Precedes { get; set; }
        public int SessionNo { get; set; }
        public int Load { get; set; }
        public string TeacherCode { get; set; }
        /// <summary>
        /// Key of the first cancelReasonLookup entry whose value Id equals the record's
        /// CancellationReasonID, or Guid's default when none matches.
        /// </summary>
        public Guid CancelReasonID { get; set; }
        public string ArchiveTimetableReference { get; set; }
        public int ArchiveErrorType { get; set; }

        /// <summary>
        /// Periods are reached only through timeframes, so a period that no timeframe references is
        /// never found even when the session names it.
        /// </summary>
        public static YardDutyCancellation Map(DateTime date, DO_YardDutyCancellation data, IEnumerable<TDS_DaysArchive> dayLookup, IEnumerable<TimeframeArchive> timeframeLookup, IEnumerable<TDS_PeriodsArchive> periodLookup, IEnumerable<TDS_YardDutySessionsArchive> yardDutyLookup, IEnumerable<TDS_YardDutyAreasArchive> yardAreaLookup, Dictionary<Guid, DO_CancellationReason> cancelReasonLookup)
        {
            // The session is found through the timeframe whose Order equals the record's
            // TimeframeOrderNo; with no match every session-derived field falls back to a default
            // below.
            var session = timeframeLookup
                .Join(yardDutyLookup, a => a.YardDutySessionId, b => b.ID, (a, b) => new { a, b })
                .Where(a => a.a.Order == data.TimeframeOrderNo)
                .Select(a => a.b)
                .FirstOrDefault();

            // With no session the filter compares against ID 0, so period stays null unless a
            // period has ID 0.
            var period = timeframeLookup
                .Join(periodLookup, a => a.PeriodId, b => b.ID, (a, b) => new { a, b })
                .Where(a => a.b.ID == (session?.PeriodID ?? 0))
                .Select(a => a.b)
                .FirstOrDefault();

            // DayNo is later computed by IndexOf over a new list built from dayLookup, so
            // dayLookup has to yield the same objects on each enumeration; otherwise IndexOf
            // returns -1 and DayNo becomes 0.
            var day = dayLookup
                .Where(a => a.ID == (period?.DayID ?? 0))
                .FirstOrDefault();

            // A fresh ID is generated on every call, so mapping the same record twice yields two
            // distinct IDs.
            return new YardDutyCancellation
            {
                ID = Guid.NewGuid(),
                Date = date,
                AreaNo = yardAreaLookup
                    .Where(a => a.Name == data.AreaName)
                    .Select(a => a.Order)
                    .FirstOrDefault(),
                AreaName = data.AreaName,
                DayNo = (day != null ? dayLookup.ToList().IndexOf(day) + 1 : 1),
                PeriodCode = session?.PeriodCode ?? "",
                PeriodNo = (period != null ? periodLookup.OrderBy(a => a.DayOrder).ThenBy(a => a.Order).ToList().IndexOf(period) + 1 : 0),
                Precedes = session?.Precedes ?? true,
                SessionNo = session?.SessionNo ?? 1,
                YardDutyCode = session?.Name ?? "",
                Load = (int)(session?.Load ?? 0),
                TeacherCode = data.TeacherCode,
                CancelReasonID = cancelReasonLookup.Where(x => x.Value.Id == data.CancellationReasonID).Select(a => a.Key).FirstOrDefault(),
                ArchiveTimetableReference = "",
                ArchiveErrorType = 0,
                TimeframeOrderNo = data.TimeframeOrderNo
            };
        }

        /// <summary>
        /// Maps each record independently; output order follows input order, and an empty input
        /// gives an empty list.
        /// </summary>
        public static IEnumerable<YardDutyCancellation> Map(DateTime date, IEnumerable<DO_YardDutyCancellation> data, IEnumerable<TDS_DaysArchive> dayLookup, IEnumerable<TimeframeArchive> timeframeLookup, IEnumerable<TDS_PeriodsArchive> periodLookup, IEnumerable<TDS_YardDutySessionsArchive> yardDutyLookup, IEnumerable<TDS_YardDutyAreasArchive> yardAreaLookup, Dictionary<Guid, DO_CancellationReason> cancelReasonLookup)
        {
            var ret = new List<YardDutyCancellation>();
            foreach (var item in data)
            {
                ret.Add(Map(date, item, dayLookup, timeframeLookup, periodLookup, yardDutyLookup, yardAreaLookup, cancelReasonLookup));
            }
            return ret;
        }
    }
}
