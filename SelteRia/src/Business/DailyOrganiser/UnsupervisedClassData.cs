/*
 * Reads, adds, updates and deletes unsupervised class rows in DO_UnsupervisedClasses, wrapping
 * each row in the UnsupervisedClass model. Reads and writes first await a DataAccessSecurity check
 * on the calendars, school or class IDs involved, then open their own primary TDSContext for the
 * length of the call. The single-item and older-named methods forward to the batch methods ending
 * in _V3, which each save everything with one SaveChangesAsync call. Adds and deletes log through
 * MultiLog against a DOF file ID taken from an item's calendar, while updates log per-field change
 * sets through LogTypedChangeSet.
 */
using static SelteRia.Business.ImportExport;
using Microsoft.EntityFrameworkCore;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;
using SelteRia.Logging;
using SelteRia.Model.Daily;
using SelteRia.Model.Timetabling;
using ZenvaFen;
using ZenvaFen.Security.Errors;

namespace SelteRia.Business.DailyOrganiser
{
    public partial class UnsupervisedClassData
    {
        /// <summary>
        /// Returns every row of the calendar as an array; the filter uses calendarId only.
        /// </summary>
        public static async Task<IEnumerable<UnsupervisedClass>> GetUnsupervisedClass_List(int schoolId,
                                                                                           int calendarId,
                                                                                           DateTime startDate,
                                                                                           int requestorId)
        {
            await DataAccessSecurity.CheckCalendarAccess(calendarId, requestorId);
            using (var connection = new TDSContext(TDSContext.ConnectionType.Primary, false))
            {
                // ToArrayAsync loads the rows before the context is disposed, and the ToArray on
                // the return runs the deferred Select inside the using block, so the caller gets
                // no lazy sequence.
                var dbResult = await connection.DO_UnsupervisedClasses.Where(p => p.CalendarID.Equals(calendarId)).ToArrayAsync();
                var modelResult = dbResult.Select(item => new UnsupervisedClass(item));
                return modelResult.ToArray();
            }
        }
        /// <summary>
        /// Same calendar filter as the overload above, but the rows are collected into a List
        /// instead.
        /// </summary>
        public static async Task<IEnumerable<UnsupervisedClass>> GetUnsupervisedClass_List(int schoolId,
                                                                                           int calendarId,
                                                                                           bool notRecycled,
                                                                                           int requestorId)
        {
            await DataAccessSecurity.CheckCalendarAccess(calendarId, requestorId);
            using (var connection = new TDSContext(TDSContext.ConnectionType.Primary, false))
            {
                var result = new List<UnsupervisedClass>();
                var dbResult = await connection.DO_UnsupervisedClasses.Where(p => p.CalendarID.Equals(calendarId)).ToArrayAsync();
                foreach (var item in dbResult)
                    result.Add(new UnsupervisedClass(item));
                return result;
            }
        }

        /// <summary>
        /// Wraps the single ID in a one-element array so that the calendar access check and the
        /// query follow the batch path.
        /// </summary>
        public static async Task<IEnumerable<UnsupervisedClass>> GetUnsupervisedClass_ListForCalendar(int calendarId,
                                                                                                      int requestorId)
        {
            return await GetUnsupervisedClass_ListForCalendars(new[] { calendarId }, requestorId);
        }

        public static async Task<IEnumerable<UnsupervisedClass>> GetUnsupervisedClass_ListForCalendars(int[] calendarIds,
                                                                                                       int requestorId)
        {
            await DataAccessSecurity.CheckCalendarAccess(calendarIds, requestorId);
            var result = new List<UnsupervisedClass>();
            using (var db = new TDSContext(TDSContext.ConnectionType.Primary, false))
            {
                // Contains is sent to the database as an IN list; an empty calendarIds array
                // yields an empty result.
                foreach (var item in await db.DO_UnsupervisedClasses.Where(p => calendarIds.Contains(p.CalendarID)).ToArrayAsync())
                    result.Add(new UnsupervisedClass(item));
            }
            return result.ToArray();
        }

