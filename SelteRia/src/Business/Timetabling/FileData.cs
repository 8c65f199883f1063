using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;

using static SelteRia.Business.ImportExport;
using SelteRia.DBData.Primary;
using SelteRia.Logging;
using SelteRia.Model.Timetabling;
using ZenvaFen;
using ZenvaFen.Security.Errors;
using TT_File_Data = SelteRia.DBData.Primary.Model.TT_File;

namespace SelteRia.Business.Timetabling
{
    public class FileData
    {
		public static async Task<int> GetTT_FileCount(int schoolId, int requestorId)
		{
            // Access is checked before the count is run.
            await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);

            int result = 0;

            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary, false, false))
            {
                // The count includes recycled files.
                result = await db.TT_Files.Where(p => p.SchoolID.Equals(schoolId)).CountAsync();
            }

            return result;
        }

        /// <summary>
        /// Gets a List of TT_File for a domain.
        /// </summary>
        /// <param name="schoolId">SchoolID of the requestor</param>
        /// <param name="notRecycled">true to return only active items (RecycledOn == null), false to return all items</param>
        /// <param name="requestorId">The UserID of the requestor.</param>
        /// <returns>The TT_File objects of the school.</returns>
        public static async Task<IEnumerable<TT_File>> GetTT_File_List(int schoolId, bool notRecycled, int requestorId)
        {
            return await GetTT_File_List(schoolId, notRecycled, requestorId, null, null);
        }
        
        /// <summary>
        /// Gets a List of TT_File for a domain.
        /// </summary>
        /// <param name="schoolId">SchoolID of the requestor</param>
        /// <param name="notRecycled">true to return only active items (RecycledOn == null), false to return all items</param>
        /// <param name="requestorId">The UserID of the requestor.</param>
        /// <param name="page">Which page of results to return</param>
        /// <param name="pageSize">How many records to return</param>
        /// <returns>The TT_File objects of the school.</returns>
        public static async Task<IEnumerable<TT_File>> GetTT_File_List(int schoolId, bool notRecycled, int requestorId, int? page, int? pageSize)
        {
            // Access is checked before any query is run.
            await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);

            List<TT_File> result = new List<TT_File>();

            // Listing uses the Read connection, while the other methods here use Primary.
            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Read, false, false))
            {
                var query = db.TT_Files.Where(p => p.SchoolID.Equals(schoolId));

                if (notRecycled)
                {
                    // Without this filter, recycled files are listed as well.
                    query = query.Where(p => !p.RecycledOn.HasValue);
                }

                // Paging applies only when both values are given and both are positive. Otherwise,
                // such as a null, zero or negative value, the whole list is returned.
                if ((page != null && pageSize != null) && (page.Value > 0 && pageSize.Value > 0))
                {
                    // Page is 1-based. For example, page 3 with pageSize 20 skips 40 rows and
                    // returns rows 41 to 60.
                    foreach (TT_File_Data item in await query.Skip((page.Value - 1) * pageSize.Value).Take(pageSize.Value).ToArrayAsync())
                    {
                        result.Add(new TT_File(item));
                    }
                }
                else
                {
                    foreach (TT_File_Data item in await query.ToArrayAsync())
                    {
                        result.Add(new TT_File(item));
                    }
                }
            }

            return result;
        }

        /// <summary>
		/// Gets a specific TT_File
		/// </summary>
		/// <param name="itemId">The ID of the TT_File</param>
		/// <param name="requestorId">The ID of the requestor</param>
		/// <returns>The specific TT_File, or NULL if the ID is not found.</returns>
        public static async Task<TT_File?> GetTT_File(int itemId, int requestorId)
        {
            // Access to the file is checked before the lookup, which returns null when no row has
            // the ID.
            await DataAccessSecurity.CheckTTFileAccess(itemId, requestorId);

            TT_File? result = null;

            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary, false, false))
            {
                var query = await db.TT_Files.Where(p => p.ID.Equals(itemId)).FirstOrDefaultAsync();

                if (query != null)
                {
                    result = new TT_File(query);
                }
            }

            return result;
        }

        /// <summary>
        /// Get the TT_File tied to the TDF
        /// </summary>
        /// <param name="tdfId">The ID of the TDF</param>
        /// <param name="requestorId">The ID of the requestor</param>
        /// <returns>The specific TT_File, or NULL if the ID is not found.</returns>
        public static async Task<TT_File?> GetTT_FileByTDF(int tdfId, int requestorId)
        {
            // Access to the TDF is checked before the lookup. If several files share the TDFID,
            // the first one returned is used.
            await DataAccessSecurity.CheckListForTDFX(tdfId, requestorId);

            TT_File? result = null;

            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary, false, false))
            {
                var query = await db.TT_Files.Where(p => p.TDFID.Equals(tdfId)).FirstOrDefaultAsync();

                if (query != null)
                {
                    result = new TT_File(query);
                }
            }

            return result;
        }

        /// <summary>
        /// Gets a new, unsaved TT_File
        /// </summary>
        /// <param name="name">Name of the file</param>
        /// <param name="requestorId">The ID of the requestor</param>
        /// <returns>A new TT_File</returns>
        public static TT_File GetNewTT_File(string name, int requestorId)
        {
            // The model is not saved and its ID stays unset, so it passes the insert check in
            // AddTT_Files. No school is set here; AddTT_Files assigns it.
            return new TT_File(new TT_File_Data()
            {
                Name = name,

                CreatedBy = requestorId,
                EditedBy = requestorId,
                CreatedOn = DatesAndTimes.Now,
                EditedOn = DatesAndTimes.Now
            });
        }

        /// <summary>
		/// Adds an TT_File
		/// </summary>
		/// <param name="name">The name of the TT_File</param>
		/// <param name="schoolId">The school the TT_File is being added to</param>
		/// <param name="requestorId">The ID of the user making the request</param>
		public static async Task<TT_File> AddTT_File(string name, int schoolId, int requestorId)
        {
            // The name is validated later, in AddTT_Files.
            return await AddTT_File(GetNewTT_File(name, requestorId), schoolId, null, null, requestorId);
        }

        /// <summary>
        /// Adds an TT_File
        /// </summary>
        /// <param name="item">The TT_File</param>
        /// <param name="schoolId">The school the TT_File is being added to</param>
        /// <param name="requestorId">The ID of the user making the request</param>
        public static async Task<TT_File> AddTT_File(TT_File item, int schoolId, FileType? fileType, int? fileId, int requestorId)
        {
            // Returns null only when the batch returns no items.
            return (await AddTT_Files(new TT_File[] { item }, schoolId, null, null, requestorId)).FirstOrDefault();
        }

        /// <summary>
        /// Adds a list of TT_File
        /// </summary>
        /// <param name="items">The TT_File objects</param>
        /// <param name="schoolId">The school the TT_File objects are being added to</param>
        /// <param name="requestorId">The ID of the user making the request</param>
        public static async Task<IEnumerable<TT_File>> AddTT_Files(IEnumerable<TT_File> items, int schoolId, FileType? fileType, int? fileId, int requestorId)
        {
            List<TT_File> result = new List<TT_File>();

            // An empty input returns an empty list without an access check or any database work.
            if (items.Any())
            {
                await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);

                // The quota is checked once for the whole batch, before any file is added.
                await SystemIO.EnsureWontExceedMaxAppFiles(schoolId, requestorId, items.Count());

                using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary, false, false))
                {
                    // This allows up to 600 seconds per command for large batches.
                    db.Database.SetCommandTimeout(600);

                    foreach (TT_File item in items)
                    {
                        if (item.ID > 0)
                        {
                            // Only unsaved models, with ID 0 or less, can be inserted.
                            throw new InvalidInputException("An existing file cannot be added, it must be updated");
                        }

                        if (item.Name == null || item.Name.Length == 0)
                        {
                            throw new InvalidInputException("Files must have a name");
                        }

                        if (item.Name.Length > 100)
                        {
                            throw new InvalidInputException("File names may only be up to 100 characters long");
                        }

                        // Uniqueness is checked only against non-recycled files of the same
                        // school, so a recycled file may still hold the same name. The check
                        // queries the database, not the items added earlier in this loop.
                        if (await db.TT_Files.Where(a => a.Name == item.Name && a.SchoolID == schoolId && !a.RecycledOn.HasValue).AnyAsync()) //Always check against active files.
                        {
                            throw new InvalidInputException("The given name is currently in use by another file, please enter a unique name.");
                        }

                        // Creation and edit stamps are set to now and the requestor only for items
                        // without HasData.
                        if (!item.HasData)
                        {
                            item.CreatedOn = DatesAndTimes.Now;
                            item.CreatedBy = requestorId;
                            item.EditedOn = DatesAndTimes.Now;
                            item.EditedBy = requestorId;
                        }

                        // The target school always overrides any SchoolID on the incoming model.
                        item.SchoolID = schoolId;
                        // The active window starts now and ends 12 months later. For example, a
                        // file added on 29 Feb ends on 28 Feb of the next year, because AddMonths
                        // clamps to the month's last day.
                        item.StartDate = DatesAndTimes.Now;
                        item.EndDate = DatesAndTimes.Now.AddMonths(12);
                        // Every inserted file gets a new Key, whatever the incoming model held.
                        item.Key = Guid.NewGuid();

                        TT_File_Data data = item.Data;

                        db.TT_Files.Add(data);

                        result.Add(new TT_File(data));
                    }

                    // The log receives this same context and runs before the save.
                    await Log.MultiLog(Log.Operation.Add, Log.DataType.TTFile, null, null, "ID", null, "{Name}", "ID", "ID", result.ToArray(), requestorId, schoolId, db);

                    await db.SaveChangesAsync();

                    //reset model's ID so digginess can be avoided
                    foreach (TT_File item in result)
                    {
                        // This runs after the save, so the returned models are refreshed once the
                        // rows have been written.
                        item.RefreshIds();
                    }
                }
            }

            return result;
        }

        public static async Task<TT_File> UpdateTT_File(TT_File item, int requestorId)
        {
            return await UpdateTT_File(item, null, null, requestorId);
        }

        /// <summary>
        /// Updates an TT_File
        /// </summary>
        /// <param name="item">The TT_File</param>
        /// <param name="requestorId">The ID of the user making the request</param>
        public static async Task<TT_File> UpdateTT_File(TT_File item, FileType? fileType, int? fileId, int requestorId)
        {
            // Returns null only when the batch returns no items.
            return (await UpdateTT_Files(new TT_File[] { item }, fileType, fileId, requestorId)).FirstOrDefault();
        }

		/// <summary>
        /// Updates a list of TT_File
        /// </summary>
        /// <param name="items">The TT_File objects</param>
        /// <param name="requestorId">The ID of the user making the request</param>
        public static async Task<IEnumerable<TT_File>> UpdateTT_Files(IEnumerable<TT_File> items, FileType? fileType, int? fileId, int requestorId)
        {
            List<TT_File> result = new List<TT_File>();

            // An empty input returns an empty list without an access check or any database work.
            if (items.Any())
            {
                await DataAccessSecurity.CheckTTFileAccess(items.Select(p => p.ID).ToArray(), requestorId);

                using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary, false, false))
                {
                    // This allows up to 600 seconds per command for large batches.
                    db.Database.SetCommandTimeout(600);

                    TypedLogChangeSetCollection<TT_File> logs = new TypedLogChangeSetCollection<TT_File>();

                    foreach (TT_File item in items)
                    {
                        TT_File_Data? dItem = await db.TT_Files.Where(p => p.ID.Equals(item.ID)).FirstOrDefaultAsync();

                        // An ID of 0 marks an unsaved model, which must go through AddTT_Files
                        // instead.
                        if (item.ID == 0)
                        {
                            throw new InvalidInputException("A new file cannot be updated, it must be inserted");
                        }

                        if (item.Name == null || item.Name.Length == 0)
                        {
                            throw new InvalidInputException("Files must have a name");
                        }

                        if (item.Name.Length > 100)
                        {
                            throw new InvalidInputException("File names may only be up to 100 characters long");
                        }

                        // On update, the name is compared against every other file of the school,
                        // recycled or not. The file being updated is excluded by its ID.
                        if (await db.TT_Files.Where(a => a.Name == item.Name && a.SchoolID == dItem.SchoolID && a.ID != item.ID).AnyAsync())
                        {
                            throw new InvalidInputException("The given name is currently in use by another file, please enter a unique name.");
                        }

                        TypedLogChangeSet<TT_File> changeSet = new TypedLogChangeSet<TT_File>(item.ID, item.ID.ToString(), item.ID.ToString(), item);
                        logs.Add(changeSet);
                        
                        // Name is the only field passed to the change set, so it is the only field
                        // recorded in the edit log.
                        changeSet.LoggedChange(dItem, item, nameof(TT_File.Name));

                        // TDFID and the edit stamps are copied onto the tracked row directly.
                        dItem.TDFID = item.TDFID;

                        dItem.EditedOn = DatesAndTimes.Now;
                        dItem.EditedBy = requestorId;

                        result.Add(new TT_File(dItem));
                    }

                    // The logs are written through the same context before the save.
                    await Log.LogTypedChangeSet(Log.Operation.Edit, Log.DataType.TTFile, fileType, fileId, logs, requestorId, db);

                    await db.SaveChangesAsync();

                    //reset model's ID and dates so digginess can be avoided
                    foreach (TT_File item in result)
                    {
                        item.RefreshIds();
                    }
                }
            }

            return result;
		}

        /// <summary>
		/// Marks a TT_File as recycled
		/// </summary>
		/// <param name="itemId">The ID of the TT_File to recycle</param>
		/// <param name="requestorId">The ID of the user making the request</param>
		public static async Task RecycleTT_File(int itemId, int requestorId)
        {
            // Wraps the single ID in a one-element batch.
            await RecycleTT_Files(new int[] { itemId }, requestorId);
        }

        /// <summary>
        /// Marks a list of TT_File as recycled
        /// </summary>
        /// <param name="itemIds">The IDs of the TT_File objects to recycle</param>
        /// <param name="requestorId">The ID of the user making the request</param>
        public static async Task RecycleTT_Files(IEnumerable<int> itemIds, int requestorId)
		{
            // Access is checked for every ID before the context is opened.
            await DataAccessSecurity.CheckTTFileAccess(itemIds, requestorId);

            List<TT_File> items = new List<TT_File>();

            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary, false, false))
            {
                // This allows up to 600 seconds per command for large batches.
                db.Database.SetCommandTimeout(600);

                // IDs that match no row are passed over without error.
                foreach (TT_File_Data item in await db.TT_Files.Where(p => itemIds.Contains(p.ID)).ToArrayAsync())
                {
                    // The snapshot is taken before RecycledOn is set, so the log reflects the file
                    // as it was.
                    items.Add(new TT_File(item)); //Log beforehand

                    item.RecycledOn = DatesAndTimes.Now;
                    item.RecycledBy = requestorId;
                }

                await db.SaveChangesAsync();
            }

            // The log is written after the save, outside the context, and only if the save did not
            // throw.
            await Log.MultiLog(Log.Operation.Recycle, Log.DataType.TTFile, null, null, "ID", "{Name}", "ID", "ID", items.ToArray(), requestorId);
        }

        /// <summary>
        /// Restores a TT_File from recycling
        /// </summary>
        /// <param name="itemId">The ID of the TT_File to restore</param>
        /// <param name="requestorId">The ID of the user making the request</param>
        public static async Task RestoreTT_File(int itemId, int requestorId)
		{
            // Wraps the single ID in a one-element batch.
            await RestoreTT_Files(new int[] { itemId }, requestorId);
        }
        
        /// <summary>
        /// Restores a list of TT_File from recycling
        /// </summary>
        /// <param name="itemIds">The IDs of the TT_File objects to restore</param>
        /// <param name="requestorId">The ID of the user making the request</param>
        public static async Task RestoreTT_Files(IEnumerable<int> itemIds, int requestorId)
        {
            // Access is checked for every ID before the context is opened.
            await DataAccessSecurity.CheckTTFileAccess(itemIds, requestorId);

            List<TT_File> items = new List<TT_File>();

            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary, false, false))
            {
                // This allows up to 600 seconds per command for large batches.
                db.Database.SetCommandTimeout(600);

                // Restored files are counted per school so each school's quota is checked against
                // its own count. For example, three files from school 5 and one from school 8 give
                // checks of 3 and 1.
                Dictionary<int, int> insertCounts = new Dictionary<int, int>();

                // IDs that match no row are passed over without error and add nothing to the
                // counts.
                foreach (TT_File_Data item in await db.TT_Files.Where(p => itemIds.Contains(p.ID)).ToArrayAsync())
                {
                    if (!insertCounts.ContainsKey(item.SchoolID))
                    {
                        insertCounts.Add(item.SchoolID, 0);
                    }

                    insertCounts[item.SchoolID]++;

                    // The snapshot is taken before the recycle fields are cleared, so the log
                    // reflects the file as it was.
                    items.Add(new TT_File(item)); //Log beforehand

                    item.RecycledOn = null;
                    item.RecycledBy = null;
                }

                foreach (KeyValuePair<int, int> school in insertCounts)
                {
                    // The quota checks run before SaveChangesAsync, so a check that throws leaves
                    // every file in this batch still recycled.
                    await SystemIO.EnsureWontExceedMaxAppFiles(school.Key, requestorId, school.Value);
                }

                await db.SaveChangesAsync();
            }


            // The log is written only if the quota checks and the save did not throw.
            await Log.MultiLog(Log.Operation.Restore, Log.DataType.TTFile, null, null, "ID", "{Name}", "ID", "ID", items.ToArray(), requestorId);
        }

        /// <summary>
        /// Deletes a TT_File
        /// </summary>
        /// <param name="itemId">To TT_File to delete</param>
        /// <param name="requestorId">The ID of the user making the request</param>
        public static async Task DeleteTT_File(int itemId, int requestorId)
		{
            // Wraps the single ID in a one-element batch.
            await DeleteTT_Files(new int[] { itemId }, requestorId);
        }

        public static async Task DeleteTT_Files(IEnumerable<int> itemIds, int requestorId)
        {
            // Access is checked for every ID before the context is opened.
            await DataAccessSecurity.CheckTTFileAccess(itemIds, requestorId);

            List<TT_File> items = new List<TT_File>();

            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary, false, false))
            {
                // This allows up to 600 seconds per command for large batches.
                db.Database.SetCommandTimeout(600);

                // The rows are loaded first so their names can still be logged after removal.
                TT_File_Data[] temp = await db.TT_Files.Where(p => itemIds.Contains(p.ID)).ToArrayAsync();

				foreach (TT_File_Data item in temp)
                {
                    // The snapshot is kept outside the context for the log that follows the save.
                    items.Add(new TT_File(item)); //Log beforehand
                }

                // Rows are removed outright rather than marked as recycled.
                db.TT_Files.RemoveRange(temp);

                try
				{
                    await db.SaveChangesAsync();
                }
				catch(Exception)
				{
					throw;
				}
            }

            await Log.MultiLog(Log.Operation.Delete, Log.DataType.TTFile, null, null, "ID", "{Name}", "ID", "ID", items.ToArray(), requestorId);
        }
	}
}
