/*
 * Reads and changes staffing class rows for a staffing file. Each public method first checks the
 * requestor's access through DataAccessSecurity, opens its own TDSContext on the primary
 * connection, and maps database rows to the ST_Class model. The single-item add, update, recycle,
 * restore and delete methods wrap their batch versions in a one-element array. Add, update and
 * delete save their changes and then run ST_EnsureStaffingSubjectClasses for each affected file,
 * so class-subject rows follow the class rows. Recycle and restore only set or clear the recycle
 * marks.
 */
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SelteRia.Model.Staffing;
using SelteRia.Logging;
using ZenvaFen.Security.Errors;
using SelteRia.DBData.Primary;
using ZenvaFen;

namespace SelteRia.Business.Staffing
{
    public class ClassData
    {
        /// <summary>
        /// Counts every class row in the file, recycled ones included, because no RecycledOn filter
        /// is applied.
        /// </summary>
        public static async Task<int> GetST_ClassCount(int fileId, int requestorId)
        {
            await DataAccessSecurity.CheckSTFileAccess(fileId, requestorId);
            int result = 0;
            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary, false, false))
            {
                result = await db.ST_Classes.Where(p => p.ST_FileID.Equals(fileId)).CountAsync();
            }
            return result;
        }

        /// <summary>
        /// GetST_Class_List
        /// </summary>
        public static async Task<IEnumerable<ST_Class>> GetST_Class_List(int fileId, bool notRecycled, int requestorId)
        {
            await DataAccessSecurity.CheckSTFileAccess(fileId, requestorId);
            List<ST_Class> result = new List<ST_Class>();
            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary, false, false))
            {
                // When notRecycled is false, the second condition is always true, so recycled rows
                // are returned too. When it is true, only rows with a null RecycledOn pass.
                DBData.Primary.Model.ST_Class[] query = await db.ST_Classes.Where(p => p.ST_FileID.Equals(fileId) && (!notRecycled || p.RecycledOn == null)).ToArrayAsync();
                result = query.Select(p => new ST_Class(p)).ToList();
            }
            return result;
        }

        /// <summary>
        /// GetST_Class
        /// </summary>
        public static async Task<ST_Class> GetST_Class(int itemId, int requestorId)
        {
            // Access is checked against the class ID here, not against a file ID.
            await DataAccessSecurity.CheckSTClassAccess(itemId, requestorId);
            ST_Class result = null;
            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary, false, false))
            {
                DBData.Primary.Model.ST_Class query = await db.ST_Classes.Where(p => p.ID.Equals(itemId)).FirstOrDefaultAsync();
                // An unknown ID returns null rather than throwing.
                if (query != null)
                {
                    result = new ST_Class(query);
                }
            }
            return result;
        }

        /// <summary>
        /// GetNewST_Class
        /// </summary>
        public static ST_Class GetNewST_Class(string code, int requestorId)
        {
            // The class is built in memory only and is never saved here. Its empty Name makes
            // AddST_Classes reject it until a name is set, and AddST_Classes replaces FileID with
            // its own fileId argument.
            return new ST_Class
            {
                FileID = 0,
                Subgrid = 0,
                InstanceNo = 1,
                Code = code,
                Name = "",

                CreatedBy = requestorId,
                EditedBy = requestorId,
                CreatedOn = DatesAndTimes.Now,
                EditedOn = DatesAndTimes.Now,
            };
        }

        /// <summary>
        /// AddST_Class
        /// </summary>
        public static async Task<ST_Class> AddST_Class(ST_Class item, int fileId, int requestorId)
        {
            // With one input item the batch returns one entry, so FirstOrDefault yields the
            // created class. Validation errors propagate as exceptions.
            return (await AddST_Classes(new[] { item }, fileId, requestorId)).FirstOrDefault();
        }

        /// <summary>
        /// AddST_Classes
        /// </summary>
        public static async Task<IEnumerable<ST_Class>> AddST_Classes(IEnumerable<ST_Class> items, int fileId, int requestorId)
        {
            List<ST_Class> result = new List<ST_Class>();
            // Empty input returns an empty list with no access check and no database work.
            if (items.Any())
            {
                await DataAccessSecurity.CheckSTFileAccess(fileId, requestorId);
                using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary, false, false))
                {
                    // The 600-second command timeout also covers the stored procedure run later on
                    // this context.
                    db.Database.SetCommandTimeout(600);

                    // All of the file's subjects are loaded once, so each new class can be paired
                    // with its subject in memory instead of querying per item.
                    DBData.Primary.Model.ST_Subject[] stSubjects = await db.ST_Subjects.Where(a => a.ST_FileID.Equals(fileId)).ToArrayAsync();
                    // This is 0 when no file with that ID exists, since FirstOrDefaultAsync over
                    // an int returns its default.
                    int schoolId = await db.ST_Files.Where(a => a.ID == fileId).Select(a => a.SchoolID).FirstOrDefaultAsync();
                    foreach (ST_Class item in items)
                    {
                        // A throw partway through the loop leaves earlier items only added to the
                        // context. SaveChangesAsync never runs and the context is disposed, so
                        // nothing from the batch is written.
                        if (item.ID > 0) { throw new InvalidInputException("An existing class cannot be added, it must be updated"); }
                        if (item.Code == null || item.Code.Length < 1) { throw new InvalidInputException("Class codes should contain at least 1 character."); }
                        if (item.Name == null || item.Name.Length < 1) { throw new InvalidInputException("Class names should contain at least 1 character."); }

                        // Audit fields are stamped with the requestor and the current time only
                        // when HasData is false. Otherwise the item's existing values are kept.
                        if (!item.HasData)
                        {
                            item.CreatedOn = DatesAndTimes.Now;
                            item.CreatedBy = requestorId;
                            item.EditedOn = DatesAndTimes.Now;
                            item.EditedBy = requestorId;
                        }
                        // The fileId argument overrides any FileID on the item, so every row lands
                        // in the file whose access was checked.
                        item.FileID = fileId;
                        DBData.Primary.Model.ST_Class data = item.Data;
                        db.ST_Classes.Add(data);

                        // This is null when the class's subject ID is not among the file's
                        // subjects. The model is then built without a subject.
                        DBData.Primary.Model.ST_Subject stSubject = stSubjects.Where(s => s.ID.Equals(data.ST_SubjectID)).FirstOrDefault();
                        result.Add(new ST_Class(data, stSubject));
                    }
                    // Logging runs before SaveChangesAsync and is passed the same context db.
                    await Log.MultiLog(Log.Operation.Add, Log.DataType.STClass, null, null, "ID", null, "{Name}", "Code", "Code", result.ToArray(), requestorId, schoolId, db);

                    // The save must come before the stored procedure so that the procedure sees
                    // the new class rows.
                    await db.SaveChangesAsync();
                    //Generate new ST_ClassSubjects for the new class and other classes that need them
                    await db.StoredProcedures.ST_EnsureStaffingSubjectClasses(fileId, true);

                    foreach (ST_Class item in result)
                    {
                        // RefreshIDs runs only after both the save and the stored procedure have
                        // finished.
                        item.RefreshIDs();
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// UpdateST_Class
        /// </summary>
        public static async Task<ST_Class> UpdateST_Class(ST_Class item, int requestorId)
        {
            // Returns the single updated class taken from the batch result.
            return (await UpdateST_Classes(new[] { item }, requestorId)).FirstOrDefault();
        }

        /// <summary>
        /// UpdateST_Classes
        /// </summary>
        public static async Task<IEnumerable<ST_Class>> UpdateST_Classes(IEnumerable<ST_Class> items, int requestorId)
        {
            List<ST_Class> result = new List<ST_Class>();
            if (items.Any())
            {
                // Access is checked for every incoming ID in one call, before any per-item
                // validation runs.
                await DataAccessSecurity.CheckSTClassAccess(items.Select(p => p.ID).ToArray(), requestorId);
                using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary, false, false))
                {
                    db.Database.SetCommandTimeout(600);

                    TypedLogChangeSetCollection<ST_Class> logs = new TypedLogChangeSetCollection<ST_Class>();
                    foreach (ST_Class item in items)
                    {
                        if (item.ID == 0) { throw new InvalidInputException("A new class cannot be updated, it must be inserted"); }
                        if (item.Code == null || item.Code.Length < 1) { throw new InvalidInputException("Class codes should contain at least 1 character."); }
                        if (item.Name == null || item.Name.Length < 1) { throw new InvalidInputException("Class names should contain at least 1 character."); }

                        // The school is looked up once per item from that item's FileID. It is
                        // null when the file does not exist.
                        int? schoolId = (await db.ST_Files.Where(a => a.ID == item.FileID).FirstOrDefaultAsync())?.SchoolID;
                        TypedLogChangeSet<ST_Class> changeSet = new TypedLogChangeSet<ST_Class>(item.ID, item.Name.ToString(), item.Code.ToString(), item, null, null, schoolId);
                        logs.Add(changeSet);

                        DBData.Primary.Model.ST_Class dItem = await db.ST_Classes.Where(p => p.ID.Equals(item.ID)).FirstOrDefaultAsync();
                        //If name or code changed the classes subjects should be rebuilt.
                        if (dItem.Code != item.Code || dItem.Name != item.Name)
                        {
                            // Setting Generated to false on the incoming item is carried to the
                            // stored row by the Generated change below. For example, renaming code
                            // "A" to "B" stores Generated = false.
                            item.Generated = false;
                        }
                        // A subgrid change also sets GeneratedSubgrid to false on the stored row
                        // and records that in the change set.
                        if (dItem.Subgrid != item.Subgrid) { changeSet.LoggedChange(dItem, "GeneratedSubgrid", false); }
                        // Only the properties passed to LoggedChange are carried onto the stored
                        // row. Any other edits on item, FileID included, are not written.
                        changeSet.LoggedChange(dItem, item, "Subgrid");
                        changeSet.LoggedChange(dItem, item, "InstanceNo");
                        changeSet.LoggedChange(dItem, item, "Code");
                        changeSet.LoggedChange(dItem, item, "Name");
                        changeSet.LoggedChange(dItem, item, "Generated");
                        dItem.EditedOn = DatesAndTimes.Now;
                        dItem.EditedBy = requestorId;
                        // The result is built from the tracked row, so it reflects the stored
                        // values after these changes and the new edit stamp.
                        result.Add(new ST_Class(dItem));
                    }
                    // All change sets are logged together on the same context before saving.
                    await Log.LogTypedChangeSet(Log.Operation.Edit, Log.DataType.STClass, null, null, logs, requestorId, db);

                    try
                    {
                        await db.SaveChangesAsync();
                    }
                    catch (DbUpdateConcurrencyException)
                    {
                    }
                    //Generate new ST_ClassSubjects for the class and other classes that need them
                    foreach (int fileId in items.GroupBy(a => a.FileID).Select(a => a.Key))
                    {
                        // The stored procedure runs once per distinct FileID among the inputs.
                        // Items in files 5, 5 and 7 give two calls, one for 5 and one for 7.
                        await db.StoredProcedures.ST_EnsureStaffingSubjectClasses(fileId, true);
                    }

                    foreach (ST_Class item in result)
                    {
                        item.RefreshIDs();
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// RecycleST_Class
        /// </summary>
        public static async Task RecycleST_Class(int itemId, int requestorId)
        {
            await RecycleST_Classes(new[] { itemId }, requestorId);
        }

        /// <summary>
        /// RecycleST_Classes
        /// </summary>
        public static async Task RecycleST_Classes(IEnumerable<int> itemIds, int requestorId)
        {
            // Access is checked for all IDs before any row is read.
            await DataAccessSecurity.CheckSTClassAccess(itemIds, requestorId);
            int count = itemIds.Count();
            List<ST_Class> items = new List<ST_Class>();
            int? schoolId;
            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary, false, false))
            {
                db.Database.SetCommandTimeout(600);

                // IDs with no matching row are skipped without error.
                foreach (DBData.Primary.Model.ST_Class item in await db.ST_Classes.Where(p => itemIds.Contains(p.ID)).ToArrayAsync())
                {
                    // The model copy is taken before the recycle marks are set, so the log records
                    // the class as it was.
                    items.Add(new ST_Class(item));
                    item.RecycledOn = DatesAndTimes.Now;
                    item.RecycledBy = requestorId;
                }
                // The school comes from the first found class's file only.
                schoolId = await db.ST_Files.Where(a => a.ID == items.FirstOrDefault().FileID).Select(a => a.SchoolID).FirstOrDefaultAsync();
                await db.SaveChangesAsync();
            }
            // Logging happens after the context is disposed and the save has committed, so no
            // context is passed. No class-subject regeneration runs for recycling.
            await Log.MultiLog(Log.Operation.Recycle, Log.DataType.STClass, null, null, "ID", "{Name}", "Code", "Code", items.ToArray(), requestorId, schoolId);
        }

        /// <summary>
        /// RestoreST_Class
        /// </summary>
        public static async Task RestoreST_Class(int itemId, int requestorId)
        {
            await RestoreST_Classes(new[] { itemId }, requestorId);
        }

        /// <summary>
        /// RestoreST_Classes
        /// </summary>
        public static async Task RestoreST_Classes(IEnumerable<int> itemIds, int requestorId)
        {
            await DataAccessSecurity.CheckSTClassAccess(itemIds, requestorId);
            int count = itemIds.Count();
            List<ST_Class> items = new List<ST_Class>();
            int? schoolId;
            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary, false, false))
            {
                db.Database.SetCommandTimeout(600);

                // IDs with no matching row are skipped without error.
                foreach (DBData.Primary.Model.ST_Class item in await db.ST_Classes.Where(p => itemIds.Contains(p.ID)).ToArrayAsync())
                {
                    items.Add(new ST_Class(item));
                    // Clearing both marks makes the class appear again in GetST_Class_List when
                    // notRecycled is true.
                    item.RecycledOn = null;
                    item.RecycledBy = null;
                }
                // The school comes from the first found class's file only.
                schoolId = await db.ST_Files.Where(a => a.ID == items.FirstOrDefault().FileID).Select(a => a.SchoolID).FirstOrDefaultAsync();
                await db.SaveChangesAsync();
            }
            // Logged after the save, outside the disposed context, as RecycleST_Classes does.
            await Log.MultiLog(Log.Operation.Restore, Log.DataType.STClass, null, null, "ID", "{Name}", "Code", "Code", items.ToArray(), requestorId, schoolId);
        }

        /// <summary>
        /// DeleteST_Class
        /// </summary>
        public static async Task DeleteST_Class(int itemId, int requestorId)
        {
            await DeleteST_Classes(new[] { itemId }, requestorId);
        }

        /// <summary>
        /// DeleteST_Classes
        /// </summary>
        public static async Task DeleteST_Classes(IEnumerable<int> itemIds, int requestorId)
        {
            await DataAccessSecurity.CheckSTClassAccess(itemIds, requestorId);
            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary, false, false))
            {
                db.Database.SetCommandTimeout(600);

                List<ST_Class> items = new List<ST_Class>();
                // Each row is copied to a model before removal, so the copy can still feed logging
                // and file grouping after the delete.
                foreach (DBData.Primary.Model.ST_Class item in await db.ST_Classes.Where(p => itemIds.Contains(p.ID)).ToArrayAsync())
                {
                    items.Add(new ST_Class(item));
                    // Remove only marks the row. It is deleted when SaveChangesAsync runs.
                    db.ST_Classes.Remove(item);
                }
                // The school is read before saving, using the first deleted class's file.
                int schoolId = await db.ST_Files.Where(a => a.ID == items.FirstOrDefault().FileID).Select(a => a.SchoolID).FirstOrDefaultAsync();
                // The save must come before the stored procedure so that the procedure no longer
                // sees the removed classes.
                await db.SaveChangesAsync();

                //Update ST_ClassSubjects for the classes subjects
                foreach (int fileId in items.GroupBy(a => a.FileID).Select(a => a.Key))
                {
                    // The procedure runs once per distinct file among the deleted classes.
                    await db.StoredProcedures.ST_EnsureStaffingSubjectClasses(fileId, true);
                }

                // Unlike recycle and restore, the delete log is written inside the context, after
                // the save.
                await Log.MultiLog(Log.Operation.Delete, Log.DataType.STClass, null, null, "ID", "{Name}", "Code", "Code", items.ToArray(), requestorId, schoolId);
            }
        }
    }
}
