/*
 * Builds PeriodReplacement rows from PeriodReplacementLookup records by resolving each record's
 * timetable references against archived lookup collections. The batch Map links each record to its
 * duplicate partners in the same batch and passes them to the single-record Map. That Map finds
 * the period through the timeframe order number, and the class, roll class and room through the
 * class group row ID. A reference that does not resolve gives an empty code or a default number
 * instead of an error.
 */
using AutoMapper;
using System;
using System.Collections.Generic;
using System.Linq;
using SelteRia.Model.TDArchive;

namespace SelteRia.Model.IOMapping
{
    public class PeriodReplacement
    {
        public Guid MyGuid { get; set; }
        public DateTime Date { get; set; }
        public string RollClassCode { get; set; }
        public string ClassCode { get; set; }
        public string ClassGroupRowID { get; set; }
        public int Row { get; set; }
        /// <summary>
        /// 1-based position of the matched period's day in dayLookup, in the order given; 1 when no
        /// day matches.
        /// </summary>
        public int DayNo { get; set; }
        public string PeriodCode { get; set; }
        /// <summary>
        /// 1-based position of the matched period among all periods sorted by DayOrder then Order;
        /// 0 when no period matched. Example: if it sorts third, IndexOf gives 2 and PeriodNo is 3.
        /// </summary>
        public int PeriodNo { get; set; }
        public int TimeframeOrderNo { get; set; }
        public string ReplacementTeacherCode { get; set; }
        /// <summary>
        /// When this record duplicates another, holds that record's ReplacementTeacherCode;
        /// otherwise the input's own reference teacher code.
        /// </summary>
        public string ReferenceTeacherCode { get; set; }
        public string RoomCode { get; set; }
        public int Load { get; set; }
        public int Count { get; set; }
        public int InLieu { get; set; }
        public string? Notes { get; set; }
        public double Index { get; set; }
        public bool NotRequired { get; set; }
        public bool AbsenceCounted { get; set; }
        /// <summary>
        /// Key of a record in the same batch whose DuplicateId equals this record's Id, or null if
        /// there is none.
        /// </summary>
        public Guid? DuplicateReplacementID { get; set; }
        public string? ActivityCode { get; set; }

        public bool IsComposites { get; set; }

        public string? ArchiveTimetableReference { get; set; } 
        public int ArchiveErrorType { get; set; }

        /// <summary>
        /// Each lookup takes its first match, so enumeration order decides between timeframes
        /// sharing an order number or timetable rows sharing a group row ID. The date argument is
        /// stored, not data.Date. duplicateTeacher and duplicateID may be null.
        /// </summary>
        public static PeriodReplacement Map(DateTime date, PeriodReplacementLookup data, PeriodReplacementLookup duplicateTeacher, PeriodReplacementLookup duplicateID, IEnumerable<TDS_DaysArchive> dayLookup, IEnumerable<TimeframeArchive> timeframeLookup, IEnumerable<TDS_PeriodsArchive> periodLookup, IEnumerable<TDS_TimetablesArchive> timetableLookup, IEnumerable<TDS_ClassesArchive> classLookup, IEnumerable<TDS_RollClassesArchive> rollClassLookup, IEnumerable<TDS_RoomsArchive> roomLookup)
        {
            // Joins timeframes to periods on PeriodId and takes the period of the first timeframe
            // whose Order equals the record's TimeframeOrderNo.
            TDS_PeriodsArchive? period = (from a in
                   (from a in timeframeLookup
                    join b in periodLookup
                     on a.PeriodId equals b.ID
                    select new { a, b })
                where a.a.Order == data.TimeframeOrderNo
                select a.b).FirstOrDefault();

            // The class, roll class and room are each found by joining timetable rows to their
            // lookup and filtering on ClassGroupRowID. A row with no matching lookup entry drops
            // out of the join, so each result may be null.
            TDS_ClassesArchive? cla = (from a in
                         (from a in timetableLookup
                          join b in classLookup
                           on a.ClassID equals b.ID
                          select new { a, b })
                      where a.a.GroupRowID == data.ClassGroupRowID
                      select a.b).FirstOrDefault();

            TDS_RollClassesArchive? rollClass = (from a in
                         (from a in timetableLookup
                          join b in rollClassLookup
                           on a.RollClassID equals b.ID
                          select new { a, b })
                                                 where a.a.GroupRowID == data.ClassGroupRowID
                                                 select a.b).FirstOrDefault();

            TDS_RoomsArchive? room = (from a in
                         (from a in timetableLookup
                          join b in roomLookup
                           on a.RoomID equals b.ID
                          select new { a, b })
                                      where a.a.GroupRowID == data.ClassGroupRowID
                                      select a.b).FirstOrDefault();

            TDS_DaysArchive? day = dayLookup.Where(a => a.ID == period?.DayID).FirstOrDefault();

            var splitRID = ClassGroupRowIDSplit.SplitGroupRowID(data.ClassGroupRowID);

            return new PeriodReplacement()
            {
                MyGuid = data.Key,
                Date = date,
                RollClassCode = rollClass?.Code ?? "",
                ClassCode = cla?.Code ?? "",
                ClassGroupRowID = data.ClassGroupRowID,
                DayNo = day != null ? dayLookup.ToList().IndexOf(day) + 1 : 1,
                PeriodCode = period?.Code ?? "",
                PeriodNo = period != null ? periodLookup.OrderBy(a => a.DayOrder).ThenBy(a => a.Order).ToList().IndexOf(period) + 1 : 0,
                ReplacementTeacherCode = data.ReplacementTeacherCode,
                RoomCode = room?.Code ?? "",
                Row = splitRID.Row,
                Load = data.Load,
                Count = data.Count,
                InLieu = data.InLieu,
                Notes = data.Notes,
                Index = data.Index,
                NotRequired = data.NotRequired,
                AbsenceCounted = data.AbsenceCounted,
                DuplicateReplacementID = duplicateID?.Key,
                ActivityCode = duplicateTeacher == null ? data.ActivityCode : "",
                ReferenceTeacherCode = duplicateTeacher?.ReplacementTeacherCode ?? data.ReferenceTeacherCode,
                IsComposites = false,
                ArchiveTimetableReference = "",
                ArchiveErrorType = 0,
                TimeframeOrderNo = data.TimeframeOrderNo
            };
        }

        /// <summary>
        /// For each item, finds the first record whose Id equals the item's DuplicateId, which is
        /// the record it duplicates. It also finds the first record whose DuplicateId equals the
        /// item's Id, which is a record duplicating it. This scans data twice per item.
        /// </summary>
        public static IEnumerable<PeriodReplacement> Map(DateTime date, IEnumerable<PeriodReplacementLookup> data, IEnumerable<TDS_DaysArchive> dayLookup, IEnumerable<TimeframeArchive> timeframeLookup, IEnumerable<TDS_PeriodsArchive> periodLookup, IEnumerable<TDS_TimetablesArchive> timetableLookup, IEnumerable<TDS_ClassesArchive> classLookup, IEnumerable<TDS_RollClassesArchive> rollClassLookup, IEnumerable<TDS_RoomsArchive> roomLookup)
        {
            var lookup = new List<PeriodReplacement>();

            foreach (var item in data)
            {
                lookup.Add(Map(date, item, data.Where(a => a.Id == item.DuplicateId).FirstOrDefault(), data.Where(a => a.DuplicateId == item.Id).FirstOrDefault(), dayLookup, timeframeLookup, periodLookup, timetableLookup, classLookup, rollClassLookup, roomLookup));
            }

            return lookup;
        }
    }
}
