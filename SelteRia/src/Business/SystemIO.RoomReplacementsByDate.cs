/*
 * Lists the room replacements whose availability date falls in a range, as flat rows of date, day,
 * period, class, roll class, original room, replacement room, notes and a duplicate flag. Two
 * queries on the class's database context build the rows. Both start from active replacements and
 * resolve each one's timeframe to an archived period and day. The first adds optional lesson and
 * timetable details, so a replacement appears even when no lesson matches; the second lists the
 * archived classes timetabled in the original room. The first query's rows come before the
 * second's.
 */
using AutoMapper;
using Azure.Messaging.ServiceBus;
using SelteRia.Model;
using SelteRia.Model.Daily;
using SelteRia.Model.TDArchive;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.IO.Compression;
using System.Linq;
using System.Net.Http.Headers;
using System.Runtime.Serialization.Json;
using System.Text.Json;
using System.Text.Encodings.Web;
using System.Xml.Serialization;
using System.Web;
using System.Data.Common;
using Microsoft.EntityFrameworkCore.Metadata.Internal;
using HtmlAgilityPack;
using System.Dynamic;
using MC = SelteRia.Model;
using Nito.AsyncEx;

namespace SelteRia.Business;

public partial class SystemIO
{
    /// <summary>
    /// From and To are inclusive bounds on RoomAvailability.Date. The result is deferred, so
    /// neither query runs until the caller enumerates it, and the database context must still be
    /// open at that point. Concat reads all of the first query's rows before it sends the second.
    /// Rows are anonymous objects, so callers can reach their fields only by reflection, dynamic or
    /// serialization. The second half uses inner joins only. It yields one row per archived
    /// timetable entry of the original room in that period, and only when both the replacement and
    /// original room codes match archived rooms. It sorts by date and day but not by period.
    /// </summary>
    public IEnumerable<object> GetRoomReplacementsByDate(GetRoomReplacementsByDateOptions options)
    {
        // Both halves keep only replacements that are not obsolete and have a replacement room
        // code. They inner-join availability, timeframe, period and day, so a row is dropped when
        // its timeframe has no PeriodId. The first half left-joins everything else: a replacement
        // with no matching lesson digest still yields one row with empty class codes, and one that
        // matches two digests yields two rows. AsEnumerable follows the database sort because the
        // projection uses null-conditional operators, which expression trees reject. For a
        // duplicate, the class codes come from the replacement room's timetable in that period,
        // and OriginalRoom is the duplicated entry's replacement room.
        return database.RoomReplacement
            .Where(x => !x.Obsolete && !string.IsNullOrEmpty(x.ReplacementRoomCode))
            .Join(database.RoomAvailability.Where(x => x.Date >= options.From && x.Date <= options.To),
                rr => rr.RoomAvailabilityID,
                ra => ra.ID,
                (rr, ra) => new { ReplacementRoom = rr, RoomAvailability = ra })
            .Join(database.TimeframeArchive.Where(x => x.PeriodId.HasValue),
                a => a.RoomAvailability.TimeframeOrderNo,
                q => q.Order,
                (a, q) => new { a.ReplacementRoom, a.RoomAvailability, TimeframeArchive = q })
            .Join(database.TDS_PeriodsArchive,
                q => q.TimeframeArchive.PeriodId,
                ap => ap.ID,
                (q, ap) => new { q.ReplacementRoom, q.RoomAvailability, q.TimeframeArchive, PeriodArchive = ap })
            .Join(database.TDS_DaysArchive,
                ap => ap.PeriodArchive.DayID,
                ad => ad.ID,
                (ap, ad) => new { ap.ReplacementRoom, ap.RoomAvailability, ap.TimeframeArchive, ap.PeriodArchive, DayArchive = ad })
            .GroupJoin(database.LessonDigest,
                a => new { a.RoomAvailability.Date, a.RoomAvailability.TimeframeOrderNo, a.RoomAvailability.RoomCode },
                ld => new { ld.Date, ld.TimeframeOrderNo, ld.RoomCode },
                (a, ld) => new { a.ReplacementRoom, a.RoomAvailability, a.TimeframeArchive, a.PeriodArchive, a.DayArchive, Digests = ld })
            .SelectMany(a => a.Digests.DefaultIfEmpty(), (a, digest) => new { a.ReplacementRoom, a.RoomAvailability, a.TimeframeArchive, a.PeriodArchive, a.DayArchive, Digest = digest })
            .GroupJoin(database.RoomReplacement,
                a => a.ReplacementRoom.DuplicateRoomReplacementID,
                drr => (int?)drr.ID,
                (a, drr) => new { a.ReplacementRoom, a.RoomAvailability, a.TimeframeArchive, a.PeriodArchive, a.DayArchive, a.Digest, DuplicateReplacements = drr })
            .SelectMany(a => a.DuplicateReplacements.DefaultIfEmpty(), (a, drr) => new { a.ReplacementRoom, a.RoomAvailability, a.TimeframeArchive, a.PeriodArchive, a.DayArchive, a.Digest, DuplicateReplacement = drr })
            .GroupJoin(database.TDS_RoomsArchive,
                a => a.ReplacementRoom.ReplacementRoomCode,
                ar => ar.Code, 
                (a, ar) => new { a.ReplacementRoom, a.RoomAvailability, a.TimeframeArchive, a.PeriodArchive, a.DayArchive, a.Digest, a.DuplicateReplacement, ReplacementRooms = ar })
            .SelectMany(a => a.ReplacementRooms.DefaultIfEmpty(), (a, timetableRoom) => new { a.ReplacementRoom, a.RoomAvailability, a.TimeframeArchive, a.PeriodArchive, a.DayArchive, a.Digest, a.DuplicateReplacement, TimetableRoom = timetableRoom })
            .GroupJoin(database.TDS_TimetablesArchive,
                a => new { PeriodID = a.TimeframeArchive.PeriodId.Value, RoomID = a.TimetableRoom.ID },
                s => new { PeriodID = s.PeriodID, RoomID = s.RoomID.GetValueOrDefault() },
                (a, s) => new { a.ReplacementRoom, a.RoomAvailability, a.TimeframeArchive, a.PeriodArchive, a.DayArchive, a.Digest, a.DuplicateReplacement, a.TimetableRoom, Timetables = s })
            .SelectMany(a => a.Timetables.DefaultIfEmpty(), (a, s) => new { a.ReplacementRoom, a.RoomAvailability, a.TimeframeArchive, a.PeriodArchive, a.DayArchive, a.Digest, a.DuplicateReplacement, a.TimetableRoom, Timetable = s })
            .GroupJoin(database.TDS_ClassesArchive,
                a => a.Timetable.ClassID,
                t => t.ID,
                (a, t) => new { a.ReplacementRoom, a.RoomAvailability, a.TimeframeArchive, a.PeriodArchive, a.DayArchive, a.Digest, a.DuplicateReplacement, a.TimetableRoom, a.Timetable, Classes = t })
            .SelectMany(a => a.Classes.DefaultIfEmpty(), (a, t) => new { a.ReplacementRoom, a.RoomAvailability, a.TimeframeArchive, a.PeriodArchive, a.DayArchive, a.Digest, a.DuplicateReplacement, a.TimetableRoom, a.Timetable, Class = t })
            .GroupJoin(database.TDS_RollClassesArchive,
                a => a.Timetable.RollClassID,
                u => u.ID,
                (a, u) => new { a.ReplacementRoom, a.RoomAvailability, a.TimeframeArchive, a.PeriodArchive, a.DayArchive, a.Digest, a.DuplicateReplacement, a.TimetableRoom, a.Timetable, a.Class, RollClasses = u })
            .SelectMany(a => a.RollClasses.DefaultIfEmpty(), (a, u) => new { a.ReplacementRoom, a.RoomAvailability, a.TimeframeArchive, a.PeriodArchive, a.DayArchive, a.Digest, a.DuplicateReplacement, a.TimetableRoom, a.Timetable, a.Class, RollClass = u })
            .OrderBy(a => a.RoomAvailability.Date).ThenBy(a => a.DayArchive.Order).ThenBy(a => a.PeriodArchive.Order)
            .AsEnumerable()
            .Select(a => new
            {
                a.RoomAvailability.Date,
                DayNo = a.DayArchive.Order,
                Day = a.DayArchive.Code,
                PeriodNo = a.PeriodArchive.Order,
                Period = a.PeriodArchive.Code,
                RollClass = !a.ReplacementRoom.DuplicateRoomReplacementID.HasValue ? (a.Digest?.RollClassCode ?? "") : (a.RollClass?.Code ?? ""),
                Class = !a.ReplacementRoom.DuplicateRoomReplacementID.HasValue ? (a.Digest?.ClassCode ?? "") : (a.Class?.Code ?? ""),
                OriginalRoom = !a.ReplacementRoom.DuplicateRoomReplacementID.HasValue ? a.RoomAvailability.RoomCode : (a.DuplicateReplacement?.ReplacementRoomCode ?? ""),
                ReplacementRoom = a.ReplacementRoom.ReplacementRoomCode,
                RoomReplacementNotes = a.ReplacementRoom.Notes,
                IsDuplicateRoom = a.ReplacementRoom.DuplicateRoomReplacementID.HasValue,
            })
            .Concat(database.RoomReplacement
            .Where(x => !x.Obsolete && !string.IsNullOrEmpty(x.ReplacementRoomCode))
            .Join(database.RoomAvailability.Where(x => x.Date >= options.From && x.Date <= options.To),
                    rr => rr.RoomAvailabilityID,
                    ra => ra.ID,
                    (rr, ra) => new { ReplacementRoom = rr, RoomAvailability = ra })
            .Join(database.TimeframeArchive.Where(x => x.PeriodId.HasValue),
                    a => a.RoomAvailability.TimeframeOrderNo,
                    q => q.Order,
                    (a, q) => new { a.ReplacementRoom, a.RoomAvailability, TimeframeArchive = q })
            .Join(database.TDS_PeriodsArchive,
                    q => q.TimeframeArchive.PeriodId,
                    ap => ap.ID,
                    (q, ap) => new { q.ReplacementRoom, q.RoomAvailability, q.TimeframeArchive, PeriodArchive = ap })
            .Join(database.TDS_DaysArchive,
                    ap => ap.PeriodArchive.DayID,
                    ad => ad.ID,
                    (ap, ad) => new { ap.ReplacementRoom, ap.RoomAvailability, ap.TimeframeArchive, ap.PeriodArchive, DayArchive = ad })
            .Join(database.TDS_RoomsArchive,
                    a => a.ReplacementRoom.ReplacementRoomCode,
                    ar => ar.Code,
                    (a, ar) => new { a.ReplacementRoom, a.RoomAvailability, a.TimeframeArchive, a.PeriodArchive, a.DayArchive, ReplacementRoomRecord = ar })
            .Join(database.TDS_RoomsArchive,
                    a => new { Code = a.RoomAvailability.RoomCode },
                    timetableRoom => new { timetableRoom.Code },
                    (a, timetableRoom) => new { a.ReplacementRoom, a.RoomAvailability, a.TimeframeArchive, a.PeriodArchive, a.DayArchive, a.ReplacementRoomRecord, TimetableRoom = timetableRoom })
            .Join(database.TDS_TimetablesArchive,
                    a => new { PeriodID = a.TimeframeArchive.PeriodId.Value, RoomID = a.TimetableRoom.ID },
                    s => new { PeriodID = s.PeriodID, RoomID = s.RoomID.GetValueOrDefault() },
                    (a, s) => new { a.ReplacementRoom, a.RoomAvailability, a.TimeframeArchive, a.PeriodArchive, a.DayArchive, a.ReplacementRoomRecord, a.TimetableRoom, TimetableArchive = s })
            .Join(database.TDS_ClassesArchive,
                    a => a.TimetableArchive.ClassID,
                    t => t.ID,
                    (a, t) => new { a.ReplacementRoom, a.RoomAvailability, a.TimeframeArchive, a.PeriodArchive, a.DayArchive, a.ReplacementRoomRecord, a.TimetableRoom, a.TimetableArchive, ClassArchive = t })
            .Join(database.TDS_RollClassesArchive,
                    a => a.TimetableArchive.RollClassID,
                    u => u.ID,
                    (a, u) => new { a.ReplacementRoom, a.RoomAvailability, a.TimeframeArchive, a.PeriodArchive, a.DayArchive, a.ReplacementRoomRecord, a.TimetableRoom, a.TimetableArchive, a.ClassArchive, RollClassArchive = u })
            .OrderBy(a => a.RoomAvailability.Date).ThenBy(a => a.DayArchive.Order)
            .Select(a => new
            {
                a.RoomAvailability.Date,
                DayNo = a.DayArchive.Order,
                Day = a.DayArchive.Code,
                PeriodNo = a.PeriodArchive.Order,
                Period = a.PeriodArchive.Code,
                RollClass = a.RollClassArchive.Code,
                Class = a.ClassArchive.Code,
                OriginalRoom = a.RoomAvailability.RoomCode,
                ReplacementRoom = a.ReplacementRoom.ReplacementRoomCode,
                RoomReplacementNotes = a.ReplacementRoom.Notes,
                IsDuplicateRoom = a.ReplacementRoom.DuplicateRoomReplacementID.HasValue,
            }));
    }
}
