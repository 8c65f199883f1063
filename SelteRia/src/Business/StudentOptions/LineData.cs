/*
 * Handles create, read, update, recycle, restore and hard delete for student-option lines in the
 * primary database. Every method first awaits a DataAccessSecurity check on the file or line IDs,
 * then opens its own TDSContext on the primary connection and disposes it before returning. The
 * read methods skip rows whose RecycledOn is set. Recycle and restore only set or clear the
 * RecycledOn and RecycledBy fields, while delete removes the rows. Update, recycle, restore and
 * delete pass their context to the logging call so the log entries and data changes share one
 * SaveChangesAsync, but add logs only after its context has been disposed.
 */
using SelteRia.DBData.Primary;
using DB = SelteRia.DBData.Primary.Model;
using SelteRia.Logging;
using SelteRia.Model.StudentOptions;
using Microsoft.EntityFrameworkCore;
using ZenvaFen;
using ZenvaFen.Security.Errors;
using static SelteRia.Business.ImportExport;

namespace SelteRia.Business.StudentOptions
{
    /// <summary>
    /// Simplified CRUD only version of LineData class, mostly consistent with other caught-up data classes
    /// No special Add or Update return handling to prevent unintended consequences in the app
    /// </summary>
    public class LineData
    {
        /// <summary>
        /// Counts only the lines in the file that are not recycled; the access check is awaited
        /// before any context is opened.
        /// </summary>
        public static async Task<int> GetLineCount(int fileId, int requestorId)
        {
            await DataAccessSecurity.CheckSOFileAccess(fileId, requestorId);
            using (TDSContext ctx = new(TDSContext.ConnectionType.Primary))
                return await ctx.SO_Lines.CountAsync(a => a.SO_FileID == fileId && a.RecycledOn == null);
        }

        /// <summary>
        /// Returns null when no row has this ID or when the row is recycled, because
        /// FirstOrDefaultAsync yields the default in both cases.
        /// </summary>
        public static async Task<SO_Line?> GetLine(int lineId, int requestorId)
        {
            await DataAccessSecurity.CheckSOLineAccess(lineId, requestorId);
            using (TDSContext ctx = new(TDSContext.ConnectionType.Primary))
                return await ctx.SO_Lines.Where(a => a.ID == lineId && a.RecycledOn == null).Select(SO_Line.Projection).FirstOrDefaultAsync();
        }

        /// <summary>
        /// ToArrayAsync loads the rows before the context is disposed, so callers never enumerate a
        /// query whose context is already gone.
        /// </summary>
        public static async Task<IEnumerable<SO_Line>> GetLineList(int fileId, int requestorId)
        {
            await DataAccessSecurity.CheckSOFileAccess(fileId, requestorId);
            using (TDSContext ctx = new(TDSContext.ConnectionType.Primary))
                return await ctx.SO_Lines.Where(a => a.SO_FileID == fileId && a.RecycledOn == null).Select(SO_Line.Projection).ToArrayAsync();
        }

