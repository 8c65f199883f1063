/*
 * Reads, creates, edits, recycles, restores and deletes staffing subject rows through TDSContext,
 * including rows flagged as unscheduled duties. Most public methods first run a DataAccessSecurity
 * check on the file or on the subject IDs. The batch add, update, recycle, restore and delete
 * methods do their work inside a cross-process lock and a fresh context, then pass ST_Subject
 * snapshots or change sets to Log; the single-item methods wrap them. An add validates and numbers
 * each row, renumbers OrderNo across the file, calls a stored procedure and then
 * CleanupST_SubjectOrders to compact Order. Adds and updates finish by reloading their rows
 * through GetST_Subject_List.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;
using ZenvaFen.Locking;
using ZenvaFen.Security.Errors;
using SelteRia.Logging;
using SelteRia.Model;
using SelteRia.Model.Staffing;
using ZenvaFen;
using static SelteRia.Business.ImportExport;
using System.Data.SqlTypes;
using Microsoft.EntityFrameworkCore;
using ST_Subject = SelteRia.Model.Staffing.ST_Subject;
using ST_SubjectFaculty = SelteRia.Model.Staffing.ST_SubjectFaculty;

namespace SelteRia.Business.Staffing
{
	public class SubjectData
	{
        /// <summary>
        /// Counts every subject row in the file, recycled or not, after the file access check. The
        /// count runs in the database through CountAsync.
        /// </summary>
        public static async Task<int> GetST_SubjectCount(int fileId, int requestorId)
        {
            await DataAccessSecurity.CheckSTFileAccess(fileId, requestorId);

            var result = 0;

            using (var db = new TDSContext())
            {
                result = await db.ST_Subjects.Where(p => p.ST_FileID.Equals(fileId)).CountAsync();
            }

            return result;
        }

        /// <summary>
        /// A row passes the filter when "is recycled" differs from notRecycled. With notRecycled =
        /// true only rows with a null RecycledOn come back; with false only recycled rows do. Rows
        /// are projected with ST_Subject.LoadModel and materialised before the context is disposed.
        /// </summary>
        public static async Task<IEnumerable<ST_Subject>> GetST_Subject_List(int fileId, bool notRecycled, int requestorId)
        {
            await DataAccessSecurity.CheckSTFileAccess(fileId, requestorId);

            IEnumerable<ST_Subject> result;

            using (var db = new TDSContext())
            {
                result = await db.ST_Subjects.Where(a => a.ST_FileID == fileId && (a.RecycledOn != null) != notRecycled).Select(ST_Subject.LoadModel).ToArrayAsync();
            }

            return result;
        }

        /// <summary>
        /// Uses the same recycle filter as the file overload, but selects by subject ID and checks
        /// access per subject. IDs with no row, or whose row fails the filter, are simply absent,
        /// so the result can be shorter than ids.
        /// </summary>
        public static async Task<IEnumerable<ST_Subject>> GetST_Subject_List(IEnumerable<int> ids, bool notRecycled, int requestorId)
        {
            await DataAccessSecurity.CheckSTSubjectAccess(ids, requestorId);

            IEnumerable<ST_Subject> result;

            using (var db = new TDSContext())
            {
                result = await db.ST_Subjects.Where(a => ids.Contains(a.ID) && (a.RecycledOn != null) != notRecycled).Select(ST_Subject.LoadModel).ToArrayAsync();
            }

            return result.ToArray();
        }

		/// <summary>
		/// Fetches one subject by ID whatever its recycle state, and returns null when no row
		/// matches.
		/// </summary>
		public static async Task<ST_Subject> GetST_Subject(int itemId, int requestorId)
        {
            await DataAccessSecurity.CheckSTSubjectAccess(itemId, requestorId);

            ST_Subject result = null;

			using (var db = new TDSContext())
			{
				var query = await db.ST_Subjects.Where(p => p.ID.Equals(itemId)).FirstOrDefaultAsync();
				if (query != null)
				{
					result = new ST_Subject(query);
				}
			}

			return result;
		}

        /// <summary>
        /// Builds an unsaved subject with the given code. Order is int.MaxValue so it sorts after
        /// any row with a real order until it is renumbered. School and file IDs stay 0 until
        /// AddST_Subjects fills them.
        /// </summary>
        public static ST_Subject GetNewST_Subject(string code, int requestorId)
        {
            return new ST_Subject
            {
                SchoolID = 0,
                Order = int.MaxValue,
                FileID = 0,
                Code = code,
                Description = "",
                Status = true,
                OrderNo = 0,
                Instances = 1,
                Load = 0,
                CodeGenScheme = 0,
                SubjectKey = Guid.NewGuid(),
                CreatedBy = requestorId,
                EditedBy = requestorId,
                CreatedOn = DatesAndTimes.Now,
                EditedOn = DatesAndTimes.Now,
            };
        }

        /// <summary>
        /// Returns an unsaved faculty link with both IDs set to 0, for the caller to fill in.
        /// </summary>
        public static ST_SubjectFaculty GetNewST_SubjectFaculty(string code, int requestorId)
        {
            return new ST_SubjectFaculty
            {
                LinkID = 0,
                FacultyID = 0
            };
        }

        /// <summary>
        /// Wraps the batch add. The batch returns rows reloaded by ID, so with one item the first
        /// element is that item, or null if nothing came back.
        /// </summary>
        public static async Task<ST_Subject> AddST_Subject(int schoolId, ST_Subject item, int fileId, int requestorId)
        {
            return (await AddST_Subjects(schoolId, new ST_Subject[] { item }, fileId, requestorId)).FirstOrDefault();
        }

        /// <summary>
        /// Adds a batch of new subjects to one file and returns them reloaded as non-recycled
        /// models. An empty batch skips the access check and all database work, and returns what
        /// GetST_Subject_List gives for no IDs. A validation failure throws, but items handled
        /// earlier in the loop have already been saved by their own SaveChangesAsync.
        /// </summary>
        public static async Task<IEnumerable<ST_Subject>> AddST_Subjects(int schoolId, IEnumerable<ST_Subject> items, int fileId, int requestorId)
        {
            List<DBData.Primary.Model.ST_Subject> result = new List<DBData.Primary.Model.ST_Subject>();
            
            // The lock is held for the whole add, including renumbering and
            // CleanupST_SubjectOrders. It is released before the final reload.
            using (await Locking.CreateCrossProcessLock(null))
            {
                if (items.Any())
                {
                    await DataAccessSecurity.CheckSTFileAccess(fileId, requestorId);

                    using (var db = new TDSContext())
                    {
                        // Larger timout for potentially long running query
                        db.Database.SetCommandTimeout(600);

                        foreach (var item in items)
                        {
                            // Only new rows, with an ID of 0 or below, may be added here; existing
                            // rows go through UpdateST_Subjects.
                            if (item.ID > 0)
                            {
                                throw new InvalidInputException($"An existing {(item.IsUnscheduled ? "unscheduled duty" : "subject")} cannot be added, it must be updated");
                            }

                            // Needs to be checked separately for subjects and unscheduled duties
                            if (await db.ST_Subjects.AnyAsync(a => a.ST_FileID == fileId && a.Subject.Code == item.Code && !a.IsUnscheduled))
                                throw new InvalidInputException($"The given code is currently in use by another subject, please enter a unique code.");
                            // Together with the check above, this rejects a code already used by
                            // any subject or duty in the file. Each earlier item is saved before
                            // the next one is checked, so a code repeated within the same batch is
                            // also rejected.
                            if (await db.ST_Subjects.AnyAsync(a => a.ST_FileID == fileId && a.Subject.Code == item.Code && a.IsUnscheduled))
                                throw new InvalidInputException($"The given code is currently in use by another unscheduled duty, please enter a unique code.");

                            // Codes must be 1 to 15 characters and names 1 to 80. For example, a
                            // 16-character code fails here even when it is unique.
                            if (item.Code == null || item.Code.Length == 0)
                            {
                                throw new InvalidInputException($"{(item.IsUnscheduled ? "Unscheduled Duties" : "Subjects")} must have a code");
                            }
                            else if (item.Code.Length > 15)
                            {
                                throw new InvalidInputException($"{(item.IsUnscheduled ? "Unscheduled Duty" : "Subject")} codes may only be up to 15 characters long");
                            }

                            if (item.Name == null || item.Name.Length == 0)
                            {
                                throw new InvalidInputException($"{(item.IsUnscheduled ? "Unscheduled Duties" : "Subjects")} must have a name");
                            }
                            else if (item.Name.Length > 80)
                            {
                                throw new InvalidInputException($"{(item.IsUnscheduled ? "Unscheduled Duty" : "Subject")} names may only be up to 80 characters long");
                            }

                            // Audit stamps are set here only when HasSTSubject is false; otherwise
                            // the values already on the model are kept.
                            if (!item.HasSTSubject)
                            {
                                item.CreatedOn = DatesAndTimes.Now;
                                item.CreatedBy = requestorId;
                                item.EditedOn = DatesAndTimes.Now;
                                item.EditedBy = requestorId;
                            }

                            // School, file and a fresh SubjectKey always overwrite whatever the
                            // caller sent.
                            item.SchoolID = schoolId;
                            item.FileID = fileId;
                            item.SubjectKey = Guid.NewGuid();

                            // OrderNo goes one past the highest OrderNo in the file, or is 1 for
                            // an empty file. For example, existing values 1, 2, 5 give 6. Any()
                            // guards Max(), which would throw on an empty sequence.
                            item.OrderNo = db.ST_Subjects.Any(a => a.ST_FileID == fileId) ? db.ST_Subjects.Where(a => a.ST_FileID == fileId).Select(a => a.Subject.OrderNo).Max() + 1 : 1;

                            // Saving each row at once gives it its database ID. It also makes the
                            // row visible to the duplicate and OrderNo queries for the next item.
                            var data = item.STSubjectData;
                            db.ST_Subjects.Add(data);
                            await db.SaveChangesAsync();

                            result.Add(data);

                            // Faculty links point to the new row through the ST_Subject navigation
                            // rather than an ID. They are saved by the later SaveChangesAsync.
                            if (item.Faculties != null)
                            {
                                foreach (var subItem in item.Faculties)
                                {
                                    db.ST_SubjectFaculties.Add(new DBData.Primary.Model.ST_SubjectFaculty
                                    {
                                        ST_FileID = item.FileID,
                                        ST_FacultyID = subItem.FacultyID,
                                        ST_Subject = data,
                                        CreatedBy = requestorId,
                                        CreatedOn = DatesAndTimes.Now,
                                        EditedBy = requestorId,
                                        EditedOn = DatesAndTimes.Now
                                    });
                                }
                            }

                          
                          
                        }

                        // The log is built from the incoming models, which by now carry the
                        // school, file, key and OrderNo set above. It is given the same context
                        // just before the next save.
                        await Log.MultiLog(Log.Operation.Add, Log.DataType.STSubject,
                             null, null, "ID", null, "{Name}", "Code", "Code",
                           items.ToArray(), requestorId, schoolId, db);

                        await db.SaveChangesAsync();

                        // Update order
                        int index = 1;
                        // Compacts OrderNo for every subject in the file to 1..n in current order;
                        // for example, 1, 2, 5, 6 becomes 1, 2, 3, 4. This covers subjects and
                        // unscheduled duties together, unlike the Order cleanup below.
                        foreach (var item in await db.ST_Subjects.Where(a => a.ST_FileID == fileId).OrderBy(a => a.Subject.OrderNo).Select(a => a.Subject).ToArrayAsync())
                        {
                            item.OrderNo = index++;
                        }
                        await db.SaveChangesAsync();

                        // Runs after the new rows and links are saved and renumbered, so the
                        // stored procedure sees them.
                        await db.StoredProcedures.ST_EnsureStaffingSubjectClasses(fileId, false);

                        // Order is compacted only for the group matching the first added row's
                        // IsUnscheduled flag. The new IDs are passed so they win ties. The call
                        // opens its own context and repeats the file access check.
                        await CleanupST_SubjectOrders(fileId, requestorId, result.FirstOrDefault().IsUnscheduled, result.Select(x => x.ID).ToArray());
                    }
                }
            }

            // Reloads by the new IDs with the not-recycled filter, so callers get models as
            // LoadModel builds them rather than the objects they passed in.
            return await GetST_Subject_List(result.Select(a => a.ID).ToArray(), true, requestorId);
        }

        /// <summary>
        /// Renumbers Order to 1..n for either the subjects or the unscheduled duties of a file. It
        /// takes no lock itself.
        /// </summary>
        public static async Task CleanupST_SubjectOrders(int fileId, int requestorId, bool isUnscheduled, IEnumerable<int> importantIds = null)
        {
            await DataAccessSecurity.CheckSTFileAccess(fileId, requestorId);

            // A null list is treated as empty, so ties then get no preference.
            importantIds = importantIds ?? new int[0];

            using (var db = new TDSContext())
            {
                var sortedSubjects = await db.ST_Subjects.Where(x => x.ST_FileID == fileId && x.IsUnscheduled == isUnscheduled).ToListAsync();

                // Sorts by Order first; among rows with equal Order, those in importantIds come
                // first. For example, A=1, B=2, C=2 (important), D=int.MaxValue sorts as A, C, B,
                // D. List.Sort is not stable, so ties where both or neither row is important have
                // no fixed order.
                sortedSubjects.Sort((x1, x2) =>
                {
                    var result = x1.Order.CompareTo(x2.Order);

                    if (result != 0)
                        return result;

                    var a = importantIds.Contains(x1.ID);
                    var b = importantIds.Contains(x2.ID);

                    if (a && !b)
                        return -1;
                    else if (!a && b)
                        return 1;
                    else
                        return 0;
                });


                // Rewrites positions starting at 1, so the example above becomes A=1, C=2, B=3,
                // D=4.
                for (int i = 0; i < sortedSubjects.Count; i++)
                {
                    sortedSubjects[i].Order = i + 1;
                }

                await db.SaveChangesAsync();
            }
        }

        /// <summary>
        /// The single-item update passes updateNewClassCodes as true, unlike the batch default.
        /// </summary>
        public static async Task<ST_Subject> UpdateST_Subject(int schoolId, ST_Subject item, int requestorId)
        {
            return (await UpdateST_Subjects(schoolId, new ST_Subject[] { item }, requestorId, true)).FirstOrDefault();
        }

        /// <summary>
        /// Updates existing subjects and returns them reloaded. Each item is matched to its stored
        /// row by ID. Validation failures throw before the one SaveChangesAsync at the end, so none
        /// of the batch is saved in that case. An empty batch skips all checks and database work.
        /// </summary>
        public static async Task<IEnumerable<ST_Subject>> UpdateST_Subjects(int schoolId, IEnumerable<ST_Subject> items, int requestorId, bool updateNewClassCodes = false)
        {
            using (await Locking.CreateCrossProcessLock(null))
            {
                if (items.Any())
                {
                    // Access is checked for every incoming ID before any row is read.
                    await DataAccessSecurity.CheckSTSubjectAccess(items.Select(p => p.ID).ToArray(), requestorId);

                    var newClassCodes = new List<TDS_Subject>();

                    TypedLogChangeSetCollection<ST_Subject> logs = new TypedLogChangeSetCollection<ST_Subject>();

                    using (var db = new TDSContext())
                    {
                        foreach (var item in items)
                        {
                            // The change set is built from the incoming values and paired with the
                            // stored row below. All change sets are logged together after the
                            // loop.
                            var changeSet = new TypedLogChangeSet<ST_Subject>(item.ID, item.Name, item.Code, item, null, null, schoolId);

                            var dbData = await db.ST_Subjects.Where(a => a.ID.Equals(item.ID)).FirstOrDefaultAsync();
                            changeSet.LoggedChange(dbData, item);

                            // Uniqueness checks run unless both the stored row and the incoming
                            // item are unscheduled duties. A duty that stays a duty can therefore
                            // keep a code that other rows also use. In every other case the code
                            // must be unique across subjects and duties in the row's file, not
                            // counting the row itself.
                            if (!(item.IsUnscheduled && dbData.IsUnscheduled))
                            {
                                if (await db.ST_Subjects.AnyAsync(a => a.ST_FileID == dbData.ST_FileID && a.Subject.Code == item.Code && a.ID != item.ID && !a.IsUnscheduled))
                                    throw new InvalidInputException($"The given code is currently in use by another subject, please enter a unique code.");

                                if (await db.ST_Subjects.AnyAsync(a => a.ST_FileID == dbData.ST_FileID && a.Subject.Code == item.Code && a.ID != item.ID && a.IsUnscheduled))
                                    throw new InvalidInputException($"The given code is currently in use by another unscheduled duty, please enter a unique code.");
                            }

                            // Same limits as on add: the code must be 1 to 15 characters and the
                            // name 1 to 80. Messages say "Unscheduled" only when both the stored
                            // and the incoming flags are set.
                            if (item.Code == null || item.Code.Length == 0)
                            {
                                throw new InvalidInputException($"{((item.IsUnscheduled && dbData.IsUnscheduled) ? "Unscheduled Duties" : "Subjects")} must have a code");
                            }
                            else if (item.Code.Length > 15)
                            {
                                throw new InvalidInputException($"{((item.IsUnscheduled && dbData.IsUnscheduled) ? "Unscheduled Duty" : "Subject")} codes may only be up to 15 characters long");
                            }

                            if (item.Name == null || item.Name.Length == 0)
                            {
                                throw new InvalidInputException($"{((item.IsUnscheduled && dbData.IsUnscheduled) ? "Unscheduled Duties" : "Subjects")} must have a name");
                            }
                            else if (item.Name.Length > 80)
                            {
                                throw new InvalidInputException($"{((item.IsUnscheduled && dbData.IsUnscheduled) ? "Unscheduled Duty" : "Subject")} names may only be up to 80 characters long");
                            }

                            dbData.EditedBy = requestorId;
                            dbData.EditedOn = DatesAndTimes.Now;

                            // Marks the row for Epdf recalculation when load, status or
                            // IsFromLibrary, as read at this point, differ between the stored row
                            // and the item.
                            if (dbData.Load != item.Load || dbData.Status != item.Status || dbData.IsFromLibrary != item.IsFromLibrary)
                            {
                                dbData.EpdfResultsNeedUpdate = true;
                            }

                            if (updateNewClassCodes && newClassCodes.Any(a => a.ID.Equals(dbData.SubjectID)))
                            {
                                var newSub = newClassCodes.FirstOrDefault(a => a.ID.Equals(dbData.SubjectID));
                                dbData.Code = newSub.Code;
                                dbData.Subject.Code = newSub.Code;
                                dbData.Name = newSub.Name;
                                dbData.Subject.Name = newSub.Name;
                            }

                            // Faculty links are only ever added here. Links for faculty IDs the
                            // row lacks are created, existing links stay whatever the list holds,
                            // and a null Faculties leaves links untouched. For example, stored {3,
                            // 4} with incoming {4, 7} adds only 7.
                            var existingFacultyIds = dbData.ST_SubjectFaculties.Select(p => p.ST_FacultyID).ToArray();
                            var facultyIds = item.Faculties?.Select(p => p.FacultyID).ToArray();

                            if (item.Faculties != null)
                            foreach (var subItem in item.Faculties.Where(a => !existingFacultyIds.Contains(a.FacultyID)))
                            {
                                db.ST_SubjectFaculties.Add(new DBData.Primary.Model.ST_SubjectFaculty
                                {
                                    ST_FileID = dbData.ST_FileID,
                                    ST_SubjectID = dbData.ID,
                                    ST_FacultyID = subItem.FacultyID,
                                    CreatedBy = requestorId,
                                    CreatedOn = DatesAndTimes.Now,
                                    EditedBy = requestorId,
                                    EditedOn = DatesAndTimes.Now
                                });
                            }

                            logs.Add(changeSet);
                        }

                        // The batch's change sets are logged through the same context just before
                        // the single SaveChangesAsync for the batch.
                        await Log.LogTypedChangeSet(Log.Operation.Edit, Log.DataType.STSubject, null, null, logs, requestorId, db);

                        await db.SaveChangesAsync();
                    }                    
                }
            }
         
            // Runs after the lock is released and returns only rows that are not recycled, so a
            // recycled item in the batch is left out.
            return await GetST_Subject_List(items.Select(a => a.ID).ToArray(), true, requestorId);
        }

        /// <summary>
        /// Follows the UpdateST_Subjects flow, but the change set is limited to Order and there are
        /// no validation or uniqueness checks. The edit stamps are still updated on each row.
        /// </summary>
        public static async Task<IEnumerable<ST_Subject>> UpdateST_SubjectOrders(int schoolId, IEnumerable<ST_Subject> items, int requestorId, bool updateNewClassCodes = false)
        {
            using (await Locking.CreateCrossProcessLock(null))
            {
                if (items.Any())
                {
                    await DataAccessSecurity.CheckSTSubjectAccess(items.Select(p => p.ID).ToArray(), requestorId);

                    var logs = new TypedLogChangeSetCollection<ST_Subject>();

                    using (var db = new TDSContext())
                    {
                        foreach (var item in items)
                        {
                            var changeSet = new TypedLogChangeSet<ST_Subject>(item.ID, item.Name, item.Code, item, null, null, schoolId);

                            var dbData = await db.ST_Subjects.Where(a => a.ID.Equals(item.ID)).FirstOrDefaultAsync();
                            // Only Order is named for this change set.
                            changeSet.LoggedChange(dbData, item, nameof(ST_Subject.Order));


                            dbData.EditedBy = requestorId;
                            dbData.EditedOn = DatesAndTimes.Now;

                            logs.Add(changeSet);
                        }

                        await Log.LogTypedChangeSet(Log.Operation.Edit, Log.DataType.STSubject, null, null, logs, requestorId, db);

                        await db.SaveChangesAsync();
                    }
                }
            }

            return await GetST_Subject_List(items.Select(a => a.ID).ToArray(), true, requestorId);
        }

        /// <summary>
        /// Recycling sets RecycledOn and RecycledBy and keeps the row, so GetST_Subject_List with
        /// notRecycled false finds it again.
        /// </summary>
        public static async Task RecycleST_Subject(int itemId, int requestorId)
        {
            await RecycleST_Subjects(new[] { itemId }, requestorId);
        }

        /// <summary>
        /// IDs without a row are skipped. Snapshots are taken before the stamps are set, so the log
        /// holds the pre-recycle state. The log runs after the context is disposed, still inside
        /// the lock, and takes the school from the first snapshot, or null when no rows were found.
        /// </summary>
        public static async Task RecycleST_Subjects(IEnumerable<int> itemIds, int requestorId)
        {
            using (await Locking.CreateCrossProcessLock(null))
            {
                await DataAccessSecurity.CheckSTSubjectAccess(itemIds, requestorId);

                var items = new List<ST_Subject>();

                using (var db = new TDSContext())
                {
                    // Larger timout for potentially long running query
                    db.Database.SetCommandTimeout(600);

                    foreach (var item in await db.ST_Subjects.Where(p => itemIds.Contains(p.ID)).ToArrayAsync())
                    {
                        items.Add(new ST_Subject(item));

                        item.RecycledOn = DatesAndTimes.Now;
                        item.RecycledBy = requestorId;
                    }

                    await db.SaveChangesAsync();
                }

                await Log.MultiLog(Log.Operation.Recycle, Log.DataType.STSubject, null, null, "ID", "{Name}", "Code", "Code", items.ToArray(), requestorId, items.FirstOrDefault()?.SchoolID);
            }
        }

        /// <summary>
        /// The inverse of recycling: both recycle fields are cleared so the row passes the
        /// not-recycled filter again.
        /// </summary>
        public static async Task RestoreST_Subject(int itemId, int requestorId)
        {
            await RestoreST_Subjects(new[] { itemId }, requestorId);
        }

        /// <summary>
        /// Same flow as RecycleST_Subjects: snapshot, change, save, then log outside the context
        /// with the first snapshot's school.
        /// </summary>
        public static async Task RestoreST_Subjects(IEnumerable<int> itemIds, int requestorId)
        {
            using (await Locking.CreateCrossProcessLock(null))
            {
                await DataAccessSecurity.CheckSTSubjectAccess(itemIds, requestorId);

                var items = new List<ST_Subject>();

                using (var db = new TDSContext())
                {
                    // Larger timout for potentially long running query
                    db.Database.SetCommandTimeout(600);

                    foreach (var item in await db.ST_Subjects.Where(p => itemIds.Contains(p.ID)).ToArrayAsync())
                    {
                        items.Add(new ST_Subject(item));

                        item.RecycledOn = null;
                        item.RecycledBy = null;
                    }

                    await db.SaveChangesAsync();
                }

                await Log.MultiLog(Log.Operation.Restore, Log.DataType.STSubject, null, null, "ID", "{Name}", "Code", "Code", items.ToArray(), requestorId, items.FirstOrDefault()?.SchoolID);
            }
        }

        public static async Task DeleteST_Subject(int itemId, int requestorId)
        {
            await DeleteST_Subjects(new[] { itemId }, requestorId);
        }

        /// <summary>
        /// Permanently removes subjects with their classes and faculty links, then renumbers
        /// teacher Order in the affected files. Snapshots are taken first because the rows are gone
        /// once the save completes.
        /// </summary>
        public static async Task DeleteST_Subjects(IEnumerable<int> itemIds, int requestorId)
        {
            using (await Locking.CreateCrossProcessLock(null))
            {
                await DataAccessSecurity.CheckSTSubjectAccess(itemIds, requestorId);

                var items = new List<ST_Subject>();
                using (var db = new TDSContext())
                {
                    // Larger timeout for potentially long running query
                    db.Database.SetCommandTimeout(600);

                    // Holds the distinct file IDs of the deleted rows, used for the teacher
                    // renumbering.
                    var files = new List<int>();

                    var temp = await db.ST_Subjects.Where(p => itemIds.Contains(p.ID)).ToArrayAsync();
                    foreach (var item in temp)
                    {
                        if(!files.Contains(item.ST_FileID))
                        {
                            files.Add(item.ST_FileID);
                        }
                        items.Add(new ST_Subject(item));
                    }

                    // Classes, faculty links and the subjects themselves are removed in one
                    // SaveChangesAsync.
                    db.ST_Classes.RemoveRange(temp.SelectMany(a => a.ST_Classes));
                    db.ST_SubjectFaculties.RemoveRange(temp.SelectMany(a => a.ST_SubjectFaculties));
                    db.ST_Subjects.RemoveRange(temp);
                    await db.SaveChangesAsync();

                    //update teacher order
                    int index = 1;
                    // One counter runs across all affected files, ordered by Order only. For
                    // example, orders 1 and 4 in one file and 2 in another become 1 and 3, and 2.
                    foreach (var item in await db.ST_Teachers.Where(a => files.ToArray().Contains(a.ST_FileID)).OrderBy(a => a.Teacher.Order).Select(a => a.Teacher).ToArrayAsync())
                    {
                        item.Order = index++;
                    }
                    await db.SaveChangesAsync();
                }

                // Logs after the context is gone, using the snapshots; the school comes from the
                // first snapshot, or is null when none were found.
                await Log.MultiLog(Log.Operation.Delete, Log.DataType.STSubject, null, null, "ID", "{Name}", "Code", "Code", items.ToArray(), requestorId, items.FirstOrDefault()?.SchoolID);
            }
        }

    }
}
