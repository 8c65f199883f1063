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

        public static async Task<IEnumerable<RoomAvailability>> AddRoomAvailabilities(
            IEnumerable<RoomAvailability> items, int schoolId, FileType? fileType, int? fileId, int requestorId,
            bool updateStats = true, bool isEditAllRoom = true)
        {
            if (!items.Any())
                return new List<RoomAvailability>();
            List<RoomAvailability> result = new List<RoomAvailability>();
            int? dofId = null;
            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
            {

                db.Database.SetCommandTimeout(timeout: 300);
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
                    DO_RoomAvailability availRm = item.RoomAvailabilityData;
                    db.DO_RoomAvailabilities.Add(availRm);
                    result.Add(new RoomAvailability(availRm));
                }

                await db.SaveChangesAsync();
                if (isEditAllRoom)
                {
                    var availabilityIds = result.Where(a => a.ID > 0).Select(a => a.ID).ToArray();
                    var dates = result.Select(a => a.Date.Date).Distinct().OrderBy(a => a);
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
                                foreach (var classroom in ns.ToArray())
                                {
                                    if (classroom.TimeframeOrderNo == room.TimeframeOrderNo)
                                    {
                                        //do not duplicate entries
                                        var oldRoom = ns.FirstOrDefault(a => !availabilityIds.Contains(a.Id) &&
                                                                                a.RoomCode == room.RoomCode);
                                        if (oldRoom != null)
                                        {
                                            ns.Remove(oldRoom);
                                            await db.SaveChangesAsync();
                                        }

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

                                        db.DO_RoomAvailabilities.Add(nr);
                                        await db.SaveChangesAsync();
                                    }
                                }
                            }
                        }
                    }
                }

                foreach (RoomAvailability e in result)
                    e.RefreshIDs();
            }

            return result;
        }

        public static async Task<IEnumerable<RoomChanges>> GetRoomChangesForDate(int calendarId, DateTime date,
            int requestorId)
        {
            await DataAccessSecurity.CheckCalendarAccess(calendarId, requestorId);

            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                List<RoomChanges> rChanges = new List<RoomChanges>();

                int schoolId = await (from a in db.DO_Calendars
                    where
                        calendarId == a.Id
                    select a.SchoolID).FirstAsync();

                await LessonDigest.PopulateArchive(date, date, db, schoolId, calendarId);
                
                rChanges = await ArchiveLessonDigest.GetRoomChanges(calendarId, date, requestorId,  db);
                return rChanges;
            }
        }
    }
}
