/*
 * Static data-access methods for subjects linked to a preferences file; each public method begins
 * with an access check and then opens its own primary-connection context. Reads skip link rows
 * that are recycled or whose linked Subject is deleted or archived, and GetSubjectList also
 * attaches cap counts built from each student's most recent receipt. AddSubjects creates base
 * Subject records through the other SubjectData class, matches them back by Code, inserts link
 * rows and writes the generated IDs into the caller's objects. Updates log eight cap and value
 * fields per row and then pass descriptions on to the base subjects. Recycle and restore set or
 * clear recycle stamps, delete removes link rows, and import links existing subjects not yet on
 * the file.
 */
using ImportExport;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SelteRia.Business;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;
using SelteRia.Logging;
using SelteRia.Model.WebPreferences;
using ZenvaFen;
using ZenvaFen.Filters;
using ZenvaFen.Security.Errors;
using WP_Subject = SelteRia.Model.WebPreferences.WP_Subject;
using Subject_WP = SelteRia.DBData.Primary.Model.WP_Subject;

namespace SelteRia.Business.WebPreferences
{
    public class SubjectData
    {

        /// <summary>
        /// Counts the file's link rows that are not recycled and whose Subject is neither deleted
        /// nor archived, so the number matches what GetSubjectList returns when no filter is given.
        /// </summary>
        public static async Task<int> GetSubjectCount(int fileId, int requestorId)
        {
            await DataAccessSecurity.CheckWPFileAccess(fileId, requestorId);
            using (var ctx = new NORLAVEXContext(NORLAVEXContext.ConnectionType.Primary))
            {
                return await ctx.WP_Subjects
                    .Include(a => a.Subject)
                    .CountAsync(a => a.WP_FileID == fileId && !a.RecycledOn.HasValue && !a.Subject.IsDeleted && !a.Subject.IsArchived);
            }
        }

        /// <summary>
        /// Returns the projected link row with its preferences and their receipts, or null when the
        /// ID is unknown, the row is recycled, or its Subject is deleted or archived.
        /// </summary>
        public static async Task<WP_Subject> GetSubject(int subjectId, int requestorId)
        {
            await DataAccessSecurity.CheckWPSubjectAccess(subjectId, requestorId);
            using (var ctx = new NORLAVEXContext(NORLAVEXContext.ConnectionType.Primary))
            {
                return await ctx.WP_Subjects
                    .Include(a => a.Subject)
                    .Include(a => a.WP_Preferences)
                    .ThenInclude(a => a.WP_Receipt)
                    .Where(a => a.ID == subjectId && !a.RecycledOn.HasValue && !a.Subject.IsDeleted && !a.Subject.IsArchived)
                    .Select(WP_Subject.Projection)
                    .FirstOrDefaultAsync();
            }
        }

        /// <summary>
        /// A null filter lets every row through; otherwise the filter is turned into a predicate on
        /// the database entity and applied in the query, after the recycle and delete/archive
        /// checks.
        /// </summary>
        public static async Task<IEnumerable<WP_Subject>> GetSubjectList(int fileId, int requestorId, ZenvaFen.Filters.Filters filter = null)
        {
            await DataAccessSecurity.CheckWPFileAccess(fileId, requestorId);
            using (var ctx = new NORLAVEXContext(NORLAVEXContext.ConnectionType.Primary))
            {
                // for all subjects with preferences, get the list of capped receipts, grouped by groups sorted by receipt date
                var capInformation = await ctx.WP_Preferences
                    .Include(a => a.WP_Receipt)
                    .Include(a => a.WP_Subject)
                    .Where(a => a.WP_FileID == fileId && a.WP_Subject.CapType > 0 && !a.Reserve)
                    .Select(a => new
                    {
                        a.WP_Receipt.CreatedOn,
                        a.WP_Receipt.WP_StudentID,
                        a.WP_ReceiptID,
                        a.WP_SubjectID,
                        a.WP_GroupID
                    })
                    .ToArrayAsync();
                // In memory, per student only the rows of the receipt with the latest CreatedOn
                // are kept, then rows are grouped by group and subject and counted. Example:
                // receipt 1 (Monday) lists subjects A and B and receipt 2 (Tuesday) lists A in
                // group G, so only receipt 2 counts, giving one entry for A in G with Count 1 and
                // nothing for B.
                var capInfoArray = capInformation
                    .GroupBy(a => a.WP_StudentID)
                    .SelectMany(a =>
                    {
                        return a
                       .GroupBy(c => new { c.WP_ReceiptID, c.CreatedOn })
                       .OrderByDescending(d => d.Key.CreatedOn)
                       .Take(1)
                       .SelectMany(e => e);
                    })
                    .GroupBy(a => a.WP_GroupID)
                    .SelectMany(a => a
                        .GroupBy(b => b.WP_SubjectID)
                        .Select(c => new WP_SubjectPreferences()
                        {
                            WP_SubjectID = c.Key,
                            WP_GroupID = c.First().WP_GroupID,
                            Count = c.Count()
                        })
                    )
                    .ToArray();
                // Rows here are kept unless the row is recycled or its linked Subject is deleted or archived.
                var subjects = await ctx.WP_Subjects
                    .Include(a => a.Subject)
                    .Where(a => a.WP_FileID == fileId && !a.RecycledOn.HasValue && !a.Subject.IsDeleted && !a.Subject.IsArchived)
                    .Where(filter == null ? (a => true) : filter.ToPredicate<Subject_WP>())
                    .Select(WP_Subject.Projection)
                    .ToArrayAsync();
                // assign each subject the list of caps it has on this file
                foreach(var subject in subjects)
                {
                    // Subjects with CapType 0 or less keep whatever CapPreferences the projection
                    // gave them. The Where is deferred, but it runs over capInfoArray, which is
                    // already in memory, so enumerating it after the context is disposed still
                    // works.
                    if (subject.CapType > 0)
                        subject.CapPreferences = capInfoArray.Where(a => a.WP_SubjectID == subject.ID);
                }
                // Subjects are returned as a materialized array, so no database work remains for
                // the caller.
                return subjects;
            }
        }

