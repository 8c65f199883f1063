/*
 * Builds export rows for yard-duty replacements from PeriodReplacementLookup records. Session,
 * period and day are resolved the same way as for cancellations, but the area is matched by Code
 * and the row keeps the record's own Key as its ID. The sequence overload pairs each record with
 * two duplicate links found in the same input: the record its DuplicateId names, and a record
 * whose DuplicateId names it. It passes both links to the single-record Map, where they decide
 * ActivityCode, ReferenceTeacherCode and DuplicateReplacementID.
 */
using System.Linq;
using SelteRia.DBData.Primary.Model;
using SelteRia.Model.TDArchive;

namespace SelteRia.Model.IOMapping
{
    public class YardDutyReplacement
    {
        public Guid YardDutyReplacementID { get; set; }
        public DateTime Date { get; set; }
        public string YardDutySessionCode { get; set; }
        public int DayNo { get; set; }
        public int AreaNo { get; set; }
        public string PeriodCode { get; set; }
        public int PeriodNo { get; set; }
        public bool Precedes { get; set; }
        public int SessionNo { get; set; }
        public int TimeframeOrderNo { get; set; }
        public string ReplacementTeacherCode { get; set; }
        /// <summary>
        /// Taken from the linked duplicate's ReplacementTeacherCode when one exists, otherwise from
        /// the record itself.
        /// </summary>
        public string? ReferenceTeacherCode { get; set; }
        public int Load { get; set; }
        public int Count { get; set; }
        /// <summary>
        /// Map never assigns Uncount, so the rows it builds hold 0.
        /// </summary>
        public int Uncount { get; set; }
        public int InLieu { get; set; }
        public bool NotRequired { get; set; }
        public string Notes { get; set; }
        public double Index { get; set; }
        public string AbsenceCode { get; set; }
        public bool AbsenceCounted { get; set; }
        /// <summary>
        /// Cleared to an empty string for a record that points at a duplicate, so that record
        /// carries no activity code.
        /// </summary>
        public string ActivityCode { get; set; }
        /// <summary>
        /// Key of a record whose DuplicateId names this one, or null when no such record exists.
        /// </summary>
        public Guid? DuplicateReplacementID { get; set; }
        public string ArchiveTimetableReference { get; set; }
        public int ArchiveErrorType { get; set; }

        /// <summary>
        /// duplicateTeacher is the record this one points to through DuplicateId; duplicateID is a
        /// record that points back to this one.
        /// </summary>
        public static YardDutyReplacement Map(DateTime date, PeriodReplacementLookup data, PeriodReplacementLookup? duplicateTeacher, PeriodReplacementLookup? duplicateID, IEnumerable<TDS_DaysArchive> dayLookup, IEnumerable<TimeframeArchive> timeframeLookup, IEnumerable<TDS_PeriodsArchive> periodLookup, IEnumerable<TDS_YardDutySessionsArchive> yardDutyLookup, IEnumerable<TDS_YardDutyAreasArchive> yardAreaLookup)
        {
            // Sessions are matched by timeframe Order against the record's TimeframeOrderNo; with
            // no match, PeriodCode, Precedes and SessionNo fall back to empty, true and 1.
            var session = timeframeLookup
                .Join(yardDutyLookup, a => a.YardDutySessionId, b => b.ID, (a, b) => new { a, b })
                .Where(a => a.a.Order == data.TimeframeOrderNo)
                .Select(a => a.b)
                .FirstOrDefault();

            // The join also requires some timeframe to reference the period, not just the
            // session's PeriodID.
            var period = timeframeLookup
                .Join(periodLookup, a => a.PeriodId, b => b.ID, (a, b) => new { a, b })
                .Where(a => a.b.ID == (session?.PeriodID ?? 0))
                .Select(a => a.b)
                .FirstOrDefault();

            // Unlike the cancellation mapping, a null period compares against null here rather
            // than 0.
            var day = dayLookup
                .Where(a => a.ID == period?.DayID)
                .FirstOrDefault();

            // The ID is the record's own Key, so repeated mappings of the same record give the
            // same ID.
            return new YardDutyReplacement
            {
                YardDutyReplacementID = data.Key,
                Date = date,
                AreaNo = yardAreaLookup
                    .Where(a => a.Code == data.YardDutyAreaCode)
                    .Select(a => a.Order)
                    .FirstOrDefault(),
                YardDutySessionCode = data.YardDutySessionCode,
                DayNo = (day != null ? dayLookup.ToList().IndexOf(day) + 1 : 1),
                PeriodCode = session?.PeriodCode ?? "",
                PeriodNo = (period != null ? periodLookup.OrderBy(a => a.DayOrder).ThenBy(a => a.Order).ToList().IndexOf(period) + 1 : 0),
                Precedes = session?.Precedes ?? true,
                SessionNo = session?.SessionNo ?? 1,
                ReplacementTeacherCode = data.ReplacementTeacherCode,
                Load = data.Load,
                Count = data.Count,
                InLieu = data.InLieu,
                Notes = data.Notes,
                Index = data.Index,
                NotRequired = data.NotRequired,
                ActivityCode = (duplicateTeacher == null ? data.ActivityCode : ""),
                DuplicateReplacementID = duplicateID?.Key,
                ReferenceTeacherCode = duplicateTeacher?.ReplacementTeacherCode ?? data.ReferenceTeacherCode,
                AbsenceCode = data.AbsenceCode,
                AbsenceCounted = data.AbsenceCounted,
                ArchiveTimetableReference = "",
                ArchiveErrorType = 0,
                TimeframeOrderNo = data.TimeframeOrderNo
            };
        }

        /// <summary>
        /// Suppose A's DuplicateId equals B's Id, and B's DuplicateId matches no Id. Then A
        /// receives B as duplicateTeacher, so A's ActivityCode is empty and its
        /// ReferenceTeacherCode is B's ReplacementTeacherCode. B receives A as duplicateID and
        /// stores A's Key in DuplicateReplacementID.
        /// </summary>
        public static IEnumerable<YardDutyReplacement> Map(DateTime date, IEnumerable<PeriodReplacementLookup> data, IEnumerable<TDS_DaysArchive> dayLookup, IEnumerable<TimeframeArchive> timeframeLookup, IEnumerable<TDS_PeriodsArchive> periodLookup, IEnumerable<TDS_YardDutySessionsArchive> yardDutyLookup, IEnumerable<TDS_YardDutyAreasArchive> yardAreaLookup)
        {
            var ret = new List<YardDutyReplacement>();
            foreach (var item in data)
            {
                // Both duplicate links are searched across the whole input for each item, so cost
                // grows with the square of the count, and only the first match in each direction
                // is used. data is enumerated repeatedly, so it should be a materialised
                // collection.
                ret.Add(Map(date, item, data.Where(a => a.Id == item.DuplicateId).FirstOrDefault(), data.Where(a => a.DuplicateId == item.Id).FirstOrDefault(), dayLookup, timeframeLookup, periodLookup, yardDutyLookup, yardAreaLookup));
            }
            return ret;
        }
    }
}
