/*
 * Produces one flat row per active room replacement for export. Each replacement is linked through
 * its room availability to a timeframe, period and day, and to the lesson digest row with the same
 * date, group row and room. Composite replacements instead take their room, class and roll class
 * from the replacement they duplicate, via that room's timetable entry for the period. The joined
 * rows are built in memory, then dates are formatted and repeated rows merged.
 */
using Entities = SelteRia.Model;
using HR_Entities = SelteRia.Model.TDArchive;
using ICalendar_Entities = SelteRia.Model.Daily;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Security.Cryptography;
using SelteRia.Model.Daily;
using BC = BCrypt.Net.BCrypt;

namespace SelteRia.Business
{
    public partial class SystemIO
    {
        /// <summary>
        /// Returns a non-generic sequence of anonymous rows ordered by date and then day order.
        /// Timeframes without a PeriodId, and obsolete replacements, contribute no rows.
        /// </summary>
        public static System.Collections.IEnumerable GetRoomPeriodReplacements(int calendarId, HR_Entities.BaseArchiveData baseData,
            IEnumerable<HR_Entities.TimeframeArchive> timeframes, ICalendar_Entities.BaseRoomDOData roomDOData,
            IEnumerable<ICalendar_Entities.LessonDigest> digestData, string dateFormat)
        {
            // Digest rows without a room code can never match a room availability. Materialising
            // once keeps the filter from rerunning each time the join enumerates it.
            digestData = digestData.Where(x => x.RoomCode != null).ToArray();
            // For the key, a null GroupRowID is swapped for a literal so it cannot match digest
            // rows whose GroupRowID is null. The later left joins use "" or -1 when nothing
            // matched, so the next lookup finds nothing instead of throwing. A timetable entry
            // with a null RoomID keys as 0. A row survives if its group matches the digest
            // (directly, or through the duplicated replacement), or its availability has a
            // calendar activity room, or it has no replacement room code. In every case it also
            // needs that calendar activity room or a matching digest row.
            var ret = (from rr in roomDOData.RoomReplacements.Where(x => !x.Obsolete)
                       join ra in roomDOData.RoomAvailabilities on rr.RoomAvailabilityID equals ra.ID
                       join q in timeframes.Where(x => x.PeriodId != null) on ra.TimeframeOrderNo equals q.Order
                       join ap in baseData.Periods on q.PeriodId equals ap.ID
                       join ad in baseData.Days on ap.DayID equals ad.ID
                       join digest in digestData on new { ra.Date, GroupName = rr.GroupRowID ?? "Invalid", ra.RoomCode } equals new { digest.Date, GroupName = digest.GroupRowID, digest.RoomCode } into digest2
                       from digest in digest2.DefaultIfEmpty()
                       join drr in roomDOData.RoomReplacements on rr.DuplicateRoomReplacementID equals drr.ID into drr2
                       from drr in drr2.DefaultIfEmpty()
                       join dRoom in baseData.Rooms on new { Code = drr?.ReplacementRoomCode ?? "" } equals new { dRoom.Code } into dRoom2
                       from dRoom in dRoom2.DefaultIfEmpty()
                       join dtt in baseData.Timetables on new { PeriodID = q.PeriodId.Value, RoomID = dRoom?.ID ?? -1 } equals new { dtt.PeriodID, RoomID = dtt.RoomID.GetValueOrDefault() } into dtt2
                       from dtt in dtt2.DefaultIfEmpty()
                       join dc in baseData.Classes on new { ID = dtt?.ClassID ?? -1 } equals new { dc.ID } into dc2
                       from dc in dc2.DefaultIfEmpty()
                       join drc in baseData.RollClasses on new { ID = dtt?.RollClassID ?? -1 } equals new { drc.ID } into drc2
                       from drc in drc2.DefaultIfEmpty()
                       where ((rr.DuplicateRoomReplacementID == null
                       && rr.GroupRowID != null
                       && (digest?.GroupRowID != null && digest.GroupRowID.Equals(rr.GroupRowID)))
                       || (rr.DuplicateRoomReplacementID != null && digest?.GroupRowID != null && drr?.GroupRowID != null && digest.GroupRowID.Equals(drr.GroupRowID))
                       || (ra.CalendarActivityRoomID != null || string.IsNullOrEmpty(rr.ReplacementRoomCode))
                       ) && (ra.CalendarActivityRoomID != null || digest != null)
                       orderby ra.Date, ad.Order
                       select new
                       {
                           // If DuplicateRoomReplacementID is null, class codes come from the
                           // digest and RoomCode is the availability's room. Otherwise they come
                           // from the timetable and RoomCode is the duplicate's replacement room.
                           // A missing value in either case becomes "".
                           Date = ra.Date,
                           DayNo = ad.Order,
                           DayCode = ad.Code,
                           PeriodNo = ap.Order,
                           PeriodCode = ap.Code,
                           RollClassCode = rr.DuplicateRoomReplacementID == null ? digest?.RollClassCode ?? "" : drc?.Code ?? "",
                           ClassCode = rr.DuplicateRoomReplacementID == null ? digest?.ClassCode ?? "" : dc?.Code ?? "",
                           RoomCode = rr.DuplicateRoomReplacementID == null ? ra.RoomCode : drr?.ReplacementRoomCode ?? "",
                           ReplacementRoomCode = rr.ReplacementRoomCode,
                           Notes = rr.Notes,
                           IsComposite = rr.DuplicateRoomReplacementID != null
                       })
                        .ToList()
                        .AsQueryable()
                        .Select(x => new
                        {
                            Date = x.Date.ToString(dateFormat),
                            Day_No = x.DayNo,
                            Day_Code = x.DayCode,
                            Period_No = x.PeriodNo,
                            Period_Code = x.PeriodCode,
                            Roll_Class_Code = x.RollClassCode,
                            Class_Code = x.ClassCode,
                            Room_Code = x.RoomCode,
                            Replacement_Room_Code = x.ReplacementRoomCode,
                            Notes = x.Notes,
                            Is_Composite = x.IsComposite
                        })
                        .Distinct();
            // The Select and Distinct run only when the caller enumerates. Distinct compares every
            // property, so several timetable matches that give identical rows collapse into one.
            return ret;
        }

    }
}
