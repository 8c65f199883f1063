using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using SelteRia.Business.Daily;
using SelteRia.DBData;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;
using SelteRia.Logging;
using SelteRia.Model.Daily;
using SelteRia.Model.User;
using ZenvaFen.Security.Errors;
using ZenvaFen;
using FileType = ImportExport.FileType;
using Log = SelteRia.Logging.Log;

namespace SelteRia.Business.DailyOrganiser
{
    public class  RoomAvailabilityData
    {
        public static async Task<int> GetRoomAvailabilityCount(int schoolId, int requestorId)
        {
            await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);

            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                DO_RoomAvailability[] data = await db.DO_RoomAvailabilities.SelectNotDeleted().Where(x => x.CalendarID == schoolId).ToArrayAsync();
                int count = data.GroupBy(x => new {x.Date, x.RoomCode, x.TimeframeOrderNo, x.GroupRowID}).Count();
                return count;
            }
        }

        public static async Task<IEnumerable<RoomAvailability>> GetRoomAvailability_List(int schoolId,
            int requestorId)
        {
            await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);

            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                RoomAvailability[] data = await (from a in db.DO_RoomAvailabilities.SelectNotDeleted()
                        .SelectApproved()
                                                 join c in db.DO_Calendars.SelectNotDeleted() on a.CalendarID equals c.Id
                                                 where c.SchoolID == schoolId
                                                 select new RoomAvailability(a)
                       )
                    .ToArrayAsync();

                return data;
            }
        }

        public static async Task<IEnumerable<RoomAvailability>> GetRoomAvailability_List(int schoolId, bool notRecycled,
            int requestorId)
        {
            await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);

            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                RoomAvailability[] data = await (from a in db.DO_RoomAvailabilities
                                                     .Where(x => !notRecycled || x.RecycledOn == null)
                        .SelectApproved()
                                                 join c in db.DO_Calendars
                                                     .Where(x => !notRecycled || x.RecycledOn == null) on a
                                                     .CalendarID
                                                     equals c.Id
                                                 where c.SchoolID == schoolId
                                                 select new RoomAvailability(a)
                       ).ToArrayAsync();
                return data;
            }
        }

        public static async Task<IEnumerable<RoomAvailability>>
            GetRoomAvailability_ListForRoom(int schoolId, int requestorId, int calendarId, DateTime date,
                                            string roomCode)
        {
            await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);

            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                return await db.DO_RoomAvailabilities
                    .Where(x => x.CalendarID == calendarId && x.Date == date.Date && x.RoomCode == roomCode && !x.Obsolete)
                    .Select(y => new RoomAvailability(y))
                    .ToArrayAsync();
            }
        }

        public static async Task<IEnumerable<RoomAvailability>> GetRoomAvailability_ListForCalendar(int calendarId,
            DateTime date, int requestorId)
        {
            await DataAccessSecurity.CheckCalendarAccess(calendarId, requestorId);


            List<RoomAvailability> result = new List<RoomAvailability>();

            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                var availabilities = await db.DO_RoomAvailabilities
                    .Where(a => a.CalendarID == calendarId && a.Date.Date == date.Date && !a.Obsolete)
                    .ToArrayAsync();

                foreach (DO_RoomAvailability roomAvailability in availabilities)
                {
                    result.Add(new RoomAvailability(roomAvailability));
                }
            }


            return result.ToArray();
        }

        public static async Task<IEnumerable<RoomAvailability>> GetRoomAvailability_ListForCalendar(int calendarId,
            int requestorId)
        {
            await DataAccessSecurity.CheckCalendarAccess(calendarId, requestorId);


            List<RoomAvailability> result = new List<RoomAvailability>();

            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                var availabilities = await db.DO_RoomAvailabilities
                    .Where(a => a.CalendarID == calendarId && !a.Obsolete)
                    .ToArrayAsync();

                foreach (DO_RoomAvailability roomAvailability in availabilities)
                {
                    result.Add(new RoomAvailability(roomAvailability));
                }
            }


            return result.ToArray();
        }

        public static async Task<IEnumerable<RoomAvailability>> GetRoomAvailability_ListForCalendar(int calendarId,
            DateTime startDate,
            DateTime endDate, int requestorId)
        {
            return await GetRoomAvailability_ListForCalendars(new[] { calendarId }, startDate, endDate, requestorId);
        }

        public static async Task<IEnumerable<RoomAvailability>>
            GetRoomAvailability_ListForCalendars(int[] calendarIds, DateTime startDate,
                                                 DateTime endDate, int requestorId)
        {
            await DataAccessSecurity.CheckCalendarAccess(calendarIds, requestorId);


            List<RoomAvailability> result = new List<RoomAvailability>();

            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                var availabilities = await db.DO_RoomAvailabilities.SelectNotDeleted()
                    .Where(a => a.CalendarID.HasValue && calendarIds.Contains(a.CalendarID.Value) && a.Date.Date >= startDate.Date &&
                                a.Date.Date <= endDate.Date)
                    .SelectApproved()
                    .ToArrayAsync();

                foreach (DO_RoomAvailability roomAvailability in availabilities)
                {
                    result.Add(new RoomAvailability(roomAvailability));
                }
            }


            return result.ToArray();
        }

        public static async Task<RoomAvailability> GetRoomAvailability(int itemId, int requestorId)
        {
            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                DO_RoomAvailability data = await db.DO_RoomAvailabilities.SelectNotDeleted()
                    .FirstOrDefaultAsync(x => x.Id.Equals(itemId));

                await DataAccessSecurity.CheckRoomAvailabilityAccess(data.Id, requestorId);

                RoomAvailability result = new RoomAvailability(data);

                List<RoomReplacement> repls = await db.DO_RoomReplacements.SelectApproved().Where(x => x.RoomAvailabilityID == data.Id)
                    .Select(y => new RoomReplacement(y)).ToListAsync();
                foreach (var rep in repls)
                {
                    if (rep.DuplicateRoomReplacementID != null)
                    {
                        rep.AddDuplicate(new RoomReplacement(await db.DO_RoomReplacements.SelectApproved().FirstOrDefaultAsync(x => x.Id.Equals((int)rep.DuplicateRoomReplacementID))));
                    } 
                }
                result.Replacements.AddRange(repls);
                return result;
            }
        }

        public static RoomAvailability GetNewRoomAvailability(string name, int requestorId)
        {
            return new RoomAvailability(new DO_RoomAvailability()
            {
                Id = 0,
                CalendarID = 0,
                Date = DatesAndTimes.Now,
                TimeframeOrderNo = 0,
                RoomCode = null,
                RoomAvailabilityReasonID = 0,
                Available = false,
                AllDay = false,
                TimeframeIndexes = 0,
                CreatedOn = DatesAndTimes.Now,
                CreatedBy = requestorId,
                EditedOn = DatesAndTimes.Now,
                EditedBy = requestorId,
                RecycledOn = null,
                RecycledBy = null
            });
        }

        public static async Task<RoomAvailability> AddRoomAvailability(RoomAvailability item, int schoolId,
            int requestorId)
        {
            return (await AddRoomAvailabilities(new RoomAvailability[] { item }, schoolId, null, null, requestorId))
                .FirstOrDefault();
        }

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
                        var ns = await db.DO_RoomAvailabilities.SelectNotDeleted()
                            .Join(db.DO_Calendars.SelectNotDeleted()
                                      .Where(a => a.SchoolID == schoolId
                                                  && a.Date == date),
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

        public static async Task AddRoomAvailabilities(TDSContext useDb, IEnumerable<DO_RoomAvailability> items,
            int requestorId, bool force = false)
        {
            var dates = items.Select(a => new { a.Date, classroom = a.CalendarID })
                .Distinct();

            //get all avilabilities on this date for this school and classroom
            var ns = await useDb.DO_RoomAvailabilities.SelectNotDeleted()
                .Join(useDb.DO_Calendars.SelectNotDeleted()
                                      .Where(a => dates.Any(b => a.Id == b.classroom && a.Date.Date == b.Date.Date)),
                                  a => a.CalendarID, c => c.Id,
                                  (a, c) => a)
                .ToListAsync();

            foreach (var item in items)
            {
                //forces the use of approved calendar entries only
                if (!force)
                {
                    var calendar = await useDb.DO_Calendars.SelectNotDeleted()
                        .Where(a => a.Id == item.CalendarID).Select(a => new
                        {
                            a.Approved
                        }).FirstOrDefaultAsync();
                    if (!calendar.Approved) continue;
                }

                var conflict = ns.Where(a => a.Date == item.Date && a.TimeframeOrderNo == item.TimeframeOrderNo)
                                 .AsQueryable();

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

                conflict = conflict.Where(a => a.RoomCode == item.RoomCode).AsQueryable();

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
                    await useDb.SaveChangesAsync();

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
            if (ns.Any((a => a.Approved == false)))
            {
                foreach (var a in ns.Where(a => a.Approved == false))
                {
                    a.Approved = true;
                }
            }
            await useDb.SaveChangesAsync();
        }

        public static async Task<IEnumerable<RoomAvailability>> AddRoomAvailabilities_V3(
            IEnumerable<RoomAvailability> items, int schoolId, FileType? fileType, int? fileId, int requestorId,
            bool updateStats = true)
        {
            List<RoomAvailability> result = new List<RoomAvailability>();

            if (!items.Any())
                return result;

            await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);


            int? dofId = null;
            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                db.Database.SetCommandTimeout(timeout: 300);

                if (items.Where(a => a.ID > 0).Any())
                {
                    throw new InvalidInputException("An existing room availability cannot be added, it must be updated");
                }


                foreach (RoomAvailability item in items)
                {
                    item.CreatedBy = requestorId;
                    item.CreatedOn = DatesAndTimes.Now;
                    item.EditedBy = requestorId;
                    item.EditedOn = DatesAndTimes.Now;
                    DO_RoomAvailability data = item.RoomAvailabilityData;
                    db.DO_RoomAvailabilities.Add(data);
                    result.Add(new RoomAvailability(data));

                    dofId = dofId ?? await db.DO_Calendars.Where(a => a.Id.Equals(item.CalendarID)).Select(a => a.DOFID).FirstOrDefaultAsync();
                }

                await db.SaveChangesAsync();
                foreach (RoomAvailability item in result)
                {
                    item.RefreshIDs();
                }


                await Logging.Log.MultiLog(SelteRia.Logging.Log.Operation.Add, Log.DataType.RoomAvailability, FileType.DOF, dofId, "ID", null, "{RoomCode}", "RoomCode", "TimeframeOrderNo", result.ToArray(), requestorId, schoolId, db);
                await db.SaveChangesAsync();
            }

            return result;
        }

        public static async Task<RoomAvailability> UpdateRoomAvailability(int calendarId, RoomAvailability item,
            int requestorId)
        {
            return (await UpdateRoomAvailabilities(calendarId, new RoomAvailability[] { item }, null, null, requestorId))
                .FirstOrDefault();
        }

        public static async Task<IEnumerable<RoomAvailability>>
            UpdateRoomAvailabilities(int calendarId, IEnumerable<RoomAvailability> items, FileType? fileType,
                int? fileId, int requestorId)
        {
            List<RoomAvailability> result = new List<RoomAvailability>();

            if (items.Any())
            {
                await DataAccessSecurity.CheckRoomAvailabilityAccess(items.Select(p => p.ID).ToArray(), requestorId);


                using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
                {
                    TypedLogChangeSetCollection<RoomAvailability> logs = new TypedLogChangeSetCollection<RoomAvailability>();
                    foreach (RoomAvailability item in items)
                    {
                        DO_Calendar calendar = await db.DO_Calendars
                            .Where(a => a.Id.Equals(item.CalendarID)).FirstOrDefaultAsync();

                        int? dofId = calendar?.DOFID;
                        int? schoolId = calendar?.SchoolID;
                        if (item.ID == 0)
                            throw new InvalidInputException(
                                "A new room availability cannot be updated, it must be inserted");

                        var changeSet = new TypedLogChangeSet<RoomAvailability>(item.ID, $"{item.ID}", $"{item.ID}", item, FileType.DOF, dofId, schoolId);
                        logs.Add(changeSet);

                        DO_RoomAvailability dItem = db.DO_RoomAvailabilities
                            .Where(p => p.Id.Equals(item.ID)).FirstOrDefault();


                        changeSet.LoggedChange(dItem, item, nameof(dItem.CalendarID), nameof(RoomAvailability.CalendarID));
                        changeSet.LoggedChange(dItem, item, nameof(dItem.Date));
                        changeSet.LoggedChange(dItem, item, nameof(dItem.CalendarActivityRoomID));
                        changeSet.LoggedChange(dItem, item, nameof(dItem.RoomCode));
                        changeSet.LoggedChange(dItem, item, nameof(dItem.TimeframeOrderNo));
                        changeSet.LoggedChange(dItem, item, nameof(dItem.RoomAvailabilityReasonID), nameof(RoomAvailability.RoomAvailabilityReasonID));
                        changeSet.LoggedChange(dItem, item, nameof(dItem.Available));

                        dItem.EditedOn = DatesAndTimes.Now;
                        dItem.EditedBy = requestorId;

                        result.Add(new RoomAvailability(dItem));
                    }

                    await Logging.Log.LogTypedChangeSet(SelteRia.Logging.Log.Operation.Edit, Log.DataType.RoomAvailability, fileType, fileId, logs, requestorId, db);
                    await db.SaveChangesAsync();

                    foreach (RoomAvailability item in result)
                        item.RefreshIDs();

                    int[] itemIds = result.Select(a => a.ID).ToArray();

                    DO_RoomReplacement[] replacements = db.DO_RoomReplacements.Where(a => itemIds.Contains(a.RoomAvailabilityID)).ToArray();

                    foreach (var item in result.Join(replacements, a => a.ID, b => b.RoomAvailabilityID, (a, b) => new { Available = a, Replacement = b }))
                    {
                        item.Available.Replacements.Add(new RoomReplacement(item.Replacement));
                    }
                }
            }

            return result;
        }

        public static async Task<IEnumerable<RoomAvailability>> UpdateRoomAvailabilities_V3(
            IEnumerable<RoomAvailability> items, FileType? fileType,
            int? fileId, int requestorId)
        {
            List<RoomAvailability> result = new List<RoomAvailability>();

            if (items.Any())
            {
                await DataAccessSecurity.CheckRoomAvailabilityAccess(items.Select(p => p.ID).ToArray(), requestorId);

                using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
                {
                    TypedLogChangeSetCollection<RoomAvailability> logs = new TypedLogChangeSetCollection<RoomAvailability>();
                    foreach (RoomAvailability item in items)
                    {
                        DO_Calendar calendar = await db.DO_Calendars
                            .Where(a => a.Id.Equals(item.CalendarID)).FirstOrDefaultAsync();

                        int? dofId = calendar?.DOFID;
                        int? schoolId = calendar?.SchoolID;

                        if (item.ID == 0)
                        {
                            throw new InvalidInputException("A new room availability cannot be updated, it must be inserted");
                        }

                        var changeSet = new TypedLogChangeSet<RoomAvailability>(item.ID, $"{item.ID}", $"{item.ID}", item, FileType.DOF, dofId, schoolId);
                        logs.Add(changeSet);

                        DO_RoomAvailability dItem = db.DO_RoomAvailabilities
                            .Where(p => p.Id.Equals(item.ID)).FirstOrDefault();


                        changeSet.LoggedChange(dItem, item, nameof(dItem.CalendarID), nameof(RoomAvailability.CalendarID));
                        changeSet.LoggedChange(dItem, item, nameof(dItem.Date));
                        changeSet.LoggedChange(dItem, item, nameof(dItem.RoomCode));
                        changeSet.LoggedChange(dItem, item, nameof(dItem.TimeframeOrderNo));
                        changeSet.LoggedChange(dItem, item, nameof(dItem.RoomAvailabilityReasonID), nameof(RoomAvailability.RoomAvailabilityReasonID));
                        changeSet.LoggedChange(dItem, item, nameof(dItem.CalendarActivityRoomID), nameof(RoomAvailability.CalendarActivityRoomID));
                        changeSet.LoggedChange(dItem, item, nameof(dItem.CalendarActivityTimeframeID), nameof(RoomAvailability.CalendarActivityTimeframeID));
                        changeSet.LoggedChange(dItem, item, nameof(dItem.Available));

                        dItem.EditedOn = DatesAndTimes.Now;
                        dItem.EditedBy = requestorId;

                        result.Add(new RoomAvailability(dItem));
                    }

                    await Logging.Log.LogTypedChangeSet(SelteRia.Logging.Log.Operation.Edit, Log.DataType.RoomAvailability, fileType, fileId, logs, requestorId, db);
                    await db.SaveChangesAsync();

                    foreach (RoomAvailability item in result)
                    {
                        item.RefreshIDs();
                    }

                    int[] itemIds = result.Select(a => a.ID).ToArray();

                    DO_RoomReplacement[] replacements = await db.DO_RoomReplacements.Where(a => itemIds.Contains(a.RoomAvailabilityID)).ToArrayAsync();

                    foreach (var item in result.Join(replacements, a => a.ID, b => b.RoomAvailabilityID, (a, b) => new { Available = a, Replacement = b }))
                    {
                        item.Available.Replacements.Add(new RoomReplacement(item.Replacement));
                    }
                }
            }

            return result;
        }

        public static async Task DeleteRoomAvailability(int itemId, int calendarId, int requestorId,
            TDSContext db = null)
        {
            await DeleteRoomAvailabilities(new int[] { itemId }, calendarId, requestorId, db);
        }

        public static async Task DeleteRoomAvailabilities(IEnumerable<int> itemIds, int calendarId, int requestorId,
            TDSContext db = null)
        {
            if(db == null)
                db = new TDSContext(TDSContext.ConnectionType.Primary);

            var availabilities = await db.DO_RoomAvailabilities.SelectNotDeleted().Where(a => itemIds.Contains(a.Id))
                .ToListAsync();

            var dates = availabilities.Select(a => a.Date.Date).Distinct()
                .OrderBy(a => a);
            foreach (var date in dates)
            {
                //get all avilabilities on this date for this school and classroom
                var ns = await db.DO_RoomAvailabilities.SelectNotDeleted()
                    .Join(db.DO_Calendars.SelectNotDeleted()
                                          .Where(a => a.Id == calendarId
                                                      && a.Date == date),
                                      a => a.CalendarID, c => c.Id,
                                      (a, c) => a)
                    .Where(a => a.Date == date)
                    .ToListAsync();

                //reset the duplicate id
                foreach (DO_RoomAvailability availability in availabilities)
                {
                    List<DO_RoomReplacement> temp = await db.DO_RoomReplacements.SelectNotDeleted().Where(r => r.RoomAvailabilityID.Equals(availability.Id))
                        .ToListAsync();
                    var ids = temp.Select(a => (int?) a.Id).ToList();
                    List<DO_RoomReplacement> temp2 = await db.DO_RoomReplacements.SelectNotDeleted().Where(
                        r => r.DuplicateRoomReplacementID.Equals( availability.DuplicateRoomAvailabilityID )
                             || ids.Contains( r.DuplicateRoomReplacementID )).ToListAsync();
                    foreach (DO_RoomReplacement r in temp2)
                    {
                        r.RecycledBy = requestorId;
                        r.RecycledOn = DatesAndTimes.Now;
                        r.EditedBy = requestorId;
                        r.EditedOn = DatesAndTimes.Now;
                        db.DO_RoomReplacements.RemoveRange(r);
                    }
                }

                foreach (DO_RoomAvailability item in availabilities)
                {
                    var roomItems = ns.Where(a => a.TimeframeOrderNo == item.TimeframeOrderNo && a.RoomCode == item.RoomCode);
                    foreach (var item2 in roomItems)
                    {
                        item2.RecycledOn = DatesAndTimes.Now;
                        item2.RecycledBy = requestorId;
                        item2.EditedBy = requestorId;
                        item2.EditedOn = DatesAndTimes.Now;
                    }
                    await db.SaveChangesAsync();
                    await Logging.Log.LogDelete(SelteRia.Logging.Log.DataType.RoomAvailability, FileType.DOF,
                        db.DO_Calendars.SelectActive().Where(a => a.Id == item.CalendarID).Select(a => (int?) a.DOFID)
                            .FirstOrDefault(), new RoomAvailability(item), requestorId, db);
                    item.RecycledBy = requestorId;
                    item.RecycledOn = DatesAndTimes.Now;
                    db.DO_RoomAvailabilities.Remove(item);
                }

                await db.SaveChangesAsync();
            }
        }

        public static async Task DeleteRoomAvailabilities_V3(IEnumerable<int> itemIds, int requestorId)
        {
            await DataAccessSecurity.CheckRoomAvailabilityAccess(itemIds, requestorId);

            int? dofId = null;
            List<RoomAvailability> availItems = new List<RoomAvailability>();
            List<RoomReplacement> availabilityReplacements = new List<RoomReplacement>();
            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                

                DO_RoomAvailability[] data = await db.DO_RoomAvailabilities
                    .Where(a => itemIds.Contains(a.Id)).ToArrayAsync();
                availItems.AddRange(data.Select(a => new RoomAvailability(a)));

          

                foreach (DO_RoomAvailability item in data)
                {
                    dofId = dofId ?? await db.DO_Calendars.Where(a => a.Id.Equals(item.CalendarID)).Select(a => a.DOFID)
                                .FirstOrDefaultAsync();
                }

                bool done = false;
                int count = 5;
                while (!done && count > 0)
                {
                    try
                    {
                        DO_RoomReplacement[] replacements =  await db.DO_RoomReplacements.Where(a => itemIds.Contains(a.RoomAvailabilityID)).ToArrayAsync();
                        availabilityReplacements.AddRange(replacements.Select(a => new RoomReplacement(a)));
                
                        if (availabilityReplacements.Any())
                            db.DO_RoomReplacements.RemoveRange(replacements);

                        db.DO_RoomAvailabilities.RemoveRange(data);

                        await db.SaveChangesAsync();

                        if (availabilityReplacements.Any())
                            await Log.MultiLog(Log.Operation.Delete, Log.DataType.RoomReplacement, FileType.DOF, dofId, "ID", "{ReplacementRoomCode}", "ReplacementRoomCode", "TimeframeOrderNo", availabilityReplacements.ToArray(), requestorId, db);
                        await Log.MultiLog(Log.Operation.Delete, Log.DataType.RoomAvailability, FileType.DOF, dofId, "ID", "{RoomCode}", "RoomCode", "TimeframeOrderNo", availItems.ToArray(), requestorId, db);


                        await db.SaveChangesAsync();
                        done = true;
                    }
                    catch (DbUpdateConcurrencyException ex)
                    {

                    }
                    finally
                    {
                        count--;
                    }
                }

               
            }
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
