/*
 * Reads, adds, updates and deletes the link rows that belong to a student-options file. Every
 * method first runs an access check for the requestor, then opens and disposes its own database
 * context, so no state is kept between calls. Adds and deletes write audit entries through
 * Log.MultiLog. Updates build one change set per item and log them through the same context before
 * it is saved.
 */
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;
using SelteRia.Logging;
using SelteRia.Model.StudentOptions;
using ZenvaFen.Security.Errors;

namespace SelteRia.Business.StudentOptions
{
    public class LinkData
    {
        public static async Task<int> GetLinkCount(int fileId, int requestorId)
        {
            await DataAccessSecurity.CheckSOFileAccess(fileId, requestorId);
            using (TDSContext ctx = new TDSContext())
            {
                // Returns 0 when the file has no link rows.
                return(await ctx.SO_SOLinks.CountAsync(a => a.SO_FileID == fileId));
            }
        }

        public static async Task<SO_Link> GetLink(int linkId, int requestorId)
        {
            await DataAccessSecurity.CheckSOLinkAccess(linkId, requestorId);
            using (TDSContext ctx = new TDSContext())
            {
                // Yields null when no row has this ID.
                return(await ctx.SO_SOLinks.Where(a => a.ID == linkId).Select(SO_Link.Projection).FirstOrDefaultAsync());
            }
        }

        public static async Task<IEnumerable<SO_Link>> GetLinkList(int fileId, int requestorId)
        {
            await DataAccessSecurity.CheckSOFileAccess(fileId, requestorId);
            using (TDSContext ctx = new TDSContext())
            {
                return(await ctx.SO_SOLinks.Where(a => a.SO_FileID == fileId).Select(SO_Link.Projection).ToArrayAsync());
            }
        }

        public static async Task<IEnumerable<SO_Link>> AddLinks(IEnumerable<SO_Link> items, int schoolId, int requestorId)
        {
            // Only the first item's file is passed to the audit log, even when items span several
            // files; it is null for an empty input.
            var fileId = items.FirstOrDefault()?.FileID;
            // Distinct checks each file once, so items with FileIDs 5, 5 and 7 make two access
            // checks.
            foreach (var targetFileId in items.Select(a => a.FileID).Distinct())
            {
                await DataAccessSecurity.CheckSOFileAccess(targetFileId, requestorId);
            }
            using (TDSContext ctx = new TDSContext())
            {
                // This runs after the access checks, so an item with a positive ID is rejected
                // only once access has been granted.
                if (items.Any(a => a.ID > 0))
                    throw new InvalidInputException("Existing records cannot be added, they must be updated");

                // Save the SO_Link objects so that we can save the persisted ID to them in case they are
                // needed in the future
                Dictionary<SO_Link, SO_SOLink> pendingAdds = new Dictionary<SO_Link, SO_SOLink>();

                foreach (var item in items)
                {
                    var newItem = new SO_SOLink()
                    {
                        SO_FileID = item.FileID,
                        SO_LinkID = item.LinkID,
                    };
                    // A repeated key makes Dictionary.Add throw before anything is saved.
                    pendingAdds.Add(item, newItem);
                    await ctx.SO_SOLinks.AddAsync(newItem);
                }
                // A single save inserts all rows, and the database-generated IDs are then filled
                // in on the tracked entities.
                await ctx.SaveChangesAsync();

                foreach (var entry in pendingAdds)
                {
                    // Copies each new ID back onto the caller's object, so the returned items and
                    // the log entries carry persisted IDs.
                    entry.Key.ID = entry.Value.ID;
                }
            }
            await Log.MultiLog(Log.Operation.Add, Log.DataType.SOLink, ImportExport.FileType.StudentOptions, fileId, "ID", "LinkID", "LinkID", "LinkID", items, requestorId);
            return items;
        }

        public static async Task<IEnumerable<SO_Link>> UpdateLinks(IEnumerable<SO_Link> items, int schoolId, int requestorId)
        {
            // Access is checked for every ID before the zero-ID test below.
            await DataAccessSecurity.CheckSOLinkAccess(items.Select(a => a.ID), requestorId);
            TypedLogChangeSetCollection<SO_Link> logs = new TypedLogChangeSetCollection<SO_Link>();

            using (TDSContext ctx = new TDSContext())
            {
                if (items.Any(a => a.ID == 0))
                    throw new InvalidInputException("New records cannot be updated, they must be added");

                // First get all of the objects out in one query so the checks can be
                // done in memory
                var ids = items.Select(a => a.ID).ToArray();
                // Loads every requested row in one query instead of one query per item.
                var dbItems = await ctx.SO_SOLinks.Where(a => ids.Contains(a.ID)).ToArrayAsync();

                foreach (var item in items)
                {
                    var dbItem = dbItems.FirstOrDefault(a => a.ID == item.ID);

                    // IDs with no matching row are skipped without error, but the item is still
                    // returned unchanged.
                    if (dbItem == null)
                        continue;

                    var changeSet = new TypedLogChangeSet<SO_Link>(item.ID, item.LinkID.ToString(), item.ID.ToString(), item);
                    changeSet.LoggedChange( dbItem, item, "LinkID");
                    logs.Add(changeSet);
                }

                // The file reference comes from the first loaded row and is null when none
                // matched.
                await Log.LogTypedChangeSet(Log.Operation.Edit, Log.DataType.SOLink, ImportExport.FileType.StudentOptions, dbItems.FirstOrDefault()?.SO_FileID, logs, requestorId, ctx);

                // Save to the database

                await ctx.SaveChangesAsync();
            }

            return items;
        }

        public static async Task DeleteLinks(IEnumerable<long> linkIds, int requestorId)
        {
            await DataAccessSecurity.CheckSOLinkAccess(linkIds, requestorId);
            using (TDSContext ctx = new TDSContext())
            {
                // IDs that do not exist are simply not loaded, so no error is raised for them.
                var items = await ctx.SO_SOLinks.Where(a => linkIds.Contains(a.ID)).ToArrayAsync();
                ctx.SO_SOLinks.RemoveRange(items);

                // The log uses the rows loaded before removal, so their values are still
                // available for the entry, and is saved with the removal.
                await Log.MultiLog(Log.Operation.Delete, Log.DataType.SOLink, ImportExport.FileType.StudentOptions, items.FirstOrDefault()?.SO_FileID, "ID", "SO_LinkID", "SO_LinkID", "SO_LinkID", items, requestorId,ctx);
                // One save commits both the removals and the log entries added to this context.
                await ctx.SaveChangesAsync();
            }
        }
    }
}