        /// <summary>
        /// Access is checked once for each distinct FileID among the items. With an empty list no
        /// check runs and nothing is inserted, but both saves and the log call still happen, and
        /// the log receives a null file ID.
        /// </summary>
        public static async Task<IEnumerable<WP_Subject>> AddSubjects(IEnumerable<WP_Subject> items, int schoolId, int requestorId)
        {
            foreach (var fileId in items.Select(a => a.FileID).Distinct())
                await DataAccessSecurity.CheckWPFileAccess(fileId, requestorId);
            // first, add all the Subject objects AND get their ID back
            var newSubjects = new List<Subject>();
            // The base records are created first so that their generated IDs exist before any link
            // row refers to them.
            if (items.Any())
                newSubjects.AddRange(await global::SelteRia.Business.SubjectData.AddSubjects(items, schoolId, requestorId));
            
            // then set the WP_Subject relationship
            using (var ctx = new NORLAVEXContext(NORLAVEXContext.ConnectionType.Primary))
            {
                // Items are matched to new Subjects by Code. An item with no match keeps the
                // SubjectID it already had, and if several new Subjects share a Code, the last
                // match assigned wins.
                foreach (var entry in items.Join(newSubjects, a => a.Code, b => b.Code, (a, b) => new { Import = a, Subject = b }))
                    entry.Import.SubjectID = entry.Subject.ID;
                // Keyed by the caller's own objects, so the generated IDs can be copied back after
                // the save; Add throws if items yields an equal key twice.
                var map = new Dictionary<WP_Subject, Subject_WP>();
                foreach (var item in items)
                    map.Add(item, new Subject_WP()
                    {
                        WP_FileID = item.FileID,
                        SubjectID = item.SubjectID,
                        Status = item.Status,
                        CreatedBy = requestorId,
                        CreatedOn = DateTime.UtcNow,
                        EditedBy = requestorId,
                        EditedOn = DateTime.UtcNow
                    });
                // map local copies to the new Subjects, and send to DB
                await ctx.WP_Subjects.AddRangeAsync(map.Values);
                // This first save assigns database IDs to the new link rows; the loop below
                // depends on those IDs.
                await ctx.SaveChangesAsync();
                foreach (var entry in map)
                    entry.Key.ID = (int)entry.Value.ID;
                // Logging runs after the IDs are set, and the second save persists whatever the
                // logging call staged on this same context.
                await Log.MultiLog(Log.Operation.Add, Log.DataType.WPSubject, FileType.PreferencesManager, items.FirstOrDefault()?.FileID, "ID", "Name", "Code", "Code", items, requestorId, ctx);
                await ctx.SaveChangesAsync();
            }
            return items;
        }
        
