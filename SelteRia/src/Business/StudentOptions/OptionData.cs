/*
 * Reads, adds, updates, recycles, restores and permanently deletes student option records along
 * with their line joins, line restrictions, prerequisites, classes and subgrid constraints. Every
 * public method first runs a DataAccessSecurity check for the requestor and then opens its own
 * primary TDSContext, which is disposed when the method ends, so no state is shared between calls.
 * The read methods skip rows whose RecycledOn is set and map entities to the model type through
 * its Projection. The add and update methods copy model values onto entity objects, save once,
 * then write the generated IDs back into the caller's model objects, and every write records a log
 * entry.
 */
using System.Linq;
using Microsoft.EntityFrameworkCore;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;
using SelteRia.Logging;
using TDE = SelteRia.DBData.Primary.Model;


namespace SelteRia.Business.StudentOptions;

public class OptionData
{
    /// <summary>
    /// Counts only options that are not recycled, so the result matches the length of GetOptionList
    /// for the same file.
    /// </summary>
    public static async Task<int> GetOptionCount(int fileId, int requestorId)
    {
        await DataAccessSecurity.CheckSOFileAccess(fileId, requestorId);

        using var ctx = new TDSContext(TDSContext.ConnectionType.Primary);
        // The count runs in the database and no rows are loaded.
        return await ctx.SO_Options.CountAsync(a => a.SO_FileID == fileId && a.RecycledOn == null);
    }

    /// <summary>
    /// Returns null when no option has this ID or the option is recycled. Access is checked against
    /// the option itself rather than against its file.
    /// </summary>
    public static async Task<Model.StudentOptions.SO_Option?> GetOption(int optionId, int requestorId)
    {
        await DataAccessSecurity.CheckSOOptionAccess(optionId, requestorId);

        using var ctx = new TDSContext(TDSContext.ConnectionType.Primary);
        return await ctx.SO_Options
            .Include(a => a.LineJoins)
            .Include(a => a.LineRestrictions)
            .Include(a => a.Prerequisites)
            .Include(a => a.Classes)
            .Include(a => a.SubgridConstraints)
            .Where(a => a.ID == optionId && a.RecycledOn == null)
            .Select(Model.StudentOptions.SO_Option.Projection)
            .FirstOrDefaultAsync();
    }

    /// <summary>
    /// The query is materialised with ToArrayAsync while the context is still open, because the
    /// context is disposed as soon as the method returns.
    /// </summary>
    public static async Task<IEnumerable<Model.StudentOptions.SO_Option>> GetOptionList(int fileId, int requestorId)
    {
        await DataAccessSecurity.CheckSOFileAccess(fileId, requestorId);

        using var ctx = new TDSContext(TDSContext.ConnectionType.Primary);
        return await ctx.SO_Options
            .Include(a => a.LineJoins)
            .Include(a => a.LineRestrictions)
            .Include(a => a.Prerequisites)
            .Include(a => a.Classes)
            .Include(a => a.SubgridConstraints)
            .Where(a => a.SO_FileID == fileId && a.RecycledOn == null)
            .Select(Model.StudentOptions.SO_Option.Projection)
            .ToArrayAsync();
    }

