using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DATE = ZenvaFen.DatesAndTimes;
using ZenvaFen.AutoMapper;
using SelteRia.Logging;
using SelteRia.DBData.Primary;
using FBM_Model = SelteRia.DBData.Primary.Model;
using SelteRia.Model.Staffing;

namespace SelteRia.Business.Staffing;

/// <summary>
/// Staffing faculty functions
/// </summary>
public class FacultyData
{
    /// <summary>
    /// Gets the ST_Faculty count
    /// </summary>
    /// <param name="fileId">The file id</param>
    /// <param name="requestorId">The ID of the user requesting the data</param>
    /// <returns>The number of ST_Facultys</returns>
    /// <exception cref="ZenvaFen.Security.Errors.NoPermissionException">Thrown if the requestor does not have access</exception>
    public static async Task<int> GetST_FacultyCount(int fileId, int requestorId)
    {
        // Check the requestor's access
        await DataAccessSecurity.CheckSTFileAccess(fileId, requestorId);

        int result = 0;
        using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
        {
            // Recycled faculties are included in this count.
            result = await db.ST_Faculties
                .Where(p => p.ST_FileID.Equals(fileId))
                .CountAsync();
        }

        return result;
    }

    /// <summary>
    /// Gets a list of Faculty
    /// </summary>
    /// <param name="fileId">The file id</param>
    /// <param name="notRecycled">True to retrieve non-recycled items, false for recycled items</param>
    /// <param name="requestorId">The ID of the user requesting the data</param>
    /// <returns>The list of Faculty</returns>
    /// <exception cref="ZenvaFen.Security.Errors.NoPermissionException">Thrown if the requestor does not have access</exception>
    public static async Task<IEnumerable<ST_Faculty>> GetST_Faculty_List(int fileId, bool notRecycled, int requestorId)
    {
        // Check the requestor's access
        await DataAccessSecurity.CheckSTFileAccess(fileId, requestorId);

        List<ST_Faculty> result = new List<ST_Faculty>();
        using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
        {
            // With notRecycled true only rows with no RecycledOn are returned; with false only
            // recycled rows are returned.
            FBM_Model.ST_Faculty[] query = await db.ST_Faculties
                .Where(p => p.ST_FileID.Equals(fileId) && p.RecycledOn.HasValue != notRecycled)
                .ToArrayAsync();

            foreach (var item in query)
            {
                result.Add(new ST_Faculty(item));
            }
        }
        return result.ToArray();
    }

    /// <summary>
    /// Returns an list of faculty by ID
    /// </summary>
    /// <param name="ids">The list of ids</param>
    /// <param name="notRecycled">True to retrieve non-recycled items, false for recycled items</param>
    /// <param name="requestorId">The ID of the user requesting the data</param>
    /// <returns>The list of Faculty</returns>
    /// <exception cref="ZenvaFen.Security.Errors.NoPermissionException">Thrown if the requestor does not have access</exception>
    public static async Task<IEnumerable<ST_Faculty>> GetST_Faculty_List(IEnumerable<int> ids, bool notRecycled, int requestorId)
    {
        // Check the requestor's access
        await DataAccessSecurity.CheckSTFacultyAccess(ids, requestorId);

        List<ST_Faculty> result = new List<ST_Faculty>();
        using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
        {
            // IDs that do not exist or have the other recycled state are simply absent from the
            // result, not reported.
            FBM_Model.ST_Faculty[] query = await db.ST_Faculties
                .Where(p => ids.Contains(p.ID) && p.RecycledOn.HasValue != notRecycled)
                .ToArrayAsync();

            foreach (var item in query)
            {
                result.Add(new ST_Faculty(item));
            }
        }
        return result.ToArray();
    }