        /// <summary>
        /// Access is checked before the zero-ID test, so an ID of 0 reaches the access check first.
        /// </summary>
        public static async Task<IEnumerable<WP_Subject>> UpdateSubjects(IEnumerable<WP_Subject> items, int schoolId, int requestorId)
        {
            await DataAccessSecurity.CheckWPSubjectAccess(items.Select(a => a.ID), requestorId);
            var logs = new TypedLogChangeSetCollection<WP_Subject>();
            using (var ctx = new NORLAVEXContext(NORLAVEXContext.ConnectionType.Primary))
            {
                // throw if caller tries to update a new Subject
                if (items.Any(a => a.ID == 0))
                    throw new InvalidInputException("New records cannot be updated, they must be added");
                // load subjects
                var ids = items.Select(a => a.ID).ToArray();
                // Rows whose Subject is deleted or archived are not loaded, so their items are
                // silently skipped below. Recycled rows are loaded and become un-recycled further
                // down.
                var dbItems = await ctx.WP_Subjects
                    .Where(a => ids.Contains(a.ID) && !a.Subject.IsDeleted && !a.Subject.IsArchived)
                    .ToArrayAsync();
                foreach (var item in items)
                {
                    var dbItem = dbItems.FirstOrDefault(a => a.ID == item.ID);
                    // Items whose ID was not found or was filtered out produce no change set and
                    // no edit stamp.
                    if (dbItem == null)
                        continue;
                    // log the changeset
                    var changeSet = new TypedLogChangeSet<WP_Subject>(item.ID, item.Name, item.ID.ToString(), item);
                    // Only these eight properties go through LoggedChange; this loop writes no
                    // other field of the item to dbItem apart from the edit and recycle stamps.
                    changeSet.LoggedChange(dbItem, item, nameof(WP_Subject.AppendCap));
                    changeSet.LoggedChange(dbItem, item, nameof(WP_Subject.CapCount));
                    changeSet.LoggedChange(dbItem, item, nameof(WP_Subject.GroupCap));
                    changeSet.LoggedChange(dbItem, item, nameof(WP_Subject.CapType));
                    changeSet.LoggedChange(dbItem, item, nameof(WP_Subject.Status));
                    changeSet.LoggedChange(dbItem, item, nameof(WP_Subject.UnitValue));
                    changeSet.LoggedChange(dbItem, item, nameof(WP_Subject.SubjectValue));
                    changeSet.LoggedChange(dbItem, item, nameof(WP_Subject.NoOfSubgrids));
                    dbItem.EditedBy = requestorId;
                    dbItem.EditedOn = DateTime.UtcNow;
                    // Any update clears the recycle stamps, so editing a recycled row also
                    // restores it.
                    dbItem.RecycledBy = null;
                    dbItem.RecycledOn = null;
                    logs.Add(changeSet);
                }
                // The file ID comes from the first loaded row and is null when no rows were
                // loaded.
                await Log.LogTypedChangeSet(Log.Operation.Edit, Log.DataType.WPSubject, FileType.PreferencesManager, dbItems.FirstOrDefault()?.WP_FileID, logs, requestorId, ctx);
                await ctx.SaveChangesAsync();
            }
            // This runs after the context is disposed and covers every input item, including those
            // skipped above, with a null description sent as an empty string. It is therefore a
            // separate step from the link-row save.
            var newItems = items.Select(a => new Subject() { ID = a.SubjectID, SchoolID = a.SchoolID, Description = a.Description ?? string.Empty }).ToList();
            await global::SelteRia.Business.SubjectData.UpdateSubjectDescriptions(newItems, schoolId, requestorId);
            return items;
        }

        // RECYCLING

        public static async Task RecycleSubjects(IEnumerable<long> subjectIds, int requestorId)
        {
            // IDs that match no row are simply not found. Rows are loaded whatever their Subject's
            // state, with Subject included for the {Subject.Name} template passed to the log.
            await DataAccessSecurity.CheckWPSubjectAccess(subjectIds, requestorId);
            using (var ctx = new NORLAVEXContext(NORLAVEXContext.ConnectionType.Primary))
            {
                var items = await ctx.WP_Subjects
                    .Include(a => a.Subject)
                    .Where(a => subjectIds.Contains(a.ID))
                    .ToArrayAsync();
                foreach (var item in items)
                {
                    // From now on the read methods above no longer return these rows.
                    item.RecycledOn = DatesAndTimes.Now;
                    item.RecycledBy = requestorId;
                }
                await ctx.SaveChangesAsync();
                await Log.MultiLog(Log.Operation.Recycle, Log.DataType.WPSubject, FileType.PreferencesManager, items.FirstOrDefault()?.WP_FileID, "ID", "{Subject.Name}", "ID", "ID", items, requestorId, ctx);
            }
        }

