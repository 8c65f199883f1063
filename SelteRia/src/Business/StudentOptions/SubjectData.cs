/*
Description: Class for managing database functions relating to the Subject object.
*/

using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SelteRia.Logging;
using static SelteRia.Business.ImportExport;
using ZenvaFen;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;
using SO_File = SelteRia.Model.StudentOptions.SO_File;
using SO_Option = SelteRia.Model.StudentOptions.SO_Option;
using SO_Subject = SelteRia.Model.StudentOptions.SO_Subject;

namespace SelteRia.Business.StudentOptions
{
    public class SubjectData
    {

        #region GetSubjectCount

        /// <summary>
        /// Retrieves the number of non-recycled subjects for the given school.
        /// </summary>
        /// <param name="fileId">The ID of the plan to which the subject belongs.</param>
        /// <param name="requestorId">One of the two columns used for concurrency control.</param>
        /// <returns>Returns the number of subjects.</returns>
        public static async Task<int> GetSubjectCount(
            int fileId,
            int requestorId)
        {
            // Access is checked before any context is opened, so an unauthorised call never
            // queries subject rows.
            await DataAccessSecurity.CheckSOFileAccess(fileId, requestorId);
            using (TDSContext ctx = new TDSContext(TDSContext.ConnectionType.Primary, false, true))
            {
                // A subject counts only if its plan entry is not recycled and the underlying
                // Subject is neither deleted nor archived.
                return await ctx.SO_Subjects
                    .Include(a => a.Subject)
                    .CountAsync(a =>
                        a.SO_FileID == fileId
                        && !a.RecycledOn.HasValue
                        && !a.Subject.IsDeleted
                        && !a.Subject.IsArchived
                        );
            }
        }

        #endregion

        #region GetSubject

        /// <summary>
        /// Retrieves details of the given subject.
        /// </summary>
        /// <param name="subjectId">The ID of the subjct being queried.</param>
        /// <param name="requestorId">One of the two columns used for concurrency control.</param>
        /// <returns>Returns the details of the subject inside a Subject object.</returns>
        public static async Task<SO_Subject?> GetSubject(
            int subjectId,
            int requestorId)
        {
            // The int ID is widened to long to match the access check's parameter type.
            await DataAccessSecurity.CheckSOSubjectAccess(subjectId, requestorId);
            using (TDSContext ctx = new TDSContext(TDSContext.ConnectionType.Primary, false, true))
            {
                // This returns null when the subject is recycled, deleted or archived, as well as
                // when it does not exist.
                return await ctx.SO_Subjects
                    .Include(a => a.Subject)
                    .Where(a =>
                        a.ID == subjectId
                        && !a.RecycledOn.HasValue
                        && !a.Subject.IsDeleted
                        && !a.Subject.IsArchived
                        )
                    .Select(SO_Subject.Projection)
                    .FirstOrDefaultAsync();
            }
        }

        #endregion

        #region GetSubjectList

        /// <summary>
        /// Retrieves the details of all non-recycled subjects for the given school.
        /// </summary>
        /// <param name="fileId">The ID of the plan to which the subject belongs.</param>
        /// <param name="requestorId">One of the two columns used for concurrency control.</param>
        /// <returns>
        /// Returns a list of subjects representing the non-recycled subjects recorded for the 
        /// given school.
        /// </returns>
        public static async Task<IEnumerable<SO_Subject>> GetSubjectList(
            int fileId,
            int requestorId)
        {
            await DataAccessSecurity.CheckSOFileAccess(fileId, requestorId);
            using (TDSContext ctx = new TDSContext(TDSContext.ConnectionType.Primary, false, true))
            {
                // This filters on RecycledOn of the linked Subject, not of the plan entry.
                return await ctx.SO_Subjects
                    .Include(a => a.Subject)
                    .Where(a =>
                        a.SO_FileID == fileId
                        && !a.Subject.RecycledOn.HasValue
                        && !a.Subject.IsDeleted
                        && !a.Subject.IsArchived
                        )
                    .Select(SO_Subject.Projection)
                    .ToArrayAsync();
            }
        }

