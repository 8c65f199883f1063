/*
 * Reads, adds, updates, soft-deletes, archives and imports a school's faculty records, where a
 * faculty can sit under a parent and hold nested child faculties. Each public method first runs a
 * DataAccessSecurity check for the requestor, then opens its own TDSContext and disposes it before
 * returning, so returned entities are detached. Writes stamp EditedBy/EditedOn, record changes
 * through Log and save. Add, update, delete, archive and import all finish by calling UpdateOrders
 * in a fresh context, which runs only after their own changes are saved.
 */
using static SelteRia.Business.ImportExport;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SelteRia.DataManagers;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;
using SelteRia.FileIO.ReaderWriters;
using SelteRia.Logging;
using SelteRia.Model;
using SelteRia.Model.IOMapping;
using ZenvaFen.Security.Errors;
using Faculty = SelteRia.DBData.Primary.Model.Faculty;

namespace SelteRia.Business;

public class FacultyData
{
    #region Get
    /// <summary>
    /// Counts faculties at every nesting level, since ParentID is not filtered. School membership
    /// comes from the SchoolFaculties link rows.
    /// </summary>
    public static async Task<int> GetFacultyCount(int schoolId, int requestorId)
    {
        await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);
        using (var ctx = new TDSContext())
        {
            return await ctx.Faculties
                .Include(a => a.SchoolFaculties)
                .Where(a => a.SchoolFaculties.Any(b => b.SchoolID == schoolId)
                    && !a.IsDeleted
                    && !a.IsArchived)
                .CountAsync();
        }
    }

    /// <summary>
    /// Returns null when the ID is unknown or the faculty is deleted or archived. Child collections
    /// are not loaded.
    /// </summary>
    public static async Task<Faculty> GetFaculty(int id, int requestorId)
    {
        await DataAccessSecurity.CheckFacultyAccess(id, requestorId);
        using (var ctx = new TDSContext())
        {
            return await ctx.Faculties
                .Where(a => a.ID == id && !a.IsDeleted && !a.IsArchived)
                .FirstOrDefaultAsync();
        }
    }

    /// <summary>
    /// Returns only top-level faculties of the school, meaning those with no ParentID. Their
    /// children are eager-loaded three levels deep.
    /// </summary>
    public static async Task<IEnumerable<Faculty>> GetFacultyList(int schoolId, int requestorId)
    {
        await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);
        using (var ctx = new TDSContext())
        {
            var data = await ctx.Faculties
                .Include(a => a.SchoolFaculties)
                .Include(a => a.Faculties)
                    .ThenInclude(a => a.Faculties)
                        .ThenInclude(a => a.Faculties)
                .Where(a => a.SchoolFaculties.Any(b => b.SchoolID == schoolId)
                    && !a.ParentID.HasValue
                    && !a.IsDeleted
                    && !a.IsArchived)
                .ToArrayAsync();
            foreach (var entry in data)
            {
                // Only two nested levels are filtered for archived and deleted children; the third
                // included level is returned unfiltered.
                entry.Faculties = entry.Faculties.Where(a => !a.IsArchived && !a.IsDeleted).ToArray();
                foreach (var entry2 in entry.Faculties)
                {
                    entry2.Faculties = entry2.Faculties.Where(a => !a.IsArchived && !a.IsDeleted).ToArray();
                }
            }
            // Because each filter replaces the whole collection, a removed child takes its own
            // subtree out of the result with it.
            return data;
        }
    }

    /// <summary>
    /// Returns archived faculties at any level, not just roots, and without loading their children.
    /// </summary>
    public static async Task<IEnumerable<Faculty>> GetFacultyArchives(int schoolId, int requestorId)
    {
        await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);
        using (var ctx = new TDSContext())
        {
            return await ctx.Faculties
                .Include(a => a.SchoolFaculties)
                .Where(a => a.SchoolFaculties.Any(b => b.SchoolID == schoolId) && !a.IsDeleted && a.IsArchived)
                .ToArrayAsync();
        }
    }
    #endregion
    #region Add
    /// <summary>
    /// Any failing check throws InvalidInputException before anything is added, so a batch is saved
    /// whole or not at all.
    /// </summary>
    public static async Task<IEnumerable<Faculty>> AddFaculties(IEnumerable<Faculty> items, int schoolId, int requestorId)
    {
        await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);
        using (var ctx = new TDSContext())
        {
            //Make sure all records are new
            if (items.Any(a => a.ID > 0)) throw new InvalidInputException("Existing records cannot be added, they must be updated");
            //Make sure codes are valid
            if (items.Any(a => a.Code.Length < 2)) throw new InvalidInputException($"Each faculty must have a code with at least 2 characters");
            //Make sure name is valid
            if (items.Any(a => a.Name.Length < 2)) throw new InvalidInputException($"Each faculty must have a first name with at least 2 characters");
            //Check for duplicate codes
            var codes = items.Select(a => a.Code).ToArray();
            // Example: codes AB, CD, AB give a group AB with count 2, so the batch is rejected.
            // String grouping is case-sensitive. A null Code or Name fails earlier at .Length with
            // a NullReferenceException.
            if (codes.GroupBy(a => a).Any(a => a.Count() > 1)) throw new InvalidInputException($"Each faculty must have a unique code");
            //Check existing codes list to verify codes are unique
            var existing = await ctx.Faculties
                .Where(a => a.SchoolID == schoolId && !a.IsDeleted && !a.IsArchived)
                .ToArrayAsync();
            // Compares against active faculties found through the SchoolID column. The same array
            // is reused to resolve the batch's child references.
            if (existing.Any(a => codes.Contains(a.Code))) throw new InvalidInputException($"Each faculty must have a unique code");
            // Must run before AddRangeAsync so the stamped fields and resolved children are what
            // gets inserted.
            SetNewFacultyDetails(items, existing, schoolId, requestorId);
            await ctx.Faculties.AddRangeAsync(items);
            await ctx.SaveChangesAsync();
        }
        // Runs after saving and after the context is disposed, so the items are logged in their
        // saved state.
        await Log.MultiLog(Log.Operation.Add, Log.DataType.Faculty, nameof(Faculty.ID), nameof(Faculty.Name), nameof(Faculty.Code), nameof(Faculty.Code), items, requestorId);
        //Update Orders
        await UpdateOrders(schoolId, requestorId, items);
        // UpdateOrders writes renumbered Order values into these same objects, so the caller sees
        // final positions.
        return items;
    }

    /// <summary>
    /// Prepares new items for insert and links each to the school through a new SchoolFaculty row.
    /// Supplied children are not inserted. Each is swapped for the stored faculty with the same
    /// code, and children whose code matches nothing stored are dropped.
    /// </summary>
    private static void SetNewFacultyDetails(IEnumerable<Faculty> items, IEnumerable<Faculty> existing, int schoolId, int requestorId)
    {
        //Update fields for each
        foreach (var item in items)
        {
            item.SchoolID = schoolId;
            item.CreatedOn = DateTime.UtcNow;
            item.CreatedBy = requestorId;
            item.EditedOn = DateTime.UtcNow;
            item.EditedBy = requestorId;
            item.RecycledOn = null;
            item.RecycledBy = null;
            item.IsDeleted = false;
            item.IsArchived = false;
            item.SchoolFaculties = [new SchoolFaculty { SchoolID = schoolId }];
            if (item.Faculties != null)
            {
                var tmpFaculties = item.Faculties;
                // A new set is built because the old collection is still being enumerated while
                // the replacement fills.
                item.Faculties = new HashSet<Faculty>();
                foreach (var faculty in tmpFaculties)
                {
                    // If several stored faculties share the code, the first one in the query
                    // results is used.
                    var match = existing.FirstOrDefault(a => a.Code == faculty.Code);
                    if (match != null) item.Faculties.Add(match);
                }
            }
        }
    }
    #endregion
    #region Update
    /// <summary>
    /// Applies a supplied faculty tree onto stored records and then renumbers orders. Access and
    /// validation cover only the top-level entries of items.
    /// </summary>
    public static async Task<IEnumerable<Faculty>> UpdateFaculties(IEnumerable<Faculty> items, int schoolId, int requestorId)
    {
        await DataAccessSecurity.CheckFacultyAccess(items.Select(a => a.ID), requestorId);
        TypedLogChangeSetCollection<Faculty> logs = [];
        using (var ctx = new TDSContext())
        {
            //Make sure all ids are provided
            if (items.Any(a => a.ID == 0)) throw new InvalidInputException($"New records cannot be updated, they must be added");
            //Make sure codes are provided
            if (items.Any(a => a.Code.Length < 2)) throw new InvalidInputException($"Each faculty must have a code with at least 2 characters");
            //Make sure name is valid
            if (items.Any(a => a.Name.Length < 2)) throw new InvalidInputException($"Each faculty must have a first name with at least 2 characters");
            // The existing-data query below excludes only deleted records, so archived faculties
            // can still be matched and updated.
            int[] ids = items.Select(a => a.ID).ToArray();
            //Get existing data
            var dbItems = await ctx.Faculties
                .Include(a => a.SchoolFaculties)
                .Where(a => a.SchoolFaculties.Any(b => b.SchoolID == schoolId)
                    && !a.IsDeleted)
                .ToArrayAsync();
            //Update parents for all in list
            SetUpdatedFacultyDetails(items, dbItems);
            //Make sure codes are unique
            var codes = items.Select(a => new { a.Code, a.ParentID }).ToArray();
            // Uniqueness is per (Code, ParentID) pair, using anonymous-type value equality.
            // Example: AB at top level and AB under parent 5 pass, but two top-level ABs fail.
            // ParentID was just set by SetUpdatedFacultyDetails.
            if (codes.GroupBy(a => a).Any(a => a.Count() > 1)) throw new InvalidInputException($"Each faculty must have a unique code");
            // A stored faculty with the same ID as the item is not treated as a clash, so an
            // unchanged code passes.
            if (dbItems.Any(a => items.Any(b => b.Code == a.Code && b.ParentID == a.ParentID && b.ID != a.ID))) throw new InvalidInputException($"Each faculty must have a unique code");
            // This also clears IsArchived on each matched record, so an archived faculty listed in
            // items comes back active.
            DoUpdatedFacultyDetails(items, dbItems, logs, requestorId);
            // The same context is passed so logging happens before the single save below.
            await Log.LogTypedChangeSet(Log.Operation.Edit, Log.DataType.Faculty, logs, requestorId, ctx);
            // The items objects are not attached to this context. What gets saved is what the
            // change-set calls and stamps applied to the tracked dbItems.
            await ctx.SaveChangesAsync();
        }
        //Update Orders
        await UpdateOrders(schoolId, requestorId, items);
        return items;
    }

    /// <summary>
    /// Walks the school's active faculties, all levels together, in stored Order and compares each
    /// with its 1-based position. Example: orders 1, 3, 4 give positions 1, 2, 3, so the second and
    /// third get a change set setting Order to 2 and 3. Ties keep whatever sequence the database
    /// returns. When items is given, matching model objects receive the new Order.
    /// </summary>
    public static async Task UpdateOrders(int schoolId, int requestorId, IEnumerable<Faculty>? items = null)
    {
        await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);
        TypedLogChangeSetCollection<Faculty> logs = [];
        using (var ctx = new TDSContext())
        {
            Faculty[] dbItems = await ctx.Faculties
                .Include(a => a.SchoolFaculties)
                .Where(a => a.SchoolFaculties.Any(b => b.SchoolID == schoolId) 
                    && !a.IsArchived && !a.IsDeleted)
                    .OrderBy(a => a.Order)
                .ToArrayAsync();
            int index = 0;
            foreach (var dbItem in dbItems)
            {
                index++;
                // Records already at their position get no edit stamp and no log entry.
                if (dbItem.Order == index) continue;
                TypedLogChangeSet<Faculty> changeSet = new(dbItem.ID, dbItem.Name, dbItem.Code, dbItem);
                changeSet.LoggedChange(dbItem, nameof(dbItem.Order), index);
                dbItem.EditedBy = requestorId;
                dbItem.EditedOn = DateTime.UtcNow;
                logs.Add(changeSet);
                //Update model
                var item = items?.FirstOrDefault(a => a.ID == dbItem.ID);
                if (item != null) item.Order = index;
            }
            await Log.LogTypedChangeSet(Log.Operation.Edit, Log.DataType.Faculty, logs, requestorId, ctx);
            await ctx.SaveChangesAsync();
        }
    }

    /// <summary>
    /// Sets each item's ParentID to the ID of the item enclosing it, if a stored faculty has that
    /// ID. Top-level items get null, because parent?.ID is null and no int ID equals null. Recurses
    /// through the children.
    /// </summary>
    private static void SetUpdatedFacultyDetails(IEnumerable<Faculty> items, IEnumerable<Faculty> dbItems, Faculty parent = null)
    {
        foreach (var item in items)
        {
            //Get existing item with same ID
            var dbItem = dbItems.FirstOrDefault(a => a.ID == parent?.ID);
            item.ParentID = dbItem?.ID;
            //Update children if needed
            if (item.Faculties != null) SetUpdatedFacultyDetails(item.Faculties, dbItems, item);
        }
    }

    /// <summary>
    /// Copies the tree onto tracked records recursively. Each matched record gets a change set for
    /// Code, Name, Order and ParentID, plus edit stamps and cleared deleted and archived flags. An
    /// item whose ID is not stored is skipped, but its children are still processed.
    /// </summary>
    private static void DoUpdatedFacultyDetails(IEnumerable<Faculty> items, IEnumerable<Faculty> dbItems, TypedLogChangeSetCollection<Faculty> logs, int requestorId, Faculty parent = null)
    {
        //Update details for each
        foreach (var item in items)
        {
            //Get existing item with same ID
            var dbItem = dbItems.FirstOrDefault(a => a.ID == item.ID);
            if (dbItem != null)
            {
                //Update parents if needed
                if (parent != null) item.ParentID = dbItems.FirstOrDefault(a => a.ID == parent?.ID)?.ID;
                else item.ParentID = dbItem.ParentID;
                // The change set is labelled with the ID as text, whereas UpdateOrders uses the
                // Code.
                TypedLogChangeSet<Faculty> changeSet = new(item.ID, item.Name, item.ID.ToString(), item);
                changeSet.LoggedChange(dbItem, item, nameof(dbItem.Code));
                changeSet.LoggedChange(dbItem, item, nameof(dbItem.Name));
                changeSet.LoggedChange(dbItem, item, nameof(dbItem.Order));
                changeSet.LoggedChange(dbItem, item, nameof(dbItem.ParentID));
                dbItem.EditedBy = requestorId;
                dbItem.EditedOn = DateTime.UtcNow;
                dbItem.IsDeleted = false;
                dbItem.IsArchived = false;
                logs.Add(changeSet);
            }
            //Update children if needed
            if (item.Faculties != null)
            {
                // Children are handled before detaching, so a child moved under this item is
                // matched first.
                DoUpdatedFacultyDetails(item.Faculties, dbItems, logs, requestorId, item);
                //Detach removed children
                if (dbItem != null) foreach (var dbChild in dbItem.Faculties)
                {
                    if (!item.Faculties.Any(a => a.ID == dbChild.ID))
                    {
                        TypedLogChangeSet<Faculty> changeSet = new(item.ID, item.Name, item.ID.ToString(), item);
                        changeSet.LoggedChange(dbChild, nameof(Faculty.ParentID), null);
                        dbItem.EditedBy = requestorId;
                        dbItem.EditedOn = DateTime.UtcNow;
                        dbItem.IsDeleted = false;
                        dbItem.IsArchived = false;
                        logs.Add(changeSet);
                    }
                }
            }
        }
    }
    #endregion
    #region Remove
    /// <summary>
    /// Marks records as deleted, but the rows stay in the table. Unlike archiving, no edit stamp is
    /// set. Children of a deleted faculty are untouched, and IDs not found are ignored.
    /// </summary>
    public static async Task DeleteFaculties(IEnumerable<int> ids, int schoolId, int requestorId)
    {
        await DataAccessSecurity.CheckFacultyAccess(ids, requestorId);
        using (var ctx = new TDSContext(TDSContext.ConnectionType.Primary, false, false))
        {
            var items = await ctx.Faculties.Where(a => ids.Contains(a.ID)).ToArrayAsync();
            foreach (var item in items) item.IsDeleted = true;
            // Logged with this context before the save, so log and flags are saved together.
            await Log.MultiLog(Log.Operation.Delete, Log.DataType.Faculty, null, null, nameof(Faculty.ID), nameof(Faculty.Name), nameof(Faculty.Code), nameof(Faculty.Code), items, requestorId, ctx);
            await ctx.SaveChangesAsync();
        }
        //Update Orders
        await UpdateOrders(schoolId, requestorId);
    }

    /// <summary>
    /// Sets IsArchived and stamps each found record. Archived records drop out of the listings and
    /// the order sequence, and GetFacultyArchives lists them.
    /// </summary>
    public static async Task ArchiveFaculties(IEnumerable<int> ids, int schoolId, int requestorId)
    {
        await DataAccessSecurity.CheckFacultyAccess(ids, requestorId);
        using (var ctx = new TDSContext(TDSContext.ConnectionType.Primary, false, false))
        {
            var items = await ctx.Faculties.Where(a => ids.Contains(a.ID)).ToArrayAsync();
            foreach (var item in items)
            {
                item.EditedBy = requestorId;
                item.EditedOn = DateTime.UtcNow;
                item.IsArchived = true;
            }
            await Log.MultiLog(Log.Operation.Archive, Log.DataType.Faculty, null, null, nameof(Faculty.ID), nameof(Faculty.Name), nameof(Faculty.Code), nameof(Faculty.Code), items, requestorId, ctx);
            await ctx.SaveChangesAsync();
        }
        //Update Orders
        await UpdateOrders(schoolId, requestorId);
    }
    #endregion
    #region Import / Export
    /// <summary>
    /// Reads faculty groups and faculties from a stored TDF file and upserts them into the school
    /// by code. Groups become top-level faculties. Parents are then linked from each faculty's
    /// FacultyGroupID, and unmatched stored records are optionally archived. Returns skip reasons
    /// and insert, update and archive counts.
    /// </summary>
    public static async Task<NORLAVEX_ImportLog> ImportFromTDF(int schoolId, int tdfId, int requestorId, Guid authenticationSession, ILogger logger, SchoolSetupOptions options = null)
    {
        await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);
        string typeName = "Faculties";
        //Open TDF file
        TDFFileManager tdfData = FileManager.GetTDF(tdfId, requestorId, logger, authenticationSession);
        TDFFileReaderWriter readerWriter = await tdfData.GetReaderWriter();
        var importGroups = readerWriter.ReadFacultyGroups();
        var importFaculties = readerWriter.ReadFaculties();
        //Add logging
        NORLAVEX_ImportLog importLog = new();
        //Save for later
        List<Faculty> addItems = [];
        List<Faculty> updItems = [];
        List<Faculty> arcItems = [];
        List<Faculty> allItems = [];
        TypedLogChangeSetCollection<Faculty> logs = [];
        using (var ctx = new TDSContext())
        {
            var items = await ctx.Faculties
                .Include(a => a.SchoolFaculties)
                .Where(a => a.SchoolFaculties.Any(b => b.SchoolID == schoolId)
                    && !a.IsDeleted)
                .ToArrayAsync();
            //Remove empty codes and add to logs
            var skippedGroups = importGroups.Where(a => string.IsNullOrEmpty(a.FacultyGroupCode)).ToArray();
            var skippedItems = importFaculties.Where(a => string.IsNullOrEmpty(a.FacultyCode)).ToArray();
            // Entries with a null or empty code cannot be matched, so they are removed and counted
            // together under one skip entry.
            if (skippedGroups.Any() || skippedItems.Any())
            {
                importLog.SkippedItems.Add(new() { Name = typeName, Count = skippedGroups.Count() + skippedItems.Count(), Reason = "Empty Codes" });
                // Except yields distinct elements, so repeated entries among the rest, by their
                // type's equality, collapse to one.
                importGroups = importGroups.Except(skippedGroups).ToArray();
                importFaculties = importFaculties.Except(skippedItems).ToArray();

            }
            //Add or Update Faculties
            int index = 0;
            // Order restarts at 1 here and again for faculties, so a group and a faculty can share
            // an Order. UpdateOrders at the end folds them into one sequence.
            foreach (var item in importGroups)
            {
                // Groups match only stored top-level faculties. The array includes archived ones,
                // which are then revived.
                var match = items.FirstOrDefault(a => a.Code == item.FacultyGroupCode && !a.ParentID.HasValue);
                if (match == null)
                {
                    Faculty newItem = new()
                    {
                        SchoolID = schoolId,
                        Code = item.FacultyGroupCode,
                        Name = item.FacultyGroupName,
                        Order = ++index,
                        CreatedOn = DateTime.UtcNow,
                        CreatedBy = requestorId,
                        EditedOn = DateTime.UtcNow,
                        EditedBy = requestorId,
                        IsDeleted = false,
                        IsArchived = false,
                        SchoolFaculties = [new() { SchoolID = schoolId }]
                    };
                    // New records are not added to items, so a later faculty with the same code
                    // finds no match and is inserted as a second record.
                    ctx.Faculties.Add(newItem);
                    addItems.Add(newItem);
                    allItems.Add(newItem);
                }
                else
                {
                    //Check each field for change
                    TypedLogChangeSet<Faculty> changeSet = new(match.ID, match.Name, match.ID.ToString(), match);
                    changeSet.LoggedChange(match, item, nameof(match.Name), nameof(item.FacultyGroupName));
                    // Order takes the position within this import, through the change set.
                    changeSet.LoggedChange(match, nameof(match.Order), ++index);
                    match.IsArchived = false;
                    match.EditedOn = DateTime.UtcNow;
                    match.EditedBy = requestorId;
                    updItems.Add(match);
                    allItems.Add(match);
                    logs.Add(changeSet);
                }
            }
            index = 0;
            foreach (var item in importFaculties)
            {
                // Faculties match by code at any level, including a stored top-level record.
                var match = items.FirstOrDefault(a => a.Code == item.FacultyCode);
                if (match == null)
                {
                    //Create new record
                    Faculty newItem = new()
                    {
                        SchoolID = schoolId,
                        Code = item.FacultyCode,
                        Name = item.FacultyName,
                        Order = ++index,
                        CreatedOn = DateTime.UtcNow,
                        CreatedBy = requestorId,
                        EditedOn = DateTime.UtcNow,
                        EditedBy = requestorId,
                        IsDeleted = false,
                        IsArchived = false,
                        SchoolFaculties = [new() { SchoolID = schoolId }]
                    };
                    ctx.Faculties.Add(newItem);
                    addItems.Add(newItem);
                    allItems.Add(newItem);
                }
                else
                {
                    //Check each field for change
                    TypedLogChangeSet<Faculty> changeSet = new(match.ID, match.Name, match.ID.ToString(), match);
                    changeSet.LoggedChange(match, item, nameof(match.Name), nameof(item.FacultyName));
                    changeSet.LoggedChange(match, nameof(match.Order), ++index);
                    match.IsArchived = false;
                    match.EditedOn = DateTime.UtcNow;
                    match.EditedBy = requestorId;
                    updItems.Add(match);
                    allItems.Add(match);
                    logs.Add(changeSet);
                }
            }
            //Find Parents for each
            foreach (var item in importFaculties)
            {
                //Check for parent
                if (item.FacultyGroupID != null)
                {
                    //Find parent
                    var parentGroup = importGroups.FirstOrDefault(a => a.MyGuid == item.FacultyGroupID);
                    // FacultyGroupID may point, by MyGuid, at a group or at another faculty.
                    var parentFaculty = importFaculties.FirstOrDefault(a => a.MyGuid == item.FacultyGroupID);
                    if (parentGroup != null || parentFaculty != null)
                    {
                        //Now find match for both current and parent
                        var match = allItems.FirstOrDefault(a => a.Code == item.FacultyCode);
                        // A group parent is preferred. Both lookups take the first record in
                        // allItems with the code.
                        var parentMatch = allItems.FirstOrDefault(a => a.Code == parentGroup?.FacultyGroupCode)
                            ?? allItems.FirstOrDefault(a => a.Code == parentFaculty?.FacultyCode);
                        // The reference check stops a faculty from becoming its own parent.
                        if (match != null && parentMatch != null && match != parentMatch)
                        {
                            // Setting the navigation lets EF fill ParentID on save, which also
                            // works for new records that have no ID yet.
                            match.Parent = parentMatch;
                        }
                    }
                }
            }
            //Archive existing records not updated this round
            if (options?.ArchiveExisting == true)
            {
                // updItems holds only matched records, so stored records this import did not touch
                // are archived. Already archived ones are skipped and not counted.
                foreach (var item in items.Where(a => !updItems.Contains(a)))
                {
                    if (item.IsArchived) continue;
                    item.IsArchived = true;
                    item.EditedOn = DateTime.UtcNow;
                    item.EditedBy = requestorId;
                    arcItems.Add(item);
                }
            }
            // Saves the faculties before logging, so new records are stored when MultiLog sees
            // them.
            await ctx.SaveChangesAsync();
            if (addItems.Any()) await Log.MultiLog(Log.Operation.Add, Log.DataType.Faculty, null, null, nameof(Faculty.ID), nameof(Faculty.Name), nameof(Faculty.Code), nameof(Faculty.Code), addItems, requestorId, ctx);
            if (updItems.Any()) await Log.LogTypedChangeSet(Log.Operation.Edit, Log.DataType.Faculty, logs, requestorId, ctx);
            // A second save persists whatever the logging calls added to the context.
            await ctx.SaveChangesAsync();
            importLog.UpsertCounts.Add(new()
            {
                Name = typeName,
                InsertCount = addItems.Count(),
                UpdateCount = updItems.Count(),
                ArchiveCount = arcItems.Count()
            });
        }
        // Runs after the import context is disposed and renumbers all active faculties from the
        // new Order values.
        await UpdateOrders(schoolId, requestorId);
        return importLog;
    }

    #endregion
}