    /// <summary>
    /// Gets a Faculty
    /// </summary>
    /// <param name="itemId">The ST_Faculty primary key</param>
    /// <param name="requestorId">The ID of the user requesting the data</param>
    /// <returns>The ST_Faculty</returns>
    /// <exception cref="ZenvaFen.Security.Errors.NoPermissionException">Thrown if the requestor does not have access</exception>
    public static async Task<ST_Faculty> GetST_Faculty(int itemId, int requestorId)
    {
        // Check the requestor's access
        await DataAccessSecurity.CheckSTFacultyAccess(itemId, requestorId);

        ST_Faculty result = null;

        using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
        {
            FBM_Model.ST_Faculty query = await db.ST_Faculties
                .Where(p => p.ID.Equals(itemId))
                .FirstOrDefaultAsync();

            // Null is returned when the ID has no matching row.
            if (query != null)
                result = new ST_Faculty(query);
        }

        return result;
    }

    /// <summary>
    /// Gets a new ST_Faculty, not yet in the database
    /// </summary>
    /// <param name="code">The code of the faculty</param>
    /// <param name="requestorId">The ID of the user requesting the data</param>
    /// <returns>The ST_Faculty</returns>
    public static ST_Faculty GetNewST_Faculty(string code, int requestorId)
    {
        // FileID 0 marks the faculty as not yet tied to a file. Order int.MaxValue makes it sort
        // last until the order cleanup renumbers it. Name defaults to the code.
        return new ST_Faculty()
        {
            FileID = 0,
            Order = int.MaxValue,
            Code = code,
            Name = code,
            CreatedBy = requestorId,
            EditedBy = requestorId,
            CreatedOn = DATE.Now,
            EditedOn = DATE.Now
        };
    }

    /// <summary>
    /// Adds the given Faculty
    /// </summary>
    /// <param name="item">The ST_Faculty to add</param>
    /// <param name="fileId">The file id</param>
    /// <param name="requestorId">The ID of the user making the request</param>
    /// <returns>The created ST_Faculty</returns>
    /// <exception cref="ZenvaFen.Security.Errors.NoPermissionException">Thrown if the requestor does not have access</exception>
    /// <exception cref="ZenvaFen.Security.Errors.InvalidInputException">Thrown if an ID is provided in the item</exception>
    public static async Task<ST_Faculty> AddST_Faculty(ST_Faculty item, int fileId, int requestorId)
    {
        // Wraps the batch add, so the same validation, logging and order cleanup apply. Returns
        // the single created faculty.
        return (await AddST_Faculties(new ST_Faculty[] { item }, fileId, requestorId))
            .FirstOrDefault();
    }

