/*
 * Runs static data-access operations on student-option constraints. Every method first awaits a
 * DataAccessSecurity check for the requestor, then opens its own primary TDSContext, and write
 * methods record log entries. Reads skip rows whose RecycledOn is set, so recycling hides a
 * constraint while keeping the row. RestoreConstraints clears that mark, and DeleteConstraints
 * removes rows outright. Adds copy database-generated IDs back onto the caller's objects, while
 * updates reconcile each row's option links against the incoming option IDs.
 */
namespace SelteRia.Business.StudentOptions;

using Microsoft.EntityFrameworkCore;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;
using SelteRia.Logging;
using SelteRia.Model.StudentOptions;
using SO_Constraint = SelteRia.Model.StudentOptions.SO_Constraint;
using DBModel = SelteRia.DBData.Primary.Model;

public class ConstraintData
{
    /// <summary>
    /// Counts only the file's non-recycled constraints and returns 0 when there are none.
    /// </summary>
    public static async Task<int> GetConstraintCount(int fileId, int requestorId)
    {
        await DataAccessSecurity.CheckSOFileAccess(fileId, requestorId);

        await using var ctx = new TDSContext(TDSContext.ConnectionType.Primary, false, true);
        return await ctx.SO_Constraints
            .CountAsync(a =>
                a.SO_FileID == fileId &&
                !a.RecycledOn.HasValue
            );
    }

    /// <summary>
    /// Returns null when the ID matches no row or the row has been recycled, because the filter
    /// drops rows with RecycledOn set.
    /// </summary>
    public static async Task<SO_Constraint?> GetConstraint(int constraintId, int requestorId)
    {
        await DataAccessSecurity.CheckSOConstraintAccess(constraintId, requestorId);

        await using var ctx = new TDSContext(TDSContext.ConnectionType.Primary, false, true);
        return await ctx.SO_Constraints
            .Where(a =>
                a.ID == constraintId &&
                !a.RecycledOn.HasValue
            )
            .Select(SO_Constraint.Projection)
            .FirstOrDefaultAsync();
    }

    public static async Task<IEnumerable<SO_Constraint>> GetConstraintList(int fileId, int requestorId)
    {
        await DataAccessSecurity.CheckSOFileAccess(fileId, requestorId);

        await using var ctx = new TDSContext(TDSContext.ConnectionType.Primary, false, true);
        return await ctx.SO_Constraints
            .Where(a =>
                a.SO_FileID == fileId &&
                !a.RecycledOn.HasValue
            )
            .Select(SO_Constraint.Projection)
            .ToArrayAsync();
    }
    
    /// <summary>
    /// Access is checked once for each distinct FileID, so a batch spanning several files needs
    /// access to each of them.
    /// </summary>
    public static async Task<IEnumerable<SO_Constraint>> AddConstraints(
        IEnumerable<SO_Constraint> items, int schoolId, int requestorId
    )
    {
        foreach (var fileId in items.Select(a => a.FileID).Distinct())
            await DataAccessSecurity.CheckSOFileAccess(fileId, requestorId);

        await using var ctx = new TDSContext(TDSContext.ConnectionType.Primary, false, true);

        // A positive ID anywhere in the batch rejects the whole batch before anything is staged,
        // so a mixed batch adds nothing.
        if (items.Any(a => a.ID > 0)) throw new ZenvaFen.Security.Errors.InvalidInputException("Existing records cannot be added, they must be updated");

        // Links each caller object to its new entity so that generated IDs can be copied back
        // after the save; a repeated input item makes Add throw before anything is saved.
        Dictionary<SO_Constraint, DBModel.SO_Constraint> pendingAdds = [];
        foreach (var item in items)
        {
            var newItem = new DBModel.SO_Constraint
            {
                SO_FileID = item.FileID,
                Note = item.Note,
                Type = item.Type,
                Limit = item.Limit,
                Options = item.Options.Select(a => new SO_ConstraintOption { SO_OptionID = a }).ToArray(),
                CreatedBy = requestorId,
                CreatedOn = DateTime.UtcNow,
                EditedBy = requestorId,
                EditedOn = DateTime.UtcNow,
                RecycledBy = null,
                RecycledOn = null
            };
            pendingAdds.Add(item, newItem);
            await ctx.SO_Constraints.AddAsync(newItem);
        }

        // All new rows go in one save, and their IDs are only populated once it completes.
        await ctx.SaveChangesAsync();

        // Writes the generated IDs into the caller's objects, which is why the same items are
        // returned.
        foreach (var entry in pendingAdds)
            entry.Key.ID = entry.Value.ID;

        // Logging follows the save so that the logged items carry their new IDs.
        await Log.MultiLog(Log.Operation.Add, Log.DataType.SOConstraint, "ID", "Note", "Type", "Type", items, requestorId);

        return items;
    }

