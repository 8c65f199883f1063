/*
 * Reads and writes student attendance change records, each stored as a DO_StudentAttendanceChange
 * row and handed to callers as a StudentAttendanceChange model. Most public methods first await a
 * DataAccessSecurity check for the school, calendar or item ids involved, then open a fresh
 * primary TDSContext that is disposed before they return. Single-item methods pass a one-element
 * array to their batch counterparts and return the first result. Add and edit stage the rows, hand
 * the same context to Log, then save and call RefreshIDs on the returned models. Delete saves
 * first and logs afterwards.
 */
using static SelteRia.Business.ImportExport;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;
using SelteRia.Logging;
using SelteRia.Model.Daily;
using ZenvaFen;
using ZenvaFen.Security.Errors;

namespace SelteRia.Business.DailyOrganiser
{
    /// <summary>
    /// Holds no fields, only static methods. Each call opens its own context, so no tracked
    /// entities or state carry over between calls.
    /// </summary>
    public class StudentAttendanceChangeData
    {
        #region Count

        /// <summary>
        /// Counts a school's attendance changes that have not been recycled. Rows are matched to
        /// the school through their Calendar's SchoolID, because a change row is linked to a
        /// calendar rather than directly to a school.
        /// </summary>
        public static async Task<int> GetStudentAttendanceChangeCount(int schoolId, int requestorId)
        {
            // The school access check runs before any context is opened or any query is made.
            await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);