    /// <summary>
    /// Adds the given Faculties
    /// </summary>
    /// <param name="items">The ST_Facultys to add</param>
    /// <param name="fileId">The file id</param>
    /// <param name="requestorId">The ID of the user making the request</param>
    /// <returns>The created ST_Facultys</returns>
    /// <exception cref="ZenvaFen.Security.Errors.NoPermissionException">Thrown if the requestor does not have access</exception>
    /// <exception cref="ZenvaFen.Security.Errors.InvalidInputException">Thrown if an ID is provided in the item</exception>
    public static async Task<IEnumerable<ST_Faculty>> AddST_Faculties(IEnumerable<ST_Faculty> items, int fileId, int requestorId)
    {
        List<ST_Faculty> result = new List<ST_Faculty>();
        // An empty batch skips the access check and the database entirely and returns an empty
        // list.
        if (items.Any())
        {
            // Check the requestor's access
            await DataAccessSecurity.CheckSTFileAccess(fileId, requestorId);

            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                // SCHOOL_OVERRIDES
                db.Database.SetCommandTimeout(600);

                // Evaluates to 0 when no file with this ID exists, and that 0 is then stamped on
                // every added faculty and used for the log.
                int schoolId = await db.ST_Files
                    .Where(a => a.ID == fileId)
                    .Select(a => a.SchoolID)
                    .FirstOrDefaultAsync();

                foreach (var item in items)
                {
                    if (item.ID > 0)
                        throw new ZenvaFen.Security.Errors.InvalidInputException("An existing faculty cannot be added, it must be updated");

                    // Ensure no other faculties have the same code
                    if (await db.ST_Faculties
                            .Where(a => a.Faculty.Code == item.Code && a.ST_FileID == fileId)
                            .AnyAsync())
                    {
                        throw new ZenvaFen.Security.Errors.InvalidInputException("The given code is currently in use by another faculty, please enter a unique code.");
                    }

                    // Check Code length
                    if (item.Code == null || item.Code.Length == 0)
                        throw new ZenvaFen.Security.Errors.InvalidInputException("Faculties must have a code");
                    // A leading '&' earns one extra character, so "&" plus 50 characters (51 in
                    // all) passes, while a plain code may be at most 50. Item.Code[0] is safe here
                    // only because the null and empty check above throws first.
                    if (item.Code[0] != '&' && item.Code.Length > 50 ||
                        item.Code[0] == '&' && item.Code.Length > 51)
                        throw new ZenvaFen.Security.Errors.InvalidInputException("Faculty codes may only be up to 50 characters long");

                    // Check Name Length
                    if (item.Name == null || item.Name.Length == 0)
                        throw new ZenvaFen.Security.Errors.InvalidInputException("Faculties must have a name");
                    if (item.Name.Length > 200)
                        throw new ZenvaFen.Security.Errors.InvalidInputException("Faculty names may only be up to 200 characters long");

                    // Fill in blank data
                    if (!item.HasData)
                    {
                        item.CreatedOn = DATE.Now;
                        item.CreatedBy = requestorId;
                        item.EditedOn = DATE.Now;
                        item.EditedBy = requestorId;
                    }
                    // Only replaces Code when it is empty; otherwise the given code is kept
                    // unchanged.
                    item.Code = item.Code.Length == 0 ? new string(item.Name.Where(c => !"aeiouy".Contains(c)).ToArray()).ToUpper().Substring(0, 15) : item.Code;
                    item.FileID = fileId;
                    item.SchoolID = schoolId;

                    // Add to the datatbase
                    var data = item.Data;
                    // The Faculty row and its ST_Faculty row are added together so both are saved
                    // in one SaveChangesAsync.
                    db.Faculties.Add(data.Faculty);
                    db.ST_Faculties.Add(data);
                    // Saving inside the loop makes each added faculty visible to the
                    // duplicate-code query for the next item. A repeated code within one batch is
                    // therefore rejected. Any items saved before a throw stay in the database.
                    await db.SaveChangesAsync();

                    // Prepare Return Data
                    result.Add(new ST_Faculty(data));
                }

                // The log entry is added through the same context, so the SaveChangesAsync that
                // follows persists it.
                await Logging.Log.MultiLog(Log.Operation.Add, Log.DataType.STFaculty, null, null, "ID", null, "{Name}", "Code",
                    "Code", result.ToArray(), requestorId, schoolId, db);
                await db.SaveChangesAsync();

                // IDs are refreshed only after both saves, once the database has assigned keys to
                // the new rows.
                foreach (var item in result)
                {
                    item.RefreshIDs();
                }

                // The new IDs are passed as important so that, on an Order tie with an existing
                // faculty, the new ones are placed first. This runs its own access check and opens
                // its own context, after the log has been saved.
                await CleanupST_Faculties(fileId, requestorId, result.Select(x => x.ID).ToArray());
            }
        }
        return result;
    }

    /// <summary>
    /// Update orders
    /// </summary>
    /// <param name="fileId">The file id</param>
    /// <param name="requestorId">The ID of the user making the request</param>
    /// <param name="importantIds">A list of IDs to sort to the start</param>
    /// <exception cref="ZenvaFen.Security.Errors.NoPermissionException">Thrown if the requestor does not have access</exception>
    public static async Task CleanupST_Faculties(int fileId, int requestorId, IEnumerable<int> importantIds = null)
    {
        // A null list is treated as empty, so the tie-break simply finds no important faculties.
        importantIds = importantIds == null ? [] : importantIds;

        // Check the requestor's access
        await DataAccessSecurity.CheckSTFileAccess(fileId, requestorId);

        using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
        {
            List<FBM_Model.ST_Faculty> sortedFaculties = await db.ST_Faculties.Where(x => x.ST_FileID == fileId).ToListAsync();
            // Faculties are sorted by their stored Order first. Ties are broken by putting IDs in
            // importantIds ahead of the rest. List.Sort is not stable, so the relative order of
            // tied faculties with equal importance is not guaranteed to survive.
            sortedFaculties.Sort((x1, x2) =>
            {
                int compare = x1.Order.CompareTo(x2.Order);
                if (compare != 0)
                    return compare;

                bool important1 = importantIds.Contains(x1.ID);
                bool important2 = importantIds.Contains(x2.ID);
                if (important1 && !important2)
                    return -1;
                else if (!important1 && important2)
                    return 1;
                else
                    return 0;
            });
            // Orders are renumbered densely from 1. For example, stored orders 3, 7, int.MaxValue
            // become 1, 2, 3, which removes gaps and the int.MaxValue placeholder given to new
            // faculties.
            for (int i = 0; i < sortedFaculties.Count; i++)
                sortedFaculties[i].Order = i + 1;

            await db.SaveChangesAsync();
        }
    }

    /// <summary>
    /// Updates the given list of ST_Facultys
    /// </summary>
    /// <param name="item">The ST_Faculty to update</param>
    /// <param name="requestorId">The ID of the user making the request</param>
    /// <returns>The updated ST_Faculty</returns>
    /// <exception cref="ZenvaFen.Security.Errors.NoPermissionException">Thrown if the requestor does not have access</exception>
    public static async Task<ST_Faculty> UpdateST_Faculty(ST_Faculty item, int requestorId)
    {
        // Wraps the batch update. The result is null when the faculty is recycled or missing.
        return (await UpdateST_Faculties(new ST_Faculty[] { item }, requestorId))
            .FirstOrDefault();
    }

    /// <summary>
    /// Updates the given list of ST_Facultys
    /// </summary>
    /// <param name="items">The ST_Facultys to update</param>
    /// <param name="requestorId">The ID of the user making the request</param>
    /// <returns>The updated ST_Facultys</returns>
    /// <exception cref="ZenvaFen.Security.Errors.NoPermissionException">Thrown if the requestor does not have access</exception>
    public static async Task<IEnumerable<ST_Faculty>> UpdateST_Faculties(IEnumerable<ST_Faculty> items, int requestorId)
    {
        List<ST_Faculty> result = new List<ST_Faculty>();
        if (items.Any())
        {
            // Check the requestor's access
            await DataAccessSecurity.CheckSTFacultyAccess(items.Select(p => p.ID).ToArray(), requestorId);

            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                // SCHOOL_OVERRIDES
                db.Database.SetCommandTimeout(600);
                foreach (var item in items)
                {
                    // Ensure no other faculties have the same code
                    if (await db.ST_Faculties
                        .Where(a => a.Faculty.Code == item.Code && a.ST_FileID == item.FileID && a.ID != item.ID)
                        .AnyAsync())
                    {
                        throw new ZenvaFen.Security.Errors.InvalidInputException("The given code is currently in use by another faculty, please enter a unique code.");
                    }

                    // Check Code length
                    if (item.Code == null || item.Code.Length == 0)
                        throw new ZenvaFen.Security.Errors.InvalidInputException("Faculties must have a code");
                    // Same length rule as when adding: a leading '&' allows 51 characters in
                    // total, and any other code allows 50. The empty check above guards the
                    // Code[0] read.
                    if (item.Code[0] != '&' && item.Code.Length > 50 ||
                        item.Code[0] == '&' && item.Code.Length > 51)
                        throw new ZenvaFen.Security.Errors.InvalidInputException("Faculty codes may only be up to 50 characters long");

                    // Check Name Length
                    if (item.Name == null || item.Name.Length == 0)
                        throw new ZenvaFen.Security.Errors.InvalidInputException("Faculties must have a name");

                    if (item.Name.Length > 200)
                        throw new ZenvaFen.Security.Errors.InvalidInputException("Faculty names may only be up to 200 characters long");

                    var dbItem = await db.ST_Faculties
                        .Where(a => a.ID == item.ID)
                        .FirstOrDefaultAsync();

                    if (dbItem != null)
                    {
                        // Only the parent link and Order are written to the ST_Faculty row here.
                        // Other fields such as code and name reach storage only through
                        // TimetableData.UpdateFaculty below.
                        dbItem.ST_FacultyID = item.ParentID;
                        dbItem.Order = item.Order;

                        result.Add(new ST_Faculty(dbItem));
                    }
                }
                await db.SaveChangesAsync();
            }

            // Update faculty altogether
            List<SelteRia.Model.NORLAVEX_Faculty> faculties = new List<SelteRia.Model.NORLAVEX_Faculty>();
            foreach (var item in items)
            {
                var temp = MapperFactory.CreateInstance<ST_Faculty, SelteRia.Model.NORLAVEX_Faculty>(item);
                // The timetable model's ID must carry FacultyID, not the ST_Faculty ID, or the
                // wrong timetable faculty would be updated.
                temp.ID = item.FacultyID; // Don't forget the ID field is reversed
                faculties.Add(temp);
            }
            await TimetableData.UpdateFaculty(faculties, requestorId);

            foreach (var item in result)
            {
                item.RefreshIDs();
            }
        }

        // The result is re-read with notRecycled true, so recycled faculties passed in are updated
        // but left out of the returned list. This also runs when items is empty and then returns
        // an empty list.
        return await GetST_Faculty_List(items.Select(a => a.ID).ToArray(), true, requestorId);
    }

    /// <summary>
    /// Marks the given ST_Faculty as recycled
    /// </summary>
    /// <param name="itemId">The ST_Faculty to recycle</param>
    /// <param name="requestorId">The ID of the user making the request</param>
    /// <exception cref="ZenvaFen.Security.Errors.NoPermissionException">Thrown if the requestor does not have access</exception>
    public static async Task RecycleST_Faculty(int itemId, int requestorId)
    {
        await RecycleST_Faculties(new int[] { itemId }, requestorId);
    }

    /// <summary>
    /// Marks the given ST_Facultys as recycled
    /// </summary>
    /// <param name="itemIds">The ST_Facultys to recycle</param>
    /// <param name="requestorId">The ID of the user making the request</param>
    /// <exception cref="ZenvaFen.Security.Errors.NoPermissionException">Thrown if the requestor does not have access</exception>
    public static async Task RecycleST_Faculties(IEnumerable<int> itemIds, int requestorId)
    {
        // Check the requestor's access
        await DataAccessSecurity.CheckSTFacultyAccess(itemIds, requestorId);

        // Get items
        List<ST_Faculty> items = new List<ST_Faculty>();

        using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
        {
            // SCHOOL_OVERRIDES
            db.Database.SetCommandTimeout(600);

            // Recycle items
            var query = await db.ST_Faculties
                .Where(p => itemIds.Contains(p.ID))
                .ToArrayAsync();

            foreach (var item in query)
            {
                // The snapshot is taken before RecycledOn is set, so the log records each faculty
                // as it was before recycling. IDs that match no row are silently ignored.
                items.Add(new ST_Faculty(item));

                item.RecycledOn = DATE.Now;
                item.RecycledBy = requestorId;
            }
            await db.SaveChangesAsync();
        }

        // Log it
        await Logging.Log.MultiLog(Log.Operation.Recycle, Log.DataType.STFaculty, null, null, "ID", "{Name}", "Code",
            "Code", items.ToArray(), requestorId, items.FirstOrDefault()?.SchoolID);
    }

    /// <summary>
    /// Marks the given ST_Faculty as not recycled
    /// </summary>
    /// <param name="itemId">The ST_Faculty to restore</param>
    /// <param name="requestorId">The ID of the user making the request</param>
    /// <exception cref="ZenvaFen.Security.Errors.NoPermissionException">Thrown if the requestor does not have access</exception>
    public static async Task RestoreST_Faculty(int itemId, int requestorId)
    {
        await RestoreST_Faculties(new int[] { itemId }, requestorId);
    }

    /// <summary>
    /// Marks the given ST_Facultys as not recycled
    /// </summary>
    /// <param name="itemIds">The ST_Facultys to restore</param>
    /// <param name="requestorId">The ID of the user making the request</param>
    /// <exception cref="ZenvaFen.Security.Errors.NoPermissionException">Thrown if the requestor does not have access</exception>
    public static async Task RestoreST_Faculties(IEnumerable<int> itemIds, int requestorId)
    {
        // Check the requestor's access
        await DataAccessSecurity.CheckSTFacultyAccess(itemIds, requestorId);

        // Get items
        List<ST_Faculty> items = new List<ST_Faculty>();

        using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
        {
            // SCHOOL_OVERRIDES
            db.Database.SetCommandTimeout(600);

            // Unrecycle items
            var query = await db.ST_Faculties
                .Where(p => itemIds.Contains(p.ID))
                .ToArrayAsync();

            foreach (var item in query)
            {
                // The snapshot is taken before the recycle fields are cleared, so the log shows
                // the prior recycled state.
                items.Add(new ST_Faculty(item));

                item.RecycledOn = null;
                item.RecycledBy = null;
            }
            await db.SaveChangesAsync();
        }

        // Log it
        await Logging.Log.MultiLog(Log.Operation.Restore, Log.DataType.STFaculty, null, null, "ID", "{Name}", "ID",
            "ID", items.ToArray(), requestorId, items.FirstOrDefault()?.SchoolID);
    }

    /// <summary>
    /// Deletes the ST_Faculty from database (only use with SIS items)
    /// </summary>
    /// <param name="itemId">The ST_Faculty to delete</param>
    /// <param name="requestorId">The ID of the user making the request</param>
    /// <exception cref="ZenvaFen.Security.Errors.NoPermissionException">Thrown if the requestor does not have access</exception>
    public static async Task DeleteST_Faculty(int itemId, int requestorId)
    {
        await DeleteST_Faculties(new int[] { itemId }, requestorId);
    }

    /// <summary>
    /// Deletes the ST_Faculties from database (only use with SIS items)
    /// </summary>
    /// <param name="itemIds">The ST_Faculties to delete</param>
    /// <param name="requestorId">The ID of the user making the request</param>
    /// <exception cref="ZenvaFen.Security.Errors.NoPermissionException">Thrown if the requestor does not have access</exception>
    public static async Task DeleteST_Faculties(IEnumerable<int> itemIds, int requestorId)
    {
        // Check the requestor's access
        await DataAccessSecurity.CheckSTFacultyAccess(itemIds, requestorId);

        // Items to log
        List<ST_Faculty> items = new List<ST_Faculty>();

        using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
        {
            // SCHOOL_OVERRIDES
            db.Database.SetCommandTimeout(600);

            // Delete the items
            int fileId = 0;
            var query = await db.ST_Faculties
                .Where(p => itemIds.Contains(p.ID))
                .ToArrayAsync();

            foreach (var item in query)
            {
                items.Add(new ST_Faculty(item));

                db.ST_Faculties.Remove(item);
                // The linked Faculty row is removed together with its ST_Faculty so no orphan
                // Faculty remains.
                db.Faculties.Remove(item.Faculty);
                // Only the last item's file is kept, so a batch is expected to come from a single
                // file for the cleanup below to cover all of it.
                fileId = item.ST_FileID;
            }

            await db.SaveChangesAsync();

            // A fileId of 0 means no matching rows were found, so the order cleanup is skipped.
            if (fileId > 0)
                await CleanupST_Faculties(fileId, requestorId);

            // SchoolID is taken from the first item only and is null when nothing was deleted.
            await Log.MultiLog(Log.Operation.Delete, Log.DataType.STFaculty, null, null, "ID", "{Name}", "Code",
                "Code", items.ToArray(), requestorId, items.FirstOrDefault()?.SchoolID);
        }
    }
}
