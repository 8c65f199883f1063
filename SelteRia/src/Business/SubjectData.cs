/*
 * Reads, validates, writes and imports school subjects and their classes, opening a new database
 * context in each call. Subjects belong to a school through link rows, so most queries filter on
 * those links, and new subjects get a link added before insert. Most calls that change data first
 * run an access check, set the audit fields, record changes in the log, save, and then call
 * UpdateOrders to renumber the school's active subjects from 1 upward. The two imports read
 * subjects, and in one format also faculties and classes, match them by code against stored
 * subjects, and return insert, update, skip and archive counts. Class codes made during import use
 * a numeric scheme that DecodeGenScheme turns into a CodeDescriptor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SelteRia.DataManagers;
using SelteRia.FileIO.ReaderWriters;
using SelteRia.Logging;
using SelteRia.Model;
using ZenvaFen;
using ZenvaFen.Security.Errors;
using SelteRia.Model.IOMapping;
using SelteRia.Model.StudentOptions;

using static SelteRia.Business.ImportExport;
using Microsoft.EntityFrameworkCore;

using DBModel = SelteRia.DBData.Primary.Model;
using SelteRia.DBData.Primary;

namespace SelteRia.Business
{
    /// <summary>
    /// Static entry points for subject data; it holds no state, and each method works in its own
    /// context, so an entity loaded in one call is not tracked by the next.
    /// </summary>
    public class SubjectData
    {
        /// <summary>
        /// Settings decoded from a subject's long code scheme that control how a class code suffix
        /// is built. The integer fields hold method numbers (1, 2, 4 for numbers; 8, 16, 32 for
        /// letters), which GenerateSuffix tests one by one.
        /// </summary>
        public class CodeDescriptor
        {
            public bool IncludeHyphen { get; set; }
            /// <summary>
            /// Appended before the rest of the suffix only when IncludeHyphen is set;
            /// DecodeGenScheme uses character code 45 when the scheme's top digits are zero.
            /// </summary>
            public char SpacerChar { get; set; }
            /// <summary>
            /// 1 appends the subgrid number and 2 appends the subgrid as a letter, and both apply
            /// only when there is more than one subgrid; any other value adds nothing.
            /// </summary>
            public int IncludeSubgrid { get; set; }
            /// <summary>
            /// 1 selects the upper-case offset 64 in GenerateSuffix; any other value selects the
            /// lower-case offset 96.
            /// </summary>
            public int LetterCasing { get; set; }
            public int NumberPlaces { get; set; }
            public bool IncludeNumber { get; set; }
            public int NumberIncrementMethod { get; set; }
            public bool IncludeLetter { get; set; }
            public int LetterIncrementMethod { get; set; }
            /// <summary>
            /// Derived in DecodeGenScheme: 1 when the letter method is 8, or when there is no
            /// letter and the number method is 1; otherwise 2.
            /// </summary>
            public int CodeIncrementMethod { get; set; }
            /// <summary>
            /// Builds the suffix piece by piece in a fixed order: spacer, subgrid marker, number,
            /// then letter. With the import default scheme (no spacer, letter method 8, upper
            /// case), index 3 gives "C", so a class of subject "MAT" becomes "MATC". With number
            /// method 1 and NumberPlaces 2, index 7 gives "07".
            /// </summary>
            public string GenerateSuffix(int index, int subgridIndex, int subgrid, int totalSubgrids)
            {
                string code = "";
                if (IncludeHyphen) code += SpacerChar;
                if (totalSubgrids > 1)
                {
                    // A subgrid of 0 or less adds nothing here, while the letter form on the next
                    // line falls back to "A".
                    if (IncludeSubgrid == 1) code += subgrid > 0 ? $"{subgrid}" : "";
                    // Maps subgrid 1 to 'A', 2 to 'B' and so on by adding 64 to the number.
                    if (IncludeSubgrid == 2) code += (char)(subgrid > 0 ? (subgrid + 64) : 65);
                }
                if (IncludeNumber)
                {
                    // PadLeft only pads and never cuts, so index 123 with NumberPlaces 2 stays
                    // "123".
                    if (NumberIncrementMethod == 1) code += $"{index}".PadLeft(NumberPlaces, '0');
                    // Method 2 always appends the literal digit 0, whatever the index.
                    if (NumberIncrementMethod == 2) code += $"{0}";
                    // Numbers by position within the subgrid instead of by overall class index.
                    if (NumberIncrementMethod == 4) code += $"{subgridIndex}".PadLeft(NumberPlaces, '0');
                }
                if (IncludeLetter)
                {
                    // Index 1 gives 'A' (or 'a' when LetterCasing is not 1), 2 gives 'B'; an index
                    // above 26 runs past the letters into the punctuation characters that follow.
                    if (LetterIncrementMethod == 8) code += (char)(index + (LetterCasing == 1 ? 64 : 96));
                    // Method 16 always appends the first letter, in the chosen case.
                    if (LetterIncrementMethod == 16) code += LetterCasing == 1 ? "A" : "a";
                    // Same letter mapping as method 8, but counted within the subgrid.
                    if (LetterIncrementMethod == 32) code += (char)(subgridIndex + (LetterCasing == 1 ? 64 : 96));
                }
                return code;
            }
        }

        /// <summary>
        /// Counts the school's subject link rows, whatever the deleted or archived flags of the
        /// linked subjects are.
        /// </summary>
        public static async System.Threading.Tasks.Task<int> CountSubject(int schoolId, int requestorId)
        {
            using (DBData.Primary.TDSContext ctx = new DBData.Primary.TDSContext())
            {
                // Runs as a single COUNT query on the link table without loading any entities.
                return await ctx.SchoolSubjects.CountAsync(a => a.SchoolID == schoolId);
            }
        }

        /// <summary>
        /// Returns the school's subjects that are neither deleted nor archived, with their classes
        /// loaded, by going through the link rows and projecting to the subject.
        /// </summary>
        public static async System.Threading.Tasks.Task<IEnumerable<DBData.Primary.Model.Subject>> GetSubjectList(int schoolId, int requestorId)
        {
            using (TDSContext ctx = new TDSContext())
            {
                return await ctx.SchoolSubjects
                    .Include(a => a.Subject)
                        .ThenInclude(a => a.Classes)
                    .Where(a => a.SchoolID == schoolId && !a.Subject.IsDeleted && !a.Subject.IsArchived)
                    .Select(a => a.Subject)
                    .ToArrayAsync();
            }
        }

        /// <summary>
        /// Same query as GetSubjectList but keeps only archived subjects, so the two lists never
        /// overlap for one school.
        /// </summary>
        public static async System.Threading.Tasks.Task<IEnumerable<DBData.Primary.Model.Subject>> GetSubjectArchives(int schoolId, int requestorId)
        {
            using (TDSContext ctx = new TDSContext())
            {
                return await ctx.SchoolSubjects
                    .Include(a => a.Subject)
                        .ThenInclude(a => a.Classes)
                    .Where(a => a.SchoolID == schoolId && !a.Subject.IsDeleted && a.Subject.IsArchived)
                    .Select(a => a.Subject)
                    .ToArrayAsync();
            }
        }

        /// <summary>
        /// True when another non-archived subject linked to the school already uses the code.
        /// Passing the subject's own ID excludes it, so an unchanged code on edit is not reported;
        /// passing 0 checks a new subject against all of them.
        /// </summary>
        public static async System.Threading.Tasks.Task<bool> CodeInUse(string code, int id, int schoolId)
        {
            using (TDSContext ctx = new TDSContext())
            {
                // Deleted flags are not filtered here, unlike the duplicate checks in AddSubjects
                // and UpdateSubjects.
                return await ctx.Subjects
                    .Include(a => a.SchoolSubjects)
                    .AnyAsync(a => a.SchoolSubjects.Any(b => b.SchoolID == schoolId) && a.Code == code && a.ID != id && !a.IsArchived);
            }
        }

        /// <summary>
        /// Runs the access check before opening the context, so a refused caller never reaches the
        /// query; returns null when no link row exists for the ID.
        /// </summary>
        public static async Task<DBData.Primary.Model.Subject> GetSubject(int subjectId, int requestorId)
        {
            await DataAccessSecurity.CheckSubjectAccess(subjectId, requestorId);
            using (TDSContext ctx = new TDSContext())
            {
                // Goes through the link table, so a subject without any school link is not found;
                // the first link found supplies the result.
                return await ctx.SchoolSubjects
                    .Include(a => a.Subject)
                    .Where(a => a.SubjectID == subjectId)
                    .Select(a => a.Subject).FirstOrDefaultAsync();
            }
        }

        /// <summary>
        /// Checks access to the school, validates the batch, stamps audit fields, links each
        /// subject to the school and inserts them in one save. It then logs the additions and
        /// renumbers orders, and returns the same instances with their OrderNo updated.
        /// </summary>
        public static async System.Threading.Tasks.Task<IEnumerable<DBData.Primary.Model.Subject>> AddSubjects(IEnumerable<DBData.Primary.Model.Subject> items, int schoolId, int requestorId)
        {
            await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);
            using (DBData.Primary.TDSContext ctx = new DBData.Primary.TDSContext())
            {
                // Check existing for errors
                if (items.Any(a => a.ID > 0)) throw new InvalidInputException($"Existing records cannot be added, they must be updated");
                // Each validation throws on the first failing rule, so nothing is saved and no
                // later check runs.
                if (items.Any(a => a.Code.Length < 1)) throw new InvalidInputException($"Each subject must have a name with at least 1 character");
                if (items.Any(a => a.Name.Length < 3)) throw new InvalidInputException($"Each subject must have a name with at least 3 characters");
                // Scan supplied items for any duplicates
                var codes = items.Select(a => a.Code).ToArray();
                // Catches codes repeated within the batch itself; the database query that follows
                // only sees stored subjects.
                if (codes.GroupBy(a => a).Any(a => a.Count() > 1)) throw new InvalidInputException($"Each subject must have a unique code");
                // Scan database for colliding items
                if (await ctx.SchoolSubjects
                    .Include(a => a.Subject)
                    .AnyAsync(a => a.SchoolID == schoolId && !a.Subject.IsDeleted && !a.Subject.IsArchived && codes.Contains(a.Subject.Code)))
                    throw new InvalidInputException($"Each subject must have a unique code");
                // Prepare hosting school information
                foreach (var item in items)
                {
                    // The caller's values are overwritten, so the school and creator always come
                    // from the arguments.
                    item.SchoolID = schoolId;
                    item.CreatedBy = requestorId;
                    item.CreatedOn = DateTime.UtcNow;
                    item.EditedBy = requestorId;
                    item.EditedOn = DateTime.UtcNow;
                    item.RecycledBy = null;
                    item.RecycledOn = null;
                    // The school link is added to the subject's own collection so the insert
                    // creates subject and link together.
                    if (item.SchoolSubjects == null) item.SchoolSubjects = new HashSet<DBData.Primary.Model.SchoolSubject>();
                    item.SchoolSubjects.Add(new DBData.Primary.Model.SchoolSubject() { SchoolID = schoolId });
                }
                // Insert
                await ctx.Subjects.AddRangeAsync(items);
                // Saving before logging and renumbering means the later steps read rows that
                // already exist.
                await ctx.SaveChangesAsync();
            }
            // Logs after the save, using the listed property names to describe each inserted
            // subject.
            await Log.MultiLog(Log.Operation.Add, Log.DataType.Subject, "ID", "Name", "Code", "Code", items, requestorId);
            // Passing the items lets UpdateOrders write the final order numbers back into the
            // objects returned to the caller.
            await SubjectData.UpdateOrders(schoolId, requestorId, items);
            return items;
        }

        /// <summary>
        /// Applies edits to existing subjects of the school, syncs their classes when a class list
        /// is supplied, logs every field change and saves them together with the log in one save,
        /// then renumbers orders. Supplied items whose ID is not found for the school are skipped.
        /// </summary>
        public static async System.Threading.Tasks.Task<IEnumerable<DBData.Primary.Model.Subject>> UpdateSubjects(IEnumerable<DBData.Primary.Model.Subject> items, int schoolId, int requestorId)
        {
            await DataAccessSecurity.CheckSubjectAccess(items.Select(a => a.ID), requestorId);
            var logs = new TypedLogChangeSetCollection<DBData.Primary.Model.Subject>();
            var errors = new List<string>();
            using (DBData.Primary.TDSContext ctx = new DBData.Primary.TDSContext())
            {
                // Check existing for errors
                if (items.Any(a => a.ID == 0)) throw new InvalidInputException($"New records cannot be updated, they must be added");
                // Validation matches AddSubjects except the ID rule is reversed: any item with ID
                // 0 rejects the whole batch.
                if (items.Any(a => a.Code.Length < 1)) throw new InvalidInputException($"Each subject must have a code with at least 1 character");
                if (items.Any(a => a.Name.Length < 3)) throw new InvalidInputException($"Each subject must have a name with at least 3 characters");
                // Scan supplied items for any duplicates
                var codes = items.Select(a => a.Code).ToArray();
                if (codes.GroupBy(a => a).Any(a => a.Count() > 1)) throw new InvalidInputException($"Each subject must have a unique code");
                // Scan database for colliding items
                var collisions = await ctx.SchoolSubjects
                    .Include(a => a.Subject)
                    .Where(a => a.SchoolID == schoolId && !a.Subject.IsDeleted && !a.Subject.IsArchived && codes.Contains(a.Subject.Code))
                    .Select(a => a.Subject).ToArrayAsync();
                // A clash exists only when a stored active subject holds the code under a
                // different ID. Example: saving ID 5 as "ENG" while ID 9 already is "ENG" throws;
                // saving ID 5 with its own unchanged "ENG" does not. Swapping codes between two
                // subjects in one batch also throws, because each stored code still belongs to the
                // other ID.
                if (collisions.Any(a => items.Any(b => b.Code == a.Code && b.ID != a.ID))) throw new InvalidInputException($"Each subject must have a unique code");
                var ids = items.Select(a => a.ID).ToArray();
                // Archived subjects are loaded too, so an archived subject can be edited; it is
                // unarchived further down.
                var dbItems = await ctx.SchoolSubjects
                    .Include(a => a.Subject)
                        .ThenInclude(a => a.Classes)
                    .Where(a => a.SchoolID == schoolId && !a.Subject.IsDeleted && ids.Contains(a.SubjectID))
                    .Select(a => a.Subject).ToArrayAsync();
                // Begin updating one item at a time
                foreach (var item in items)
                {
                    var dbItem = dbItems.FirstOrDefault(a => a.ID == item.ID);
                    // A subject that is missing, deleted or not linked to this school is skipped
                    // without error.
                    if (dbItem == null) continue;
                    // Add the updated item to the log
                    var changeSet = new TypedLogChangeSet<DBData.Primary.Model.Subject>(
                        item.ID,
                        item.Name,
                        item.ID.ToString(),
                        item);
                    // Copy all supplied values information into db item
                    changeSet.LoggedChange(dbItem, item, nameof(DBData.Primary.Model.Subject.FacultyID));
                    changeSet.LoggedChange(dbItem, item, nameof(DBData.Primary.Model.Subject.Code));
                    changeSet.LoggedChange(dbItem, item, nameof(DBData.Primary.Model.Subject.BOSCode));
                    changeSet.LoggedChange(dbItem, item, nameof(DBData.Primary.Model.Subject.Name));
                    changeSet.LoggedChange(dbItem, item, nameof(DBData.Primary.Model.Subject.Description));
                    changeSet.LoggedChange(dbItem, item, nameof(DBData.Primary.Model.Subject.NoOfSubgrids));
                    changeSet.LoggedChange(dbItem, item, nameof(DBData.Primary.Model.Subject.UnitValue));
                    changeSet.LoggedChange(dbItem, item, nameof(DBData.Primary.Model.Subject.Load));
                    changeSet.LoggedChange(dbItem, item, nameof(DBData.Primary.Model.Subject.SubjectValue));
                    changeSet.LoggedChange(dbItem, item, nameof(DBData.Primary.Model.Subject.MaxClassSize));
                    changeSet.LoggedChange(dbItem, item, nameof(DBData.Primary.Model.Subject.Gender));
                    changeSet.LoggedChange(dbItem, item, nameof(DBData.Primary.Model.Subject.AllowGenderBreaches));
                    changeSet.LoggedChange(dbItem, item, nameof(DBData.Primary.Model.Subject.AllowPrerequisiteBreaches));
                    changeSet.LoggedChange(dbItem, item, nameof(DBData.Primary.Model.Subject.YearLevel));
                    changeSet.LoggedChange(dbItem, item, nameof(DBData.Primary.Model.Subject.CodeGenScheme));
                    changeSet.LoggedChange(dbItem, item, nameof(DBData.Primary.Model.Subject.SpareField1));
                    changeSet.LoggedChange(dbItem, item, nameof(DBData.Primary.Model.Subject.SpareField2));
                    changeSet.LoggedChange(dbItem, item, nameof(DBData.Primary.Model.Subject.Key));
                    changeSet.LoggedChange(dbItem, item, nameof(DBData.Primary.Model.Subject.OrderNo));
                    // Update subject classes
                    if (item.Classes != null)
                    {
                        // Update or add classes
                        foreach (var classItem in item.Classes)
                        {
                            // Only classes with a positive ID can match a stored class; any other
                            // supplied class, including an ID not found here, is added as new.
                            var existing = dbItem.Classes.FirstOrDefault(a => classItem.ID > 0 && a.ID == classItem.ID);
                            if (existing != null)
                            {
                                existing.Code = classItem.Code;
                                existing.Name = classItem.Name;
                                existing.Subgrid = classItem.Subgrid;
                                existing.InstanceNo = classItem.InstanceNo;
                                existing.Generated = classItem.Generated;
                                existing.GeneratedSubgrid = classItem.GeneratedSubgrid;
                                existing.EditedBy = requestorId;
                                existing.EditedOn = DateTime.UtcNow;
                            }
                            else
                            {
                                classItem.CreatedBy = requestorId;
                                classItem.CreatedOn = DateTime.UtcNow;
                                classItem.EditedBy = requestorId;
                                classItem.EditedOn = DateTime.UtcNow;
                                // New classes join the subject's collection, so they are inserted
                                // with the subject on save.
                                dbItem.Classes.Add(classItem);
                            }
                        }
                        // Remove unwanted classes
                        var removedClasses = new List<DBData.Primary.Model.Class>();
                        // Removals are gathered first because removing from a collection while it
                        // is being enumerated throws.
                        foreach (var classItem in dbItem.Classes)
                        {
                            // The supplied list is treated as complete: a stored class whose ID is
                            // absent from it is deleted. Newly added classes with ID 0 survive
                            // this pass because the supplied list holds them with the same ID.
                            var existing = item.Classes.FirstOrDefault(a => a.ID == classItem.ID);
                            if (existing == null) removedClasses.Add(classItem);
                        }
                        foreach (var classItem in removedClasses)
                        {
                            // Removed from both the context and the navigation collection, so the
                            // row is deleted and the in-memory subject stays consistent.
                            ctx.Classes.Remove(classItem);
                            dbItem.Classes.Remove(classItem);
                        }
                    }
                    // Update generic fields
                    dbItem.EditedBy = requestorId;
                    dbItem.EditedOn = DateTime.UtcNow;
                    dbItem.RecycledBy = null;
                    dbItem.RecycledOn = null;
                    // Any successful edit clears the archived and recycled state, bringing an
                    // archived subject back into the active list.
                    dbItem.IsArchived = false;
                    // Add the updated item to the log
                    logs.Add(changeSet);
                }
                // Check for errors
                if (errors.Any()) throw new Exception(String.Join('\n', errors));
                // Save logs
                await Log.LogTypedChangeSet(Log.Operation.Edit, Log.DataType.Subject, logs, requestorId, ctx);
                // Save all database changes
                await ctx.SaveChangesAsync();
            }
            // Renumbering sees the edited OrderNo values, and writes the final numbers back into
            // the supplied items.
            await UpdateOrders(schoolId, requestorId, items);
            return items;
        }

        /// <summary>
        /// Copies only the Description of each supplied subject, without the code and name
        /// validation of UpdateSubjects, then logs, saves and renumbers in the same order as that
        /// method.
        /// </summary>
        public static async System.Threading.Tasks.Task<IEnumerable<DBData.Primary.Model.Subject>> UpdateSubjectDescriptions(IEnumerable<DBData.Primary.Model.Subject> items, int schoolId, int requestorId)
        {
            await DataAccessSecurity.CheckSubjectAccess(items.Select(a => a.ID), requestorId);
            var logs = new TypedLogChangeSetCollection<DBData.Primary.Model.Subject>();
            var errors = new List<string>();
            using (DBData.Primary.TDSContext ctx = new DBData.Primary.TDSContext())
            {
                // Check existing for errors
                if (items.Any(a => a.ID == 0)) throw new InvalidInputException($"New records cannot be updated, they must be added");
                var ids = items.Select(a => a.ID).ToArray();
                var dbItems = await ctx.SchoolSubjects
                    .Include(a => a.Subject)
                        .ThenInclude(a => a.Classes)
                    .Where(a => a.SchoolID == schoolId && !a.Subject.IsDeleted && ids.Contains(a.SubjectID))
                    .Select(a => a.Subject).ToArrayAsync();
                // Begin updating one item at a time
                foreach (var item in items)
                {
                    var dbItem = dbItems.FirstOrDefault(a => a.ID == item.ID);
                    // Subjects not found for this school, or deleted ones, are skipped without
                    // error.
                    if (dbItem == null) continue;
                    // Add the updated item to the log
                    var changeSet = new TypedLogChangeSet<DBData.Primary.Model.Subject>(
                        item.ID,
                        item.Name,
                        item.ID.ToString(),
                        item);
                    // Copy all supplied values information into db item
                    changeSet.LoggedChange(dbItem, item, nameof(DBData.Primary.Model.Subject.Description));
                    // Update generic fields
                    dbItem.EditedBy = requestorId;
                    dbItem.EditedOn = DateTime.UtcNow;
                    // Add the updated item to the log
                    logs.Add(changeSet);
                }
                // Check for errors
                if (errors.Any()) throw new Exception(String.Join('\n', errors));
                // Save logs
                await Log.LogTypedChangeSet(Log.Operation.Edit, Log.DataType.Subject, logs, requestorId, ctx);
                // Save all database changes
                await ctx.SaveChangesAsync();
            }
            await UpdateOrders(schoolId, requestorId, items);
            return items;
        }


        /// <summary>
        /// Writes the dirty entries of a different subject model onto stored subjects, logging each
        /// change together with the source file type and ID. An empty input returns at once without
        /// an access check or a database context.
        /// </summary>
        public static async System.Threading.Tasks.Task<IEnumerable<TDS_Subject>> UpdateTDSSubjects(IEnumerable<SelteRia.Model.TDS_Subject> subjects, FileType? fileType, int? fileId, int requestorId)
        {
            if (subjects.Any())
            {
                await DataAccessSecurity.CheckSubjectAccess(subjects.Select(p => p.ID).ToArray(), requestorId);
                using (var db = new DBData.Primary.TDSContext(DBData.Primary.TDSContext.ConnectionType.Primary, false, false))
                {
                    var logs = new TypedLogChangeSetCollection<SelteRia.Model.TDS_Subject>();
                    foreach (var subject in subjects)
                    {
                        // Entries that are not flagged as changed are passed over and do not
                        // appear in the log.
                        if (subject.IsDirty)
                        {
                            var changeSet = new TypedLogChangeSet<SelteRia.Model.TDS_Subject>(
                                subject.ID,
                                subject.Name,
                                subject.Code,
                                subject);
                            // The change set is built before this check, but the throw aborts the
                            // whole call before anything is saved.
                            if (subject.ID == 0)
                            {
                                throw new Exception("A new subject cannot be updated, it must be inserted");
                            }

                            // Looked up by ID alone, one query per dirty subject, without a school
                            // filter.
                            var currSubject = await db.Subjects.Where(p => p.ID.Equals(subject.ID)).FirstOrDefaultAsync();
                            if (subject.ID > 0 && currSubject == null)
                            {
                                currSubject = new DBData.Primary.Model.Subject();
                            }
                            // An empty key is replaced on the supplied object itself, so the
                            // caller sees the new key and it is copied on below.
                            if (subject.SubjectKey == Guid.Empty)
                            {
                                subject.SubjectKey = Guid.NewGuid();
                            }
                            changeSet.LoggedChange(currSubject, subject, nameof(subject.SchoolID));
                            changeSet.LoggedChange(currSubject, subject, nameof(subject.Code));
                            changeSet.LoggedChange(currSubject, subject, nameof(subject.BOSCode));
                            changeSet.LoggedChange(currSubject, subject, nameof(subject.Name));
                            changeSet.LoggedChange(currSubject, subject, nameof(subject.Description));
                            changeSet.LoggedChange(currSubject, subject, nameof(subject.NoOfSubgrids));
                            changeSet.LoggedChange(currSubject, subject, nameof(subject.UnitValue));
                            changeSet.LoggedChange(currSubject, subject, nameof(subject.SubjectValue));
                            changeSet.LoggedChange(currSubject, subject, nameof(subject.Load));
                            changeSet.LoggedChange(currSubject, subject, nameof(subject.Gender));
                            changeSet.LoggedChange(currSubject, subject, nameof(subject.OrderNo));
                            changeSet.LoggedChange(currSubject, subject, nameof(subject.AllowGenderBreaches));
                            changeSet.LoggedChange(currSubject, subject, nameof(subject.AllowPrerequisiteBreaches));
                            changeSet.LoggedChange(currSubject, subject, nameof(subject.MaxClassSize));
                            changeSet.LoggedChange(currSubject, subject, nameof(subject.YearLevel));
                            // The two models name the key differently, so the stored subject's Key
                            // is paired with the supplied SubjectKey.
                            changeSet.LoggedChange(currSubject, subject, nameof(currSubject.Key), nameof(subject.SubjectKey));
                            currSubject.EditedBy = requestorId;
                            currSubject.EditedOn = DatesAndTimes.Now;
                            // A null description is stored as an empty string after the copy, so a
                            // null coming from the input never reaches the save.
                            currSubject.Description = currSubject.Description ?? "";
                            logs.Add(changeSet);
                        }
                    }
                    // The log entries are added to the same context, so they are saved in the same
                    // call as the subject changes.
                    await Log.LogTypedChangeSet(Log.Operation.Edit, Log.DataType.Subject, fileType, fileId, logs, requestorId, db);
                    await db.SaveChangesAsync();
                }
            }
            return subjects;
        }

        /// <summary>
        /// Renumbers the school's non-archived subjects to 1..n in their current OrderNo order,
        /// closing gaps left by adds, deletes and archives. Example: orders 1, 3, 7 become 1, 2, 3;
        /// the first is already correct and is neither changed nor logged. When items is given,
        /// matching objects get their new numbers too.
        /// </summary>
        public static async System.Threading.Tasks.Task UpdateOrders(int schoolId, int requestorId, IEnumerable<DBData.Primary.Model.Subject> items = null)
        {
            await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);
            var logs = new TypedLogChangeSetCollection<DBData.Primary.Model.Subject>();
            using (DBData.Primary.TDSContext ctx = new DBData.Primary.TDSContext())
            {
                var dbItems = await ctx.SchoolSubjects
                    .Include(a => a.Subject)
                    .Where(a => a.SchoolID == schoolId && !a.Subject.IsArchived)
                    .Select(a => a.Subject)
                    .OrderBy(a => a.OrderNo)
                    .ToArrayAsync();
                // Begin updating one item at a time
                int index = 0;
                foreach (var dbItem in dbItems)
                {
                    index += 1;
                    // Rows already holding their position are skipped, so a list that is already
                    // 1..n produces no log entries and no updates.
                    if (dbItem.OrderNo == index) continue;
                    // Add the updated item to the log
                    var changeSet = new TypedLogChangeSet<DBData.Primary.Model.Subject>(
                        dbItem.ID,
                        dbItem.Name,
                        dbItem.Code,
                        dbItem);
                    // Copy all supplied values information into db item
                    changeSet.LoggedChange(dbItem, nameof(DBData.Primary.Model.Subject.OrderNo), index);
                    // Update generic fields
                    dbItem.EditedBy = requestorId;
                    dbItem.EditedOn = DateTime.UtcNow;
                    // Add the updated item to the log
                    logs.Add(changeSet);
                    // Update supplied database item
                    var item = items?.FirstOrDefault(a => a.ID == dbItem.ID);
                    if (item != null) item.OrderNo = index;
                }
                // Save logs
                await Log.LogTypedChangeSet(Log.Operation.Edit, Log.DataType.Subject, logs, requestorId, ctx);
                // Save all database changes
                await ctx.SaveChangesAsync();
            }
        }

        /// <summary>
        /// Deletes the listed subjects that are linked to this school, along with their link rows,
        /// in one save, then logs the deleted subjects and renumbers the remaining ones. IDs not
        /// linked to the school are ignored.
        /// </summary>
        public static async System.Threading.Tasks.Task DeleteSubjects(IEnumerable<int> itemIds, int schoolId, int requestorId)
        {
            await DataAccessSecurity.CheckSubjectAccess(itemIds, requestorId);
            var errors = new List<string>();
            IEnumerable<DBData.Primary.Model.Subject> dbItems;
            using (DBData.Primary.TDSContext ctx = new DBData.Primary.TDSContext())
            {
                dbItems = await ctx.Subjects
                    .Include(a => a.SchoolSubjects)
                    .Where(a => a.SchoolSubjects.Any(b => b.SchoolID == schoolId) && itemIds.Contains(a.ID))
                    .ToArrayAsync();
                foreach (var subject in dbItems)
                {
                    // The link rows are removed explicitly before the subject; a subject whose
                    // link collection is null is treated as having none.
                    foreach (var schoolLink in subject.SchoolSubjects ?? new List<DBData.Primary.Model.SchoolSubject>()) ctx.SchoolSubjects.Remove(schoolLink);
                    ctx.Subjects.Remove(subject);
                }
                // Check for errors and proceed with delete if no errors exist
                if (errors.Any()) throw new Exception(String.Join('\n', errors));
                await ctx.SaveChangesAsync();
            }
            // Logged from the entities loaded before the delete, so their IDs, names and codes are
            // still available after the rows are gone.
            await Log.MultiLog(Log.Operation.Delete, Log.DataType.Subject, "ID", "Name", "Code", "Code", dbItems, requestorId);
            // Called without items because the deleted subjects have nothing to renumber.
            await SubjectData.UpdateOrders(schoolId, requestorId);
        }

        /// <summary>
        /// Sets the archived flag and edit stamps on the listed subjects of this school and saves.
        /// The renumbering that follows leaves them out, since it only reads non-archived subjects,
        /// so the remaining ones close the gap.
        /// </summary>
        public static async System.Threading.Tasks.Task ArchiveSubjects(IEnumerable<int> itemIds, int schoolId, int requestorId)
        {
            await DataAccessSecurity.CheckSubjectAccess(itemIds, requestorId);
            IEnumerable<DBData.Primary.Model.Subject> dbItems;
            using (DBData.Primary.TDSContext ctx = new DBData.Primary.TDSContext())
            {
                dbItems = await ctx.Subjects
                    .Include(a => a.SchoolSubjects)
                    .Where(a => a.SchoolSubjects.Any(b => b.SchoolID == schoolId) && itemIds.Contains(a.ID))
                    .ToArrayAsync();
                foreach (var subject in dbItems)
                {
                    subject.EditedBy = requestorId;
                    subject.EditedOn = DateTime.UtcNow;
                    subject.IsArchived = true;
                }
                await ctx.SaveChangesAsync();
            }
            await Log.MultiLog(Log.Operation.Archive, Log.DataType.Subject, "ID", "Name", "Code", "Code", dbItems, requestorId);
            await SubjectData.UpdateOrders(schoolId, requestorId);
        }


        /// <summary>
        /// Upserts subjects from a stored SOF file by matching codes against the school's
        /// non-deleted subjects. Records with no code are counted as skipped; unmatched codes are
        /// inserted with defaults and file-position order numbers, and matched ones are updated
        /// with change logging. It saves, logs and renumbers, then returns the counts.
        /// </summary>
        public static async Task<NORLAVEX_ImportLog> ImportFromSOF(int schoolId, int sofId, int requestorId, Guid authenticationSession, Microsoft.Extensions.Logging.ILogger logger)
        {
            string typeName = "Subjects";
            // Load file 
            var tdfData = FileManager.GetSOF(sofId, requestorId, logger, authenticationSession);
            var readerWriter = await tdfData.GetReaderWriter();
            var importSubjects = readerWriter.ReadSubjects();
            // Prepare result set
            var result = new NORLAVEX_ImportLog();
            var addItems = new List<DBData.Primary.Model.Subject>();
            var updItems = new List<DBData.Primary.Model.Subject>();
            var logs = new TypedLogChangeSetCollection<DBData.Primary.Model.Subject>();
            // Begin importing
            using (DBData.Primary.TDSContext ctx = new DBData.Primary.TDSContext())
            {
                // Preload data
                var items = await ctx.Subjects
                    .Include(a => a.SchoolSubjects)
                    .Where(a => a.SchoolSubjects.Any(b => b.SchoolID == schoolId) && !a.IsDeleted)
                    .ToArrayAsync();
                // The class list loaded here is not read again later in this method.
                var subjectIds = items.Select(a => a.ID).ToArray();
                var classes = await ctx.Classes
                    .Where(a => subjectIds.Contains(a.SubjectID))
                    .ToArrayAsync();
                // Skip items with bad codes
                var skippedItems = importSubjects.Where(a => String.IsNullOrEmpty(a.Code));
                if (skippedItems.Any())
                {
                    result.SkippedItems.Add(new NORLAVEX_SkippedRecordCount()
                    {
                        Name = typeName,
                        Count = skippedItems.Count(),
                        Reason = "Empty Codes"
                    });
                    importSubjects = importSubjects.Except(skippedItems).ToArray();
                }
                // Import each record
                int index = 1;
                foreach (var item in importSubjects)
                {
                    // Matched only against subjects loaded before the loop, not against subjects
                    // created earlier in this loop.
                    var match = items.FirstOrDefault(a => a.Code == item.Code);
                    if (match == null)
                    {
                        // Create item
                        var newItem = new DBData.Primary.Model.Subject()
                        {
                            SchoolID = schoolId,
                            Code = item.Code,
                            BOSCode = item.BOSCode,
                            Name = item.Name,
                            Description = item.Description,
                            NoOfSubgrids = item.NoOfSubgrids > 0 ? item.NoOfSubgrids : 1,
                            UnitValue = item.UnitValue,
                            Load = item.Load,
                            SubjectValue = item.SubjectValue,
                            MaxClassSize = item.MaxClassSize,
                            Gender = String.IsNullOrEmpty(item.Gender) ? "B" : item.Gender,
                            YearLevel = item.YearLevel ?? "",
                            AllowGenderBreaches = item.AllowGenderBreaches,
                            AllowPrerequisiteBreaches = item.AllowPrerequisiteBreaches,
                            OrderNo = index,
                            CodeGenScheme = 1010008L,
                            CreatedOn = DateTime.UtcNow,
                            CreatedBy = requestorId,
                            EditedOn = DateTime.UtcNow,
                            EditedBy = requestorId,
                            IsDeleted = false,
                            IsArchived = false,
                            SchoolSubjects = new List<DBData.Primary.Model.SchoolSubject>(1) { new DBData.Primary.Model.SchoolSubject() { SchoolID = schoolId } },
                        };
                        ctx.Subjects.Add(newItem);
                        addItems.Add(newItem);
                    }
                    else
                    {
                        // Update item
                        var changeSet = new TypedLogChangeSet<DBData.Primary.Model.Subject>(
                            match.ID,
                            match.Name,
                            match.Code,
                            match);
                        // Copy all supplied values information into db item
                        changeSet.LoggedChange(match, item, nameof(DBData.Primary.Model.Subject.Code));
                        changeSet.LoggedChange(match, nameof(DBData.Primary.Model.Subject.BOSCode), item.BOSCode ?? match.BOSCode);
                        changeSet.LoggedChange(match, nameof(DBData.Primary.Model.Subject.Name), item.Name ?? match.Name);
                        changeSet.LoggedChange(match, nameof(DBData.Primary.Model.Subject.Description), item.Description ?? match.Description);
                        changeSet.LoggedChange(match, nameof(DBData.Primary.Model.Subject.NoOfSubgrids), item.NoOfSubgrids ?? match.NoOfSubgrids);
                        changeSet.LoggedChange(match, nameof(DBData.Primary.Model.Subject.UnitValue), item.UnitValue ?? match.UnitValue);
                        // Load, MaxClassSize and the two breach flags are taken from the file even
                        // when they differ from the stored values, with no fallback.
                        changeSet.LoggedChange(match, nameof(DBData.Primary.Model.Subject.Load), item.Load);
                        changeSet.LoggedChange(match, nameof(DBData.Primary.Model.Subject.SubjectValue), item.SubjectValue ?? match.SubjectValue);
                        changeSet.LoggedChange(match, nameof(DBData.Primary.Model.Subject.MaxClassSize), item.MaxClassSize);
                        changeSet.LoggedChange(match, nameof(DBData.Primary.Model.Subject.Gender), UtilityMethods.GenderToShort(item.Gender ?? match.Gender));
                        changeSet.LoggedChange(match, nameof(DBData.Primary.Model.Subject.YearLevel), item.YearLevel ?? match.YearLevel);
                        changeSet.LoggedChange(match, nameof(DBData.Primary.Model.Subject.AllowGenderBreaches), item.AllowGenderBreaches);
                        changeSet.LoggedChange(match, nameof(DBData.Primary.Model.Subject.AllowPrerequisiteBreaches), item.AllowPrerequisiteBreaches);
                        // The order number is copied from the file record; UpdateOrders later
                        // renumbers all subjects anyway.
                        changeSet.LoggedChange(match, item, nameof(DBData.Primary.Model.Subject.OrderNo));
                        // Importing a matched subject brings it back from the archive.
                        match.IsArchived = false;
                        match.EditedOn = DateTime.UtcNow;
                        match.EditedBy = requestorId;
                        updItems.Add(match);
                        logs.Add(changeSet);
                    }
                    index += 1;
                }
                // Save current database changes to database
                await ctx.SaveChangesAsync();

                // Insert new items
                if (addItems.Any())
                {
                    // The log entries go into the same context and need their own save.
                    await Log.MultiLog(Log.Operation.Add, Log.DataType.Subject, null, null, "ID", "Name", "Code", "Code", addItems, requestorId, ctx);
                    await ctx.SaveChangesAsync();
                }
                // Update old items
                if (updItems.Any())
                {
                    await Log.LogTypedChangeSet(Log.Operation.Edit, Log.DataType.Subject, logs, requestorId, ctx);
                    await ctx.SaveChangesAsync();
                }
                // Prepare result set
                result.UpsertCounts.Add(new NORLAVEX_UpsertCount()
                {
                    Name = typeName,
                    InsertCount = addItems.Count(),
                    UpdateCount = updItems.Count()
                });
            }
            // Renumbering runs after the context is disposed, in its own context, and closes any
            // gaps between imported and existing order numbers.
            await UpdateOrders(schoolId, requestorId);
            return result;
        }

        /// <summary>
        /// Upserts subjects from a stored TDF file, also reading faculties and classes from it.
        /// Records are matched by code, duplicate codes in the file keep their first record, and
        /// faculties are linked where they resolve. Stored subjects that are matched get generated
        /// classes added or removed to reach the file's count, and unmatched stored subjects can be
        /// archived when options ask for it. Saves, logs, renumbers and returns counts.
        /// </summary>
        public static async Task<NORLAVEX_ImportLog> ImportFromTDF(int schoolId, int tdfId, int requestorId, Guid authenticationSession, Microsoft.Extensions.Logging.ILogger logger, SchoolSetupOptions options = null)
        {
            string typeName = "Subjects";
            // Load file 
            var tdfData = FileManager.GetTDF(tdfId, requestorId, logger, authenticationSession);
            var readerWriter = await tdfData.GetReaderWriter();
            var importSubjects = readerWriter.ReadSubjects();
            var importFaculties = readerWriter.ReadFaculties();
            var importClasses = readerWriter.ReadClasses();
            // Prepare result set
            var result = new NORLAVEX_ImportLog();
            var addItems = new List<DBData.Primary.Model.Subject>();
            var updItems = new List<DBData.Primary.Model.Subject>();
            var arcItems = new List<DBData.Primary.Model.Subject>();
            var logs = new TypedLogChangeSetCollection<DBData.Primary.Model.Subject>();
            // Begin importing
            using (DBData.Primary.TDSContext ctx = new DBData.Primary.TDSContext())
            {
                // Preload data
                var items = await ctx.Subjects
                    .Include(a => a.SchoolSubjects)
                    .Include(a => a.Classes)
                    .Where(a => a.SchoolSubjects.Any(b => b.SchoolID == schoolId) && !a.IsDeleted)
                    .ToArrayAsync();
                // These IDs are not read again later in this method.
                var subjectIds = items.Select(a => a.ID).ToArray();
                var faculties = await ctx.Faculties
                    .Include(a => a.SchoolFaculties)
                    .Where(a => a.SchoolFaculties.Any(b => b.SchoolID == schoolId))
                    .ToArrayAsync();
                // Skip items with bad codes
                var skippedItems = importSubjects.Where(a => String.IsNullOrEmpty(a.Code));
                if (skippedItems.Any())
                {
                    result.SkippedItems.Add(new NORLAVEX_SkippedRecordCount()
                    {
                        Name = typeName,
                        Count = skippedItems.Count(),
                        Reason = "Empty Codes"
                    });
                    importSubjects = importSubjects.Except(skippedItems).ToArray();
                }
                // Ensure there are no duplicate subjects
                importSubjects = importSubjects
                    .GroupBy(a => a.Code)
                    .Select(a => a.First())
                    .ToArray();
                // Import each record
                int index = 0;
                foreach (var item in importSubjects)
                {
                    var match = items.FirstOrDefault(a => a.Code == item.Code);
                    // The faculty entry is found by comparing its MyGuid with the subject's key,
                    // then resolved to a stored faculty of this school by code. Either lookup
                    // missing leaves the faculty null.
                    var importFaculty = importFaculties.FirstOrDefault(a => a.MyGuid == item.SubjectKey);
                    var faculty = faculties.FirstOrDefault(a => a.Code == importFaculty?.FacultyCode);
                    if (match == null)
                    {
                        // Create item
                        var newItem = new DBData.Primary.Model.Subject()
                        {
                            SchoolID = schoolId,
                            FacultyID = faculty?.ID,
                            Code = item.Code,
                            BOSCode = item.BOSCode,
                            Name = item.Name,
                            Description = item.Description,
                            NoOfSubgrids = item.NoOfSubgrids > 0 ? item.NoOfSubgrids : 1,
                            UnitValue = item.UnitValue,
                            Load = item.Load,
                            SubjectValue = item.SubjectValue,
                            MaxClassSize = item.MaxClassSize,
                            Gender = String.IsNullOrEmpty(item.Gender) ? "B" : item.Gender,
                            YearLevel = item.YearLevel ?? "",
                            AllowGenderBreaches = item.AllowGenderBreaches,
                            AllowPrerequisiteBreaches = item.AllowPrerequisiteBreaches,
                            OrderNo = ++index,
                            CodeGenScheme = 1010008L,
                            CreatedOn = DateTime.UtcNow,
                            CreatedBy = requestorId,
                            EditedOn = DateTime.UtcNow,
                            EditedBy = requestorId,
                            IsDeleted = false,
                            IsArchived = false,
                            SchoolSubjects = new List<DBData.Primary.Model.SchoolSubject>(1) { new DBData.Primary.Model.SchoolSubject() { SchoolID = schoolId } },
                            Classes = new List<DBData.Primary.Model.Class>()
                        };
                        ctx.Subjects.Add(newItem);
                        addItems.Add(newItem);
                    }
                    else
                    {
                        // Update item
                        var changeSet = new TypedLogChangeSet<DBData.Primary.Model.Subject>(
                            match.ID,
                            match.Name,
                            match.Code,
                            match);
                        // Copy all supplied values information into db item
                        if (faculty != null) changeSet.LoggedChange(match, nameof(DBData.Primary.Model.Subject.FacultyID), faculty.ID);
                        changeSet.LoggedChange(match, item, nameof(DBData.Primary.Model.Subject.Code));
                        changeSet.LoggedChange(match, nameof(DBData.Primary.Model.Subject.BOSCode), item.BOSCode ?? match.BOSCode);
                        changeSet.LoggedChange(match, nameof(DBData.Primary.Model.Subject.Name), item.Name ?? match.Name);
                        changeSet.LoggedChange(match, nameof(DBData.Primary.Model.Subject.Description), item.Description ?? match.Description);
                        changeSet.LoggedChange(match, nameof(DBData.Primary.Model.Subject.NoOfSubgrids), item.NoOfSubgrids ?? match.NoOfSubgrids);
                        changeSet.LoggedChange(match, nameof(DBData.Primary.Model.Subject.UnitValue), item.UnitValue ?? match.UnitValue);
                        changeSet.LoggedChange(match, nameof(DBData.Primary.Model.Subject.Load), item.Load);
                        changeSet.LoggedChange(match, nameof(DBData.Primary.Model.Subject.SubjectValue), item.SubjectValue ?? match.SubjectValue);
                        changeSet.LoggedChange(match, nameof(DBData.Primary.Model.Subject.MaxClassSize), item.MaxClassSize);
                        changeSet.LoggedChange(match, nameof(DBData.Primary.Model.Subject.Gender), UtilityMethods.GenderToShort(item.Gender ?? match.Gender));
                        changeSet.LoggedChange(match, nameof(DBData.Primary.Model.Subject.YearLevel), item.YearLevel ?? match.YearLevel);
                        changeSet.LoggedChange(match, nameof(DBData.Primary.Model.Subject.AllowGenderBreaches), item.AllowGenderBreaches);
                        changeSet.LoggedChange(match, nameof(DBData.Primary.Model.Subject.AllowPrerequisiteBreaches), item.AllowPrerequisiteBreaches);
                        // File order numbers above 0 are kept; 0 or less takes the next counter
                        // value, which the final renumbering then normalizes.
                        changeSet.LoggedChange(match, nameof(DBData.Primary.Model.Subject.OrderNo), item.OrderNo <= 0 ? ++index : item.OrderNo);
                        match.IsArchived = false;
                        match.EditedOn = DateTime.UtcNow;
                        match.EditedBy = requestorId;
                        updItems.Add(match);
                        logs.Add(changeSet);
                    }
                    // Class syncing applies only to subjects that already existed; subjects
                    // created above start with an empty class list.
                    if (match != null)
                    {
                        // Update auto generated classes to match import data
                        var classes = importClasses.Count(a => a.OptionCode == item.Code || a.OptionName == item.Name);
                        // The stored subject's scheme decides the suffix, so subjects with
                        // different schemes get differently shaped class codes.
                        var codeScheme = SubjectData.DecodeGenScheme(match.CodeGenScheme);
                        // Add new classes
                        while (match.Classes.Count() < classes)
                        {
                            // Example with the import default scheme, code "MAT", two existing
                            // classes and three in the file: classIndex 3 and suffix "C" give code
                            // "MATC" and name "MAT" + "C".
                            int classIndex = match.Classes.Count() + 1;
                            // Counts only classes in subgrid 1, since every class generated here
                            // is placed in subgrid 1.
                            int subgridIndex = match.Classes.Count(a => a.Subgrid == 1) + 1;
                            // Subgrid 1 is passed as both current subgrid and default, and the
                            // subject's subgrid total decides whether a subgrid marker is added.
                            string suffix = codeScheme.GenerateSuffix(classIndex, subgridIndex, 1, match.NoOfSubgrids ?? 1);
                            match.Classes.Add(new DBData.Primary.Model.Class()
                            {
                                Code = match.Code + suffix,
                                Name = match.Name + suffix,
                                Subgrid = 1,
                                InstanceNo = classIndex,
                                Generated = true,
                                GeneratedSubgrid = true,
                                CreatedOn = DateTime.UtcNow,
                                CreatedBy = requestorId,
                                EditedOn = DateTime.UtcNow,
                                EditedBy = requestorId
                            });
                        }
                        // Remove unwanted classes
                        while (match.Classes.Count() > classes)
                        {
                            // The class with the highest InstanceNo is removed each pass, so
                            // surplus classes are dropped from the end until the count matches.
                            var ordered = match.Classes.OrderBy(a => a.InstanceNo);
                            match.Classes.Remove(ordered.Last());
                        }
                    }
                }
                // Archive items not updated
                if (options?.ArchiveExisting ?? false)
                {
                    // Only subjects loaded before the loop can be archived here, and membership is
                    // tested by instance, so a subject updated in this run is kept; subjects
                    // created in this run are not in this list.
                    foreach (var item in items.Where(a => !updItems.Contains(a)))
                    {
                        // Already archived subjects are neither touched again nor counted.
                        if (item.IsArchived) continue;
                        item.IsArchived = true;
                        item.EditedOn = DateTime.UtcNow;
                        item.EditedBy = requestorId;
                        arcItems.Add(item);
                    }
                }
                // Save current database changes to database
                await ctx.SaveChangesAsync();

                // Insert new items
                if (addItems.Any())
                {
                    await Log.MultiLog(Log.Operation.Add, Log.DataType.Subject, null, null, "ID", "Name", "Code", "Code", addItems, requestorId, ctx);
                    await ctx.SaveChangesAsync();
                }
                // Update old items
                if (updItems.Any())
                {
                    await Log.LogTypedChangeSet(Log.Operation.Edit, Log.DataType.Subject, logs, requestorId, ctx);
                    await ctx.SaveChangesAsync();
                }
                // Prepare result set
                result.UpsertCounts.Add(new NORLAVEX_UpsertCount()
                {
                    Name = typeName,
                    InsertCount = addItems.Count(),
                    UpdateCount = updItems.Count(),
                    ArchiveCount = arcItems.Count()
                });
            }
            // Renumbering skips archived subjects, so subjects archived by this import drop out of
            // the order.
            await UpdateOrders(schoolId, requestorId);
            return result;
        }


        /// <summary>
        /// Splits the scheme number into decimal fields by repeated division and subtraction, then
        /// reads bit flags from the low remainder. Tracing 1010008: no top digits so character code
        /// 45 is used, subgrid setting 0, casing 1, places 1, leaving 8. 8 has none of the low
        /// three bits set, so there is no number and the number method defaults to 1. 8 is within
        /// mask 56, so the letter is on with method 8, bit 64 is clear so there is no spacer, and
        /// the code method is 1.
        /// </summary>
        public static CodeDescriptor DecodeGenScheme(long scheme)
        {
            var result = new CodeDescriptor();
            // Extract sub-components
            result.SpacerChar = (char)(Math.Floor(scheme / 10000000000.0) is double dub && dub > 0 ? (ushort)dub : 45);
            scheme = scheme - (long)(Math.Floor(scheme / 10000000000.0) * 10000000000.0);
            // Digits from the eighth upward, below the spacer digits, give the subgrid setting.
            result.IncludeSubgrid = (int)Math.Floor(scheme / 10000000.0);
            scheme = scheme - (int)(Math.Floor(scheme / 10000000.0) * 10000000.0);
            // The seventh digit gives the letter casing.
            result.LetterCasing = (int)Math.Floor(scheme / 1000000.0);
            scheme = scheme - (int)(Math.Floor(scheme / 1000000.0) * 1000000.0);
            // The fifth and sixth digits give the number of padding places; the last four digits
            // remain for the flag bits.
            result.NumberPlaces = (int)Math.Floor(scheme / 10000.0);
            scheme = scheme - (int)(Math.Floor(scheme / 10000.0) * 10000.0);
            // Each of the three masks lies inside the first (7), so this is true when any of the
            // lowest three bits is set.
            result.IncludeNumber = (scheme & 0b_0000_000_000_000_1_1_1) > 0 || (scheme & 0b_0000_000_000_000_1_0_0) > 0 || (scheme & 0b_0000_000_000_000_0_1_0) > 0;
            // Clears bits 3 to 6 (mask 120) so the number method keeps the low bits, e.g.
            // remainder 1 gives method 1; with no number bits the method defaults to 1.
            result.NumberIncrementMethod = (int)(result.IncludeNumber ? scheme & ~0b_0000_000_000_1_111_0_0_0 : 0b_0000_000_000_000_0_0_1);
            // The later masks (32 and 16) lie inside 56, so the letter is on when any of bits 3 to
            // 5 is set.
            result.IncludeLetter = (scheme & 0b_0000_000_000_111_0_0_0) > 0 || (scheme & 0b_0000_000_000_100_0_0_0) > 0 || (scheme & 0b_0000_000_000_010_0_0_0) > 0;
            // Clears bits 0 to 2 and bit 6 (mask 71), so remainder 8 gives method 8; with no
            // letter bits the method defaults to 8.
            result.LetterIncrementMethod = (int)(result.IncludeLetter ? scheme & ~0b_0000_000_001_000_1_1_1 : 0b_0000_000_000_001_0_0_0);
            // Bit 6 (value 64) turns on the spacer character in the suffix.
            result.IncludeHyphen = (scheme & 0b_0000_000_001_000_0_0_0) > 0;
            result.CodeIncrementMethod = result.IncludeLetter ? (result.LetterIncrementMethod == 8 ? 1 : 2) : (result.NumberIncrementMethod == 1 ? 1 : 2);
            return result;
        }

    }
}