    public static async Task<IEnumerable<SO_Constraint>> UpdateConstraints(
        IEnumerable<SO_Constraint> items, int schoolId, int requestorId
    )
    {
        await DataAccessSecurity.CheckSOConstraintAccess(items.Select(a => a.ID), requestorId);
        var logs = new TypedLogChangeSetCollection<SO_Constraint>();
        await using var ctx = new TDSContext(TDSContext.ConnectionType.Primary, false, true);

        // An ID of 0 marks a new record, and any such item rejects the whole batch before rows are
        // loaded.
        if (items.Any(a => a.ID == 0)) throw new ZenvaFen.Security.Errors.InvalidInputException("New records cannot be updated, they must be added");

        var ids = items.Select(a => a.ID).ToArray();
        // Options must be included so that the link reconciliation below works on the loaded link
        // rows.
        var dbItems = await ctx.SO_Constraints
            .Include(a => a.Options)
            .Where(a => ids.Contains(a.ID))
            .ToArrayAsync();
        foreach (var item in items)
        {
            var dbItem = dbItems.FirstOrDefault(a => a.ID == item.ID);
            // Items whose ID matched no row are skipped without error but are still returned to
            // the caller.
            if (dbItem == null) continue;

            // Note, Type and Limit are the only fields handed to the change set; options are
            // reconciled separately below.
            var changeSet = new TypedLogChangeSet<SO_Constraint>(item.ID, item.Note, item.Type.ToString(), item);
            changeSet.LoggedChange(dbItem, item, nameof(item.Note));
            changeSet.LoggedChange(dbItem, item, nameof(item.Type));
            changeSet.LoggedChange(dbItem, item, nameof(item.Limit));

            // Adds links for incoming option IDs that are missing. For example, if the stored
            // options are {1,2} and the incoming ones are {2,3}, this loop adds 3, the next
            // removes 1, and the result is {2,3}.
            foreach (long option in item.Options)
            {
                if (dbItem.Options.Any(a => a.SO_OptionID == option)) continue;
                dbItem.Options.Add(new SO_ConstraintOption { SO_OptionID = option });
            }
            // Enumerates a snapshot because removing from the collection while iterating it
            // directly would throw.
            foreach (SO_ConstraintOption option in dbItem.Options.ToArray())
            {
                if (item.Options.Contains(option.SO_OptionID)) continue;
                dbItem.Options.Remove(option);
            }

            dbItem.EditedBy = requestorId;
            dbItem.EditedOn = DateTime.UtcNow;
            // Editing a recycled constraint also restores it.
            dbItem.RecycledBy = null;
            dbItem.RecycledOn = null;

            logs.Add(changeSet);
        }

        // The change-set log is written through the same context before the save, so it is stored
        // together with the edits. The file ID comes from the first loaded row and is null if none
        // matched.
        await Log.LogTypedChangeSet(Log.Operation.Edit, Log.DataType.SOConstraint
            , fileType: ImportExport.FileType.StudentOptions
            , fileId: dbItems.FirstOrDefault()?.SO_FileID
            , logs
            , userId: requestorId
            , db: ctx
        );
        await ctx.SaveChangesAsync();
        return items;
    }

    /// <summary>
    /// Soft-deletes by stamping RecycledOn and RecycledBy; IDs that match no row are ignored.
    /// Already-recycled rows get a new timestamp.
    /// </summary>
    public static async Task RecycleConstraints(IEnumerable<long> constraintIds, int requestorId)
    {
        await DataAccessSecurity.CheckSOConstraintAccess(constraintIds, requestorId);
        await using var ctx = new TDSContext(TDSContext.ConnectionType.Primary, false, true);
        var items = await ctx.SO_Constraints
            .Where(a => constraintIds.Contains(a.ID))
            .ToArrayAsync();
        foreach (var item in items)
        {
            item.RecycledOn = ZenvaFen.DatesAndTimes.Now;
            item.RecycledBy = requestorId;
        }

        await Log.MultiLog(Log.Operation.Recycle, Log.DataType.SOConstraint,
            ImportExport.FileType.StudentOptions, items.FirstOrDefault()?.SO_FileID,
            "ID", "Note", "Type", "Type",
            items, requestorId, db: ctx);
        await ctx.SaveChangesAsync();
    }

    /// <summary>
    /// Clears the recycle stamp so the read methods return these rows again; IDs that match no row
    /// are ignored.
    /// </summary>
    public static async Task RestoreConstraints(IEnumerable<long> constraintIds, int requestorId)
    {
        await DataAccessSecurity.CheckSOConstraintAccess(constraintIds, requestorId);
        await using var ctx = new TDSContext(TDSContext.ConnectionType.Primary, false, true);
        var items = await ctx.SO_Constraints
            .Where(a => constraintIds.Contains(a.ID))
            .ToArrayAsync();
        foreach (var item in items)
        {
            item.RecycledOn = null;
            item.RecycledBy = null;
        }

        await Log.MultiLog(Log.Operation.Restore, Log.DataType.SOConstraint,
            ImportExport.FileType.StudentOptions, items.FirstOrDefault()?.SO_FileID,
            "ID", "Note", "Type", "Type",
            items, requestorId, db: ctx);
        await ctx.SaveChangesAsync();
    }

    public static async Task DeleteConstraints(IEnumerable<long> constraintIds, int requestorId)
    {
        await DataAccessSecurity.CheckSOConstraintAccess(constraintIds, requestorId);
        await using var ctx = new TDSContext(TDSContext.ConnectionType.Primary, false, true);
        var items = await ctx.SO_Constraints
            .Where(a => constraintIds.Contains(a.ID))
            .ToArrayAsync();

        // Marks the rows for permanent removal, which only happens at the save below, unlike
        // recycling.
        ctx.SO_Constraints.RemoveRange(items);

        // The log entries are added to this context and saved with the removal; the loaded
        // entities still hold their values in memory.
        await Log.MultiLog(Log.Operation.Delete, Log.DataType.SOConstraint,
            ImportExport.FileType.StudentOptions, items.FirstOrDefault()?.SO_FileID,
            "ID", "Note", "Type", "Type",
            items, requestorId, db: ctx);
        await ctx.SaveChangesAsync();
    }
}
