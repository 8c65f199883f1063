/*
 * Adds room availability rows and their room replacements for a batch of items, skipping any that
 * clash with availability already stored for the same calendar and date. The method first loads
 * every non-deleted availability belonging to the calendars and dates in the batch. Each item's
 * candidates are then filtered in memory to find a conflict, and one row is written per
 * replacement of that item. Each new row is saved at once so its generated Id can be linked to the
 * replacement. At the end, every loaded availability that was unapproved is flagged approved and
 * saved.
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
    public partial class RoomAvailabilityData
    {
        public static async Task AddRoomAvailabilities(TDSContext useDb, IEnumerable<DO_RoomAvailability> items,
            int requestorId, bool force = false)
        {
            // Distinct pairs of date and calendar id; these restrict the preload below to the
            // calendars that appear in the batch on those dates.
            var dates = items.Select(a => new { a.Date, classroom = a.CalendarID })
                .Distinct();

            //get all avilabilities on this date for this school and classroom
            var ns = await useDb.DO_RoomAvailabilities.SelectNotDeleted()
                .Join(useDb.DO_Calendars.SelectNotDeleted()
                                      .Where(a => dates.Any(b => a.Id == b.classroom && a.Date.Date == b.Date.Date)),
                                  a => a.CalendarID, c => c.Id,
                                  (a, c) => a)
                .ToListAsync();

            // Items are handled one at a time, each with its own round trips to the database, so a
            // large batch means many queries and saves.
            foreach (var item in items)
            {
                //forces the use of approved calendar entries only
                if (!force)
                {
                    // Unless force is true, an item whose calendar is not approved is skipped
                    // entirely, and none of its replacements are written.
                    var calendar = await useDb.DO_Calendars.SelectNotDeleted()
                        .Where(a => a.Id == item.CalendarID).Select(a => new
                        {
                            a.Approved
                        }).FirstOrDefaultAsync();
                    if (!calendar.Approved) continue;
                }

                // Candidate conflicts match Date exactly, including its time part, and
                // TimeframeOrderNo. The filters below narrow this list in memory and add no query.
                var conflict = ns.Where(a => a.Date == item.Date && a.TimeframeOrderNo == item.TimeframeOrderNo)
                                 .AsQueryable();

                // Room codes containing "Add Rm" are narrowed by activity room only. For other
                // codes, the activity room narrows the set when the item's own
                // CalendarActivityRoomID agrees with it; otherwise the activity timeframe does so
                // under the same rule.
                if (item.RoomCode.Contains("Add Rm"))
                {
                    if (item.RoomCode.Contains("Add Rm") && item.CalendarActivityRoom != null)
                        conflict = conflict.Where(a => a.CalendarActivityRoomID == item.CalendarActivityRoom.Id);
                }
                else if (item.CalendarActivityRoom != null)
                {
                    if (item.CalendarActivityRoom != null && item.CalendarActivityRoomID == item.CalendarActivityRoom.Id)
                        conflict = conflict.Where(a => a.CalendarActivityRoomID == item.CalendarActivityRoom.Id);
                }
                else if (item.CalendarActivityTimeframe != null)
                {
                    if (item.CalendarActivityTimeframe != null && item.CalendarActivityTimeframeID == item.CalendarActivityTimeframe.Id)
                        conflict = conflict.Where(a => a.CalendarActivityTimeframeID == item.CalendarActivityTimeframe.Id);
                }

                // Room code must always match. For example, an existing row with TimeframeOrderNo
                // 3 and room code "B12" conflicts with an item for timeframe 3 in "B12", but not
                // with one in "B14".
                conflict = conflict.Where(a => a.RoomCode == item.RoomCode).AsQueryable();

                // One availability row is created for each replacement, so an item with no
                // replacements adds nothing.
                foreach (var replacement in item.Replacements)
                {
                    if (conflict.Any(a => a.Date.Date == item.Date.Date && a.TimeframeOrderNo == item.TimeframeOrderNo && a.RoomCode == item.RoomCode))
                        continue;
                    var nr = new DO_RoomAvailability();
                    nr.CalendarID = item.CalendarID;
                    nr.CalendarActivityRoomID = item.CalendarActivityRoomID;
                    nr.Approved = item.Approved;
                    nr.CalendarActivityTimeframeID = item.CalendarActivityTimeframeID;
                    nr.Available = item.Available;
                    nr.RoomAvailabilityReasonID = item.RoomAvailabilityReasonID;
                    nr.Date = item.Date;
                    nr.RoomCode = item.RoomCode;

                    nr.TimeframeOrderNo = item.TimeframeOrderNo;
                    nr.RecycledBy = item.RecycledBy;
                    nr.RecycledOn = item.RecycledOn;
                    nr.AllDay = item.AllDay;
                    nr.GroupRowID = item.GroupRowID;
                    nr.TimeframeIndexes = item.TimeframeIndexes;
                    nr.CreatedOn = DatesAndTimes.Now;
                    nr.CreatedBy = requestorId;
                    nr.EditedBy = requestorId;
                    nr.EditedOn = DatesAndTimes.Now;

                    useDb.DO_RoomAvailabilities.Add(nr);
                    // Saved straight away so that nr.Id holds its generated key before the
                    // replacement below points at it.
                    await useDb.SaveChangesAsync();

                    // Only replacements with a non-zero Id are stamped, linked to the new row,
                    // shared the row's GroupRowID and added.
                    if (replacement.Id != 0)
                    {
                        replacement.CreatedOn = DatesAndTimes.Now;
                        replacement.CreatedBy = requestorId;
                        replacement.EditedOn = DatesAndTimes.Now;
                        replacement.EditedBy = requestorId;
                        replacement.RoomAvailabilityID = nr.Id;
                        replacement.GroupRowID = nr.GroupRowID;
                        useDb.DO_RoomReplacements.Add(replacement);
                        await useDb.SaveChangesAsync();
                    }
                }
            }
            // Every unapproved availability in the preloaded set is approved, whether or not it
            // conflicted with an item.
            if (ns.Any((a => a.Approved == false)))
            {
                foreach (var a in ns.Where(a => a.Approved == false))
                {
                    a.Approved = true;
                }
            }
            // This final save is what writes the approval flags set above.
            await useDb.SaveChangesAsync();
        }
    }
}