        public static async Task RestoreSubjects(IEnumerable<long> subjectIds, int requestorId)
        {
            await DataAccessSecurity.CheckWPSubjectAccess(subjectIds, requestorId);
            using (var ctx = new NORLAVEXContext(NORLAVEXContext.ConnectionType.Primary))
            {
                var items = await ctx.WP_Subjects
                    .Include(a => a.Subject)
                    .Where(a => subjectIds.Contains(a.ID))
                    .ToArrayAsync();
                foreach (var item in items)
                {
                    // Clearing the stamps makes a row visible to the reads again only if its
                    // Subject is also neither deleted nor archived.
                    item.RecycledOn = null;
                    item.RecycledBy = null;
                }
                await ctx.SaveChangesAsync();
                await Log.MultiLog(Log.Operation.Restore, Log.DataType.WPSubject, FileType.PreferencesManager, items.FirstOrDefault()?.WP_FileID, "ID", "{Subject.Name}", "ID", "ID", items, requestorId, ctx);
            }
        }

        public static async Task DeleteSubjects(IEnumerable<long> subjectIds, int requestorId)
        {
            await DataAccessSecurity.CheckWPSubjectAccess(subjectIds, requestorId);
            using (var ctx = new NORLAVEXContext(NORLAVEXContext.ConnectionType.Primary))
            {
                var items = await ctx.WP_Subjects
                    .Include(a => a.Subject)
                    .Where(a => subjectIds.Contains(a.ID))
                    .ToArrayAsync();
                // Only the link rows are removed, which is a hard delete, unlike the recycle
                // stamps set by RecycleSubjects.
                ctx.WP_Subjects.RemoveRange(items);
                await ctx.SaveChangesAsync();
                await Log.MultiLog(Log.Operation.Delete, Log.DataType.WPSubject, FileType.PreferencesManager, items.FirstOrDefault()?.WP_FileID, "ID", "{Subject.Name}", "ID", "ID", items, requestorId, ctx);
            }
        }
        
        public static async Task<IEnumerable<WP_Subject>> ImportSubjects(IEnumerable<int> subjectIds, int fileId, int requestorId)
        {
            await DataAccessSecurity.CheckWPFileAccess(fileId, requestorId);
            // Both the target file and every requested base subject are checked before anything is
            // read.
            await DataAccessSecurity.CheckSubjectAccess(subjectIds, requestorId);
            var wpItems = new WP_Subject[] { };
            using (var ctx = new NORLAVEXContext(NORLAVEXContext.ConnectionType.Primary))
            {
                // first, select only the new subjects that are not already associated with the file
                var dupSubjects = await ctx.WP_Subjects
                    .Where(a => subjectIds.Contains(a.SubjectID) && a.WP_FileID == fileId)
                    .Select(a => a.SubjectID)
                    .ToArrayAsync();
                // Except removes IDs already linked, recycled links included, and also drops
                // repeated input IDs. Example: input {5, 7, 7} with 5 already on the file leaves
                // {7}.
                subjectIds = subjectIds.Except(dupSubjects);
                // New link rows copy the unit value, subject value and sub-grid count from each
                // base subject, with a null UnitValue stored as 0, and start with Status set to
                // true.
                var items = await ctx.Subjects
                   .Where(a => subjectIds.Contains(a.ID))
                   .ToArrayAsync();
                // add the subjects associated with the file
                await ctx.WP_Subjects.AddRangeAsync(items.Select(a => new Subject_WP()
                {
                    WP_FileID = fileId,
                    SubjectID = a.ID,
                    UnitValue = a.UnitValue.GetValueOrDefault(),
                    SubjectValue = a.SubjectValue,
                    NoOfSubgrids = a.NoOfSubgrids,
                    Status = true,
                    CreatedBy = requestorId,
                    EditedBy = requestorId,
                    CreatedOn = DatesAndTimes.Now,
                    EditedOn = DatesAndTimes.Now
                }));
                await ctx.SaveChangesAsync();
                // log the addition
                await Log.MultiLog(Log.Operation.Add, Log.DataType.WPSubject, FileType.PreferencesManager, fileId, "ID", "Name", "Code", "Code", items, requestorId, ctx);
                // then, pass back the information
                var ids = items.Select(a => (long)a.ID).ToArray();
                // The re-query returns only the newly linked subjects. Subjects that were already
                // on the file are not included, and an empty import returns the empty array
                // created above.
                wpItems = await ctx.WP_Subjects
                    .Where(a => ids.Contains(a.SubjectID) && a.WP_FileID == fileId)
                    .Select(WP_Subject.Projection)
                    .ToArrayAsync();
            }
            return wpItems;
        }

    }
}