        public static async Task<UnsupervisedClass> GetUnsupervisedClass(int itemId,
                                                                         int requestorId)
        {
            await DataAccessSecurity.CheckUnsupervisedClassAccessAsync(itemId, requestorId);
            using (var connection = new TDSContext(TDSContext.ConnectionType.Primary, false))
            {
                // The constructor in the final projection runs on the client for the matched row;
                // FirstOrDefaultAsync gives null when no row has this ID.
                return await
                    (from resp in connection.DO_UnsupervisedClasses
                     where resp.Id.Equals(itemId)
                     select new UnsupervisedClass(resp))
                    .FirstOrDefaultAsync();
            }
        }

        /// <summary>
        /// Builds an unsaved model in memory only: Id 0 marks it as new, which
        /// AddUnsupervisedClasses_V3 requires and UpdateUnsupervisedClasses_V3 rejects, and
        /// CalendarID 0 must be set by the caller before adding.
        /// </summary>
        public static UnsupervisedClass GetNewUnsupervisedClass(string name,
                                                                int requestorId)
        {
            return new UnsupervisedClass(new DO_UnsupervisedClass
            {
                Id = 0,
                CalendarID = 0,
                ClassCode = null,
                RollClassCode = null,
                Order = 0,
                CreatedOn = DatesAndTimes.Now,
                CreatedBy = requestorId,
                EditedOn = DatesAndTimes.Now,
                EditedBy = requestorId,
                RecycledOn = null,
                RecycledBy = null
            });
        }

        public static async Task<UnsupervisedClass> AddUnsupervisedClass(int calendarId,
                                                                         UnsupervisedClass item,
                                                                         int schoolId,
                                                                         int requestorId)
        {
            // The batch always returns one entry per input item, including an item matching an
            // existing row that was not inserted, so this returns the wrapper for the given item.
            return (await AddUnsupervisedClasses(calendarId, new[] { item }, schoolId, null, null, requestorId, true)).FirstOrDefault();
        }

        public static Task<IEnumerable<UnsupervisedClass>> AddUnsupervisedClasses(int calendarId, IEnumerable<UnsupervisedClass> items, int schoolId, FileType? fileType, int? fileId, int requestorId, bool updateStats)
        {
            return (AddUnsupervisedClasses_V3(items, schoolId, fileType, fileId, requestorId, updateStats));
        }
        public static async Task<IEnumerable<UnsupervisedClass>> AddUnsupervisedClasses_V3(IEnumerable<UnsupervisedClass> items,
                                                                                           int schoolId,
                                                                                           FileType? fileType,
                                                                                           int? fileId,
                                                                                           int requestorId,
                                                                                           bool updateStats)
        {
            var result = new List<UnsupervisedClass>();
            // An empty batch returns before any access check or connection is made.
            if (!items.Any()) return result;

            await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);
            await DataAccessSecurity.CheckCalendarAccess(items.Select(p => p.CalendarID).Distinct().ToArray(), requestorId);

            List<String> affectedTeachers = new List<String>();

