/*
 * Reads and edits the view-field rows stored for a student options file. Every method first awaits
 * an access check: on the file for count, list and add, and on the view IDs for get, update and
 * delete. It then opens its own primary-connection context for the database work. Adds log after
 * the context is saved and closed, so new IDs are present. Updates and deletes instead hand the
 * log call the open context ahead of SaveChangesAsync.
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
    public class ViewData
    {
        public static async Task<int> GetViewCount(int fileId, int requestorId)
        {
            await DataAccessSecurity.CheckSOFileAccess(fileId, requestorId);

            using (var ctx = new TDSContext(TDSContext.ConnectionType.Primary, false, true))
            {
                // Counts on the database side, and a file with no views gives 0.
                return await ctx.SO_Views.CountAsync(a => a.SO_FileID == fileId);
            }
        }

        public static async Task<SelteRia.Model.StudentOptions.SO_View> GetView(int viewId, int requestorId)
        {
            await DataAccessSecurity.CheckSOViewAccess(viewId, requestorId);

            using (var ctx = new TDSContext(TDSContext.ConnectionType.Primary, false, true))
            {
                // Projection maps the entity to the model inside the query, and
                // FirstOrDefaultAsync yields null when no row has this id.
                return await ctx.SO_Views.Where(a => a.ID == viewId).Select(SelteRia.Model.StudentOptions.SO_View.Projection).FirstOrDefaultAsync();
            }
        }

        public static async Task<IEnumerable<SelteRia.Model.StudentOptions.SO_View>> GetViewList(int fileId, int requestorId)
        {
            await DataAccessSecurity.CheckSOFileAccess(fileId, requestorId);

            using (var ctx = new TDSContext(TDSContext.ConnectionType.Primary, false, true))
            {
                return await ctx.SO_Views.Where(a => a.SO_FileID == fileId).Select(SelteRia.Model.StudentOptions.SO_View.Projection).ToArrayAsync();
            }
        }

        public static async Task<IEnumerable<SelteRia.Model.StudentOptions.SO_View>> AddViews(IEnumerable<SelteRia.Model.StudentOptions.SO_View> items, int schoolId, int requestorId)
        {
            // The first item's FileID is used for the uniqueness query and the log, and it is null
            // for an empty batch.
            var fileId = items.FirstOrDefault()?.FileID;

            // Access is checked once per distinct file, so ten items spread over two files make
            // two checks.
            foreach (var targetFileId in items.Select(a => a.FileID).Distinct())
            {
                await DataAccessSecurity.CheckSOFileAccess(targetFileId, requestorId);
            }

            using (var ctx = new TDSContext(TDSContext.ConnectionType.Primary, false, true))
            {
                // Only IDs of zero or below pass, because a positive ID marks a stored row that
                // belongs to UpdateViews.
                if (items.Any(a => a.ID > 0)) throw new InvalidInputException("Existing records cannot be added, they must be updated");
                if (items.Any(a => a.Field.Length < 1)) throw new InvalidInputException("Each option must have a name with at least 1 character");

                // Anonymous types compare by value, so grouping catches two separate items with
                // the same Field and View pair.
                var fields = items.Select(a => new { a.Field, a.View }).ToArray();
                if (fields.GroupBy(a => a).Any(a => a.Count() > 1)) throw new InvalidInputException("Each view field must be unique");

                // Stored rows are loaded only for the first item's file. Any stored row matching a
                // new pair rejects the whole batch before anything is added.
                var exist = await ctx.SO_Views.Where(a => a.SO_FileID == fileId).ToArrayAsync();
                if (exist.Any(a => fields.Any(b => b.View == a.View && b.Field == a.Field))) throw new InvalidInputException("Each view field must be unique");

                //Add new DB models
                var pendingAdds = new Dictionary<SelteRia.Model.StudentOptions.SO_View, SelteRia.DBData.Primary.Model.SO_View>();
                // pendingAdds pairs each input model with its new entity so the IDs generated on
                // insert can be copied back after the save.
                foreach (var item in items)
                {
                    var newItem = new SelteRia.DBData.Primary.Model.SO_View()
                    {
                        SO_FileID = item.FileID,
                        View = item.View,
                        Field = item.Field,
                        OrderNo = item.OrderNo
                    };

                    pendingAdds.Add(item, newItem);
                    await ctx.SO_Views.AddAsync(newItem);
                }

                // One save inserts the whole batch, and the entity IDs are read only after it
                // returns.
                await ctx.SaveChangesAsync();

                // Writes each generated ID back onto the caller's item, so the returned items and
                // the log below carry stored IDs.
                foreach (var entry in pendingAdds) entry.Key.ID = entry.Value.ID;
            }

            // Runs after the context is disposed and receives no context, so it is outside the
            // insert's save.
            await Log.MultiLog(Log.Operation.Add, Log.DataType.SOView, ImportExport.FileType.StudentOptions, fileId, "ID", "Field", "View", "View", items, requestorId);

            return items;
        }

        public static async Task<IEnumerable<SelteRia.Model.StudentOptions.SO_View>> UpdateViews(IEnumerable<SelteRia.Model.StudentOptions.SO_View> items, int schoolId, int requestorId)
        {
            // All requested IDs go through one access check, including IDs with no stored row.
            await DataAccessSecurity.CheckSOViewAccess(items.Select(a => a.ID), requestorId);

            //For logging, keep track of changes before we apply edits
            var logs = new TypedLogChangeSetCollection<SelteRia.Model.StudentOptions.SO_View>();

            using (var ctx = new TDSContext(TDSContext.ConnectionType.Primary, false, true))
            {
                // Only an ID of exactly 0 is rejected here.
                if (items.Any(a => a.ID == 0)) throw new InvalidInputException("New records cannot be updated, they must be added");

                var ids = items.Select(a => a.ID).ToArray();
                // One query loads every targeted row, and the loop then matches rows to items by
                // ID in memory.
                var dbItems = await ctx.SO_Views.Where(a => ids.Contains(a.ID)).ToArrayAsync();

                foreach (var item in items)
                {
                    var dbItem = dbItems.FirstOrDefault(a => a.ID == item.ID);
                    if (dbItem == null) continue; //Ignore values that don't exist

                    //Log changes & add to context
                    var changeSet = new TypedLogChangeSet<SelteRia.Model.StudentOptions.SO_View>(item.ID, item.Field, item.ID.ToString(), item);

                    // Only View, Field and OrderNo are passed to LoggedChange, so FileID is not
                    // among the compared fields.
                    changeSet.LoggedChange(dbItem, item, nameof(SelteRia.DBData.Primary.Model.SO_View.View));
                    changeSet.LoggedChange(dbItem, item, nameof(SelteRia.DBData.Primary.Model.SO_View.Field));
                    changeSet.LoggedChange(dbItem, item, nameof(SelteRia.DBData.Primary.Model.SO_View.OrderNo));
                    logs.Add(changeSet);
                }

                // The file id comes from the first loaded row and is null when none of the IDs
                // matched. The log call gets the same context and runs before SaveChangesAsync.
                await Log.LogTypedChangeSet(Log.Operation.Edit, Log.DataType.SOView, ImportExport.FileType.StudentOptions, dbItems.FirstOrDefault()?.SO_FileID, logs, requestorId, ctx);

                await ctx.SaveChangesAsync();
            }

            // Returns the input as given, including items skipped for having no stored row.
            return items;
        }

        public static async Task DeleteViews(IEnumerable<long> viewIds, int requestorId)
        {
            await DataAccessSecurity.CheckSOViewAccess(viewIds, requestorId);

            using (var ctx = new TDSContext(TDSContext.ConnectionType.Primary, false, true))
            {
                // IDs with no stored row simply drop out here, so they are neither removed nor
                // logged.
                var items = await ctx.SO_Views.Where(a => viewIds.Contains(a.ID)).ToArrayAsync();

                ctx.SO_Views.RemoveRange(items);

                // Logs the rows loaded beforehand, saved with the delete; an empty selection logs
                // no file id.
                await Log.MultiLog(Log.Operation.Delete, Log.DataType.SOView, ImportExport.FileType.StudentOptions, items.FirstOrDefault()?.SO_FileID, "ID", "Field", "View", "View", items, requestorId, ctx);
                await ctx.SaveChangesAsync();
            }
        }
    }
}