        #endregion

        #region AddSubjects

        /// <summary>
        /// Writes each item's Key to the school subject it stands for, which is where a plan's
        /// subject reads its key from.
        /// </summary>
        public static async Task UpdateSubjects(IEnumerable<SO_Subject> items, int schoolId, int requestorId)
        {
            foreach (int fileId in items.Select(a => a.FileID).Distinct())
                await DataAccessSecurity.CheckSOFileAccess(fileId, requestorId);

            var keys = items.GroupBy(a => a.SubjectID).ToDictionary(a => a.Key, a => a.First().Key);
            using (TDSContext ctx = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                foreach (var subject in await ctx.Subjects.Where(a => a.SchoolID == schoolId && keys.Keys.Contains(a.ID)).ToListAsync())
                    subject.Key = keys[subject.ID];
                await ctx.SaveChangesAsync();
            }
        }

        /// <summary>
        /// Adds multiple Subjects to a given School.
        /// </summary>
        /// <param name="items">The subjects to be added to the school.</param>
        /// <param name="schoolId">The ID of the school to attach the subjects to.</param>
        /// <param name="requestorId">One of the two columns used for concurrency control.</param>
        /// <returns>
        /// Returns the details of the newly created subjects as a list of Subject objects. These 
        /// objects will have valid IDs provided by the database and can be referenced for other 
        /// operations (such as adding them all to aselection plan).
        /// </returns>
        public static async Task<IEnumerable<SO_Subject>> AddSubjects(
            IEnumerable<SO_Subject> items,
            int schoolId,
            int requestorId)
        {
            // Check requestor has permission to add subjects to the referenced plans
            foreach (int fileId in items.Select(a => a.FileID).Distinct())
                await DataAccessSecurity.CheckSOFileAccess(fileId, requestorId);

            // Determine which Subjects already exist within the School
            IEnumerable<Subject> allSubjects = await SelteRia.Business.SubjectData.GetSubjectList(schoolId, requestorId);
            // Existing subjects are matched to incoming items by Code only. Both sequences are
            // deferred, so they are re-evaluated each time they are enumerated.
            IEnumerable<string> newCodes = items.Select(a => a.Code);
            IEnumerable<Subject> existing = allSubjects.Where(a => newCodes.Contains(a.Code));

            // Split the request into adding which don't exist (and will be created) and updating which    
            // will be updated
            IEnumerable<string> existingCodes = existing.Select(a => a.Code);
            // Items whose Code is not yet in the school become new Subject rows. The rest update
            // the matching existing Subject.
            IEnumerable<SO_Subject> shouldAdd = items.Where(a => !existingCodes.Contains(a.Code));
            List<Subject> newSubjects = new List<Subject>();
            
            // Do the adding
            if (shouldAdd.Any())
            {
                // The created Subject entities come back with IDs, which the join below relies on.
                newSubjects.AddRange(await SelteRia.Business.SubjectData.AddSubjects(shouldAdd, schoolId, requestorId));
            }
            // Do the updating
            if (existing.Any())
            {
                foreach (Subject exist in existing)
                {
                    // When several items share a code, the first one supplies the updated values.
                    SO_Subject item = items.First(a => a.Code == exist.Code);
                    exist.BOSCode = item.BOSCode;
                    exist.Name = item.Name;
                    exist.UnitValue = item.UnitValue;
                    exist.Gender = item.Gender;
                    exist.MaxClassSize = item.MaxClassSize;
                }
                newSubjects.AddRange(await SelteRia.Business.SubjectData.UpdateSubjects(existing, schoolId, requestorId));
            }

            // Match the created/updated Subject entities back to the items that were passed in, so
            // that we can retrieve the Subject ID
            using (TDSContext ctx = new TDSContext(TDSContext.ConnectionType.Primary, false, true))
            {
                // This join by Code writes the database Subject ID onto each incoming item. The
                // SO_Subject rows below depend on it for SubjectID.
                var entries = items.Join(newSubjects,
                    a => a.Code,
                    b => b.Code,
                    (a, b) => new { Import = a, Subject = b });
                foreach (var entry in entries)
                    entry.Import.SubjectID = entry.Subject.ID;

                // Create the referenced SO_Subjects
                Dictionary<SO_Subject, DBData.Primary.Model.SO_Subject> map = new();
                // The map is keyed by the incoming object, so each new row's generated ID can be
                // copied back onto the item it came from. A duplicate item reference would make
                // Add throw.
                foreach (var item in items)
                    map.Add(item, new DBData.Primary.Model.SO_Subject()
                    {
                        SO_FileID = item.FileID,
                        SubjectID = item.SubjectID,
                        NoOfSubgrids = item.NoOfSubgrids.GetValueOrDefault(1),
                        MaxClassSize = item.MaxClassSize,
                        CorrespondingLines = item.CorrespondingLines,
                        SameStudents = item.SameStudents,
                        OrderNo = item.OrderNo,
                        CreatedBy = requestorId,
                        CreatedOn = DateTime.UtcNow,
                        EditedBy = requestorId,
                        EditedOn = DateTime.UtcNow
                    });
                await ctx.SO_Subjects.AddRangeAsync(map.Values);
                // This save must come before the copy-back, because the IDs are assigned by the
                // database on insert.
                await ctx.SaveChangesAsync();

                // Copy back the SO_Subject table IDs
                foreach (KeyValuePair<SO_Subject, DBData.Primary.Model.SO_Subject> entry in map)
                    entry.Key.ID = (int)entry.Value.ID;
                // The log uses the first item's plan as the file for the whole batch. It is
                // written after the IDs have been copied back, so the "ID" column is populated.
                await Log.MultiLog(
                    Log.Operation.Add,
                    Log.DataType.SOSubject,
                    FileType.StudentOptions,
                    items.First().FileID,
                    "ID",
                    "Name",
                    "Code",
                    "Code", items,
                    requestorId,
                    ctx);
                // This persists any changes that MultiLog makes through ctx.
                await ctx.SaveChangesAsync();
            }
            // The same objects that were passed in are returned, now carrying both SubjectID and
            // ID.
            return items;
        }