        /// <summary>
        /// Checks file access, validates the input, inserts all lines in one save, then copies the
        /// generated IDs back onto the caller's objects and returns those same objects.
        /// </summary>
        public static async Task<IEnumerable<SO_Line>> AddLines(IEnumerable<SO_Line> items,
            int schoolId, int requestorId)
        {
            // The first item's file ID is the only one used for the check against stored codes and
            // for the log entry. With empty input it is null.
            int? fileId = items.FirstOrDefault()?.FileID;
            // Each distinct file ID is checked once, so ten lines in one file cost a single access
            // check.
            foreach (int itemFileId in items.Select(a => a.FileID).Distinct())
                await DataAccessSecurity.CheckSOFileAccess(itemFileId, requestorId);
            using (TDSContext ctx = new(TDSContext.ConnectionType.Primary))
            {
                // Any positive ID counts as an existing record, so new lines must arrive with ID 0
                // or below.
                if (items.Any(a => a.ID > 0))
                    throw new InvalidInputException("Existing records cannot be added, they must be updated");
                if (items.Any(a => a.Code.Length < 1))
                    throw new InvalidInputException("Each line must have a code with at least 1 character");
                if (items.Any(a => a.Name.Length < 3))
                    throw new InvalidInputException("Each line must have a name with at least 3 characters");
                string[] codes = items.Select(a => a.Code).ToArray();
                // The codes are compared exactly as strings, so codes A, B, A form a group of two
                // and throw, while a and A do not.
                if (codes.GroupBy(a => a).Any(a => a.Count() > 1))
                    throw new InvalidInputException("Each line must have a unique code");
                // This query has no RecycledOn filter, so a recycled line's code in the same file
                // still blocks a new line from using it.
                if (await ctx.SO_Lines.Include(a => a.SO_File).AnyAsync(a => a.SO_FileID == fileId && codes.Contains(a.Code)))
                    throw new InvalidInputException("Each line must have a unique code");
                // Keeps each input model paired with its entity so the database-generated ID can
                // be copied back after the save.
                Dictionary<SO_Line, DB.SO_Line> pendingAdds = [];
                foreach (SO_Line item in items)
                {
                    DB.SO_Line newItem = new()
                    {
                        SO_FileID = item.FileID, LineTagID = item.LineTagID,
                        Code = item.Code, Name = item.Name, Subgrid = item.Subgrid, HasClasses = item.HasClasses,
                        OrderNo = item.OrderNo,
                        CreatedBy = requestorId, CreatedOn = DateTime.UtcNow,
                        EditedBy = requestorId, EditedOn = DateTime.UtcNow, RecycledBy = null, RecycledOn=null
                    };
                    pendingAdds.Add(item, newItem);
                    await ctx.SO_Lines.AddAsync(newItem);
                }
                // New IDs are only known after this save, which is why the copy-back loop comes
                // after it.
                await ctx.SaveChangesAsync();
                foreach (KeyValuePair<SO_Line, DB.SO_Line> entry in pendingAdds)
                    entry.Key.ID = entry.Value.ID;
            }
            // No context is passed here, unlike the other writers, so the log entries are not part
            // of the insert's save.
            await Logging.Log.MultiLog(Log.Operation.Add, Log.DataType.SOLine, ImportExport.FileType.StudentOptions, fileId, "ID", "Name", "Code", "Code", items, requestorId);
            return items;
        }

        /// <summary>
        /// Loads the stored rows for the given IDs, records a change set for each one, stamps who
        /// edited it and when, and saves the rows and logs together.
        /// </summary>
        public static async Task<IEnumerable<SO_Line>> UpdateLines(IEnumerable<SO_Line> items, int schoolId,
            int requestorId)
        {
            await DataAccessSecurity.CheckSOLineAccess(items.Select(a => a.ID), requestorId);
            TypedLogChangeSetCollection<SO_Line> logs = [];
            using (TDSContext ctx = new(TDSContext.ConnectionType.Primary))
            {
                // This check runs after the access check, so IDs of 0 are passed to the security
                // call first.
                if (items.Any(a => a.ID == 0))
                    throw new InvalidInputException("New records cannot be updated, they must be added");
                long[] ids = items.Select(a => a.ID).ToArray();
                // Recycled rows are loaded as well, so they can be updated.
                DB.SO_Line[] dbItems = await ctx.SO_Lines.Where(a => ids.Contains(a.ID)).ToArrayAsync();
                foreach (SO_Line item in items)
                {
                    DB.SO_Line? dbItem = dbItems.FirstOrDefault(a => a.ID == item.ID);
                    // IDs with no stored row are skipped without an error, and the caller's item
                    // is still returned unchanged.
                    if (dbItem == null) continue;
                    TypedLogChangeSet<SO_Line> changeSet = new(item.ID, item.Name, item.ID.ToString(), item);
                    // The six LoggedChange calls are the only statements here that touch these
                    // fields on the stored row.
                    changeSet.LoggedChange(dbItem, item, "LineTagID");
                    changeSet.LoggedChange(dbItem, item, "Code");
                    changeSet.LoggedChange(dbItem, item, "Name");
                    changeSet.LoggedChange(dbItem, item, "Subgrid");
                    changeSet.LoggedChange(dbItem, item, "HasClasses");
                    changeSet.LoggedChange(dbItem, item, "OrderNo");
                    dbItem.EditedBy = requestorId;
                    dbItem.EditedOn = DateTime.UtcNow;
                    // Clearing these fields means that updating a recycled line also brings it
                    // back.
                    dbItem.RecycledBy = null;
                    dbItem.RecycledOn = null;
                    logs.Add(changeSet);
                }
                // The file ID for the log comes from the first loaded row and is null when none of
                // the IDs matched.
                await Logging.Log.LogTypedChangeSet(Log.Operation.Edit, Log.DataType.SOLine, ImportExport.FileType.StudentOptions, dbItems.FirstOrDefault()?.SO_FileID, logs, requestorId, ctx);
                await ctx.SaveChangesAsync();
            }

            return items;
        }

