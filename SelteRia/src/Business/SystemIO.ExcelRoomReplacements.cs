/*
 * Builds a flat list of active room replacements, each linked through its room availability and
 * timeframe to a period, day, timetable entry, class and roll class. A first query joins and sorts
 * these in memory, ordered by date then day order. A second query formats the date with the
 * caller's pattern and removes duplicate rows.
 */
using AutoMapper;
using SelteRia.Model.TDArchive;
using ZenvaFen;
using SelteRia.Model.Daily;
using System.Collections;


namespace SelteRia.Business
{
    public partial class SystemIO
    {
        public static IEnumerable GetExcelRoomPeriodReplacements(BaseArchiveData baseData
            , IEnumerable<TimeframeArchive> timeframes
            , Model.Daily.BaseRoomDOData roomDOData
            , string dateFormat)
        {

            // Every join is an inner join, so a replacement is left out if any link is missing: a
            // timeframe with no PeriodId, a replacement code not in Rooms, or no timetable entry
            // for that period and room. A null RoomID is read as 0. One replacement yields one row
            // for each matching timetable entry.
            var rows = (from rr in roomDOData.RoomReplacements
                             .Where(x => !x.Obsolete && !string.IsNullOrEmpty(x.ReplacementRoomCode))
                        join ra in roomDOData.RoomAvailabilities on rr.RoomAvailabilityID equals ra.ID

                        join q in timeframes.Where(x => x.PeriodId != null) on ra.TimeframeOrderNo equals q.Order

                        join ap in baseData.Periods on q.PeriodId equals ap.ID

                        join ad in baseData.Days on ap.DayID equals ad.ID

                        join ar in baseData.Rooms on rr.ReplacementRoomCode equals ar.Code

                        join timetableRoom in baseData.Rooms on new { Code = ra.RoomCode } equals new { timetableRoom.Code }

                        join s in baseData.Timetables on
                        new { P1 = q.PeriodId.Value, P2 = timetableRoom.ID } equals
                        new { P1 = s.PeriodID, P2 = s.RoomID.GetValueOrDefault() }

                        join t in baseData.Classes on s.ClassID equals t.ID

                        join u in baseData.RollClasses on s.RollClassID equals u.ID

                        orderby ra.Date, ad.Order

                        select new
                        {
                            // IsComposite is true whenever the replacement has a
                            // DuplicateRoomReplacementID.
                            Date = ra.Date,
                            DayNo = ad.Order,
                            DayCode = ad.Code,
                            PeriodNo = ap.Order,
                            PeriodCode = ap.Code,
                            RollClassCode = u.Code,
                            ClassCode = t.Code,
                            RoomCode = ra.RoomCode,
                            ReplacementRoomCode = rr.ReplacementRoomCode,
                            rr.Notes,
                            IsComposite = rr.DuplicateRoomReplacementID.HasValue
                        }).ToList().AsQueryable();

            var result = (from x in rows
                          select new
                          {
                              // Distinct compares the formatted date text. With a date-only
                              // format, two rows that differ only in time merge into one.
                              Date = x.Date.ToString(dateFormat),
                              Day_No = x.DayNo,
                              Day_Code = x.DayCode,
                              Period_No = x.PeriodNo,
                              Period_Code = x.PeriodCode,
                              Roll_Class_Code = x.RollClassCode,
                              Class_Code = x.ClassCode,
                              Room_Code = x.RoomCode,
                              Replacement_Room_Code = x.ReplacementRoomCode,
                              x.Notes,
                              x.IsComposite
                          }).Distinct();

            // The rows are anonymous objects, so callers read their underscored fields without a
            // named type.
            return result;
        }
    }
}
