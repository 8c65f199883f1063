/*
 * Rebuilds room edits by looking up the codes behind their timeframe order number and class group
 * row ID in archived timeframe, period, timetable, class and roll class data. Each lookup is a
 * join that takes its first match. When nothing matches, the code falls back to an empty string.
 * The bulk Map calls the single Map for each item with the same lookups and returns a new list in
 * input order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelteRia.Model.TDArchive;

namespace SelteRia.Model.IOMapping
{
    public class RoomEdit
    {
        public DateTime Date { get; set; }
        public string ClassCode { get; set; }
        public string ClassGroupRowID { get; set; }
        public string RollClassCode { get; set; }
        public string PeriodCode { get; set; }
        public int PeriodNo { get; set; }
        public string ReplacementRoomCode { get; set; }
        public string ArchiveTimetableReference { get; set; }
        public int ArchiveErrorType { get; set; }
        public int TimeframeOrderNo { get; set; }

        /// <summary>
        /// Resolves the codes in data against the archive lookups. Only the date, ID, room, archive
        /// and timeframe fields are copied from data.
        /// </summary>
        public static RoomEdit Map(RoomEdit data,
            IEnumerable<TimeframeArchive> timeframeLookup,
            IEnumerable<TDS_PeriodsArchive> periodLookup,
            IEnumerable<TDS_TimetablesArchive> timetableLookup,
            IEnumerable<TDS_ClassesArchive> classLookup,
            IEnumerable<TDS_RollClassesArchive> rollClassLookup)
        {
            // The timeframe row whose Order equals TimeframeOrderNo gives the period. If several
            // timeframes share that Order, the first joined match wins.
            TDS_PeriodsArchive period =
                (from a in timeframeLookup
                 join b in periodLookup on a.PeriodId equals b.ID
                 where a.Order == data.TimeframeOrderNo
                 select b).FirstOrDefault();
            // The class and roll class are two separate queries over timetable rows with the same
            // GroupRowID, and each keeps its own first match.
            TDS_ClassesArchive classAll =
                (from a in timetableLookup
                 join b in classLookup on a.ClassID equals b.ID
                 where a.GroupRowID == data.ClassGroupRowID
                 select b).FirstOrDefault();
            TDS_RollClassesArchive rollClass =
                (from a in timetableLookup
                 join b in rollClassLookup on a.RollClassID equals b.ID
                 where a.GroupRowID == data.ClassGroupRowID
                 select b).FirstOrDefault();

            // PeriodNo is the period's 1-based position among all periods sorted by DayOrder, then
            // Order. For example, with day 1 periods at orders 1 and 2 and a day 2 period at order
            // 1, the day 2 period gets index 2, so PeriodNo is 3.
            return new()
            {
                Date = data.Date,
                ClassCode = classAll?.Code ?? "",
                ClassGroupRowID = data.ClassGroupRowID,
                RollClassCode = rollClass?.Code ?? "",
                PeriodCode = period?.Code ?? "",
                PeriodNo = period == null ? 0 : periodLookup.OrderBy(a => a.DayOrder).ThenBy(a => a.Order).ToList().IndexOf(period) + 1,
                ReplacementRoomCode = data.ReplacementRoomCode,
                ArchiveTimetableReference = data.ArchiveTimetableReference,
                ArchiveErrorType = data.ArchiveErrorType,
                TimeframeOrderNo = data.TimeframeOrderNo
            };
        }

        public static IEnumerable<RoomEdit> Map(IEnumerable<RoomEdit> data,
            IEnumerable<TimeframeArchive> timeframeLookup,
            IEnumerable<TDS_PeriodsArchive> periodLookup,
            IEnumerable<TDS_TimetablesArchive> timetableLookup,
            IEnumerable<TDS_ClassesArchive> classLookup,
            IEnumerable<TDS_RollClassesArchive> rollClassLookup)
        {
            // The single Map re-runs its joins over the full lookups for every item.
            List<RoomEdit> dataL = [];
            foreach (RoomEdit item in data)
                dataL.Add(Map(item, timeframeLookup, periodLookup, timetableLookup, classLookup, rollClassLookup));

            return dataL;
        }
    }
}
