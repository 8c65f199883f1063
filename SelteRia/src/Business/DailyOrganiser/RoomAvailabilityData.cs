/*
 * Records new room availabilities for a school and can copy each one onto the existing
 * availability rows that share its date and timeframe order. It also summarises a calendar day's
 * room changes room by room. AddRoomAvailabilities saves the new rows in one batch and reads back
 * their generated IDs. Those IDs are what tell the new rows apart from existing ones while the
 * copies are made. GetRoomChangesForDate checks calendar access first, then matches the lesson
 * digest against room and teacher replacements in memory. Each method opens its own
 * primary-connection context and disposes it before returning.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using SelteRia.DBData;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;
using SelteRia.Logging;
using SelteRia.Model.Daily;
using static SelteRia.Model.User;
using ZenvaFen.Security.Errors;
using ZenvaFen;
using FileType = SelteRia.Business.ImportExport.FileType;
using Log = SelteRia.Logging.Log;

namespace SelteRia.Business.DailyOrganiser
{
    public partial class  RoomAvailabilityData
    {

        /// <summary>
        /// Every item must be unsaved, with an ID of zero or less. Each item is stamped with the
        /// requestor and the current time as both creator and editor. The method returns wrappers
        /// around the entities it stored.
        /// </summary>
        public static async Task<IEnumerable<RoomAvailability>> AddRoomAvailabilities(
            IEnumerable<RoomAvailability> items, int schoolId, FileType? fileType, int? fileId, int requestorId,
            bool updateStats = true, bool isEditAllRoom = true)
        {
            // Empty input returns an empty list without opening a database context.
            if (!items.Any())
                return new List<RoomAvailability>();
            List<RoomAvailability> result = new List<RoomAvailability>();
            int? dofId = null;
            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
            {

                // The timeout is 300 seconds, because the date loop below can run many queries and
                // saves on this one context.
                db.Database.SetCommandTimeout(timeout: 300);
                // A single positive ID rejects the whole batch before anything is added, so no
                // part of it is saved.
                if (items.Where(a => a.ID > 0).Any())
                {
                    throw new InvalidInputException( "An existing room availability cannot be added, it must be updated" );
                }

                foreach (RoomAvailability item in items)
                {
                    item.CreatedBy = requestorId;
                    item.CreatedOn = DatesAndTimes.Now;
                    item.EditedBy = requestorId;
                    item.EditedOn = DatesAndTimes.Now;
                    // The entity added to the context is the one wrapped in result, so after the
                    // save the wrapper can pick up its generated ID.
                    DO_RoomAvailability availRm = item.RoomAvailabilityData;
                    db.DO_RoomAvailabilities.Add(availRm);
                    result.Add(new RoomAvailability(availRm));
                }

                // All new rows are saved in one call; the copies below are saved separately.
                await db.SaveChangesAsync();
                // The saved IDs are read before the all-rooms edit, which tells the rows just added by them.
                foreach (RoomAvailability e in result)
                    e.RefreshIDs();
                if (isEditAllRoom)
                {
                    // These are the IDs of the rows just added, used below to skip them among the
                    // existing rows.
                    var availabilityIds = result.Where(a => a.ID > 0).Select(a => a.ID).ToArray();
                    // Dates are distinct calendar days in ascending order. For example, items on 3
                    // May at 09:00, 3 May at 14:00 and 5 May give the dates 3 May and 5 May.
                    var dates = result.Select(a => a.Date.Date).Distinct().OrderBy(a => a);
                    // For each date, the query keeps only non-recycled rows whose calendar belongs
                    // to this school, is not recycled and whose start-to-end span covers the date.
                    foreach (var date in dates)
                    {
                        //get all avilabilities on this date for this school
                        var ns = await db.DO_RoomAvailabilities.Where(a => a.RecycledOn == null)
                            .Join(db.DO_Calendars.Where(a => a.RecycledOn == null)
                                      .Where(a => a.SchoolID == schoolId
                                                  && a.StartDate <= date && a.EndDate >= date),
                                  a => a.CalendarID, c => c.Id,
                                  (a, c) => a)
                            .Where(a => a.Date == date)
                            .ToListAsync();

                        //get all rooms for this date
                        var rooms =  result.Where(a => a.Date.Date == date.Date).ToArray();
                        //insert new availabilities into existing activities
                        if (rooms.Any())
                        {
                            foreach (var room in rooms)
                            {
                                // The loop runs over a snapshot because ns can lose an entry
                                // inside the loop.
                                foreach (var classroom in ns.ToArray())
                                {
                                    // The rows just added are not existing activities: copying a row onto itself stored it twice.
                                    if (classroom.TimeframeOrderNo == room.TimeframeOrderNo && !availabilityIds.Contains(classroom.Id))
                                    {
                                        //do not duplicate entries
                                        var oldRoom = ns.FirstOrDefault(a => !availabilityIds.Contains(a.Id) &&
                                                                                a.RoomCode == room.RoomCode);
                                        // An earlier row for the same room code is dropped from
                                        // ns, so later matches on this date do not find it again.
                                        if (oldRoom != null)
                                        {
                                            ns.Remove(oldRoom);
                                            await db.SaveChangesAsync();
                                        }

                                        // The copy takes its calendar, activity room, timeframe,
                                        // recycle state, all-day flag, timeframe indexes and group
                                        // row from the existing row. It takes its reason, date,
                                        // room code, order number and audit fields from the new
                                        // item.
                                        var nr = new DO_RoomAvailability();
                                        nr.CalendarID = classroom.CalendarID;
                                        nr.RoomAvailabilityReasonID = room.RoomAvailabilityReasonID;
                                        nr.Available = room.Available;
                                        nr.CalendarActivityRoomID = classroom.CalendarActivityRoomID;
                                        nr.Available = true;
                                        nr.Date = room.Date;
                                        nr.RoomCode = room.RoomCode;
                                        nr.CalendarActivityTimeframeID = classroom.CalendarActivityTimeframeID;
                                        nr.TimeframeOrderNo = room.TimeframeOrderNo;

                                        nr.RecycledBy = classroom.RecycledBy;
                                        nr.RecycledOn = classroom.RecycledOn;
                                        nr.AllDay = classroom.AllDay;
                                        nr.TimeframeIndexes = classroom.TimeframeIndexes;
                                        nr.CreatedOn = room.CreatedOn;
                                        nr.CreatedBy = room.CreatedBy;
                                        nr.EditedBy = room.EditedBy;
                                        nr.EditedOn = room.EditedOn;

                                        //set the group row id
                                        nr.GroupRowID = classroom.GroupRowID;

                                        // Each copy is saved as soon as it is built, which costs
                                        // one round trip per copy.
                                        db.DO_RoomAvailabilities.Add(nr);
                                        await db.SaveChangesAsync();
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // The result holds only the rows built from items, never the copies made for existing
            // activities.
            return result;
        }

        /// <summary>
        /// Builds one RoomChanges entry per room that has lessons on the date. Each entry counts
        /// moved lessons, the students moving out and in, and how many absences are covered.
        /// </summary>
        public static async Task<IEnumerable<RoomChanges>> GetRoomChangesForDate(int calendarId, DateTime date,
            int requestorId)
        {
            // Access is checked before any context is opened, so a refused requestor causes no
            // query.
            await DataAccessSecurity.CheckCalendarAccess(calendarId, requestorId);

            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                List<RoomChanges> rChanges = new List<RoomChanges>();

                // The day's lessons, with their absences, come from the calendar's lesson digest
                // for the date; a lesson moves when its room, timeframe and group row have a
                // replacement room, and an absence is covered when a teacher is assigned.
                var lessons = await db.StoredProcedures.DO_GetLessonDigest(calendarId, date.Date);
                // A move is keyed by original room code, timeframe order number and group row.
                // Only replacements with a non-empty room code count.
                var moves = await (from a in db.DO_RoomAvailabilities
                                   join b in db.DO_RoomReplacements on a.Id equals b.RoomAvailabilityID
                                   where a.CalendarID == calendarId && a.Date.Date == date.Date
                                       && b.ReplacementRoomCode != null && b.ReplacementRoomCode != ""
                                   select new { a.RoomCode, a.TimeframeOrderNo, b.GroupRowID, b.ReplacementRoomCode }).ToArrayAsync();
                // An absence counts as covered only when its replacement has a non-empty teacher
                // code. The group row is kept so one absence can be covered per group.
                var covered = await db.DO_TeacherReplacements
                    .Where(a => a.TeacherAbsence.CalendarID == calendarId && a.TeacherAbsence.Date.Date == date.Date
                        && a.ReplacementTeacherCode != null && a.ReplacementTeacherCode != "")
                    .Select(a => new { a.TeacherAbsenceID, a.GroupRowID }).ToArrayAsync();

                // One entry per room that has lessons on the date.
                foreach (var room in lessons.Where(l => l.RoomID.HasValue).GroupBy(l => new { RoomID = l.RoomID.Value, l.RoomCode, l.RoomName }))
                {
                    // Moved-out lessons are this room's lessons that have a matching move. For
                    // example, two lessons with 25 and 30 students give 2 replacements and 55
                    // students moved out.
                    var movedOut = room.Where(l => moves.Any(m => m.RoomCode == l.RoomCode && m.TimeframeOrderNo == l.TimeframeOrderNo && m.GroupRowID == l.GroupRowID)).ToArray();
                    // Moved-in lessons are searched across all of the day's lessons, not just this
                    // room's, for moves whose replacement code is this room. Students on lessons
                    // with no count add zero.
                    var movedIn = lessons.Where(l => moves.Any(m => m.ReplacementRoomCode == room.Key.RoomCode && m.RoomCode == l.RoomCode && m.TimeframeOrderNo == l.TimeframeOrderNo && m.GroupRowID == l.GroupRowID));
                    // Absences are this room's lessons that carry an absence ID.
                    var absent = room.Where(l => l.AbsenceID.HasValue).ToArray();
                    rChanges.Add(new RoomChanges
                    {
                        RoomID = room.Key.RoomID,
                        Code = room.Key.RoomCode,
                        Name = room.Key.RoomName,
                        TotalReplacements = movedOut.Length,
                        TotalStudentsMovedOut = movedOut.Sum(l => l.Students ?? 0),
                        TotalStudentsMovedIn = movedIn.Sum(l => l.Students ?? 0),
                        TotalTeacherAbsences = absent.Length,
                        TotalTeacherReplacements = absent.Count(l => covered.Any(c => c.TeacherAbsenceID == l.AbsenceID && c.GroupRowID == l.GroupRowID))
                    });
                }
                // Rooms with no lessons on the date get no entry, so the list is empty when the
                // digest has no lessons with a room.
                return rChanges;
            }
        }
    }
}