            int result = 0;
            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                // Only the Id column is selected for the count. Rows with RecycledOn set are left
                // out, so recycled changes never count.
                result = await (from c in db.DO_StudentAttendanceChanges
                                where c.Calendar.SchoolID.Equals(schoolId) &&
                                c.RecycledOn == null
                                select c.Id).CountAsync();
            }
            return result;
        }

        #endregion Count

        #region List

        /// <summary>
        /// Lists a school's non-recycled changes, newest Date first, using the same
        /// school-through-calendar filter as the count.
        /// </summary>
        public static async Task<IEnumerable<StudentAttendanceChange>> GetStudentAttendanceChange_List(int schoolId, int requestorId)
        {
            await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);

            StudentAttendanceChange[] result = new StudentAttendanceChange[0];
            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                result = await (from p in db.DO_StudentAttendanceChanges
                                where p.Calendar.SchoolID.Equals(schoolId) &&
                                p.RecycledOn == null
                                orderby p.Date descending
                                select new StudentAttendanceChange(p)).ToArrayAsync();
            }
            return result;
        }

        /// <summary>
        /// Lists one calendar's changes, split by recycled state. The filter keeps rows whose
        /// RecycledOn.HasValue differs from notRecycled: true keeps rows with no RecycledOn, and
        /// false keeps only recycled rows. Unlike the school overload, the result is not ordered.
        /// </summary>
        public static async Task<IEnumerable<StudentAttendanceChange>> GetStudentAttendanceChange_List(int calendarId, bool notRecycled, int requestorId)
        {
            await DataAccessSecurity.CheckCalendarAccess(calendarId, requestorId);

            StudentAttendanceChange[] result = new StudentAttendanceChange[0];
            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                // This overload of GetStudentAttendanceChange_List takes a calendar id, so it uses
                // CheckCalendarAccess instead of the school check.
                result = await (from p in db.DO_StudentAttendanceChanges
                                where p.CalendarID.Equals(calendarId) &&
                                p.RecycledOn.HasValue != notRecycled
                                select new StudentAttendanceChange(p)).ToArrayAsync();
            }
            return result;
        }

        /// <summary>
        /// Wraps the id in a one-element array so the calendar check and query live only in the
        /// batch method.
        /// </summary>
        public static async Task<IEnumerable<StudentAttendanceChange>> GetStudentAttendanceChange_ListForCalendar(int calendarId, int requestorId)
        {
            return await GetStudentAttendanceChange_ListForCalendars(new int[] { calendarId }, requestorId);
        }

        /// <summary>
        /// Returns every change for the given calendars, whether recycled or not, because there is
        /// no RecycledOn filter. An empty id array matches no rows.
        /// </summary>
        public static async Task<IEnumerable<StudentAttendanceChange>> GetStudentAttendanceChange_ListForCalendars(int[] calendarIds, int requestorId)
        {
            await DataAccessSecurity.CheckCalendarAccess(calendarIds, requestorId);

            StudentAttendanceChange[] result = new StudentAttendanceChange[0];
            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                // calendarIds.Contains becomes an IN-style membership test on CalendarID in the
                // query.
                result = await (from p in db.DO_StudentAttendanceChanges
                                where calendarIds.Contains(p.CalendarID)
                                select new StudentAttendanceChange(p)).ToArrayAsync();
            }
            return result;
        }

        public static async Task<IEnumerable<StudentAttendanceChange>> GetStudentAttendanceChange_ListForCalendar(int calendarId, DateTime date, int requestorId)
        {
            return await GetStudentAttendanceChange_ListForCalendars(new int[] { calendarId }, date, requestorId);
        }

        /// <summary>
        /// Returns changes for the given calendars whose Date equals the given value exactly.
        /// Because this is DateTime equality, the time part must match too, so a date carrying a
        /// time of day only matches rows stored with that same time.
        /// </summary>
        public static async Task<IEnumerable<StudentAttendanceChange>> GetStudentAttendanceChange_ListForCalendars(int[] calendarIds, DateTime date, int requestorId)
        {
            await DataAccessSecurity.CheckCalendarAccess(calendarIds, requestorId);

            List<StudentAttendanceChange> result = new List<StudentAttendanceChange>();
            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                // The entity rows are read into an array first, and each one is then wrapped in a
                // model inside the loop.
                foreach (DO_StudentAttendanceChange item in await (from p in db.DO_StudentAttendanceChanges
                                                                   where calendarIds.Contains(p.CalendarID) &&
                                                                   p.Date.Equals(date)
                                                                   select p).ToArrayAsync())
                {
                    result.Add(new StudentAttendanceChange(item));
                }
            }
            return result.ToArray();
        }

        public static async Task<IEnumerable<StudentAttendanceChange>> GetStudentAttendanceChange_ListForCalendar(int calendarId, DateTime startDate, DateTime endDate, int requestorId)
        {
            return await GetStudentAttendanceChange_ListForCalendars(new int[] { calendarId }, startDate, endDate, requestorId);
        }

        /// <summary>
        /// Returns changes whose Date lies between startDate and endDate, with both ends included.
        /// If startDate is later than endDate, no row can match and the result is empty. Recycled
        /// rows are included.
        /// </summary>
        public static async Task<IEnumerable<StudentAttendanceChange>> GetStudentAttendanceChange_ListForCalendars(int[] calendarIds, DateTime startDate, DateTime endDate, int requestorId)
        {
            await DataAccessSecurity.CheckCalendarAccess(calendarIds, requestorId);

            List<StudentAttendanceChange> result = new List<StudentAttendanceChange>();
            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                foreach (DO_StudentAttendanceChange item in await (from p in db.DO_StudentAttendanceChanges
                                                                   where calendarIds.Contains(p.CalendarID) &&
                                                                   p.Date >= startDate && p.Date <= endDate
                                                                   select p).ToArrayAsync())
                {
                    result.Add(new StudentAttendanceChange(item));
                }
            }
            return result.ToArray();
        }

        #endregion List

        #region Select

        /// <summary>
        /// Reads one change by id after an item-level access check. When no row has that id,
        /// FirstOrDefaultAsync yields null, and that null is returned.
        /// </summary>
        public static async Task<StudentAttendanceChange?> GetStudentAttendanceChange(int itemId, int requestorId)
        {
            await DataAccessSecurity.CheckStudentAttendanceChangeAccess(itemId, requestorId);

            StudentAttendanceChange result;
            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                result = await (from p in db.DO_StudentAttendanceChanges
                                where p.Id.Equals(itemId)
                                select new StudentAttendanceChange(p)).FirstOrDefaultAsync();
            }
            return result;
        }

        /// <summary>
        /// Builds an unsaved model with no access check and no database call. CalendarID and
        /// TimeframeOrderNo are 0, student and group fields are null, and all three timestamps come
        /// from DatesAndTimes.Now. The caller must set the real CalendarID and other fields before
        /// passing the model to an Add method.
        /// </summary>
        public static StudentAttendanceChange GetNewStudentAttendanceChange(string name, int requestorId)
        {
            return new StudentAttendanceChange(new DO_StudentAttendanceChange()
            {
                CalendarID = 0,
                Date = DatesAndTimes.Now,
                TimeframeOrderNo = 0,
                StudentCode = null,
                NormalGroupRowID = null,
                NewGroupRowID = null,
                CreatedOn = DatesAndTimes.Now,
                CreatedBy = requestorId,
                EditedOn = DatesAndTimes.Now,
                EditedBy = requestorId,
                RecycledOn = null,
                RecycledBy = null,
            });
        }

        #endregion Select

        #region Add

        /// <summary>
        /// Passes null fileType and fileId to the batch method.
        /// </summary>
        public static async Task<StudentAttendanceChange?> AddStudentAttendanceChange_V3(StudentAttendanceChange item, int schoolId, int requestorId)
        {
            return (await AddStudentAttendanceChanges_V3(new StudentAttendanceChange[] { item }, schoolId, null, null, requestorId)).FirstOrDefault();
        }

        /// <summary>
        /// Inserts new changes in one save. An empty sequence returns an empty list without checks
        /// or a context. Any item with ID &gt; 0 throws InvalidInputException partway through the
        /// loop. That happens before SaveChangesAsync, so nothing from the batch is saved, even
        /// items already added to the context. Items with ID 0 or below are inserted. The access
        /// checks cover the school and every distinct CalendarID among the items.
        /// </summary>
        public static async Task<IEnumerable<StudentAttendanceChange>> AddStudentAttendanceChanges_V3(IEnumerable<StudentAttendanceChange> items, int schoolId, FileType? fileType, int? fileId, int requestorId)
        {
            List<StudentAttendanceChange> result = new List<StudentAttendanceChange>();
            if (items.Any())
            {
                await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);
                await DataAccessSecurity.CheckCalendarAccess(items.Select(p => p.CalendarID).Distinct().ToArray(), requestorId);

                int? dofId = null;
                using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
                {
                    foreach (StudentAttendanceChange item in items)
                    {
                        if (item.ID > 0)
                        {
                            throw new InvalidInputException("An existing student attendance change cannot be added, it must be updated");
                        }
                        else
                        {
                            // Audit fields are stamped only when HasData is false. A model that
                            // already has data keeps its own CreatedOn, CreatedBy, EditedOn and
                            // EditedBy values.
                            if (!item.HasData)
                            {
                                item.CreatedOn = DatesAndTimes.Now;
                                item.CreatedBy = requestorId;
                                item.EditedOn = DatesAndTimes.Now;
                                item.EditedBy = requestorId;
                            }

                            DO_StudentAttendanceChange data = item.StudentAttendanceChangeData;
                            db.DO_StudentAttendanceChanges.Add(data);
                            // The returned list holds models built from the staged entity rather
                            // than the caller's own item objects.
                            result.Add(new StudentAttendanceChange(data));

                            // The ?? operator stops further lookups once a non-null DOFID is
                            // found, so the log uses the DOF of the first item whose calendar has
                            // one. For example, with items on calendars 5 and 9 where calendar 5
                            // has DOFID 3, calendar 9 is never queried. This V3 version runs the
                            // query synchronously.
                            dofId = dofId ?? (from a in db.DO_Calendars
                                              where a.Id.Equals(item.CalendarID)
                                              select a.DOFID).FirstOrDefault();
                        }
                    }
                    // The log entries are written against FileType.DOF and the looked-up dofId,
                    // not the fileType and fileId parameters. Log receives the same context and is
                    // awaited before SaveChangesAsync.
                    await Log.MultiLog(Log.Operation.Add, Log.DataType.StudentAttendanceChange, FileType.DOF, dofId, "ID", null, "{Date}", "StudentCode", "TimeframeOrderNo", result.ToArray(), requestorId, schoolId, db);
                    await db.SaveChangesAsync();

                    // RefreshIDs is called only after SaveChangesAsync, when the database has
                    // generated keys for the new rows.
                    foreach (StudentAttendanceChange item in result)
                    {
                        item.RefreshIDs();
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Passes null fileType and fileId to the non-V3 batch method.
        /// </summary>
        public static async Task<StudentAttendanceChange?> AddStudentAttendanceChange(StudentAttendanceChange item, int schoolId, int requestorId)
        {
            return (await AddStudentAttendanceChanges(new StudentAttendanceChange[] { item }, schoolId, null, null, requestorId)).FirstOrDefault();
        }

        /// <summary>
        /// Follows the same steps, rules and error as AddStudentAttendanceChanges_V3. The only
        /// difference is that the calendar DOFID lookup is awaited with FirstOrDefaultAsync.
        /// </summary>
        public static async Task<IEnumerable<StudentAttendanceChange>> AddStudentAttendanceChanges(IEnumerable<StudentAttendanceChange> items, int schoolId, FileType? fileType, int? fileId, int requestorId)
        {
            List<StudentAttendanceChange> result = new List<StudentAttendanceChange>();
            if (items.Any())
            {
                await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);
                await DataAccessSecurity.CheckCalendarAccess(items.Select(p => p.CalendarID).Distinct().ToArray(), requestorId);

                int? dofId = null;
                using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
                {
                    foreach (StudentAttendanceChange item in items)
                    {
                        if (item.ID > 0)
                        {
                            throw new InvalidInputException("An existing student attendance change cannot be added, it must be updated");
                        }
                        else
                        {
                            if (!item.HasData)
                            {
                                item.CreatedOn = DatesAndTimes.Now;
                                item.CreatedBy = requestorId;
                                item.EditedOn = DatesAndTimes.Now;
                                item.EditedBy = requestorId;
                            }

                            DO_StudentAttendanceChange data = item.StudentAttendanceChangeData;
                            db.DO_StudentAttendanceChanges.Add(data);
                            result.Add(new StudentAttendanceChange(data));

                            dofId = dofId ?? await (from a in db.DO_Calendars
                                                    where a.Id.Equals(item.CalendarID)
                                                    select a.DOFID).FirstOrDefaultAsync();
                        }
                    }
                    await Log.MultiLog(Log.Operation.Add, Log.DataType.StudentAttendanceChange, FileType.DOF, dofId, "ID", null, "{Date}", "StudentCode", "TimeframeOrderNo", result.ToArray(), requestorId, schoolId, db);
                    await db.SaveChangesAsync();

                    foreach (StudentAttendanceChange item in result)
                    {
                        item.RefreshIDs();
                    }
                }
            }
            return result;
        }

        #endregion Add

        #region Update

        /// <summary>
        /// Passes null fileType and fileId, so the edit log is written with no file reference.
        /// </summary>
        public static async Task<StudentAttendanceChange?> UpdateStudentAttendanceChange_V3(StudentAttendanceChange item, int requestorId)
        {
            return (await UpdateStudentAttendanceChanges_V3(new StudentAttendanceChange[] { item }, null, null, requestorId)).FirstOrDefault();
        }

        /// <summary>
        /// Edits existing changes in one save. An empty sequence returns an empty list without
        /// checks. The access checks cover every item id and every distinct CalendarID. An item
        /// with ID 0 throws InvalidInputException, and because this happens before
        /// SaveChangesAsync, no earlier item in the batch is saved. Each item gets its own change
        /// set, and all change sets are logged together with the fileType and fileId passed in.
        /// </summary>
        public static async Task<IEnumerable<StudentAttendanceChange>> UpdateStudentAttendanceChanges_V3(IEnumerable<StudentAttendanceChange> items, FileType? fileType, int? fileId, int requestorId)
        {
            List<StudentAttendanceChange> result = new List<StudentAttendanceChange>();
            if (items.Any())
            {
                await DataAccessSecurity.CheckStudentAttendanceChangeAccess(items.Select(p => p.ID).ToArray(), requestorId);
                await DataAccessSecurity.CheckCalendarAccess(items.Select(p => p.CalendarID).Distinct().ToArray(), requestorId);

                using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
                {
                    // Add new items to the log as we confirm them
                    TypedLogChangeSetCollection<StudentAttendanceChange> logs = new TypedLogChangeSetCollection<StudentAttendanceChange>();
                    foreach (StudentAttendanceChange item in items)
                    {
                        // Populate the log data for the item being updated
                        DO_Calendar? calendar = db.DO_Calendars.Where(a => a.Id.Equals(item.CalendarID)).FirstOrDefault();
                        int? dofId = calendar?.DOFID;
                        int? schoolId = calendar?.SchoolID;

                        if (item.ID == 0)
                        {
                            throw new InvalidInputException("A new student attendance change cannot be updated, it must be inserted");
                        }
                        else
                        {
                            // The change set is keyed by the item's ID and labelled with its Date
                            // and StudentCode as strings.
                            TypedLogChangeSet<StudentAttendanceChange> changeSet = new TypedLogChangeSet<StudentAttendanceChange>(item.ID, item.Date.ToString(), item.StudentCode.ToString(), item, FileType.DOF, dofId, schoolId);
                            logs.Add(changeSet);
                            // Take(1).Single() throws if no row has this ID.
                            DO_StudentAttendanceChange dItem = db.DO_StudentAttendanceChanges.Where(p => p.Id.Equals(item.ID)).Take(1).Single();
                            // LoggedChange is called for six named properties, comparing the
                            // tracked row with the incoming model. CalendarID is passed with its
                            // name given twice.
                            changeSet.LoggedChange(dItem, item, "CalendarID", "CalendarID");
                            changeSet.LoggedChange(dItem, item, "Date");
                            changeSet.LoggedChange(dItem, item, "TimeframeOrderNo");
                            changeSet.LoggedChange(dItem, item, "StudentCode");
                            changeSet.LoggedChange(dItem, item, "NormalGroupRowID");
                            changeSet.LoggedChange(dItem, item, "NewGroupRowID");

                            // EditedOn and EditedBy are stamped on the tracked row itself, not
                            // taken from the incoming model, so they are saved with the other
                            // changes.
                            dItem.EditedOn = DatesAndTimes.Now;
                            dItem.EditedBy = requestorId;

                            result.Add(new StudentAttendanceChange(dItem));
                        }
                    }

                    // Logging is given the same context and runs before SaveChangesAsync.
                    await Log.LogTypedChangeSet(Log.Operation.Edit, Log.DataType.StudentAttendanceChange, fileType, fileId, logs, requestorId, db);
                    await db.SaveChangesAsync();

                    // Each returned model has RefreshIDs called on it after the save completes.
                    foreach (StudentAttendanceChange activity in result)
                    {
                        activity.RefreshIDs();
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Passes null fileType and fileId to the non-V3 batch update.
        /// </summary>
        public static async Task<StudentAttendanceChange?> UpdateStudentAttendanceChange(StudentAttendanceChange item, int requestorId)
        {
            return (await UpdateStudentAttendanceChanges(new StudentAttendanceChange[] { item }, null, null, requestorId)).FirstOrDefault();
        }

        /// <summary>
        /// Follows the same order as UpdateStudentAttendanceChanges_V3: calendar lookup, ID check,
        /// change set, six LoggedChange calls, edit stamp, log, save and RefreshIDs.
        /// </summary>
        public static async Task<IEnumerable<StudentAttendanceChange>> UpdateStudentAttendanceChanges(IEnumerable<StudentAttendanceChange> items, FileType? fileType, int? fileId, int requestorId)
        {
            List<StudentAttendanceChange> result = new List<StudentAttendanceChange>();
            if (items.Any())
            {
                await DataAccessSecurity.CheckStudentAttendanceChangeAccess(items.Select(p => p.ID).ToArray(), requestorId);
                await DataAccessSecurity.CheckCalendarAccess(items.Select(p => p.CalendarID).Distinct().ToArray(), requestorId);

                using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
                {
                    // Add new items to the log as we confirm them
                    TypedLogChangeSetCollection<StudentAttendanceChange> logs = new TypedLogChangeSetCollection<StudentAttendanceChange>();
                    foreach (StudentAttendanceChange item in items)
                    {
                        // Populate the log data for the item being updated
                        DO_Calendar? calendar = await db.DO_Calendars.Where(a => a.Id.Equals(item.CalendarID)).FirstOrDefaultAsync();
                        int? dofId = calendar?.DOFID;
                        int? schoolId = calendar?.SchoolID;

                        if (item.ID == 0)
                        {
                            throw new InvalidInputException("A new student attendance change cannot be updated, it must be inserted");
                        }
                        else
                        {
                            TypedLogChangeSet<StudentAttendanceChange> changeSet = new TypedLogChangeSet<StudentAttendanceChange>(item.ID, item.Date.ToString(), item.StudentCode.ToString(), item, FileType.DOF, dofId, schoolId);
                            logs.Add(changeSet);
                            // The row is read with FirstOrDefaultAsync instead of
                            // Take(1).Single().
                            DO_StudentAttendanceChange dItem = await db.DO_StudentAttendanceChanges.Where(p => p.Id.Equals(item.ID)).FirstOrDefaultAsync();
                            changeSet.LoggedChange(dItem, item, "CalendarID", "CalendarID");
                            changeSet.LoggedChange(dItem, item, "Date");
                            changeSet.LoggedChange(dItem, item, "TimeframeOrderNo");
                            changeSet.LoggedChange(dItem, item, "StudentCode");
                            changeSet.LoggedChange(dItem, item, "NormalGroupRowID");
                            changeSet.LoggedChange(dItem, item, "NewGroupRowID");

                            dItem.EditedOn = DatesAndTimes.Now;
                            dItem.EditedBy = requestorId;
                            result.Add(new StudentAttendanceChange(dItem));
                        }
                    }

                    await Log.LogTypedChangeSet(Log.Operation.Edit, Log.DataType.StudentAttendanceChange, fileType, fileId, logs, requestorId, db);
                    await db.SaveChangesAsync();

                    foreach (StudentAttendanceChange activity in result)
                    {
                        activity.RefreshIDs();
                    }
                }
            }
            return result;
        }

        #endregion Update

        #region Delete

        /// <summary>
        /// Wraps the id in a one-element array for the batch delete.
        /// </summary>
        public static async Task DeleteStudentAttendanceChange_V3(int itemId, int requestorId)
        {
            await DeleteStudentAttendanceChanges_V3(new int[] { itemId }, requestorId);
        }

        /// <summary>
        /// Removes the rows whose ids are given; ids with no matching row are skipped without
        /// error. This is a hard delete through RemoveRange, not recycling, so RecycledOn is never
        /// set.
        /// </summary>
        public static async Task DeleteStudentAttendanceChanges_V3(IEnumerable<int> itemIds, int requestorId)
        {
            await DataAccessSecurity.CheckStudentAttendanceChangeAccess(itemIds, requestorId);

            int? dofId = null;
            List<StudentAttendanceChange> items = new List<StudentAttendanceChange>();
            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                // The rows are loaded first so their values can be logged after they are gone.
                DO_StudentAttendanceChange[] temp = await (from p in db.DO_StudentAttendanceChanges
                                                           where itemIds.Contains(p.Id)
                                                           select p).ToArrayAsync();

                foreach (DO_StudentAttendanceChange item in temp)
                {
                    // A model is built from each row before removal, so the later log still has
                    // the deleted Date, StudentCode and TimeframeOrderNo.
                    items.Add(new StudentAttendanceChange(item));

                    // As in the add methods, the DOFID of the first calendar that has one is used,
                    // and later calendars are not queried.
                    dofId = dofId ?? await (from a in db.DO_Calendars
                                            where a.Id.Equals(item.CalendarID)
                                            select a.DOFID).FirstOrDefaultAsync();
                }

                db.DO_StudentAttendanceChanges.RemoveRange(temp);
                await db.SaveChangesAsync();
            }

            // Logging runs after the context is disposed and the delete is saved, and no context
            // is passed to it.
            await Log.MultiLog(Log.Operation.Delete, Log.DataType.StudentAttendanceChange, FileType.DOF, dofId, "ID", "{Date}", "StudentCode", "TimeframeOrderNo", items.ToArray(), requestorId);
        }

        /// <summary>
        /// Passes a one-element array to the non-V3 batch delete.
        /// </summary>
        public static async Task DeleteStudentAttendanceChange(int itemId, int requestorId)
        {
            await DeleteStudentAttendanceChanges(new int[] { itemId }, requestorId);
        }

        /// <summary>
        /// Runs the same steps as DeleteStudentAttendanceChanges_V3: access check, load, capture
        /// models and DOFID, RemoveRange, save, then log the removed values outside the context.
        /// </summary>
        public static async Task DeleteStudentAttendanceChanges(IEnumerable<int> itemIds, int requestorId)
        {
            await DataAccessSecurity.CheckStudentAttendanceChangeAccess(itemIds, requestorId);

            int? dofId = null;
            List<StudentAttendanceChange> items = new List<StudentAttendanceChange>();
            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                DO_StudentAttendanceChange[] temp = await (from p in db.DO_StudentAttendanceChanges
                                                           where itemIds.Contains(p.Id)
                                                           select p).ToArrayAsync();

                foreach (DO_StudentAttendanceChange item in temp)
                {
                    items.Add(new StudentAttendanceChange(item));

                    dofId = dofId ?? await (from a in db.DO_Calendars
                                            where a.Id.Equals(item.CalendarID)
                                            select a.DOFID).FirstOrDefaultAsync();
                }

                db.DO_StudentAttendanceChanges.RemoveRange(temp);
                await db.SaveChangesAsync();
            }

            await Log.MultiLog(Log.Operation.Delete, Log.DataType.StudentAttendanceChange, FileType.DOF, dofId, "ID", "{Date}", "StudentCode", "TimeframeOrderNo", items.ToArray(), requestorId);
        }

        #endregion Delete
    }
}