        #endregion

        #region RecycleSubjects

        /// <summary>
        /// Places the given subjects in the recycle bin.
        /// </summary>
        /// <param name="subjectIds">The IDs of the subjects being recycled.</param>
        /// <param name="requestorId">One of the two columns used for concurrency control.</param>
        /// <returns>Returns nothing.</returns>
        /// <exception cref="Exception">
        /// 1004: One or more IDs do not match the corresponding column.<br />
        /// 1008: The requestor does not have permission to edit the subjects in this function.<br />
        /// 1010: Operation could not complete due to an internal error. Try again later.<br />
        /// 1015: One or more subjects has a duplicated ID field.<br />
        /// </exception>
        public static async Task RecycleSubjects(
            IEnumerable<long> subjectIds,
            int requestorId)
        {
            // Check requestor has permission to recycle the Subjects
            await DataAccessSecurity.CheckSOSubjectAccess(subjectIds, requestorId);

            // Perform the removal
            using (TDSContext ctx = new TDSContext(TDSContext.ConnectionType.Primary, false, true))
            {
                DBData.Primary.Model.SO_Subject[] items = await ctx.SO_Subjects
                    .Include(a => a.Subject)
                    .Where(a => subjectIds.Contains(a.ID))
                    .ToArrayAsync();
                foreach (DBData.Primary.Model.SO_Subject item in items)
                {
                    // Recycling only stamps the row. Nothing is deleted, so RestoreSubjects can
                    // undo it by clearing both fields.
                    item.RecycledOn = DatesAndTimes.Now;
                    item.RecycledBy = requestorId;
                }
                // The log entries are added to this context and saved with the recycle. When no
                // IDs matched, FirstOrDefault yields a null file ID.
                await Log.MultiLog(
                    Log.Operation.Recycle,
                    Log.DataType.SOSubject,
                    FileType.StudentOptions,
                    items.FirstOrDefault()?.SO_FileID,
                    "ID",
                    "{Subject.Name}",
                    "Code",
                    "Code", items,
                    requestorId,
                    ctx);
                await ctx.SaveChangesAsync();
            }
        }