            int? dofId = null;
            using (var db = new TDSContext(TDSContext.ConnectionType.Primary, false))
            {
                // Allows each database command up to 300 seconds.
                db.Database.SetCommandTimeout(300);

                // Reads the highest Order in the first item's calendar; FirstOrDefaultAsync gives
                // 0 when the calendar has no rows. If the maximum is 4, two new items get 5 and 6;
                // with no rows they get 1 and 2. The counter is shared by all items, whatever
                // calendar each names.
                var nextOrder = await db.DO_UnsupervisedClasses.Where(p => p.CalendarID.Equals(items.First().CalendarID))
                                                               .OrderByDescending(p => p.Order)
                                                               .Select(p => p.Order)
                                                               .FirstOrDefaultAsync();

                foreach (var item in items)
                {
                    // Skips the insert when the calendar already holds a row with the same
                    // RollClassCode and ClassCode. The query reads the database, not rows added
                    // earlier in this loop, so two equal items in one batch both pass this check.
                    if (!db.DO_UnsupervisedClasses.Any(a => a.CalendarID == item.CalendarID && a.RollClassCode == item.RollClassCode && a.ClassCode == item.ClassCode))
                    {
                        // Only items not matched above reach this test, so an item with a positive
                        // ID that matches an existing row is returned without error.
                        if (item.ID > 0)
                            throw new InvalidInputException("An existing unsupervised class cannot be added, it must be updated");

                        // Created and edited stamps are set only when the model reports no data;
                        // otherwise the values it already carries are kept.
                        if (item.HasData == false)
                        {
                            item.CreatedOn = DatesAndTimes.Now;
                            item.CreatedBy = requestorId;
                            item.EditedOn = DatesAndTimes.Now;
                            item.EditedBy = requestorId;
                        }
                        // Order is set before UnsupervisedClassData is read, so the added row
                        // carries the new position.
                        item.Order = ++nextOrder;
                        DO_UnsupervisedClass data = item.UnsupervisedClassData;
                        db.DO_UnsupervisedClasses.Add(data);
                    }

                    result.Add(new UnsupervisedClass(item.UnsupervisedClassData));
                    // Looks up the calendar's DOFID only while dofId is still null, so the first
                    // item whose calendar has a DOFID supplies it for the whole log.
                    dofId = dofId ?? db.DO_Calendars.Where(a => a.Id.Equals(item.CalendarID)).Select(a => a.DOFID).FirstOrDefault();
                }

                // Logged with the same context before SaveChangesAsync; the message template names
                // ClassCode and RollClassCode.
                await Log.MultiLog(Log.Operation.Add,
                                   Log.DataType.UnsupervisedClass,
                                   FileType.DOF,
                                   dofId,
                                   nameof(UnsupervisedClass.ID), null, "{ClassCode} {RollClassCode}",
                                   nameof(UnsupervisedClass.ClassCode), nameof(UnsupervisedClass.ClassCode),
                                   result.ToArray(),
                                   requestorId,
                                   schoolId,
                                   db);

                await db.SaveChangesAsync();
                // RefreshIDs is called only after the save has written the new rows.
                foreach (var item in result) item.RefreshIDs();
            }
            return result;
        }


        public static async Task<IEnumerable<UnsupervisedClass>> UpdateUnsupervisedClasses_V3(IEnumerable<UnsupervisedClass> items,
                                                                                              FileType? fileType,
                                                                                              int? fileId,
                                                                                              int requestorId)
        {
            var result = new List<UnsupervisedClass>();
            if (!items.Any()) return result;

            // Checks access both to the class IDs and to the calendars the items now name.
            await DataAccessSecurity.CheckUnsupervisedClassAccessAsync(items.Select(p => p.ID).ToArray(), requestorId);
            await DataAccessSecurity.CheckCalendarAccess(items.Select(p => p.CalendarID).Distinct().ToArray(), requestorId);

            using (var db = new TDSContext(TDSContext.ConnectionType.Primary, false))
            {
                db.Database.SetCommandTimeout(300);

                TypedLogChangeSetCollection<UnsupervisedClass> logs = new TypedLogChangeSetCollection<UnsupervisedClass>();

                foreach (var item in items)
                {
                    // Reads the calendar once per item; when it is missing, the DOF and school IDs
                    // in the change set stay null.
                    var calendar = await db.DO_Calendars.Where(a => a.Id.Equals(item.CalendarID)).FirstOrDefaultAsync();
                    int? dofId = calendar?.DOFID;
                    int? schoolId = calendar?.SchoolID;

                    // The ID check runs after the calendar lookup; any nonzero ID, including a
                    // negative one, passes it.
                    if (item.ID == 0)
                        throw new InvalidInputException("A new unsupervised class cannot be updated, it must be inserted");

                    TypedLogChangeSet<UnsupervisedClass> changeSet = new TypedLogChangeSet<UnsupervisedClass>(item.ID, item.ID.ToString(), item.ID.ToString(), item, FileType.DOF, dofId, schoolId);
                    logs.Add(changeSet);

                    // Single throws when no row has this ID, which stops the batch before anything
                    // is saved.
                    var dItem = db.DO_UnsupervisedClasses.Where(p => p.Id.Equals(item.ID)).Take(1).Single();

                    // Records CalendarID, ClassCode, RollClassCode and Order, comparing the stored
                    // row with the incoming item.
                    changeSet.LoggedChange(dItem, item, nameof(UnsupervisedClass.CalendarID));
                    changeSet.LoggedChange(dItem, item, nameof(UnsupervisedClass.ClassCode));
                    changeSet.LoggedChange(dItem, item, nameof(UnsupervisedClass.RollClassCode));
                    changeSet.LoggedChange(dItem, item, nameof(UnsupervisedClass.Order));

                    // The edit stamps are set on the tracked row, so SaveChangesAsync writes them.
                    dItem.EditedOn = DatesAndTimes.Now;
                    dItem.EditedBy = requestorId;
                    result.Add(new UnsupervisedClass(dItem));
                }

                // The change sets are logged with this context before the save, under the caller's
                // fileType and fileId.
                await Log.LogTypedChangeSet(Log.Operation.Edit, Log.DataType.UnsupervisedClass, fileType, fileId, logs, requestorId, db);

                await db.SaveChangesAsync();
                foreach (var item in result) item.RefreshIDs();
            }
            return result;
        }