    /// <summary>
    /// The first item's FileID is used only for the log entry, so a batch that spans several files
    /// is logged under the first file, and an empty batch logs a null file ID.
    /// </summary>
    public static async Task<IEnumerable<Model.StudentOptions.SO_Option>> AddOptions(IEnumerable<Model.StudentOptions.SO_Option> items, int schoolId, int requestorId)
    {
        var fileId = items.FirstOrDefault()?.FileID;

        // Each distinct file is checked once, so a batch is refused if the requestor lacks access
        // to any of its files.
        foreach (var itemFileId in items.Select(a => a.FileID).Distinct())
            await DataAccessSecurity.CheckSOFileAccess(itemFileId, requestorId);

        using var ctx = new TDSContext(TDSContext.ConnectionType.Primary);

        // Any positive ID counts as an existing record. Zero and negative IDs are both treated as
        // new, and the whole batch is rejected before anything is tracked.
        if (items.Any(a => a.ID > 0))
            throw new ZenvaFen.Security.Errors.InvalidInputException("Existing records cannot be added, they must be updated");

        // Maps each caller model to the entity built from it, so the database-generated IDs can be
        // copied back after saving. A duplicate key, such as the same model instance passed twice,
        // makes Add throw before anything is saved.
        var pendingAdds = new Dictionary<Model.StudentOptions.SO_Option, TDE.SO_Option>();

        foreach (var item in items)
        {
            // Line IDs become join and restriction rows, and prerequisites and classes become
            // child entities of the new option, so a single save inserts the whole graph and fills
            // in the foreign keys.
            var newItem = new TDE.SO_Option()
            {
                SO_FileID = item.FileID,
                SO_SubjectID = item.SubjectID,
                Code = item.Code,
                Name = item.Name,
                Subgrid = item.Subgrid,
                ClassCount = item.ClassCount,
                LineCount = item.LineCount,
                TeacherCount = item.TeacherCount,
                AutoCreate = item.AutoCreate,
                LineJoins = item.LineJoins.Select(a => new TDE.SO_OptionLineJoin() { SO_LineID = a }).ToList(),
                LineRestrictions = item.LineRestrictions.Select(a => new TDE.SO_OptionLineRestriction() { SO_LineID = a }).ToList(),
                Prerequisites = item.Prerequisites.Select(a => new TDE.SO_Prerequisite() { SO_PrerequisiteOptionID = a.PrerequisiteID, SO_PrerequisiteFileID = a.FileID }).ToList(),
                Classes = item.Classes.Select(classItem => new TDE.SO_Class()
                {
                    SO_FileID = classItem.FileID,
                    SO_LineID = classItem.LineID,
                    Code = classItem.Code,
                    Name = classItem.Name,
                    RollClassCode = classItem.RollClassCode,
                    LessonNo = classItem.LessonNo,
                    Periods = classItem.Periods,
                    MaximumClassSize = classItem.MaximumClassSize,
                    Lock = classItem.Lock,

                    CreatedBy = requestorId,
                    CreatedOn = DateTime.UtcNow,
                    EditedBy = requestorId,
                    EditedOn = DateTime.UtcNow,
                    RecycledBy = null,
                    RecycledOn = null,
                }).ToArray(),
                CreatedBy = requestorId,
                CreatedOn = DateTime.UtcNow,
                EditedBy = requestorId,
                EditedOn = DateTime.UtcNow,
                RecycledBy = null,
                RecycledOn = null
            };

            pendingAdds.Add(item, newItem);

            // AddAsync only starts tracking the entity. No row is written until the single
            // SaveChangesAsync below, so the whole batch is saved together.
            await ctx.SO_Options.AddAsync(newItem);
        }

        await ctx.SaveChangesAsync();

        // Only the option IDs are copied back. The child class and prerequisite IDs on the models
        // stay as the caller sent them.
        foreach (var entry in pendingAdds)
            entry.Key.ID = entry.Value.ID;

        // Logging happens after the save so that the logged items carry their real IDs.
        await Log.MultiLog(Log.Operation.Add, Log.DataType.SOOption, ImportExport.FileType.StudentOptions, fileId, "ID", "Name", "Code", "Code", items, userId: requestorId);

        return items;
    }