        #endregion

        #region RestoreSubjects

        /// <summary>
        /// Restores the given subjects from the recycle bin.
        /// </summary>
        /// <param name="subjectIds">The IDs of the subjects being restored.</param>
        /// <param name="requestorId">One of the two columns used for concurrency control.</param>
        /// <returns>Returns nothing.</returns>
        /// <exception cref="Exception">
        /// 1004: One or more IDs do not match the corresponding column.<br />
        /// 1008: The requestor does not have permission to edit the subjects in this function.<br />
        /// 1010: Operation could not complete due to an internal error. Try again later.<br />
        /// 1015: One or more subjects has a duplicated ID field.<br />
        /// </exception>
        public static async Task RestoreSubjects(
            IEnumerable<long> subjectIds,
            int requestorId)
        {
            // Check requestor has permission to restore the Subjects
            await DataAccessSecurity.CheckSOSubjectAccess(subjectIds, requestorId);

            // Perform the restoration
            using (TDSContext ctx = new TDSContext(TDSContext.ConnectionType.Primary, false, true))
            {
                DBData.Primary.Model.SO_Subject[] items = await ctx.SO_Subjects
                    .Include(a => a.Subject)
                    .Where(a => subjectIds.Contains(a.ID))
                    .ToArrayAsync();
                foreach (DBData.Primary.Model.SO_Subject item in items)
                {
                    // Clearing RecycledOn is what returns the subject to GetSubjectCount and
                    // GetSubject, which filter on it.
                    item.RecycledOn = null;
                    item.RecycledBy = null;
                }
                await Log.MultiLog(
                    Log.Operation.Restore,
                    Log.DataType.SOSubject,
                    FileType.StudentOptions,
                    items.FirstOrDefault()?.SO_FileID,
                    "ID",
                    "{Subject.Name}",
                    "Code",
                    "Code", items,
                    requestorId,
                    ctx);
                await ctx.SaveChangesAsync();
            }
        }

        #endregion

        #region DeleteSubjects

        /// <summary>
        /// Permanently delete the given subjects from the recycle bin.
        /// </summary>
        /// <param name="subjectIds">The IDs of the subjects being deleted.</param>
        /// <param name="requestorId">One of the two columns used for concurrency control.</param>
        /// <returns>Returns nothing.</returns>
        /// <exception cref="Exception">
        /// 1004: One or more IDs do not match the corresponding column.<br />
        /// 1008: The requestor does not have permission to edit the subjects in this function.<br />
        /// 1010: Operation could not complete due to an internal error. Try again later.<br />
        /// 1015: One or more subjects has a duplicated ID field.<br />
        /// </exception>
        public static async Task DeleteSubjects(
            IEnumerable<long> subjectIds,
            int requestorId)
        {
            // Check requestor has permission to delete the Subjects
            await DataAccessSecurity.CheckSOSubjectAccess(subjectIds, requestorId);

            // Perform the deletion
            using (TDSContext ctx = new TDSContext(TDSContext.ConnectionType.Primary, false, true))
            {
                // Removal is attempted up to five times. A DbUpdateConcurrencyException ends the
                // attempt, and the next pass reloads the rows. If all five attempts hit a
                // conflict, the method returns without throwing.
                bool done = false;
                int count = 5;
                while (!done && count > 0)
                {
                    try
                    {
                        // Delete any options which are under the given subjects
                        DBData.Primary.Model.SO_Option[] options = await ctx.SO_Options
                            .Where(a => subjectIds.Contains(a.SO_SubjectID))
                            .ToArrayAsync();
                        // Options are removed in the same save as their subjects, so no option is
                        // left pointing at a deleted subject.
                        ctx.SO_Options.RemoveRange(options);

                        // Delete the subjects
                        DBData.Primary.Model.SO_Subject[] items = await ctx.SO_Subjects
                            .Include(a => a.Subject)
                            .Where(a => subjectIds.Contains(a.ID))
                            .ToArrayAsync();
                        ctx.SO_Subjects.RemoveRange(items);

                        await ctx.SaveChangesAsync();
                        // The log runs after the save, so a pass that hits a conflict adds no
                        // entries, and a second save stores them. When no IDs matched,
                        // FirstOrDefault yields a null file ID.
                        await Log.MultiLog(
                            Log.Operation.Delete,
                            Log.DataType.SOSubject,
                            FileType.StudentOptions,
                            items.FirstOrDefault()?.SO_FileID,
                            "ID",
                            "{Subject.Name}",
                            null,
                            "ID",
                            items,
                            requestorId,
                            ctx);
                        await ctx.SaveChangesAsync();
                        // This is set only after both the save and the log have succeeded. Any
                        // exception other than a concurrency conflict leaves the loop and
                        // propagates.
                        done = true;
                    }
                    catch (DbUpdateConcurrencyException)
                    { }
                    finally
                    {
                        // The counter drops on every pass, successful or not, so the loop never
                        // exceeds five passes.
                        count--;
                    }
                }
            }
        }