        public static async Task DeleteUnsupervisedClass(int calendarId, int itemId, int requestorId)
        {
            await DeleteUnsupervisedClasses(calendarId, new[] { itemId }, requestorId);
        }

        public static Task DeleteUnsupervisedClasses(int calendarId, IEnumerable<int> itemIds, int requestorId)
        {
            return (DeleteUnsupervisedClasses_V3(itemIds, requestorId));
        }
        public static async Task DeleteUnsupervisedClasses_V3(IEnumerable<int> itemIds,
                                                              int requestorId)
        {
            // Checks access to every ID before anything is loaded or removed.
            await DataAccessSecurity.CheckUnsupervisedClassAccessAsync(itemIds, requestorId);

            int? dofId = null;

            var items = new List<UnsupervisedClass>();
            using (var db = new TDSContext(TDSContext.ConnectionType.Primary, false))
            {
                db.Database.SetCommandTimeout(300);

                // IDs with no matching row are skipped without error; only the rows found are
                // removed and logged.
                var temp = (await db.DO_UnsupervisedClasses
                                    .Where(a => itemIds.Contains(a.Id))
                                    .ToArrayAsync());
                // The models are built before RemoveRange so that their values are still available
                // for the log after the rows are gone.
                items.AddRange(temp.Select(item => new UnsupervisedClass(item)));

                db.DO_UnsupervisedClasses.RemoveRange(temp);
                await db.SaveChangesAsync();

                foreach (var item in items)
                {
                    // Runs after the save; only the unsupervised class rows were removed, so the
                    // calendar rows can still be read.
                    dofId = dofId ?? db.DO_Calendars.Where(a => a.Id.Equals(item.CalendarID)).Select(a => a.DOFID).FirstOrDefault();
                }
            }
            // Logged after the context is disposed and without passing one, unlike the add path.
            await Log.MultiLog(Log.Operation.Delete,
                                Log.DataType.UnsupervisedClass,
                                FileType.DOF,
                                dofId,
                                nameof(UnsupervisedClass.ID), "{ClassCode} {RollClassCode}",
                                nameof(UnsupervisedClass.ClassCode), nameof(UnsupervisedClass.ClassCode),
                                items.ToArray(),
                                requestorId);
        }


        public static async Task DeleteUnsupervisedClassesForCalendar(int calendarId, int requestorId)
        {
            await DataAccessSecurity.CheckCalendarAccess(calendarId, requestorId);

            IEnumerable<int> unsupervisedClassIds = null;
            // Opens a separate context used only to read the calendar's class IDs.
            using (var connection = new TDSContext(TDSContext.ConnectionType.Primary, false, true))
            {
                unsupervisedClassIds =
                    (await connection.DO_UnsupervisedClasses
                                     .Where(a => a.CalendarID == calendarId)
                                     .Select(a => a.Id)
                                     .ToArrayAsync());
            }

            // Returns early when the calendar has no classes, so no delete or log entry is made.
            if (!unsupervisedClassIds.Any()) return;

            // Goes through the batch delete, which checks access again for each collected ID.
            await DeleteUnsupervisedClasses(calendarId, unsupervisedClassIds, requestorId);
        }
    }
}