    /// <summary>
    /// Reconciles each stored option with its model. Scalar fields go through the change set, and
    /// each child collection is synced so that rows missing from the database are added and
    /// database rows missing from the model are removed. Models whose ID matches no stored option
    /// are skipped without an error.
    /// </summary>
    public static async Task<IEnumerable<Model.StudentOptions.SO_Option>> UpdateOptions(IEnumerable<Model.StudentOptions.SO_Option> items, int schoolId, int requestorId)
    {
        await DataAccessSecurity.CheckSOOptionAccess(items.Select(a => a.ID), requestorId);

        //There are some sub-entities that have IDs that may be negative (such as prereqs).  We need to keep track of positive using records in
        //case we need to add them to the log entries
        var processPrereqs = new Dictionary<Model.StudentOptions.SO_Prerequisite, TDE.SO_Prerequisite>();
        var processConstraints = new Dictionary<Model.StudentOptions.SO_SubgridConstraint, TDE.SO_SubgridConstraint>();
        var processClasses = new Dictionary<Model.StudentOptions.SO_Class, TDE.SO_Class>();

        var logs = new TypedLogChangeSetCollection<Model.StudentOptions.SO_Option>();

        using (var ctx = new TDSContext(TDSContext.ConnectionType.Primary))
        {
            // Only an ID of zero is rejected here. A negative ID passes this check but matches no
            // database row, so it is skipped.
            if (items.Any(a => a.ID == 0))
                throw new ZenvaFen.Security.Errors.InvalidInputException("New records cannot be updated, they must be added");

            var ids = items.Select(a => a.ID).ToArray();
            // All requested options and their children are loaded in one query. There is no
            // RecycledOn filter, so a recycled option can be updated, and the update restores it
            // further down.
            var dbItems = await ctx.SO_Options
                .Include(a => a.LineJoins)
                .Include(a => a.LineRestrictions)
                .Include(a => a.Prerequisites)
                .Include(a => a.Classes)
                .Include(a => a.SubgridConstraints)
                .Where(a => ids.Contains(a.ID))
                .ToArrayAsync();

            foreach (var item in items)
            {
                var dbItem = dbItems.FirstOrDefault(a => a.ID == item.ID);
                if (dbItem == null)
                    continue;

                // The scalar fields are passed by name to LoggedChange, and no other line in this
                // method assigns them on dbItem.
                var changeSet = new TypedLogChangeSet<Model.StudentOptions.SO_Option>(item.ID, item.Name, item.ID.ToString(), item);

                changeSet.LoggedChange(dbItem, item, nameof(dbItem.Code));
                changeSet.LoggedChange(dbItem, item, nameof(dbItem.Name));
                changeSet.LoggedChange(dbItem, item, nameof(dbItem.Subgrid));
                changeSet.LoggedChange(dbItem, item, nameof(dbItem.ClassCount));
                changeSet.LoggedChange(dbItem, item, nameof(dbItem.LineCount));
                changeSet.LoggedChange(dbItem, item, nameof(dbItem.TeacherCount));
                changeSet.LoggedChange(dbItem, item, nameof(dbItem.AutoCreate));
                changeSet.LoggedChange(dbItem, item, nameof(dbItem.PrerequisiteMode));
                changeSet.LoggedChange(dbItem, item, nameof(dbItem.LineConstraintNote));
                changeSet.LoggedChange(dbItem, item, nameof(dbItem.SubgridConstraintsNote));

                //Joins
                foreach (var join in item.LineJoins)
                {
                    // Line joins are matched by line ID. For example, stored {1,2} and incoming
                    // {2,3} add 3 and then remove 1, which leaves {2,3}.
                    if (!dbItem.LineJoins.Any(a => a.SO_LineID == join))
                        dbItem.LineJoins.Add(new TDE.SO_OptionLineJoin() { SO_LineID = join });
                }
                // ToArray takes a snapshot because removing items from the collection while
                // enumerating it would throw.
                foreach (var join in dbItem.LineJoins.ToArray())
                    if (!item.LineJoins.Contains(join.SO_LineID))
                        dbItem.LineJoins.Remove(join);

                // Line restrictions are synced by line ID in the same add-then-remove way as
                // joins.
                foreach (var join in item.LineRestrictions)
                {
                    if (!dbItem.LineRestrictions.Any(a => a.SO_LineID == join))
                        dbItem.LineRestrictions.Add(new TDE.SO_OptionLineRestriction() { SO_LineID = join });
                }
                foreach (var join in dbItem.LineRestrictions.ToArray())
                    if (!item.LineRestrictions.Contains(join.SO_LineID))
                        dbItem.LineRestrictions.Remove(join);

                //Prerequisites
                foreach (var prerequisite in item.Prerequisites)
                {
                    // Only a positive ID can match a stored prerequisite. Zero or negative IDs
                    // always create a new row.
                    SO_Prerequisite? dbPrerequisite = prerequisite.ID > 0 ? dbItem.Prerequisites.FirstOrDefault(a => a.ID == prerequisite.ID):null;
                    if (dbPrerequisite == null)
                    {
                        var newRecord = new TDE.SO_Prerequisite()
                        {
                            SO_PrerequisiteOptionID = prerequisite.PrerequisiteID,
                            SO_PrerequisiteFileID = prerequisite.FileID
                        };
                        dbItem.Prerequisites.Add(newRecord);

                        // The new entity is tracked so that its generated ID can be written back
                        // to the caller's model after the save.
                        processPrereqs.Add(prerequisite, newRecord);
                    }
                    else
                    {
                        dbPrerequisite.SO_PrerequisiteOptionID = prerequisite.PrerequisiteID;
                        dbPrerequisite.SO_PrerequisiteFileID = prerequisite.FileID;
                    }
                }

                foreach (var dbPrerequisite in dbItem.Prerequisites.ToArray())
                {
                    // The positive-ID guard keeps the rows added just above, whose IDs are still
                    // zero until the save, from being removed as absent.
                    if (dbPrerequisite.ID > 0 && !item.Prerequisites.Any(a => a.ID == dbPrerequisite.ID))
                        dbItem.Prerequisites.Remove(dbPrerequisite);
                }

                // Subgrid Constraints

                foreach (var constraint in item.SubgridConstraints)
                {
                    // Constraints are matched by ID alone. A new constraint takes its file ID from
                    // the option rather than from the model.
                    SO_SubgridConstraint? dbConstraint = dbItem.SubgridConstraints.FirstOrDefault(a=>a.ID == constraint.ID);
                    if (dbConstraint == null)
                    {
                        var newConstraint = new TDE.SO_SubgridConstraint()
                        {
                            SO_FileID = dbItem.SO_FileID,
                            Subgrid = constraint.Subgrid,
                            Minimum = constraint.Minimum,
                            Maximum = constraint.Maximum
                        };
                        processConstraints.Add(constraint, newConstraint);
                        dbItem.SubgridConstraints.Add(newConstraint);
                    }
                    else
                    {
                        dbConstraint.Subgrid = constraint.Subgrid;
                        dbConstraint.Minimum = constraint.Minimum;
                        dbConstraint.Maximum = constraint.Maximum;
                    }

                }
                foreach (var dbConstraint in dbItem.SubgridConstraints.ToArray())
                {
                    // As with prerequisites, unsaved constraints with ID zero are never removed
                    // here.
                    if (dbConstraint.ID > 0 && !item.SubgridConstraints.Any(a => a.ID == dbConstraint.ID))
                        dbItem.SubgridConstraints.Remove(dbConstraint);
                }

                //Classes
                foreach (var classItem in item.Classes)
                {
                    // The classItem.ID > 0 test makes zero or negative IDs fall through to the
                    // branch that creates a new class.
                    var existing = dbItem.Classes.FirstOrDefault(a => classItem.ID > 0 && a.ID == classItem.ID);
                    if (existing != null)
                    {
                        existing.Code = classItem.Code;
                        existing.Name = classItem.Name;
                        existing.SO_LineID = classItem.LineID;
                        existing.SameID = classItem.SameID;
                        existing.Code = classItem.Code;
                        existing.Name = classItem.Name;
                        existing.RollClassCode = classItem.RollClassCode;
                        existing.LessonNo = classItem.LessonNo;
                        existing.Periods = classItem.Periods;
                        existing.MaximumClassSize = classItem.MaximumClassSize;
                        existing.TagLevel = classItem.TagLevel;
                        existing.Lock = classItem.Lock;

                        existing.EditedBy = requestorId;
                        existing.EditedOn = DateTime.UtcNow;
                    }
                    else
                    {
                        // Unlike constraints, a new class takes its file ID from the model.
                        var newClass = new TDE.SO_Class
                        {
                            SO_FileID = classItem.FileID,
                            SO_LineID = classItem.LineID,
                            SameID = classItem.SameID,
                            Code = classItem.Code,
                            Name = classItem.Name,
                            RollClassCode = classItem.RollClassCode,
                            LessonNo = classItem.LessonNo,
                            Periods = classItem.Periods,
                            MaximumClassSize = classItem.MaximumClassSize,
                            TagLevel = classItem.TagLevel,
                            Lock = classItem.Lock,

                            CreatedBy = requestorId,
                            CreatedOn = DateTime.UtcNow,
                            EditedBy = requestorId,
                            EditedOn = DateTime.UtcNow,
                            RecycledBy = null,
                            RecycledOn = null,
                        };
                        processClasses.Add(classItem, newClass);
                        dbItem.Classes.Add(newClass);
                    }
                }

                //Remove classes that are no longer present
                //Sets preferences to null if removed
                var removedClasses = new List<TDE.SO_Class>();
                // Removals are collected first and applied afterwards, because dbItem.Classes is
                // being enumerated. Classes with ID zero were just added and are kept.
                foreach (var classItem in dbItem.Classes)
                {
                    var existing = item.Classes.FirstOrDefault(a => a.ID == classItem.ID);
                    if (classItem.ID > 0 && existing == null)
                        removedClasses.Add(classItem);
                }

                foreach (var classItem in removedClasses)
                {
                    // Student preferences that point at the class being removed are cleared rather
                    // than deleted, so the students keep their preference rows. This runs one
                    // query per removed class.
                    var prefs = await ctx.SO_Students.Include(a => a.Preferences).SelectMany(a => a.Preferences).Where(a => a.SO_ClassID == classItem.ID).ToArrayAsync();
                    foreach (var pref in prefs)
                        pref.SO_ClassID = null;

                    // Removing the class from the DbSet marks it as deleted, and removing it from
                    // the navigation drops it from the option's collection.
                    ctx.SO_Classes.Remove(classItem);
                    dbItem.Classes.Remove(classItem);
                }


                // Clearing the recycle fields means any edit also restores a recycled option.
                dbItem.EditedBy = requestorId;
                dbItem.EditedOn = DateTime.UtcNow;
                dbItem.RecycledBy = null;
                dbItem.RecycledOn = null;
                logs.Add(changeSet);
            }

            // The change-set log gets this same context and runs before the single save. It is
            // filed under the first loaded option's file, or null if no options were loaded.
            await Log.LogTypedChangeSet(Log.Operation.Edit, Log.DataType.SOOption, ImportExport.FileType.StudentOptions, dbItems.FirstOrDefault()?.SO_FileID, logs, requestorId, ctx);

            await ctx.SaveChangesAsync();

            // New child IDs are copied back into the models so that a returned item sent again
            // matches as existing. For example, a prerequisite sent with ID -1 that is saved as 57
            // is matched by 57 on the next update instead of being added again.
            foreach(var entry in processPrereqs)
                entry.Key.ID = entry.Value.ID;
            foreach (var entry in processConstraints)
                entry.Key.ID = entry.Value.ID;
            foreach (var entry in processClasses)
                entry.Key.ID = entry.Value.ID;
        }

        return items;
    }

