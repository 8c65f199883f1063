/*
 * Reads and writes student-option file records in the primary database: counting and listing a
 * school's files, loading one file with all of its child collections, and adding, updating,
 * linking, recycling, restoring and deleting files. Most public methods await a DataAccessSecurity
 * check for the requestor before touching data, and each then opens its own TDSContext, so no
 * state carries over between calls. Recycling only stamps RecycledOn, which hides a file from
 * counts, lists and name checks until RestoreSO_Files clears it or DeleteSO_Files removes it.
 * Writes are paired with log entries through Log.MultiLog or Log.LogTypedChangeSet.
 */
using Microsoft.EntityFrameworkCore.Storage;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;
using SelteRia.Logging;
using SelteRia.Model.StudentOptions;
using ZenvaFen;
using static SelteRia.Logging.Log;
using SO_File = SelteRia.Model.StudentOptions.SO_File;
using SO_View = SelteRia.Model.StudentOptions.SO_View;
using SO_Line = SelteRia.Model.StudentOptions.SO_Line;
using SO_Subject = SelteRia.Model.StudentOptions.SO_Subject;
using SO_Student = SelteRia.Model.StudentOptions.SO_Student;
using SO_Option = SelteRia.Model.StudentOptions.SO_Option;
using SO_Constraint = SelteRia.Model.StudentOptions.SO_Constraint;


namespace SelteRia.Business.StudentOptions {
    /// <summary>
    /// Static methods only and no fields, so every call is independent of the others.
    /// </summary>
    public class FileData {

        /// <summary>
        /// The access check is awaited before the context is opened, so no query runs until it
        /// completes; files whose RecycledOn is set are not counted.
        /// </summary>
        public static async Task<int> GetFileCount(int schoolId, int requestorId) {
            await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);