        #endregion

        #region ImportSubjects

        /// <summary>
        /// Adds the given subjects to a plan, creating placeholder options for each of their 
        /// subgrids.
        /// </summary>
        /// <param name="subjectIds">
        /// The IDs of the subjects to add to the plan. Subjects that are already in the plan are 
        /// skipped.
        /// </param>
        /// <param name="fileId">The ID of the plan to which the subjects are added.</param>
        /// <param name="requestorId">One of the two columns used for concurrency control.</param>
        /// <returns>Returns the added subjects and their options inside a File object.</returns>
        public static async Task<SO_File> ImportSubjects(
            IEnumerable<int> subjectIds,
            int fileId,
            int requestorId)
        {
            // Check requestor has permission to import the subject into the plan
            await DataAccessSecurity.CheckSOFileAccess(fileId, requestorId);
            // Both the plan and every imported subject must pass the access checks before anything
            // is read.
            await DataAccessSecurity.CheckSubjectAccess(subjectIds, requestorId);

            // Stop duplicate subjects being created
            using (TDSContext ctx = new TDSContext(TDSContext.ConnectionType.Primary, false, true))
            {
                // Only subjects already linked to this plan are excluded, so the same subject can
                // still be imported into other plans.
                int[] existing = await ctx.SO_Subjects
                    .Where(a => subjectIds.Contains(a.SubjectID) && a.SO_FileID == fileId)
                    .Select(a => a.SubjectID) 
                    .ToArrayAsync();
                // Subjects already in this plan are dropped here. Because Except is deferred,
                // every later use of subjectIds, including the returned query, sees only the
                // subjects that are actually new to the plan.
                subjectIds = subjectIds.Except(existing);

                // Retrieve the subjects being added
                Subject[] items = await ctx.Subjects
                    .Where(a => subjectIds.Contains(a.ID))
                    .ToArrayAsync();

                // Order numbers continue after the highest one already in the plan
                int index = 0;
                // Any other failure of this query is also swallowed, and numbering then restarts
                // at 0.
                try
                {
                    // MaxAsync on a non-nullable int throws when the plan has no subjects yet, so
                    // the empty catch leaves index at 0. For example, if the existing order
                    // numbers are 0 to 4, the imported subjects get 5, 6 and so on, in the order
                    // they were read.
                    index = await ctx.SO_Subjects
                        .Where(a => a.SO_FileID == fileId)
                        .Select(a => a.OrderNo)
                        .MaxAsync() + 1;
                }
                catch { }

                // Create Subjects
                Dictionary<Subject, DBData.Primary.Model.SO_Subject> newSubjects = items
                    .ToDictionary(
                        a => a,
                        a => new DBData.Primary.Model.SO_Subject()
                        {
                            SO_FileID = fileId,
                            Subject = a,
                            NoOfSubgrids = a.NoOfSubgrids.GetValueOrDefault(1),
                            MaxClassSize = a.MaxClassSize,
                            CorrespondingLines = false,
                            SameStudents = false,
                            OrderNo = index++,
                            CreatedBy = requestorId,
                            CreatedOn = DateTime.UtcNow,
                            EditedBy = requestorId,
                            EditedOn = DateTime.UtcNow
                        });
                // Rows are only tracked here and are written in the single SaveChangesAsync below.
                await ctx.SO_Subjects.AddRangeAsync(newSubjects.Values);

                // Create placeholder Options for the subjects
                List<DBData.Primary.Model.SO_Option> options = new List<DBData.Primary.Model.SO_Option>();
                // Each subject gets one option per subgrid, numbered from 1. A subject with three
                // subgrids gets options suffixed "S1", "S2" and "S3". A subject with one subgrid
                // gets an empty suffix, so its code and name are the subject's own followed by a
                // space.
                foreach (KeyValuePair<Subject, DBData.Primary.Model.SO_Subject> subject in newSubjects)
                    for (int subgrid = 1; subgrid <= subject.Value.NoOfSubgrids; subgrid++)
                    {
                        // The loop runs on the subgrids stored on the new SO_Subject (the
                        // Subject's own NoOfSubgrids, 1 where it has none).
                        bool hasSubgrids = (subject.Key.NoOfSubgrids > 1);
                        string suffix = hasSubgrids ? "S" + subgrid : "";
                        // Options point at the unsaved SO_Subject through the navigation property,
                        // so a single SaveChangesAsync inserts both and fills in SO_SubjectID.
                        options.Add(new DBData.Primary.Model.SO_Option()
                        {
                            SO_FileID = fileId,
                            Subject = subject.Value,
                            Code = subject.Key.Code + " " + suffix,
                            Name = subject.Key.Name + " " + suffix,
                            Subgrid = subgrid,
                            LineJoins = new List<SO_OptionLineJoin>(),
                            LineRestrictions = new List<SO_OptionLineRestriction>(),
                            Classes = new List<SO_Class>(),
                            SubgridConstraints = new List<SO_SubgridConstraint>(),
                            ClassCount = 0,
                            LineCount = 0,
                            TeacherCount = 0,
                            AutoCreate = true,
                            CreatedBy = requestorId,
                            CreatedOn = DateTime.UtcNow,
                            EditedBy = requestorId,
                            EditedOn = DateTime.UtcNow
                        });
                    }
                // Options are tracked together with their subjects and saved in the same call.
                await ctx.SO_Options.AddRangeAsync(options);

                // The Subject entities, not the plan rows, are what get logged for the import.
                await Log.MultiLog(
                    Log.Operation.Add,
                    Log.DataType.SOSubject,
                    FileType.StudentOptions,
                    fileId,
                    "ID",
                    "Name",
                    "Code",
                    "Code", items,
                    requestorId,
                    ctx);
                // Complete
                await ctx.SaveChangesAsync();
                // These queries run after the save, so the returned rows carry database IDs. They
                // select by SubjectID within the plan, which ties them to the subjects just
                // imported.
                return new SO_File()
                {
                    Subjects = await ctx.SO_Subjects
                        .Include(a => a.Subject)
                        .Where(a => a.SO_FileID == fileId && subjectIds.Contains(a.SubjectID))
                        .Select(SO_Subject.Projection)
                        .ToArrayAsync(),
                    Options = await ctx.SO_Options
                        .Include(a => a.Subject)
                        .Where(a => a.SO_FileID == fileId && subjectIds.Contains(a.Subject.SubjectID))
                        .Select(SO_Option.Projection)
                        .ToArrayAsync()
                };
            }
        }

        #endregion

    }
}
