/*
 * Reads and writes teacher absence reasons in the DO_TeacherAbsenceReasons set of TDSContext. It
 * counts, lists, fetches, adds, updates, recycles (sets RecycledOn), restores, reallocates and
 * hard-deletes them. Each public entry point runs a DataAccessSecurity check on the school,
 * calendar or reason ids before it opens a fresh context. Writes convert between
 * Model.Daily.TeacherAbsenceReason and the DO_TeacherAbsenceReason entity, save, and then call
 * RefreshTeacherAbsenceReasonOrder in a second context to renumber Order from 1 within each
 * calendar of the school. Add, update, recycle, restore and delete also record log entries through
 * Log, keyed on the calendar's DOFID.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ZenvaFen;
using ZenvaFen.Security.Errors;
using SelteRia.DBData.Primary;
using SelteRia.Logging;
using SelteRia.Model.Daily;
using SelteRia.DBData.Primary.Model;
using SelteRia.Model;
using Microsoft.EntityFrameworkCore;
using static SelteRia.Business.ImportExport;
using static SelteRia.Logging.Log;

namespace SelteRia.Business.DailyOrganiser
{
    /// <summary>
    /// Every method is static and opens and disposes its own TDSContext, so no tracked entities
    /// carry over from one call to the next.
    /// </summary>
    public class TeacherAbsenceReasonData
    {
        #region Count Methods

        /// <summary>
        /// Counts the active reasons of one calendar once calendar access has been checked.
        /// </summary>
        public static async Task<int> GetTeacherAbsenceReasonCount(int calendarId, int requestorId)
        {
            await DataAccessSecurity.CheckCalendarAccess(calendarId, requestorId);

            int count = 0;
            using (var db = new TDSContext())
            {
                // Only rows whose Calendar.Id matches are counted, so reasons with no calendar are
                // left out here, although the calendar list methods include them.
                count = await db.DO_TeacherAbsenceReasons.Where(p => (p.Calendar.Id.Equals(calendarId) && !p.RecycledOn.HasValue)).CountAsync();
            }

            return count;
        }


        /// <summary>
        /// Tells how many records still point at a reason, for example before a delete that would
        /// need reallocation.
        /// </summary>
        public static async Task<int> GetTeacherAbsenceReasonInUseCount(int itemId, int requestorId)
        {
            await DataAccessSecurity.ValidateDOTeacherAbsenceReasonAccess(itemId, requestorId);

            int used = 0;
            using (var db = new TDSContext())
            {
                // Adds the absences and the calendar activities that reference the reason, so 3
                // absences and 2 activities give 5. FirstOrDefaultAsync yields 0 when no reason
                // has this id.
                used = await db.DO_TeacherAbsenceReasons.Where(p => (p.Id.Equals(itemId))).Select(p => p.DO_TeacherAbsences.Count() + p.DO_CalendarActivities.Count()).FirstOrDefaultAsync();
            }
            return used;
        }
        #endregion

        #region Get Methods
        public static async Task<IEnumerable<Model.Daily.TeacherAbsenceReason>> GetTeacherAbsenceReason_List(int schoolId, int requestorId)
        {
            return await GetTeacherAbsenceReason_List(schoolId, true, requestorId);
        }

        /// <summary>
        /// The filter RecycledOn.HasValue != notRecycled means true returns only active rows and
        /// false returns only recycled rows, never both at once.
        /// </summary>
        public static async Task<IEnumerable<Model.Daily.TeacherAbsenceReason>> GetTeacherAbsenceReason_List(int schoolId, bool notRecycled, int requestorId)
        {
            await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);

            List<Model.Daily.TeacherAbsenceReason> TeacherAbsenceReasons = new List<TeacherAbsenceReason>();
            using (var db = new TDSContext())
            {
                // Rows from every calendar of the school are merged into a single list, ordered by
                // Order alone.
                foreach (DO_TeacherAbsenceReason item in await db.DO_TeacherAbsenceReasons.Where(p => (p.SchoolID.Equals(schoolId) && p.RecycledOn.HasValue != notRecycled)).OrderBy(p => p.Order).ToArrayAsync())
                {
                    TeacherAbsenceReasons.Add(new Model.Daily.TeacherAbsenceReason(item));
                }
            }

            return TeacherAbsenceReasons.ToArray();
        }

        public static async Task<IEnumerable<Model.Daily.TeacherAbsenceReason>> GetTeacherAbsenceReason_ListForCalendar(int calendarId, int requestorId)
        {
            return await GetTeacherAbsenceReason_ListForCalendars(new int[] { calendarId }, true, requestorId);
        }

        public static async Task<IEnumerable<Model.Daily.TeacherAbsenceReason>> GetTeacherAbsenceReason_ListForCalendar(int calendarId, bool notRecycled, int requestorId)
        {
            return await GetTeacherAbsenceReason_ListForCalendars(new int[] { calendarId }, notRecycled, requestorId);
        }

        /// <summary>
        /// Returns the reasons of the given calendars plus those with no CalendarID. The recycled
        /// filter applies to both, because the calendar test is parenthesised.
        /// </summary>
        public static async Task<IEnumerable<TeacherAbsenceReason>> GetTeacherAbsenceReason_ListForCalendars(int[] calendarIds, bool notRecycled, int requestorId)
        {
            await DataAccessSecurity.CheckCalendarAccess(calendarIds, requestorId);

            List<TeacherAbsenceReason> teacherAbsenceReasons = new();
            using (var db = new TDSContext())
            {
                foreach (DO_TeacherAbsenceReason item in await db.DO_TeacherAbsenceReasons.Where(p => (calendarIds.Contains(p.Calendar.Id) || !p.CalendarID.HasValue) && p.RecycledOn.HasValue != notRecycled).OrderBy(p => p.Order).ToArrayAsync())
                {
                    teacherAbsenceReasons.Add(new(item));
                }
            }

            return teacherAbsenceReasons.ToArray();
        }

        /// <summary>
        /// Unlike the overload above, this one has no recycled filter, so it returns active and
        /// recycled reasons together.
        /// </summary>
        public static async Task<IEnumerable<TeacherAbsenceReason>> GetTeacherAbsenceReason_ListForCalendars(int[] calendarIds, int requestorId)
        {
            await DataAccessSecurity.CheckCalendarAccess(calendarIds, requestorId);

            List<TeacherAbsenceReason> teacherAbsenceReasons = new();
            using (var db = new TDSContext())
            {
                foreach (DO_TeacherAbsenceReason item in await db.DO_TeacherAbsenceReasons.Where(p => calendarIds.Contains(p.Calendar.Id) || (!p.CalendarID.HasValue)).OrderBy(p => p.Order).ToArrayAsync())
                {
                    teacherAbsenceReasons.Add(new(item));
                }
            }

            return teacherAbsenceReasons.ToArray();
        }

        /// <summary>
        /// Returns null when no row has the id. Take(1) plus the loop makes at most one model.
        /// </summary>
        public static async Task<Model.Daily.TeacherAbsenceReason> GetTeacherAbsenceReason(int itemId, int requestorId)
        {
            await DataAccessSecurity.ValidateDOTeacherAbsenceReasonAccess(itemId, requestorId);

            TeacherAbsenceReason TeacherAbsenceReason = null;
            using (var db = new TDSContext())
            {
                foreach (DO_TeacherAbsenceReason item in await db.DO_TeacherAbsenceReasons.Where(p => p.Id.Equals(itemId)).Take(1).ToArrayAsync())
                {
                    TeacherAbsenceReason = new Model.Daily.TeacherAbsenceReason(item);
                }
            }
            return TeacherAbsenceReason;
        }

        /// <summary>
        /// Builds an unsaved reason in memory without touching the database or checking access. Its
        /// Id of 0 passes AddTeacherAbsenceReasons' rule against existing items, but the caller
        /// must still set Code, because an empty code is rejected there.
        /// </summary>
        public static TeacherAbsenceReason GetNewTeacherAbsenceReason(string name, int requestorId)
        {
            return new Model.Daily.TeacherAbsenceReason(new DO_TeacherAbsenceReason()
            {
                Id = 0,
                SchoolID = 0,
                CalendarID = 0,
                Code = string.Empty,
                Name = name,
                Counted = false,
                Order = 0,
                CreatedOn = DatesAndTimes.Now,
                CreatedBy = requestorId,
                EditedOn = DatesAndTimes.Now,
                EditedBy = requestorId,
                RecycledOn = null,
                RecycledBy = null,
            });
        }
        #endregion

        #region Add Methods

        public static async Task<SelteRia.Model.Daily.TeacherAbsenceReason> AddTeacherAbsenceReason(SelteRia.Model.Daily.TeacherAbsenceReason item, int schoolId, int requestorId)
        {
            // Wraps the single item in an array and returns the added model, or null if nothing
            // came back.
            return (await AddTeacherAbsenceReasons(new TeacherAbsenceReason[] { item }, schoolId, null, null, requestorId)).FirstOrDefault();
        }

        public static async Task<IEnumerable<SelteRia.Model.Daily.TeacherAbsenceReason>> AddTeacherAbsenceReasons(IEnumerable<SelteRia.Model.Daily.TeacherAbsenceReason> items, int schoolId, FileType? fileType, int? fileId, int requestorId)
        {
            List<SelteRia.Model.Daily.TeacherAbsenceReason> TeacherAbsenceReasons = new List<TeacherAbsenceReason>();
            // An empty input returns an empty list straight away, with no access check, no save
            // and no reorder.
            if (items.Any())
            {
                await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);

                int? dofId = null;
                using (var db = new TDSContext())
                {
                    foreach (SelteRia.Model.Daily.TeacherAbsenceReason item in items)
                    {
                        // Checks run in this order: the item must be new (ID not above 0), code
                        // and name must be non-empty, the code must not clash with an active
                        // reason in the same calendar, and only then are the 255-character limits
                        // tested.
                        if (item.ID > 0) throw new InvalidInputException("An existing teacher absence reason cannot be added, it must be updated");
                        if (item.Code == null || item.Code.Length < 1) throw new InvalidInputException("Teacher absence reason code should contain at least 1 character.");
                        if (item.Name == null|| item.Name.Length < 1) throw new InvalidInputException("Teacher absence reason name should contain at least 1 character.");
                        var existingReasons = await db.DO_TeacherAbsenceReasons.Where(p => p.CalendarID.Equals(item.CalendarID) && p.Code.Equals(item.Code) && !p.RecycledOn.HasValue).ToArrayAsync();
                        if (existingReasons.Any()) throw new InvalidInputException("Teacher absence reason code '" + item.Code + "' already exists, please use a new code");
                        if (item.Code.Length > 255) throw new InvalidInputException("Teacher absence reason code has too many characters");
                        if (item.Name.Length > 255) throw new InvalidInputException("Teacher absence reason name has too many characters");
                        // The audit stamps are set only when HasData is false. Otherwise the
                        // created and edited values already on the item are kept.
                        if (!item.HasData)
                        {
                            item.CreatedOn = DatesAndTimes.Now;
                            item.CreatedBy = requestorId;
                            item.EditedOn = DatesAndTimes.Now;
                            item.EditedBy = requestorId;
                        }

                        // The schoolId argument replaces whatever SchoolID the item carried.
                        item.SchoolID = schoolId;
                        DO_TeacherAbsenceReason data = item.TeacherAbsenceReasonData;
                        // Calendar access is checked per item, and only when the item names a
                        // calendar.
                        if (data.CalendarID.HasValue) await DataAccessSecurity.CheckCalendarAccess(data.CalendarID.Value, requestorId);
                        db.DO_TeacherAbsenceReasons.Add(data);
                        // Opens a slot by shifting stored reasons in the same calendar at or after
                        // the new Order. With a new Order of 2, existing 1,2,3 become 1,3,4. The
                        // new entity is not yet in the database, so the query does not shift it.
                        foreach (DO_TeacherAbsenceReason exItem in await db.DO_TeacherAbsenceReasons.Where(a => a.CalendarID.Equals(item.CalendarID) && a.Order >= data.Order).ToArrayAsync())
                        {
                            exItem.Order++;
                        }

                        TeacherAbsenceReasons.Add(new Model.Daily.TeacherAbsenceReason(data));
                        // Through ??= the DOFID lookup repeats only while dofId is still null, so
                        // the log is filed under the first calendar that resolves.
                        dofId ??= await db.DO_Calendars.Where(a => a.Id.Equals(data.CalendarID)).Select(a=>a.DOFID).FirstOrDefaultAsync();

                    }

                    // Logging runs before SaveChangesAsync and is handed the same context as the
                    // pending inserts.
                    await Log.MultiLog(Log.Operation.Add, Log.DataType.TeacherAbsenceReason, FileType.DOF, dofId, "ID", null, "{Code}", "Code", "Name", TeacherAbsenceReasons.ToArray(), requestorId, schoolId, db);
                    await db.SaveChangesAsync();
                    foreach (Model.Daily.TeacherAbsenceReason item in TeacherAbsenceReasons)
                    {
                        // Runs after saving, once the inserted rows have their database keys.
                        item.RefreshIDs();
                    }
                }
                // Runs after the context is disposed, so a new context renumbers the saved rows,
                // including any gaps left by the shift above.
                await RefreshTeacherAbsenceReasonOrder(schoolId);
            }



            return TeacherAbsenceReasons;
        }
        #endregion

        #region Update Methods

        public static async Task<SelteRia.Model.Daily.TeacherAbsenceReason> UpdateTeacherAbsenceReason(SelteRia.Model.Daily.TeacherAbsenceReason item, int requestorId)
        {
            // Passes null file type and id, so the edit log gets no file reference from this path.
            return (await UpdateTeacherAbsenceReasons(new TeacherAbsenceReason[] { item }, null, null, requestorId)).FirstOrDefault();
        }

        public static async Task<IEnumerable<SelteRia.Model.Daily.TeacherAbsenceReason>> UpdateTeacherAbsenceReasons(IEnumerable<Model.Daily.TeacherAbsenceReason> items, FileType? fileType, int? fileId, int requestorId)
        {
            // Overwritten by each item's stored SchoolID, so the reorder at the end uses the
            // school of the last item processed.
            int? schoolId = 0;
            List<SelteRia.Model.Daily.TeacherAbsenceReason> TeacherAbsenceReasons = new List<TeacherAbsenceReason>();
            if (items.Any())
            {
                // Every id is validated up front, before any item is changed.
                await DataAccessSecurity.ValidateDOTeacherAbsenceReasonAccess(items.Select(p => p.ID).ToArray(), requestorId);

                using (var db = new TDSContext())
                {
                    TypedLogChangeSetCollection<SelteRia.Model.Daily.TeacherAbsenceReason> logs = new();

                    foreach (Model.Daily.TeacherAbsenceReason item in items)
                    {
                        // Only ID 0 is rejected here. An id with no stored row fails later at
                        // FirstAsync, which throws when nothing matches.
                        if (item.ID == 0) throw new InvalidInputException("A new teacher absence reason cannot be updated, it must be inserted");
                        if (item.Code == null|| item.Code.Length < 1) throw new InvalidInputException("Teacher absence reason code should contain at least 1 character.");
                        if (item.Name == null ||item.Name.Length < 1) throw new InvalidInputException("Teacher absence reason name should contain at least 1 character.");
                        // The item's own row is excluded, so keeping its current code is not
                        // counted as a duplicate.
                        var existingReasons = await db.DO_TeacherAbsenceReasons.Where(p => p.CalendarID.Equals(item.CalendarID) && p.Code.Equals(item.Code) && !p.Id.Equals(item.ID) && !p.RecycledOn.HasValue).ToArrayAsync();
                        if (existingReasons.Any()) throw new InvalidInputException("Teacher absence reason code '" + item.Code + "' already exists, please use a new code");
                        if (item.Code.Length > 255) throw new InvalidInputException("Teacher absence reason code has too many characters");
                        if (item.Name.Length > 255) throw new InvalidInputException("Teacher absence reason name has too many characters");
                        DO_TeacherAbsenceReason dItem = await db.DO_TeacherAbsenceReasons.Where(p => p.Id.Equals(item.ID)).FirstAsync();
                        // The DOFID comes from the stored entity's calendar, not the incoming
                        // item's, and goes into this item's change set.
                        var itemDofId = await db.DO_Calendars.Where(a => a.Id.Equals(dItem.CalendarID)).Select(a => a.DOFID).FirstOrDefaultAsync();

                        TypedLogChangeSet<SelteRia.Model.Daily.TeacherAbsenceReason> changeSet = new(item.ID, item.ID.ToString(), item.ID.ToString(), item, FileType.DOF, itemDofId, dItem.SchoolID ?? 0);
                        logs.Add(changeSet);

                        schoolId = dItem.SchoolID;

                        // Code, Name, Counted and Order are the only property names handed to the
                        // change set for this item.
                        changeSet.LoggedChange(dItem, item, "Code");
                        changeSet.LoggedChange(dItem, item, "Name");
                        changeSet.LoggedChange(dItem, item, "Counted");
                        changeSet.LoggedChange(dItem, item, "Order");

                        dItem.EditedOn = DatesAndTimes.Now;
                        dItem.EditedBy = requestorId;

                        // The returned model is built from the tracked entity, so it reflects that
                        // entity after the changes above.
                        TeacherAbsenceReasons.Add(new Model.Daily.TeacherAbsenceReason(dItem));
                    }

                    // All change sets are logged together through the shared context before the
                    // single save.
                    await Log.LogTypedChangeSet(Log.Operation.Edit, Log.DataType.TeacherAbsenceReason, fileType, fileId, logs, requestorId, db);

                    await db.SaveChangesAsync();

                    foreach(var item in TeacherAbsenceReasons) item.RefreshIDs();
                }

                // Throws if the last item's stored SchoolID is null, because .Value is taken.
                await RefreshTeacherAbsenceReasonOrder(schoolId.Value);
            }

            return TeacherAbsenceReasons;
        }
        #endregion

        #region Recycle Methods

        public static async Task RecycleTeacherAbsenceReason(int itemId, int requestorId)
        {
            await RecycleTeacherAbsenceReasons(new int[] { itemId }, requestorId);
        }

        /// <summary>
        /// Recycling is reversible: it only stamps RecycledOn and RecycledBy, and Restore clears
        /// them.
        /// </summary>
        public static async Task RecycleTeacherAbsenceReasons(IEnumerable<int> itemIds, int requestorId)
        {
            await DataAccessSecurity.ValidateDOTeacherAbsenceReasonAccess(itemIds, requestorId);

            int? dofId = null;
            int schoolId = 0;
            List<SelteRia.Model.Daily.TeacherAbsenceReason> items = new List<TeacherAbsenceReason>();
            using (var db = new TDSContext())
            {
                // Ids with no matching row are skipped without error. With no matches, schoolId
                // stays 0 and the reorder runs for school 0.
                foreach (DO_TeacherAbsenceReason item in await db.DO_TeacherAbsenceReasons.Where(p => itemIds.Contains(p.Id)).ToArrayAsync())
                {
                    // The model is added to the log list before the recycle stamps are set on the
                    // entity.
                    items.Add(new TeacherAbsenceReason(item));
                    item.RecycledOn = DatesAndTimes.Now;
                    item.RecycledBy = requestorId;
                    schoolId = item.SchoolID.Value;
                    dofId ??= await db.DO_Calendars.Where(a => a.Id.Equals(item.CalendarID)).Select(a => a.DOFID).FirstOrDefaultAsync();
                }
                await db.SaveChangesAsync();
            }

            // The reorder skips recycled rows, so the remaining active reasons close the gap. For
            // example, active 1,2,3 with 2 recycled become 1,2. The recycled row keeps its old
            // Order.
            await RefreshTeacherAbsenceReasonOrder(schoolId);

            // Logged after the context is disposed, and no context is passed.
            await Log.MultiLog(Log.Operation.Recycle, Log.DataType.TeacherAbsenceReason, FileType.DOF, dofId, "ID", null, "Name", "Code", "Name", items.ToArray(), requestorId);
        }
        #endregion
        #region Restore Methods

        public static async Task RestoreTeacherAbsenceReason(int itemId, int requestorId)
        {
            await RestoreTeacherAbsenceReasons(new int[] { itemId }, requestorId);
        }

        /// <summary>
        /// A restored row keeps its old Order, which decides where the reorder places it.
        /// </summary>
        public static async Task RestoreTeacherAbsenceReasons(IEnumerable<int> itemIds, int requestorId)
        {
            await DataAccessSecurity.ValidateDOTeacherAbsenceReasonAccess(itemIds, requestorId);

            int? dofId = null;
            int schoolId = 0;
            List<Model.Daily.TeacherAbsenceReason> items = new List<TeacherAbsenceReason>();
            using (var db = new TDSContext())
            {
                foreach (DO_TeacherAbsenceReason item in await db.DO_TeacherAbsenceReasons.Where(p => itemIds.Contains(p.Id)).ToArrayAsync())
                {
                    items.Add(new Model.Daily.TeacherAbsenceReason(item));
                    item.RecycledOn = null;
                    item.RecycledBy = null;
                    schoolId = item.SchoolID.Value;
                    dofId ??= await db.DO_Calendars.Where(a => a.Id.Equals(item.CalendarID)).Select(a => a.DOFID).FirstOrDefaultAsync();
                }
                await db.SaveChangesAsync();
            }

            // Ties are possible. Active 1,2 plus a restored row with Order 2 sort as 1,2,2 and
            // become 1,2,3. Which of the tied rows comes first is left to the database.
            await RefreshTeacherAbsenceReasonOrder(schoolId);

            await Log.MultiLog(Log.Operation.Restore, Log.DataType.TeacherAbsenceReason, FileType.DOF, dofId, "ID", null, "Name", "Code", "Name", items.ToArray(), requestorId);
        }
        #endregion

        #region Delete Methods

        /// <summary>
        /// Moves every absence and calendar activity from the given reasons to relocateItemId and
        /// stamps them as edited. The reasons themselves are neither deleted nor logged.
        /// </summary>
        public static async Task ReallocateTeacherAbsenceReasons(IEnumerable<int> itemIds, int relocateItemId, int requestorId)
        {           
            await DataAccessSecurity.ValidateDOTeacherAbsenceReasonAccess(itemIds, requestorId);
            await DataAccessSecurity.ValidateDOTeacherAbsenceReasonAccess(relocateItemId, requestorId);
            using (var db = new TDSContext())
            {
                foreach (DO_TeacherAbsence teacherAbsence in await db.DO_TeacherAbsences.Where(p => itemIds.ToArray().Contains(p.TeacherAbsenceReasonID)).ToArrayAsync())
                {
                    teacherAbsence.TeacherAbsenceReasonID = relocateItemId;
                    teacherAbsence.EditedOn = DatesAndTimes.Now;
                    teacherAbsence.EditedBy = requestorId;
                }

                // Calendar activities with no reason do not match the id list, so they are left
                // unchanged.
                foreach (DO_CalendarActivity activity in await db.DO_CalendarActivities.Where(p => itemIds.ToArray().Contains(p.TeacherAbsenceReasonID.Value)).ToArrayAsync())
                {
                    activity.TeacherAbsenceReasonID = relocateItemId;
                    activity.EditedOn = DatesAndTimes.Now;
                    activity.EditedBy = requestorId;
                }

                await db.SaveChangesAsync();
            }
        }


        public static async Task DeleteTeacherAbsenceReason(int itemId, int relocateItemId, int requestorId)
        {
            await DeleteTeacherAbsenceReasons(new int[] { itemId }, relocateItemId, requestorId);
        }

        /// <summary>
        /// A relocateItemId of 0 skips reallocation. Any reason that still has teacher absences
        /// then makes the method throw.
        /// </summary>
        public static async Task DeleteTeacherAbsenceReasons(IEnumerable<int> itemIds, int relocateItemId, int requestorId)
        {
            await DataAccessSecurity.ValidateDOTeacherAbsenceReasonAccess(itemIds, requestorId);


            int? dofId = null;
            int schoolId = 0;
            List<Model.Daily.TeacherAbsenceReason> items = new List<TeacherAbsenceReason>();
            using (var db = new TDSContext())
            {
                if (relocateItemId != 0)
                {
                    await DataAccessSecurity.ValidateDOTeacherAbsenceReasonAccess(relocateItemId, requestorId);
                    foreach (int itemId in itemIds)
                    {
                        foreach (DO_TeacherAbsence teacherAbsence in await db.DO_TeacherAbsences.Where(p => p.TeacherAbsenceReasonID.Equals(itemId)).ToArrayAsync())
                        {
                            teacherAbsence.TeacherAbsenceReasonID = relocateItemId;
                            teacherAbsence.EditedOn = DatesAndTimes.Now;
                            teacherAbsence.EditedBy = requestorId;
                        }
                        foreach (DO_CalendarActivity activity in await db.DO_CalendarActivities.Where(p => p.TeacherAbsenceReasonID.Equals(itemId)).ToArrayAsync())
                        {
                            activity.TeacherAbsenceReasonID = relocateItemId;
                            activity.EditedOn = DatesAndTimes.Now;
                            activity.EditedBy = requestorId;
                        }
                        // Saves once per reason id, so these reallocations are committed even if a
                        // later step throws.
                        await db.SaveChangesAsync();
                    }
                }

                DO_TeacherAbsenceReason[] temp = await db.DO_TeacherAbsenceReasons.Where(p => itemIds.Contains(p.Id)).ToArrayAsync();
                foreach (DO_TeacherAbsenceReason item in temp)
                {
                    // Only teacher absences are checked here. Any other failure during the final
                    // save is caught below.
                    DO_TeacherAbsence[] existingReasonUsed = await db.DO_TeacherAbsences.Where(p => p.TeacherAbsenceReasonID.Equals(item.Id)).ToArrayAsync();
                    if (existingReasonUsed.Any()) throw new Exception("Teacher absence reason is being used and cannot be deleted");
                    items.Add(new Model.Daily.TeacherAbsenceReason(item));
                    schoolId = item.SchoolID.Value;
                    dofId ??= await db.DO_Calendars.Where(a => a.Id.Equals(item.CalendarID)).Select(a => a.DOFID).FirstOrDefaultAsync();

                }

                db.DO_TeacherAbsenceReasons.RemoveRange(temp);

                // Any exception from saving, such as a database constraint, is replaced by the
                // same "in use" message, and the original is not attached as an inner exception.
                try
                {
                    await db.SaveChangesAsync();
                }
                catch (Exception)
                {
                    throw new Exception("Teacher absence reason is being used and cannot be deleted");
                }
            }

            // Runs only when the delete succeeded, then renumbers the survivors in each calendar.
            await RefreshTeacherAbsenceReasonOrder(schoolId); 

            await Log.MultiLog(Log.Operation.Delete, Log.DataType.TeacherAbsenceReason, FileType.DOF, dofId, "ID", null, "Name", "Code", "Name", items.ToArray(), requestorId);
        }


        /// <summary>
        /// Does no reallocation. A reason is refused if either teacher absences or calendar
        /// activities still reference it.
        /// </summary>
        public static async Task DeleteTeacherAbsenceReasons_V3(IEnumerable<int> itemIds, int relocateItemId, int requestorId)
        {
            await DataAccessSecurity.ValidateDOTeacherAbsenceReasonAccess(itemIds, requestorId);


            int? dofId = null;
            int schoolId = 0;
            List<Model.Daily.TeacherAbsenceReason> items = new List<TeacherAbsenceReason>();
            using (var db = new TDSContext())
            {
                DO_TeacherAbsenceReason[] temp = await db.DO_TeacherAbsenceReasons.Where(p => itemIds.Contains(p.Id)).ToArrayAsync();
                foreach (DO_TeacherAbsenceReason item in temp)
                {
                    DO_TeacherAbsence[] existingReasonUsed = await db.DO_TeacherAbsences.Where(p => p.TeacherAbsenceReasonID.Equals(item.Id)).ToArrayAsync();
                    // The first reason still in use aborts the whole batch before anything is
                    // removed.
                    if (existingReasonUsed.Any()) throw new Exception("The teacher absences reason is currently being used in recorded absences. It cannot be deleted but it can be edited.");
                    DO_CalendarActivity[] existingCalendarActivity = await db.DO_CalendarActivities.Where(x => x.TeacherAbsenceReasonID.Equals(item.Id)).ToArrayAsync();
                    if (existingCalendarActivity.Any()) throw new Exception("The teacher absences reason is currently being used in recorded absences. It cannot be deleted but it can be edited.");
                    items.Add(new Model.Daily.TeacherAbsenceReason(item));
                    schoolId = item.SchoolID.Value;
                    dofId ??= await db.DO_Calendars.Where(a => a.Id.Equals(item.CalendarID)).Select(a => a.DOFID).FirstOrDefaultAsync();
                }

                // All the loaded reasons are removed in one save, so the batch is deleted together
                // or not at all.
                db.DO_TeacherAbsenceReasons.RemoveRange(temp);

                try
                {
                    await db.SaveChangesAsync();
                }
                catch (Exception)
                {
                    throw new Exception("The teacher absences reason is currently being used in recorded absences. It cannot be deleted but it can be edited.");
                }
            }

            await RefreshTeacherAbsenceReasonOrder(schoolId);
            await Log.MultiLog(Log.Operation.Delete, Log.DataType.TeacherAbsenceReason, FileType.DOF, dofId, "ID", null, "Name", "Code", "Name", items.ToArray(), requestorId);
        }
        #endregion

        /// <summary>
        /// Loads the school's active reasons sorted by CalendarID and then Order, groups them by
        /// calendar, and gives each group Order values 1..n by position. Orders 2,7,9 in one
        /// calendar become 1,2,3. Reasons with a null CalendarID form a group of their own.
        /// </summary>
        private static async Task RefreshTeacherAbsenceReasonOrder(int schoolId)
        {
            using (var db = new TDSContext())
            {
                foreach (var teacherAbsenceReasonList in (await db.DO_TeacherAbsenceReasons.Where(p => p.SchoolID.Equals(schoolId) && !p.RecycledOn.HasValue).OrderBy(p => p.CalendarID).ThenBy(p => p.Order).ToArrayAsync()).GroupBy(p => p.CalendarID).Select(a => a.ToList()))
                {
                    // IndexOf(a) + 1 is the row's position in the already sorted group, which
                    // makes the new Order 1-based.
                    foreach(var item in teacherAbsenceReasonList.Select(a=>new {Order=teacherAbsenceReasonList.IndexOf(a) + 1, Reason = a }))
                    {
                        item.Reason.Order = item.Order;
                    }

                    
                }
                // One save writes every changed Order for the school.
                await db.SaveChangesAsync();
            }
        }
    }
}
