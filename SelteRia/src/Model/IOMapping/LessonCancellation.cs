/*
 * Converts lesson cancellations between this exchange shape and the DO_LessonCancellation database
 * record, in both directions. Going in, each entry keeps its timeframe order number or has one
 * worked out from TDArchiveData, and its reason Guid is turned into a database id through the
 * given dictionary. Going out, each record is filled in from archive lookups: the period by
 * joining timeframes to periods on the order number, the class by joining timetables to classes on
 * the group row id, and the day from the period's DayID. The collection overloads loop over the
 * single-item mappers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SelteRia.Business;
using SelteRia.DBData.Primary.Model;
using SelteRia.Model.TDArchive;
using ZenvaFen;

namespace SelteRia.Model.IOMapping
{
    public class LessonCancellation
    {
        public Guid ID { get; set; }
        public DateTime Date { get; set; }
        public string ClassCode { get; set; }
        public string ClassGroupRowID { get; set; }
        public string PeriodCode { get; set; }
        public int Row { get; set; }
        public int DayNo { get; set; }
        public int PeriodNo { get; set; }
        public string RollClassCode { get; set; }
        public Guid CancelReasonID { get; set; }
        public string CancelReasonCode { get; set; }
        public int Load { get; set; }
        public string ArchiveTimetableReference { get; set; }
        public int ArchiveErrorType { get; set; }
        /// <summary>
        /// When this is null on the way in, Map works the order number out from the date and
        /// PeriodCode.
        /// </summary>
        public int? TimeframeOrderNo { get; set; }

        /// <summary>
        /// If CancelReasonID is missing from cancelReasons, the dictionary indexer throws
        /// KeyNotFoundException, so every reason Guid used must be present.
        /// </summary>
        public static async Task<DO_LessonCancellation> Map(DateTime date, LessonCancellation data, Dictionary<Guid, int> cancelReasons, int calendarId, int userId)
        {
            // The two archive lookups run only when TimeframeOrderNo is null, and the day code is
            // awaited first because the translation call needs it.
            return new DO_LessonCancellation()
            {
                CalendarID = calendarId,
                Date = date,
                TimeframeOrderNo = data.TimeframeOrderNo ?? (await TDArchiveData.Timeframes_TranslateDayPeriodCodes(calendarId, date, await TDArchiveData.GetDayCode(calendarId, date, userId), data.PeriodCode, 0, false)),
                GroupRowID = data.ClassGroupRowID,
                CancellationReasonID = cancelReasons[data.CancelReasonID],
                CreatedBy = userId,
                CreatedOn = DatesAndTimes.Now,
                EditedBy = userId,
                EditedOn = DatesAndTimes.Now
            };
        }


        public static LessonCancellation Map(DateTime date, DO_LessonCancellation data, IEnumerable<TDS_DaysArchive> dayLookup, IEnumerable<TimeframeArchive> timeframeLookup, IEnumerable<TDS_PeriodsArchive> periodLookup, IEnumerable<TDS_TimetablesArchive> timetableLookup,
            IEnumerable<TDS_ClassesArchive> classLookup, IEnumerable<TDS_RollClassesArchive> rollClassLookup, Dictionary<Guid, DO_CancellationReason> cancelReasonLookup)
        {
            // Takes the first period whose timeframe Order equals the record's order number; if
            // none matches, PeriodCode is left empty and PeriodNo and Load are 0.
            var period = timeframeLookup.Join(periodLookup, a => a.PeriodId, b => b.ID, (a, b) => new { a, b })
                .Where(a => a.a.Order == data.TimeframeOrderNo)
                .Select(a => a.b)
                .FirstOrDefault();

            // Takes the first class reached through a timetable row with the same group row id; if
            // none is found, ClassCode is left empty.
            var _class = timetableLookup.Join(classLookup, a => a.ClassID, b => b.ID, (a, b) => new { a, b })
                .Where(a => a.a.GroupRowID == data.GroupRowID)
                .Select(a => a.b)
                .FirstOrDefault();

            // Without a period, 0 is used as the day id to look up.
            var day = dayLookup.Where(a => a.ID == (period?.DayID ?? 0)).FirstOrDefault();
            var splitClassGroup = ClassGroupRowIDSplit.SplitGroupRowID(data.GroupRowID);
            // DayNo is the day's 1-based position in dayLookup as given, or 1 when no day is
            // found. PeriodNo is the 1-based position among all periods sorted by DayOrder then
            // Order, so it counts across days: with six periods a day, the second period of day
            // two gives 8. A reason with no match yields Guid.Empty and a null code.
            return new LessonCancellation()
            {
                ID = Guid.NewGuid(),
                Date = date,
                Row = splitClassGroup.Row,
                ClassCode = _class?.Code ?? "",
                ClassGroupRowID = data.GroupRowID,
                DayNo = day != null ? dayLookup.ToList().IndexOf(day) + 1 : 1,
                PeriodCode = period?.Code ?? "",
                PeriodNo = period != null ? periodLookup.OrderBy(a => a.DayOrder).ThenBy(a => a.Order).ToList().IndexOf(period) + 1 : 0,
                RollClassCode = splitClassGroup.RollClassCode,
                CancelReasonID = cancelReasonLookup.Where(x => x.Value.Id == data.CancellationReasonID).Select(a => a.Key).FirstOrDefault(),
                CancelReasonCode = cancelReasonLookup.Where(x => x.Value.Id == data.CancellationReasonID).Select(a => a.Value.Code).FirstOrDefault(),
                Load = (int)(period?.Load ?? 0),
                ArchiveTimetableReference = "",
                ArchiveErrorType = 0,
                TimeframeOrderNo = data.TimeframeOrderNo
            };
        }

        /// <summary>
        /// Awaits each item in turn, so output order follows input order.
        /// </summary>
        public static async Task<IEnumerable<DO_LessonCancellation>> Map(DateTime date, IEnumerable<LessonCancellation> data, Dictionary<Guid, int> cancelReasons, int calendarId, int userId)
        {
            List<DO_LessonCancellation> result = new List<DO_LessonCancellation>();
            foreach (var item in data)
            {
                result.Add(await Map(date, item, cancelReasons, calendarId, userId));
            }
            return result;
        }

        /// <summary>
        /// Puts the cancellations from every day into one list, converting each day's OLE
        /// Automation date number with DateTime.FromOADate; a null cancellation list adds nothing.
        /// </summary>
        public static async Task<IEnumerable<DO_LessonCancellation>> Map(IEnumerable<Daily_Date> data, Dictionary<Guid, int> cancelReasons, int calendarId, int userId)
        {
            List<DO_LessonCancellation> result = new List<DO_LessonCancellation>();
            foreach (var item in data)
            {
                result.AddRange(await Map(DateTime.FromOADate(item.Date), item.LessonCancellations ?? new List<LessonCancellation>(), cancelReasons, calendarId, userId));
            }
            return result;
        }

        /// <summary>
        /// Maps each record with the same lookups, keeping input order.
        /// </summary>
        public static IEnumerable<LessonCancellation> Map(DateTime date, IEnumerable<DO_LessonCancellation> data, IEnumerable<TDS_DaysArchive> dayLookup, IEnumerable<TimeframeArchive> timeframeLookup, IEnumerable<TDS_PeriodsArchive> periodLookup, IEnumerable<TDS_TimetablesArchive> timetableLookup,
            IEnumerable<TDS_ClassesArchive> classLookup, IEnumerable<TDS_RollClassesArchive> rollClassLookup, Dictionary<Guid, DO_CancellationReason> cancelReasonLookup)
        {
            List<LessonCancellation> result = new List<LessonCancellation>();
            foreach (var item in data)
            {
                result.Add(Map(date, item, dayLookup, timeframeLookup, periodLookup, timetableLookup, classLookup, rollClassLookup, cancelReasonLookup));
            }
            return result;
        }
    }
}
