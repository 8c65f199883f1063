namespace SelteRia.Business;

#region Imports

using Microsoft.EntityFrameworkCore;
using Security = ZenvaFen.Security;

#endregion // Imports

// ReSharper disable once InconsistentNaming
public class YearLevelData
{
    #region Get Year Level Data

    /// <summary>
    /// Get the number of year levels
    /// </summary>
    /// <param name="schoolId">The id of the school</param>
    /// <param name="requestorId">The ID of the requestor</param>
    /// <returns>The year levels for the school</returns>
    public static async Task<int> GetYearLevelCount(int schoolId, int requestorId)
    {
        await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);

        using var ctx = new DBData.Primary.TDSContext();

        // Counts only active year levels: rows that are deleted or archived are left out.
        return await ctx.YearLevels.Include(a => a.SchoolYearLevels).Where(a => a.SchoolYearLevels.Any(b => b.SchoolID == schoolId) && !a.IsDeleted && !a.IsArchived).CountAsync();
    }

    /// <summary>
    /// Get a year level by ID
    /// </summary>
    /// <param name="id">The ID of the year level</param>
    /// <param name="requestorId">The ID of the requestor</param>
    /// <returns>The year level</returns>
    public static async Task<DBData.Primary.Model.YearLevel?> GetYearLevel(int id, int requestorId)
    {
        await DataAccessSecurity.CheckYearLevelAccess(id, requestorId);

        using var ctx = new DBData.Primary.TDSContext();

        // Returns null when the row is deleted or archived, even though the access check above
        // passed.
        return await ctx.YearLevels.Where(a => a.ID == id && !a.IsDeleted && !a.IsArchived).FirstOrDefaultAsync();
    }

    /// <summary>
    /// Get the year levels for a school
    /// </summary>
    /// <param name="schoolId">The id of the school</param>
    /// <param name="requestorId">The ID of the requestor</param>
    /// <returns>The year levels for the school</returns>
    /// <exception cref="Security.Errors.DataAccessError"></exception>
    public static async Task<IEnumerable<DBData.Primary.Model.YearLevel>> GetYearLevelList(int schoolId, int requestorId)
    {
        await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);

        using var ctx = new DBData.Primary.TDSContext();

        return await ctx.YearLevels.Include(a => a.SchoolYearLevels).Where(a => a.SchoolYearLevels.Any(b => b.SchoolID == schoolId) && !a.IsDeleted && !a.IsArchived).ToArrayAsync();
    }

    /// <summary>
    /// Get the year levels for a school
    /// </summary>
    /// <param name="schoolId">The id of the school</param>
    /// <param name="requestorId">The ID of the requestor</param>
    /// <returns>The year levels for the school</returns>
    /// <exception cref="Security.Errors.DataAccessError"></exception>
    public static async Task<IEnumerable<DBData.Primary.Model.YearLevel>> GetYearLevelArchives(int schoolId, int requestorId)
    {
        await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);

        using var ctx = new DBData.Primary.TDSContext();

        // Mirror of GetYearLevelList that returns only archived, non-deleted rows.
        return await ctx.YearLevels.Include(a => a.SchoolYearLevels).Where(a => a.SchoolYearLevels.Any(b => b.SchoolID == schoolId) && !a.IsDeleted && a.IsArchived).ToArrayAsync();
    }

    #endregion Get Year Level Data

    #region Year Level Management

    /// <summary>
    /// Add a set of new year levels to a school
    /// </summary>
    /// <param name="items">The items to add (cannot have existing ids)</param>
    /// <param name="schoolId">The school's ID</param>
    /// <param name="requestorId">The requestor's ID</param>
    /// <returns></returns>
    /// <exception cref="Security.Errors.DataAccessError"></exception>
    public static async Task<IEnumerable<DBData.Primary.Model.YearLevel>> AddYearLevels(IEnumerable<DBData.Primary.Model.YearLevel> items, int schoolId, int requestorId)
    {
        await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);

        using (var ctx = new DBData.Primary.TDSContext())
        {
            // Validation
            if (items.Any(a => a.ID > 0)) throw new Security.Errors.InvalidInputException("Existing records cannot be added, they must be updated");

            if (items.Any(a => a.Code.Length < 1)) throw new Security.Errors.InvalidInputException("Each year level must have a code with at least 1 characters");

            if (items.Any(a => a.Name.Length < 1)) throw new Security.Errors.InvalidInputException("Each year level must have a first name with at least 1 characters");

            // Duplicate check on input
            var codes = items.Select(a => a.Code).ToArray();

            // Input codes are compared exactly, so codes differing only in case pass this check.
            if (codes.GroupBy(a => a).Any(a => a.Count() > 1)) throw new Security.Errors.InvalidInputException("Each year level must have a unique code");

            // Duplicate check
            if (await ctx.YearLevels.Where(a => a.SchoolID == schoolId && !a.IsDeleted && !a.IsArchived).AnyAsync(a => codes.Contains(a.Code))) throw new Security.Errors.InvalidInputException("Each year level must have a unique code");

            // Add the year levels
            foreach (var item in items)
            {
                item.SchoolID = schoolId;
                item.CreatedOn = DateTime.UtcNow;
                item.CreatedBy = requestorId;
                item.EditedOn = DateTime.UtcNow;
                item.EditedBy = requestorId;
                item.IsDeleted = false;
                item.IsArchived = false;
                // Links the new year level to the school through the join table, which is what the
                // list, count and UpdateOrders queries filter on.
                item.SchoolYearLevels = new List<DBData.Primary.Model.SchoolYearLevel>(1) { new DBData.Primary.Model.SchoolYearLevel() { SchoolID = schoolId } };
            }

            await ctx.YearLevels.AddRangeAsync(items);

            await ctx.SaveChangesAsync();
        }

        // Logged after the context is disposed, so by now the items carry the IDs assigned on
        // save.
        await Logging.Log.MultiLog(Logging.Log.Operation.Add, Logging.Log.DataType.YearLevel, "ID", "Name", "Code", "Code", items, requestorId);

        // Runs after the save, so the new rows already have database IDs and are included in the
        // renumbering; their Order may be changed from the value supplied.
        await UpdateOrders(schoolId, requestorId, items);

        return items;
    }

    /// <summary>
    /// Update a set of new year levels to a school
    /// </summary>
    /// <param name="items">The items to update (cannot have 0 ids)</param>
    /// <param name="schoolId">The school's ID</param>
    /// <param name="requestorId">The requestor's ID</param>
    /// <returns></returns>
    /// <exception cref="Security.Errors.DataAccessError"></exception>
    public static async Task<IEnumerable<DBData.Primary.Model.YearLevel>> UpdateYearLevels(IEnumerable<DBData.Primary.Model.YearLevel> items, int schoolId, int requestorId)
    {
        // Validation
        await DataAccessSecurity.CheckYearLevelAccess(items.Select(a => a.ID), requestorId);

        // Logging
        var logs = new Logging.TypedLogChangeSetCollection<DBData.Primary.Model.YearLevel>();

        using (var ctx = new DBData.Primary.TDSContext())
        {
            // Validation
            if (items.Any(a => a.ID == 0)) throw new Security.Errors.InvalidInputException("New records cannot be updated, they must be added");

            if (items.Any(a => a.Code.Length < 1)) throw new Security.Errors.InvalidInputException("Each year level must have a code with at least 1 characters");

            if (items.Any(a => a.Name.Length < 1)) throw new Security.Errors.InvalidInputException("Each year level must have a first name with at least 1 characters");

            // Input duplicate check
            var codes = items.Select(a => a.Code).ToArray();

            if (codes.GroupBy(a => a).Any(a => a.Count() > 1)) throw new Security.Errors.InvalidInputException("Each year level must have a unique code");

            // Lists active rows that already hold one of the submitted codes; below, a row with
            // the same code and a different ID is rejected, while the row keeping its own code is
            // allowed.
            var collisions = await ctx.YearLevels.Where(a => codes.Contains(a.Code) && a.SchoolID == schoolId && !a.IsDeleted && !a.IsArchived).ToArrayAsync();

            if (collisions.Any(a => items.Any(b => (b.Code == a.Code) && (b.ID != a.ID)))) throw new Security.Errors.InvalidInputException("Each year level must have a unique code");

            // Load the data to update
            var ids = items.Select(a => a.ID).ToArray();

            // Loads all non-deleted rows linked to the school, archived ones included, so updating
            // an archived item brings it back through the IsArchived reset below.
            var dbItems = await ctx.YearLevels.Include(a => a.SchoolYearLevels).Where(a => a.SchoolYearLevels.Any(b => b.SchoolID == schoolId) && !a.IsDeleted).ToArrayAsync();

            // Update the data
            foreach (var item in items)
            {
                var dbItem = dbItems.FirstOrDefault(a => a.ID == item.ID);
                // Items not found among this school's rows are skipped silently yet are still
                // returned and passed to UpdateOrders.
                if (dbItem == null) continue;

                var changeSet = new Logging.TypedLogChangeSet<DBData.Primary.Model.YearLevel>(item.ID, item.Name, item.ID.ToString(), item);

                // LoggedChange records the field's old and new values; the shown code assigns no
                // Code, Name or Order here, so those edits depend on LoggedChange.
                changeSet.LoggedChange(dbItem, item, "Code");
                changeSet.LoggedChange(dbItem, item, "Name");
                changeSet.LoggedChange(dbItem, item, "Order");

                dbItem.EditedBy = requestorId;
                dbItem.EditedOn = DateTime.UtcNow;
                dbItem.IsDeleted = false;
                dbItem.IsArchived = false;

                logs.Add(changeSet);
            }

            // Logged before the save, using the same context, so the log rows and the edits are
            // stored together.
            await Logging.Log.LogTypedChangeSet(Logging.Log.Operation.Edit, Logging.Log.DataType.YearLevel, logs, requestorId, ctx);

            await ctx.SaveChangesAsync();
        }

        await UpdateOrders(schoolId, requestorId, items);

        return items;
    }

    /// <summary>
    /// Check the order values based on current order values
    /// </summary>
    /// <param name="schoolId">The school ID</param>
    /// <param name="requestorId">The requestor's ID</param>
    /// <param name="items">Items to include in the check</param>
    /// <returns></returns>
    public static async Task UpdateOrders(int schoolId, int requestorId, IEnumerable<DBData.Primary.Model.YearLevel>? items = null)
    {
        // Renumbers the school's active year levels 1..n in their current Order, so gaps left by
        // delete, archive or import are closed. Example: Orders 2, 5, 9 become 1, 2, 3; rows
        // already at their position are skipped and get no log entry.
        await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);

        var logs = new Logging.TypedLogChangeSetCollection<DBData.Primary.Model.YearLevel>();

        using var ctx = new DBData.Primary.TDSContext();

        // Ties in Order keep whatever order the database returns, so two rows sharing an Order can
        // swap positions between runs.
        var dbItems = await ctx.YearLevels.Include(a => a.SchoolYearLevels).Where(a => a.SchoolYearLevels.Any(b => b.SchoolID == schoolId) && !a.IsArchived && !a.IsDeleted).OrderBy(a => a.Order).ToArrayAsync();

        var index = 0;

        foreach (var dbItem in dbItems)
        {
            index++;

            // Only rows whose Order differs from their position are changed and logged, so a
            // second run with nothing to fix saves no edits.
            if (dbItem.Order == index) continue;

            var changeSet = new Logging.TypedLogChangeSet<DBData.Primary.Model.YearLevel>(dbItem.ID, dbItem.Name, dbItem.Code, dbItem);

            changeSet.LoggedChange(dbItem, "Order", index);

            dbItem.EditedBy = requestorId;
            dbItem.EditedOn = DateTime.UtcNow;

            logs.Add(changeSet);

            // Passed-in items get their new Order copied back, so callers of AddYearLevels and
            // UpdateYearLevels return the renumbered values rather than the ones they sent.
            var item = items?.FirstOrDefault(a => a.ID == dbItem.ID);

            if (item != null) item.Order = index;
        }

        // The change set is written through the same context before SaveChangesAsync, so log
        // entries and Order changes are saved in one call.
        await Logging.Log.LogTypedChangeSet(Logging.Log.Operation.Edit, Logging.Log.DataType.YearLevel, logs, requestorId, ctx);

        await ctx.SaveChangesAsync();
    }

    /// <summary>
    /// Delete year levels
    /// </summary>
    /// <param name="ids">The ids to delete</param>
    /// <param name="schoolId">The school id</param>
    /// <param name="requestorId">The ID of the requestor</param>
    /// <returns></returns>
    /// <exception cref="Security.Errors.DataAccessError"></exception>
    public static async Task DeleteYearLevels(IEnumerable<int> ids, int schoolId, int requestorId)
    {
        // Validation
        await DataAccessSecurity.CheckYearLevelAccess(ids, requestorId);

        // Update
        using (var ctx = new DBData.Primary.TDSContext(DBData.Primary.TDSContext.ConnectionType.Primary, false, false))
        {
            // Rows are looked up by ID alone; access to each one was checked by
            // CheckYearLevelAccess above.
            var items = await ctx.YearLevels.Where(a => ids.Contains(a.ID)).ToArrayAsync();
            foreach (var item in items) item.IsDeleted = true;

            await Logging.Log.MultiLog(Logging.Log.Operation.Delete, Logging.Log.DataType.YearLevel, null, null, "ID", "Name", "Code", "Code", items, requestorId, ctx);

            await ctx.SaveChangesAsync();
        }

        // Called with no items, because the deleted rows have left the active set and only the
        // remaining ones need renumbering.
        await UpdateOrders(schoolId, requestorId);
    }

    /// <summary>
    /// Archive year levels
    /// </summary>
    /// <param name="ids">The ids to archive</param>
    /// <param name="schoolId">The school id</param>
    /// <param name="requestorId">The ID of the requestor</param>
    /// <returns></returns>
    /// <exception cref="Security.Errors.DataAccessError"></exception>
    public static async Task ArchiveYearLevels(IEnumerable<int> ids, int schoolId, int requestorId)
    {
        // Validation
        await DataAccessSecurity.CheckYearLevelAccess(ids, requestorId);

        // Update
        using (var ctx = new DBData.Primary.TDSContext(DBData.Primary.TDSContext.ConnectionType.Primary, false, false))
        {
            var items = await ctx.YearLevels.Where(a => ids.Contains(a.ID)).ToArrayAsync();

            foreach (var item in items)
            {
                item.EditedBy = requestorId;
                item.EditedOn = DateTime.UtcNow;
                item.IsArchived = true;
            }

            await Logging.Log.MultiLog(Logging.Log.Operation.Archive, Logging.Log.DataType.YearLevel, null, null, "ID", "Name", "Code", "Code", items, requestorId, ctx);

            await ctx.SaveChangesAsync();
        }

        // Archived rows are left out of UpdateOrders, so the active rows are renumbered without
        // gaps.
        await UpdateOrders(schoolId, requestorId);
    }

    #endregion Year Level Management

    #region Import/Export

    /// <summary>
    /// Import year levises from a TDF
    /// </summary>
    /// <param name="schoolId">The ID of the school</param>
    /// <param name="tdfId">TDF ID</param>
    /// <param name="requestorId">TDS User Account ID</param>
    /// <param name="authenticationSession">An auth session</param>
    /// <param name="logger">A logger</param>
    /// <returns></returns>
    public static async Task<Model.NORLAVEX_ImportLog> ImportFromTDF(int schoolId, int tdfId, int requestorId, System.Guid authenticationSession, Microsoft.Extensions.Logging.ILogger logger, Model.SchoolSetupOptions? options = null)
    {
        // Label used for both the skipped and the upsert counts in the import result.
        const string typeName = "Year Levels";

        await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);

        // Load the data from TDF
        var tdfData = DataManagers.FileManager.GetTDF(tdfId, requestorId, logger, authenticationSession);

        var readerWriter = await tdfData.GetReaderWriter();

        var importYearLevels = readerWriter.ReadYearLevels(); // Codes must be unique

        var result = new Model.NORLAVEX_ImportLog();

        var addItems = new List<DBData.Primary.Model.YearLevel>();
        var updItems = new List<DBData.Primary.Model.YearLevel>();
        var arcItems = new List<DBData.Primary.Model.YearLevel>();
        var logs = new Logging.TypedLogChangeSetCollection<DBData.Primary.Model.YearLevel>();

        using (var ctx = new DBData.Primary.TDSContext())
        {
            // Retrieve the current data
            var items = await ctx.YearLevels.Include(a => a.SchoolYearLevels).Where(a => a.SchoolYearLevels.Any(b => b.SchoolID == schoolId) && !a.IsDeleted).ToArrayAsync();

            // Skip any records that cannot be imported
            var skippedItems = importYearLevels.Where(a => string.IsNullOrEmpty(a.Code));
            if (skippedItems.Any())
            {
                result.SkippedItems.Add(new Model.NORLAVEX_SkippedRecordCount() { Name = typeName, Count = skippedItems.Count(), Reason = "Empty Codes" });

                // Removes rows with empty codes so the merge only works on rows with a code; the
                // count above records how many were dropped and why.
                importYearLevels = importYearLevels.Except(skippedItems).ToArray();
            }

            // Merge into the current list
            var index = 0;

            foreach (var item in importYearLevels)
            {
                var match = items.FirstOrDefault(a => a.Code == item.Code);

                if (match == null)
                {
                    // A new row's Name is set to its Code, because only the code is read from the
                    // file here.
                    var newItem = new DBData.Primary.Model.YearLevel() { SchoolID = schoolId, Code = item.Code, Name = item.Code, Order = ++index };

                    newItem.CreatedOn = DateTime.UtcNow;
                    newItem.CreatedBy = requestorId;
                    newItem.EditedOn = DateTime.UtcNow;
                    newItem.EditedBy = requestorId;
                    newItem.IsDeleted = false;
                    newItem.IsArchived = false;
                    newItem.SchoolYearLevels = new List<DBData.Primary.Model.SchoolYearLevel>(1) { new DBData.Primary.Model.SchoolYearLevel() { SchoolID = schoolId } };

                    ctx.YearLevels.Add(newItem);

                    addItems.Add(newItem);
                }
                else
                {
                    var changeSet = new Logging.TypedLogChangeSet<DBData.Primary.Model.YearLevel>(match.ID, match.Name, match.ID.ToString(), match);

                    // Only Order is logged for a matched row; clearing IsArchived is saved but
                    // does not appear in the change set.
                    changeSet.LoggedChange(match, "Order", ++index);

                    match.IsArchived = false;
                    match.EditedOn = DateTime.UtcNow;
                    match.EditedBy = requestorId;

                    updItems.Add(match);

                    logs.Add(changeSet);
                }
            }

            // Archive extra values
            if (options?.ArchiveExisting ?? false)
            {
                // Rows not matched by the import are archived, but only when ArchiveExisting is
                // set; rows already archived are skipped so the archive count only counts new
                // archives.
                var archiveItems = items.Where(a => !updItems.Contains(a));

                foreach (var item in archiveItems)
                {
                    if (item.IsArchived) continue;

                    item.IsArchived = true;
                    item.EditedOn = DateTime.UtcNow;
                    item.EditedBy = requestorId;

                    arcItems.Add(item);
                }
            }

            // One save covers adds, updates and archives, so new rows have IDs before MultiLog
            // records them.
            await ctx.SaveChangesAsync();

            // Logging
            if (addItems.Any()) await Logging.Log.MultiLog(Logging.Log.Operation.Add, Logging.Log.DataType.YearLevel, null, null, "ID", "Name", "Code", "Code", addItems, requestorId, ctx);

            if (updItems.Any()) await Logging.Log.LogTypedChangeSet(Logging.Log.Operation.Edit, Logging.Log.DataType.YearLevel, logs, requestorId, ctx);

            await ctx.SaveChangesAsync();

            // Build the result
            result.UpsertCounts.Add(new Model.NORLAVEX_UpsertCount() { Name = typeName, InsertCount = addItems.Count(), UpdateCount = updItems.Count(), ArchiveCount = arcItems.Count() });
        }

        // Renumbers after the import, so rows that were not archived are placed into one sequence
        // with the imported ones.
        await UpdateOrders(schoolId, requestorId);

        return result;
    }

    #endregion Import/Export
}