            using TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary);
            return await db.SO_Files
                .CountAsync(a => a.SchoolID == schoolId
                    && !a.RecycledOn.HasValue);
        }

        /// <summary>
        /// Returns the same set of files that GetFileCount counts, projected through
        /// SO_File.Projection, with no child collections loaded.
        /// </summary>
        public static async Task<IEnumerable<SO_File>> GetFileList(int schoolId, int requestorId) {
            await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);

            using TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary);
            return await db.SO_Files
                .Where(a => a.SchoolID == schoolId
                    && !a.RecycledOn.HasValue)
                .Select(SO_File.Projection)
                .ToArrayAsync();
        }

        /// <summary>
        /// Builds a full file in eight queries: seven load the child collections filtered by
        /// SO_FileID, then one loads the file itself, and the loaded arrays are assigned to its
        /// collection properties.
        /// </summary>
        public static async Task<SO_File> GetFile(int itemId, int requestorId) {
            await DataAccessSecurity.CheckSOFileAccess(itemId, requestorId);

            using TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary);
            // Links come from SO_SOLinks through SO_Link.Projection, not from the TT_SOLinks table
            // that GetSO_FilesByTT_File and Link_SOTTFile use.
            var links = await db.SO_SOLinks
                .Where(a => a.SO_FileID == itemId)
                .Select(SO_Link.Projection)
                .ToArrayAsync();
            var views = await db.SO_Views
                .Where(a => a.SO_FileID == itemId)
                .Select(SO_View.Projection)
                .ToArrayAsync();
            var lines = await db.SO_Lines
                .Where(a => a.SO_FileID == itemId)
                .Select(SO_Line.Projection)
                .ToArrayAsync();
            var subjects = await db.SO_Subjects
                .Include(a => a.Subject)
                .Where(a => a.SO_FileID == itemId)
                .Select(SO_Subject.Projection)
                .ToArrayAsync();
            // Each student is loaded with its person's addresses, email addresses and numbers,
            // plus its preferences and do-not-assign entries.
            var students = await db.SO_Students
                .Include(a => a.Student).ThenInclude(a => a.Person).ThenInclude(a => a.PersonAddresses).ThenInclude(a => a.Address)
                .Include(a => a.Student).ThenInclude(a => a.Person).ThenInclude(a => a.PersonEmailAddresses).ThenInclude(a => a.EmailAddress)
                .Include(a => a.Student).ThenInclude(a => a.Person).ThenInclude(a => a.PersonNumbers).ThenInclude(a => a.Number)
                .Include(a => a.Preferences)
                .Include(a => a.DoNotAssigns)
                .Where(a => a.SO_FileID == itemId)
                .Select(SO_Student.Projection)
                .ToArrayAsync();
            var options = await db.SO_Options
                .Include(a => a.LineJoins)
                .Include(a => a.LineRestrictions)
                .Include(a => a.Prerequisites)
                .Include(a => a.Classes)
                .Include(a => a.SubgridConstraints)
                .Where(a => a.SO_FileID == itemId)
                .Select(SO_Option.Projection)
                .ToArrayAsync();
            var constraints = await db.SO_Constraints
                .Include(a => a.Options)
                .Where(a => a.SO_FileID == itemId)
                .Select(SO_Constraint.Projection)
                .ToArrayAsync();

            // The file is projected before it is filtered on ID, and RecycledOn is not checked, so
            // a recycled file can still be loaded by its ID.
            var file = await db.SO_Files
                .Select(SO_File.Projection)
                .FirstOrDefaultAsync(a => a.ID == itemId);
            file.Links = links;
            file.Views = views;
            file.Lines = lines;
            file.Subjects = subjects;
            file.Students = students;
            file.Options = options;
            file.Constraints = constraints;

            return file;
        }

        /// <summary>
        /// Looks the file up by SOFID rather than by ID, under the SOF access check;
        /// FirstOrDefaultAsync yields null when no file has that SOFID.
        /// </summary>
        public static async Task<SO_File> GetSO_FileBySOF(int sofId, int requestorId) {
            await DataAccessSecurity.CheckSOFAccess(sofId, requestorId);

            using TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary);
            return await db.SO_Files
                .Select(SO_File.Projection)
                .FirstOrDefaultAsync(a => a.SOFID == sofId);
        }

        /// <summary>
        /// Finds every file joined to the given TT file through TT_SOLinks; RecycledOn is not
        /// checked here.
        /// </summary>
        public static async Task<IEnumerable<SO_File>> GetSO_FilesByTT_File(int ttfId, int requestorId) {
            await DataAccessSecurity.CheckTTFileAccess(ttfId, requestorId);

            using TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary);
            return await db.SO_Files
                .Include(a => a.TT_SOLinks)
                .Where(a => a.TT_SOLinks.Any(b => b.TT_FileID == ttfId))
                .Select(SO_File.Projection)
                .ToArrayAsync();
        }

        /// <summary>
        /// With an empty input it returns an empty array and skips the access check, the file-limit
        /// check and the database entirely.
        /// </summary>
        public static async Task<IEnumerable<SO_File>> AddSO_Files(IEnumerable<SO_File> items, int schoolId, int requestorId) {
            IEnumerable<SO_File> result = Array.Empty<SO_File>();

            if (items.Any()) {
                await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);
                // The school's file allowance is checked against the whole batch size, so adding 3
                // files checks for room for 3 before any row is built.
                await SystemIO.EnsureWontExceedMaxAppFiles(schoolId, requestorId, items.Count());

                using TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary);

                List<DBData.Primary.Model.SO_File> dbItems = new List<DBData.Primary.Model.SO_File>();
                foreach (var item in items) {
                    // Any item with a positive ID aborts the whole call; nothing is saved until
                    // after the loop, so rows added earlier in the loop are dropped along with the
                    // context.
                    if (item.ID > 0) {
                        throw new Exception("An existing file cannot be added, it must be updated");
                    }
                    // Names are checked against the stored, non-recycled files of the same school.
                    if (await db.SO_Files.AnyAsync(a => a.Name == item.Name && a.SchoolID == schoolId && !a.RecycledOn.HasValue)) {
                        throw new Exception("The given name is currently in use by another file, please enter a unique name.");
                    }

                    // Only SchoolID, SOFID, Key, Name and Year come from the input; both the
                    // created and edited stamps are set to the current time and the requestor.
                    DBData.Primary.Model.SO_File newItem = new DBData.Primary.Model.SO_File() {
                        SchoolID = schoolId,
                        SOFID = item.SOFID,
                        Key = item.Key,
                        Name = item.Name,
                        Year = item.Year,
                        CreatedOn = DatesAndTimes.Now,
                        CreatedBy = requestorId,
                        EditedOn = DatesAndTimes.Now,
                        EditedBy = requestorId
                    };
                    db.SO_Files.Add(newItem);
                    // dbItems keeps the tracked entities so their IDs, filled in by the save, can
                    // be read afterwards.
                    dbItems.Add(newItem);
                }
                // The log entry is written before SaveChangesAsync using the context, so it is
                // saved in the same save as the new files.
                await Log.MultiLog(Operation.Add, DataType.SOFile, default, default, nameof(DBData.Primary.Model.SO_File.ID), null, "{Name}", "ID", nameof(DBData.Primary.Model.SO_File.ID), dbItems.ToArray(), requestorId, schoolId, db);
                await db.SaveChangesAsync();
                // ids is evaluated lazily from dbItems, which by now hold the saved IDs; the
                // re-read returns the files in their projected form.
                var ids = dbItems.Select(a => a.ID);
                result = await db.SO_Files
                    .Where(a => ids.Contains(a.ID))
                    .Select(SO_File.Projection)
                    .ToArrayAsync();
            }

            return result;
        }

        /// <summary>
        /// Adds a TT_SOLink for the pair only when none exists, so repeated calls leave at most one
        /// link per pair; it runs no access check and writes no log.
        /// </summary>
        public static async Task Link_SOTTFile(int soFileId, int ttFileId) {
            using TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary, false, false);
            if (!await db.TT_SOLinks.Where(a => a.SO_FileID.Equals(soFileId) && a.TT_FileID.Equals(ttFileId)).AnyAsync()) {
                TT_SOLink sotTfLink = new TT_SOLink();
                sotTfLink.SO_FileID = soFileId;
                sotTfLink.TT_FileID = ttFileId;
                db.TT_SOLinks.Add(sotTfLink);
                await db.SaveChangesAsync();
            }
        }

        /// <summary>
        /// Accepts only existing files and returns the input items as given, not re-read from the
        /// database.
        /// </summary>
        public static async Task<IEnumerable<SO_File>> UpdateSO_Files(IEnumerable<SO_File> items, int requestorId) {
            // authorize access
            if (items.Any()) {
                // Access is checked for all of the IDs at once, before any row is loaded.
                await DataAccessSecurity.CheckSOFileAccess(items.Select(p => p.ID).ToArray(), requestorId);

                using TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary, false, false);
                // Lets commands on this context run for up to 600 seconds.
                db.Database.SetCommandTimeout(600);

                // log
                TypedLogChangeSetCollection<SO_File> logs = new TypedLogChangeSetCollection<SO_File>();

                foreach (SO_File item in items) {
                    // The stored row is loaded first because its SchoolID scopes the name check
                    // below.
                    DBData.Primary.Model.SO_File dItem = await db.SO_Files.Where(p => p.ID.Equals(item.ID)).FirstOrDefaultAsync();
                    if (item.ID == 0) {
                        throw new Exception("A new file cannot be updated, it must be inserted");
                    }
                    // The file itself is excluded from the clash test, so saving a file under its
                    // current name passes.
                    if (await db.SO_Files.Where(a => a.Name == item.Name && a.SchoolID == dItem.SchoolID && a.ID != item.ID && !a.RecycledOn.HasValue).AnyAsync()) {
                        throw new Exception("The given name is currently in use by another file, please enter a unique name.");
                    }

                    // log
                    TypedLogChangeSet<SO_File> changeSet = new TypedLogChangeSet<SO_File>(
                        item.ID,
                        item.ID.ToString(),
                        item.ID.ToString(),
                        item);
                    logs.Add(changeSet);
                    // Each LoggedChange compares the named property of the stored row with the
                    // incoming item and records it in the change set.
                    changeSet.LoggedChange(dItem, item, nameof(dItem.Name));
                    changeSet.LoggedChange(dItem, item, nameof(dItem.DefaultPeriods));
                    changeSet.LoggedChange(dItem, item, nameof(dItem.DefaultStudentUnits));
                    changeSet.LoggedChange(dItem, item, nameof(dItem.LinesProposed));
                    changeSet.LoggedChange(dItem, item, nameof(dItem.StudentSpareField1));
                    changeSet.LoggedChange(dItem, item, nameof(dItem.StudentSpareField2));
                    changeSet.LoggedChange(dItem, item, nameof(dItem.StudentSpareField3));
                    changeSet.LoggedChange(dItem, item, nameof(dItem.OptionSpareField1));
                    changeSet.LoggedChange(dItem, item, nameof(dItem.OptionSpareField2));
                    changeSet.LoggedChange(dItem, item, nameof(dItem.Subgrids));
                    changeSet.LoggedChange(dItem, item, nameof(dItem.Year));

                    // update
                    dItem.SOFID = item.SOFID;
                    dItem.EditedOn = DatesAndTimes.Now;
                    dItem.EditedBy = requestorId;
                }

                // log
                await Log.LogTypedChangeSet(Operation.Edit, DataType.SOFile, ImportExport.FileType.StudentOptions, items.FirstOrDefault()?.ID, logs, requestorId, db);

                await db.SaveChangesAsync();
            }
            return items;
        }

        /// <summary>
        /// Soft delete: stamping RecycledOn and RecycledBy makes the counts, lists and name checks
        /// in this class skip these files.
        /// </summary>
        public static async Task RecycleSO_Files(IEnumerable<int> itemIds, int requestorId) {
            await DataAccessSecurity.CheckSOFileAccess(itemIds, requestorId);

            IEnumerable<DBData.Primary.Model.SO_File> items = null;
            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary)) {
                // IDs with no matching row are ignored, because only the rows that exist are
                // returned.
                items = await db.SO_Files.Where(a => itemIds.Contains(a.ID)).ToArrayAsync();

                foreach (var item in items) {
                    item.RecycledOn = DatesAndTimes.Now;
                    item.RecycledBy = requestorId;
                }

                await db.SaveChangesAsync();
            }
            // Logged after the context is disposed, with no context passed, using the entities
            // already loaded; the reference is the first item's ID, or null if no row matched.
            await Log.MultiLog(Operation.Recycle, DataType.SOFile, ImportExport.FileType.StudentOptions, items.FirstOrDefault()?.ID, nameof(DBData.Primary.Model.SO_File.ID), "{Name}", "ID", nameof(DBData.Primary.Model.SO_File.ID), items.ToArray(), requestorId);
        }

        public static async Task RestoreSO_Files(IEnumerable<int> itemIds, int requestorId) {
            await DataAccessSecurity.CheckSOFileAccess(itemIds, requestorId);

            IEnumerable<DBData.Primary.Model.SO_File> items = null;
            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary)) {
                // insertCounts maps each SchoolID to the number of files being restored there; for
                // example, two files of school 5 and one of school 8 give {5: 2, 8: 1}.
                Dictionary<int, int> insertCounts = new Dictionary<int, int>();
                items = await db.SO_Files.Where(a => itemIds.Contains(a.ID)).ToArrayAsync();
                foreach (var item in items) {
                    insertCounts[item.SchoolID] = insertCounts.GetValueOrDefault(item.SchoolID) + 1;
                    item.RecycledOn = null;
                    item.RecycledBy = null;
                }
                // Each school's file limit is checked before saving; the cleared RecycledOn values
                // are only tracked at this point, so a check that throws leaves the stored rows
                // recycled.
                foreach (var school in insertCounts) {
                    await SystemIO.EnsureWontExceedMaxAppFiles(school.Key, requestorId, school.Value);
                }

                await db.SaveChangesAsync();
            }
            await Log.MultiLog(Operation.Restore, DataType.SOFile, ImportExport.FileType.StudentOptions, items.FirstOrDefault()?.ID, nameof(DBData.Primary.Model.SO_File.ID), "{Name}", "ID", nameof(DBData.Primary.Model.SO_File.ID), items.ToArray(), requestorId);
        }

        public static async Task DeleteSO_Files(IEnumerable<int> itemIds, int requestorId) {
            await DataAccessSecurity.CheckSOFileAccess(itemIds, requestorId);

            IEnumerable<DBData.Primary.Model.SO_File> items = null;
            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary)) {
                // SOF is included so that each file's linked SOFX row, if any, is known.
                items = await db.SO_Files.Include(a => a.SOF).Where(a => itemIds.Contains(a.ID)).ToArrayAsync();

                // Files with a linked SOFX have that SOFX removed instead of the file row, while
                // files without one are removed directly; both sequences are filtered from the
                // loaded array.
                IEnumerable<DBData.Primary.Model.SOFX> sofs = items.Where(a => a.SOF != null).Select(a => a.SOF);
                IEnumerable<DBData.Primary.Model.SO_File> files = items.Where(a => a.SOF == null);
                if (sofs.Any()) {
                    db.SOFXes.RemoveRange(sofs);
                }
                if (files.Any()) {
                    db.SO_Files.RemoveRange(files);
                }
                await db.SaveChangesAsync();
            }
            // Logged after the deletion, using the entities loaded before it, so their names and
            // IDs are still available.
            await Log.MultiLog(Operation.Delete, DataType.SOFile, ImportExport.FileType.StudentOptions, items.FirstOrDefault()?.ID, nameof(DBData.Primary.Model.SO_File.ID), "{Name}", "ID", nameof(DBData.Primary.Model.SO_File.ID), items.ToArray(), requestorId);
        }

    }
}