    /// <summary>
    /// Recycling is a soft delete: the option is stamped with a time and a user and then hidden
    /// from the read methods. IDs that match no row are ignored, and options that are already
    /// recycled are stamped again.
    /// </summary>
    public static async Task RecycleOptions(IEnumerable<long> optionIds, int requestorId)
    {
        await DataAccessSecurity.CheckSOOptionAccess(optionIds, requestorId);

        using var ctx = new TDSContext(TDSContext.ConnectionType.Primary);
        var items = await ctx.SO_Options.Where(a => optionIds.Contains(a.ID)).ToArrayAsync();
        foreach (var item in items)
        {
            item.RecycledOn = ZenvaFen.DatesAndTimes.Now;
            item.RecycledBy = requestorId;
        }
        // The log gets this same context and is written before the save, while the loaded items
        // still hold their names and codes.
        await Log.MultiLog(Log.Operation.Recycle, Log.DataType.SOOption, ImportExport.FileType.StudentOptions, items.FirstOrDefault()?.SO_FileID, "ID", "Name", "Code", "Code", items, userId: requestorId, db: ctx);
        await ctx.SaveChangesAsync();
    }

    /// <summary>
    /// Clearing both recycle fields makes the options visible to the read methods again.
    /// </summary>
    public static async Task RestoreOptions(IEnumerable<long> optionIds, int requestorId)
    {
        await DataAccessSecurity.CheckSOOptionAccess(optionIds, requestorId);

        using var ctx = new TDSContext(TDSContext.ConnectionType.Primary);
        var items = await ctx.SO_Options.Where(a => optionIds.Contains(a.ID)).ToArrayAsync();
        foreach (var item in items)
        {
            item.RecycledOn = null;
            item.RecycledBy = null;
        }
        await Log.MultiLog(Log.Operation.Restore, Log.DataType.SOOption, ImportExport.FileType.StudentOptions, items.FirstOrDefault()?.SO_FileID, "ID", "Name", "Code", "Code", items, userId: requestorId, db: ctx);
        await ctx.SaveChangesAsync();
    }

    /// <summary>
    /// Unlike RecycleOptions, this method removes the rows. The rows are loaded first so the log
    /// can still record their ID, name and code before the save.
    /// </summary>
    public static async Task DeleteOptions(IEnumerable<long> optionIds, int requestorId)
    {
        await DataAccessSecurity.CheckSOOptionAccess(optionIds, requestorId);

        using var ctx = new TDSContext(TDSContext.ConnectionType.Primary);
        var items = await ctx.SO_Options.Where(a => optionIds.Contains(a.ID)).ToArrayAsync();
        ctx.SO_Options.RemoveRange(items);
        await Log.MultiLog(Log.Operation.Delete, Log.DataType.SOOption, ImportExport.FileType.StudentOptions, items.FirstOrDefault()?.SO_FileID, "ID", "Name", "Code", "Code", items, userId: requestorId, db: ctx);
        await ctx.SaveChangesAsync();
    }
}
