/*
 * Reads and writes the lines that belong to a file, converting each database row into a WP_Line
 * model built from that row. The data methods run an access check through DataAccessSecurity
 * before opening a fresh primary TDSContext for their work. The single-item add, update, recycle,
 * restore and delete methods wrap their batch versions. Add and update validate each line, log
 * through the open context, save once, and then call RefreshIDs on the returned models. Recycle,
 * restore and delete work through the IDs in pages of 2000, save once, and log after the context
 * is closed.
 */
using static SelteRia.Business.ImportExport;
using Microsoft.EntityFrameworkCore;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;
using SelteRia.Logging;
using SelteRia.Model;
using SelteRia.Model.WebPreferences;
using WP_Line = SelteRia.Model.WebPreferences.WP_Line;
using ZenvaFen;
using ZenvaFen.Extensions;
using ZenvaFen.Security.Errors;

namespace SelteRia.Business.WebPreferences
{
    public class LineData
    {
       /// <summary>
       /// Counts every line of the file, recycled or not, in a single COUNT query after the file
       /// access check.
       /// </summary>
       public static async Task<int> GetWP_LineCount(int fileId, int requestorId)
        {
            await DataAccessSecurity.CheckWPFileAccess(fileId, requestorId);
            int result = 0;
            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary, false, false))
            {
                result = await db.WP_Lines.Where(p=>p.WP_FileID.Equals(fileId)).CountAsync();
            }
            return result;
        }
        public static async Task<IEnumerable<WP_Line>> GetWP_Line_List(int fileId, bool notRecycled, int requestorId)
        {
            await DataAccessSecurity.CheckWPFileAccess(fileId, requestorId);
            List<WP_Line> result = new List<WP_Line>();
            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary,false,false))
            {
                // Keeps a row when RecycledOn.HasValue differs from notRecycled. With notRecycled
                // true, only rows without a recycle date remain; with false, only recycled rows
                // remain.
                foreach (DBData.Primary.Model.WP_Line item in await db.WP_Lines.Where(a => a.WP_FileID == fileId && a.RecycledOn.HasValue != notRecycled).ToArrayAsync())
                {
                    result.Add(new WP_Line(item));
                }
            }
            // Returns an array copy of the collected models.
            return result.ToArray();
        }
        /// <summary>
        /// Checks access to the line itself rather than its file, and yields null when no row has
        /// the given ID.
        /// </summary>
        public static async Task<WP_Line?> GetWP_Line(int itemId, int requestorId)
        {
            await DataAccessSecurity.CheckWPLineAccess(itemId, requestorId);
            WP_Line? result = null;
            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary, false, false))
            {
                DBData.Primary.Model.WP_Line? query = await db.WP_Lines.Where(a => a.ID == itemId).FirstOrDefaultAsync();
                if (query != null)
                {
                    result = new WP_Line(query);
                }
            }
            return result;
        }
        /// <summary>
        /// Builds an unsaved model with an empty name, no tag level, subgrid 0 and the requestor
        /// stamped as creator and editor. Nothing is written to the database here.
        /// </summary>
        public static WP_Line GetNewWP_Line(int fileId, string code, int requestorId)
        {
            return new WP_Line
            {
                FileID = fileId,
                Code = code,
                Name = "",
                TagLevel = null,
                Subgrid = 0,
                CreatedBy = requestorId,
                EditedBy = requestorId,
                CreatedOn = DatesAndTimes.Now,
                EditedOn = DatesAndTimes.Now
            };
        }

        public static async Task<WP_Line?> AddWP_Line(int schoolId, string code, int fileId, int requestorId)
        {
            WP_Line item = GetNewWP_Line(fileId, code, requestorId);
            // The placeholder is swapped for a random short name inside AddWP_Lines, before the
            // name checks run.
            item.Name = "{NewName}";
            return await AddWP_Line(item, fileId, schoolId, requestorId);
        }

        public static async Task<WP_Line?> AddWP_Line(WP_Line item, int fileId, int schoolId, int requestorId)
        {
            // Wraps the item in a one-element array so single and batch adds share the same
            // validation and logging.
            return (await AddWP_Lines(new[] { item }, fileId, schoolId, requestorId)).FirstOrDefault();
        }
        public static async Task<IEnumerable<WP_Line>> AddWP_Lines(IEnumerable<WP_Line> items, int fileId, int schoolId, int requestorId)
        {
            List<WP_Line> result = new List<WP_Line>();
            // An empty input returns an empty list without an access check or a database
            // connection.
            if (items.Any())
            {
                await DataAccessSecurity.CheckWPFileAccess(fileId, requestorId);
                using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary, false, false))
                {
                    // Allows each command up to 600 seconds so that large batches don't time out.
                    db.Database.SetCommandTimeout(600);
                    foreach (WP_Line item in items)
                    {

                        // Replaces every "{NewName}" with the first five characters of a new GUID
                        // in upper case. For example, "{NewName}" might become "3FA8C", so a
                        // placeholder name passes the empty-name check below.
                        if (item.Name != null && item.Name.Contains("{NewName}"))
                        {
                            item.Name = item.Name.Replace("{NewName}", Guid.NewGuid().ToString().Substring(0, 5).ToUpper());
                        }

                        // Only unsaved models, with an ID of zero or less, may be added. Edits go
                        // through UpdateWP_Lines.
                        if (item.ID > 0) throw new InvalidInputException("An existing line cannot be added, it must be updated");
                        // Runs one query per item against saved rows of the target file. Recycled
                        // lines are ignored, so their codes can be reused.
                        if (db.WP_Lines.Any(a => a.Code == item.Code && a.WP_FileID == fileId && !a.RecycledOn.HasValue))
                            throw new InvalidInputException("The given code is currently in use by another line, please enter a unique code.");
                        if (item.Name == null || item.Name.Length == 0)
                            throw new InvalidInputException("Lines must have a name");
                        // The 60-character limit is applied to Name.
                        if (item.Name.Length > 60)
                            throw new InvalidInputException("Line codes may only be up to 60 characters long");
                        // Audit fields are restamped with the current time and requestor only when
                        // HasData is false. Otherwise the item's own stamps are kept.
                        if (!item.HasData)
                        {
                            item.CreatedOn = DatesAndTimes.Now;
                            item.CreatedBy = requestorId;
                            item.EditedOn = DatesAndTimes.Now;
                            item.EditedBy = requestorId;
                        }
                        // The fileId argument always overrides whatever FileID the item carried.
                        item.FileID = fileId;
                        // The row taken from the model is tracked for insert, and the returned
                        // model wraps that same row.
                        DBData.Primary.Model.WP_Line data = item.Data;
                        db.WP_Lines.Add(data);
                        result.Add(new WP_Line(data));
                    }
                    // Logging receives the open context and runs before SaveChangesAsync. If any
                    // item throws in the loop above, neither the log nor the lines are saved.
                    await Log.MultiLog(Log.Operation.Add, Log.DataType.WPLine, null, null, "ID", null, "{Name}", "ID", "ID", result.ToArray(), requestorId, schoolId, db);
                    await db.SaveChangesAsync();
                    // Runs after the save so that values assigned by the database during
                    // SaveChangesAsync are available to RefreshIDs.
                    foreach (WP_Line item in result)
                        item.RefreshIDs();
                }
            }
            return result;
        }

        public static async Task<WP_Line?> UpdateWP_Line(WP_Line item, int requestorId)
        {
            // Shares the batch path for a single line.
            return (await UpdateWP_Lines(new[] { item }, requestorId)).FirstOrDefault();
        }
        public static async Task<IEnumerable<WP_Line>> UpdateWP_Lines(IEnumerable<WP_Line> items, int requestorId)
        {
            List<WP_Line> result = new List<WP_Line>();
            if (items.Any())
            {
                // Checks access for all line IDs in one call before any row is loaded.
                await DataAccessSecurity.CheckWPLineAccess((from p in items select p.ID).ToArray(), requestorId);
                int fileId = (from a in items select a.FileID).First();
                TypedLogChangeSetCollection<WP_Line> logs = new TypedLogChangeSetCollection<WP_Line>();
                using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary, false, false))
                {
                    db.Database.SetCommandTimeout(600);
                    foreach (WP_Line item in items)
                    {
                        // The change set uses the item's name as both of its name arguments.
                        TypedLogChangeSet<WP_Line> changeSet = new TypedLogChangeSet<WP_Line>(item.ID, item.Name, item.Name, item);
                        // Loads the stored row, which supplies the file for the uniqueness check
                        // and receives the logged changes.
                        DBData.Primary.Model.WP_Line dbData = db.WP_Lines.Where(a => a.ID.Equals(item.ID)).FirstOrDefault()!;
                        // The duplicate check uses the file from the stored row, not item.FileID,
                        // and excludes the line being edited, so keeping the same code is allowed.
                        if (db.WP_Lines.Any(a => a.Code == item.Code && a.WP_FileID == dbData.WP_FileID && a.ID != item.ID && !a.RecycledOn.HasValue))
                            throw new InvalidInputException("The given code is currently in use by another line, please enter a unique code.");
                        if (item.Name == null || item.Name.Length == 0)
                            throw new InvalidInputException("Lines must have a name");
                        if (item.Name.Length > 60)
                            throw new InvalidInputException("Line name may only be up to 60 characters long");

                        // Only Number, Code, Name, Subgrid and TagLevel go through LoggedChange.
                        // Apart from the edit stamps below, no other field of the item is written
                        // to the row here.
                        changeSet.LoggedChange(dbData, item, nameof(WP_Line.Number));
                        changeSet.LoggedChange(dbData, item, nameof(WP_Line.Code));
                        changeSet.LoggedChange(dbData, item, nameof(WP_Line.Name));
                        changeSet.LoggedChange(dbData, item, nameof(WP_Line.Subgrid));
                        changeSet.LoggedChange(dbData, item, nameof(WP_Line.TagLevel));


                        // The edit stamps are set on every updated row, even when none of the five
                        // properties differ.
                        dbData.EditedBy = requestorId;
                        dbData.EditedOn = DatesAndTimes.Now;

                        logs.Add(changeSet);
                        result.Add(new WP_Line(dbData));
                    }
                    // Change sets for the whole batch are logged through the open context before
                    // the single save.
                    await Log.LogTypedChangeSet<WP_Line>(Log.Operation.Edit, Log.DataType.WPLine, null, null, logs, requestorId, db);
                    await db.SaveChangesAsync();
                    // The returned models are built from the tracked rows and refreshed only after
                    // the save succeeds.
                    foreach (WP_Line item in result)
                    {
                        item.RefreshIDs();
                    }
                }
            }
            return result;
        }
        /// <summary>
        /// Wraps the ID in a one-element array for the batch path.
        /// </summary>
        public static async Task RecycleWP_Line(long itemId, int requestorId)
        {
            await RecycleWP_Lines(new long[] { itemId }, requestorId);
        }
        public static async Task RecycleWP_Lines(IEnumerable<long> itemIds, int requestorId)
        {
            await DataAccessSecurity.CheckWPLineAccess(itemIds, requestorId);
            // Pages through the IDs 2000 at a time to keep each IN list bounded. For example, 4500
            // IDs give count values of 4500, 2500 and 500 across pages 0, 1 and 2, taking 2000,
            // 2000 and 500 IDs.
            int page = 0;
            int count = itemIds.Count();
            List<WP_Line> items = new List<WP_Line>();
            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary, false, false))
            {
                db.Database.SetCommandTimeout(600);
                while (count > 0)
                {
                    long[] tempIds = itemIds.Skip(page * 2000).Take(2000).ToArray();
                    // IDs with no matching row are skipped without error.
                    foreach (DBData.Primary.Model.WP_Line item1 in db.WP_Lines.Where(p=>tempIds.Contains(p.ID)))
                    {
                        items.Add(new WP_Line(item1));
                        // Recycling only stamps the date and requestor, so the row stays in the
                        // table and RestoreWP_Lines can undo it.
                        item1.RecycledOn = DatesAndTimes.Now;
                        item1.RecycledBy = requestorId;
                    }

                    count -= 2000;
                    page++;
                }
                // Saves every page in one call after all pages have been marked.
                await db.SaveChangesAsync();
            }
            // The log is written after the context is disposed and without a context argument.
            await Log.MultiLog(Log.Operation.Recycle, Log.DataType.WPLine, null, null, "ID", "{Name}", "ID", "ID", items.ToArray(), requestorId);
        }
        /// <summary>
        /// Wraps the ID in a one-element array for the batch path.
        /// </summary>
        public static async Task RestoreWP_Line(long itemId, int requestorId)
        {
            await RestoreWP_Lines(new long[] { itemId }, requestorId);
        }
        public static async Task RestoreWP_Lines(IEnumerable<long> itemIds, int requestorId)
        {
            await DataAccessSecurity.CheckWPLineAccess(itemIds, requestorId);
            int page = 0;
            int count = itemIds.Count();
            List<WP_Line> items = new List<WP_Line>();
            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary, false, false))
            {
                db.Database.SetCommandTimeout(600);
                while (count > 0)
                {
                    // Uses the same 2000-ID paging as RecycleWP_Lines.
                    long[] tempIds = itemIds.Skip(page * 2000).Take(2000).ToArray();
                    foreach (DBData.Primary.Model.WP_Line item1 in db.WP_Lines.Where(p => tempIds.Contains(p.ID)))
                    {
                        items.Add(new WP_Line(item1));
                        // Restoring clears both recycle fields, so the line counts again in the
                        // not-recycled listing and in code uniqueness checks.
                        item1.RecycledOn = null;
                        item1.RecycledBy = null;
                    }
                    count -= 2000;
                    page++;
                }
                await db.SaveChangesAsync();
            }
            await Log.MultiLog(Log.Operation.Restore, Log.DataType.WPLine, null, null, "ID", "{Name}", "ID", "ID", items.ToArray(), requestorId);
        }
        /// <summary>
        /// Wraps the ID in a one-element array for the batch path.
        /// </summary>
        public static async Task DeleteWP_Line(long itemId, int requestorId)
        {
            await DeleteWP_Lines(new long[] { itemId }, requestorId);
        }
        public static async Task DeleteWP_Lines(IEnumerable<long> itemIds, int requestorId)
        {
            await DataAccessSecurity.CheckWPLineAccess(itemIds, requestorId);
            int page = 0;
            int count = itemIds.Count();
            List<WP_Line> items = new List<WP_Line>();
            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary, false, false))
            {
                db.Database.SetCommandTimeout(600);
                List<int> files = new List<int>();
                while (count > 0)
                {
                    long[] tempIds = itemIds.Skip(page * 2000).Take(2000).ToArray();
                    // The same query is enumerated by the loop and then passed to RemoveRange,
                    // which marks the matched rows for deletion.
                    IQueryable<DBData.Primary.Model.WP_Line> temp = db.WP_Lines.Where(p => tempIds.Contains(p.ID));
                    foreach (DBData.Primary.Model.WP_Line item1 in temp)
                    {
                        if (!files.Contains(item1.WP_FileID))
                        {
                            files.Add(item1.WP_FileID);
                        }
                        items.Add(new WP_Line(item1));
                    }
                    db.WP_Lines.RemoveRange(temp);
                    count -= 2000;
                    page++;
                }
                // Rows are physically removed when this single save runs. Unlike recycling, this
                // cannot be reversed by RestoreWP_Lines.
                await db.SaveChangesAsync();
            }
            // The models collected before removal supply the IDs and names for the delete log.
            await Log.MultiLog(Log.Operation.Delete, Log.DataType.WPLine, null, null, "ID", "{Name}", "ID", "ID", items.ToArray(), requestorId);
        }
    }
}