        /// <summary>
        /// Marks matching rows as recycled instead of removing them, so the read methods stop
        /// returning them. IDs that match no row are ignored.
        /// </summary>
        public static async Task RecycleLines(IEnumerable<long> lineIds, int requestorId)
        {
            await DataAccessSecurity.CheckSOLineAccess(lineIds, requestorId);
            using (TDSContext ctx = new(TDSContext.ConnectionType.Primary))
            {
                DB.SO_Line[] items = await ctx.SO_Lines.Where(a => lineIds.Contains(a.ID))
                    .ToArrayAsync();
                foreach (DB.SO_Line item in items)
                {
                    item.RecycledOn = DatesAndTimes.Now;
                    item.RecycledBy = requestorId;
                }

                // The log entries are added to this context and saved with the recycle.
                await Log.MultiLog(Log.Operation.Recycle, Log.DataType.SOLine, ImportExport.FileType.StudentOptions, items.FirstOrDefault()?.SO_FileID, "ID", "Name",
                    "Code", "Code", items, requestorId, ctx);
                await ctx.SaveChangesAsync();
            }
        }

        /// <summary>
        /// Clears both recycle fields on the matching rows so the read methods return them again.
        /// The log entries are saved in the same call as the restore.
        /// </summary>
        public static async Task RestoreLines(IEnumerable<long> lineIds, int requestorId)
        {
            await DataAccessSecurity.CheckSOLineAccess(lineIds, requestorId);
            using (TDSContext ctx = new(TDSContext.ConnectionType.Primary))
            {
                DB.SO_Line[] items = await ctx.SO_Lines.Where(a => lineIds.Contains(a.ID))
                    .ToArrayAsync();
                foreach (DB.SO_Line item in items)
                {
                    item.RecycledOn = null;
                    item.RecycledBy = null;
                }

                await Log.MultiLog(Log.Operation.Restore, Log.DataType.SOLine, ImportExport.FileType.StudentOptions, items.FirstOrDefault()?.SO_FileID, "ID", "Name",
                    "Code", "Code", items, requestorId, ctx);
                await ctx.SaveChangesAsync();
            }
        }

        /// <summary>
        /// Removes the matching rows outright, recycled or not, so RestoreLines cannot bring them
        /// back afterwards.
        /// </summary>
        public static async Task DeleteLines(IEnumerable<long> lineIds, int requestorId)
        {
            await DataAccessSecurity.CheckSOLineAccess(lineIds, requestorId);
            using (TDSContext ctx = new(TDSContext.ConnectionType.Primary))
            {
                DB.SO_Line[] items = await ctx.SO_Lines.Where(a => lineIds.Contains(a.ID))
                    .ToArrayAsync();
                ctx.SO_Lines.RemoveRange(items);
                // The removed entities still hold their ID, Name and Code; the log entries are
                // saved with the removal.
                await Log.MultiLog(Log.Operation.Delete, Log.DataType.SOLine, ImportExport.FileType.StudentOptions, items.FirstOrDefault()?.SO_FileID, "ID", "Name",
                    "Code", "Code", items, requestorId, ctx);
                await ctx.SaveChangesAsync();
            }
        }


    }
}
