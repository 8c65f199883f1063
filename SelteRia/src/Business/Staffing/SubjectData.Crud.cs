/*
 * Handles staffing subjects and unscheduled duties in a staffing file: counting, listing and
 * fetching them, building default models, adding, updating, reordering, recycling, restoring and
 * hard deleting. The methods that read or write rows first check access through
 * DataAccessSecurity, either for the file or for the subject ids. Writes run inside a
 * cross-process lock and open a new TDSContext for each phase. Audit entries are written through
 * Logging.Log. Add and update return their rows reloaded through GetST_Subject_List, so callers
 * receive models built by ST_Subject.LoadModel rather than the objects they passed in.
 * AddST_Subjects also calls CleanupST_SubjectOrders to renumber Order within the added kind.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Data.SqlClient;
using System.Dynamic;
using SelteRia.Model.Staffing;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using ZenvaFen.Security.Errors;
using ZenvaFen.Security;
using static SelteRia.Logging.Log;

namespace SelteRia.Business.Staffing
{
    /// <summary>
    /// Static operations on staffing subject link rows (db.ST_Subjects), each of which points at a
    /// shared Subject record through its Subject navigation. Nothing is kept between calls: every
    /// method builds its own TDSContext inside a using block, so no tracked entity outlives the
    /// call that loaded it.
    /// </summary>
    public class SubjectData
    {
        #region Retrieval

        /// <summary>
        /// Gets the number of items
        /// </summary>
        /// <param name="fileId">Id of the file</param>
        /// <param name="requestorId">Id of the person requesting the data</param>
        public static async Task<int> GetST_SubjectCount(int fileId, int requestorId)
        {
            // The access check runs before the context is opened, so a refused caller never
            // reaches the database query.
            await DataAccessSecurity.CheckSTFileAccess(fileId, requestorId);
            int result = 0;
            using (var db = new DBData.Primary.TDSContext(DBData.Primary.TDSContext.ConnectionType.Primary))
            {
                // The count has no RecycledOn filter, so recycled rows in the file are counted
                // along with active ones.
                result = await db.ST_Subjects.Where(p => p.ST_FileID.Equals(fileId)).CountAsync();
            }
            return result;
        }

        /// <summary>
        /// Gets a list of items, ignoring deleted ones
        /// </summary>
        /// <param name="fileId">Id of the file</param>
        /// <param name="requestorId">Id of the person requesting the data</param>
        /// <param name="notRecycled">Get items that are recycled or items that aren't recycled</param>
        public static async Task<IEnumerable<ST_Subject>> GetST_Subject_List(int fileId, bool notRecycled, int requestorId)
        {
            // If the check fails it throws, and nothing below it runs.
            await DataAccessSecurity.CheckSTFileAccess(fileId, requestorId);
            IEnumerable<ST_Subject> result;
            using (var db = new DBData.Primary.TDSContext(DBData.Primary.TDSContext.ConnectionType.Primary))
            {
                // The comparison RecycledOn.HasValue != notRecycled selects one side only. With
                // notRecycled true, a row with a null RecycledOn gives false != true, so it is
                // kept and recycled rows are dropped. With notRecycled false only recycled rows
                // are returned. ToArrayAsync materializes the rows while the context is still
                // open.
                result = await db.ST_Subjects
                    .Where(a => a.ST_FileID == fileId && a.RecycledOn.HasValue != notRecycled)
                    .Select(ST_Subject.LoadModel)
                    .ToArrayAsync();
            }
            return result;
        }

        /// <summary>
        /// Gets a list of items, ignoring deleted ones, by a list of IDs
        /// </summary>
        /// <param name="ids">Ids of the subjects</param>
        /// <param name="requestorId">Id of the person requesting the data</param>
        /// <param name="notRecycled">Get items that are recycled or items that aren't recycled</param>
        public static async Task<IEnumerable<ST_Subject>> GetST_Subject_List(IEnumerable<int> ids, bool notRecycled, int requestorId)
        {
            // Access is checked for the whole id set in one call rather than per file. The add and
            // update methods reuse this overload to reload what they wrote.
            await DataAccessSecurity.CheckSTSubjectAccess(ids, requestorId);
            IEnumerable<ST_Subject> result;
            using (var db = new DBData.Primary.TDSContext(DBData.Primary.TDSContext.ConnectionType.Primary))
            {
                // ids.Contains is turned into a SQL IN over the supplied ids. An empty id list
                // returns an empty array, and ids that don't exist are simply absent from the
                // result.
                result = await db.ST_Subjects
                    .Where(a => ids.Contains(a.ID) && a.RecycledOn.HasValue != notRecycled)
                    .Select(ST_Subject.LoadModel)
                    .ToArrayAsync();
            }
            return result.ToArray();
        }

        /// <summary>
        /// Gets the specified item
        /// </summary>
        /// <param name="itemId">Id of the subject</param>
        /// <param name="requestorId">Id of the person requesting the data</param>
        public static async Task<ST_Subject> GetST_Subject(int itemId, int requestorId)
        {
            // This is a single-id check, which differs from the list overload used by the other
            // methods.
            await DataAccessSecurity.CheckSTSubjectAccess(itemId, requestorId);
            ST_Subject result = null;
            using (var db = new DBData.Primary.TDSContext(DBData.Primary.TDSContext.ConnectionType.Primary))
            {
                var query = await db.ST_Subjects
                    .Where(p => p.ID.Equals(itemId))
                    .FirstOrDefaultAsync();
                // A missing id gives null rather than an exception. Unlike the list methods,
                // recycled rows are returned here.
                if (query != null)
                {
                    result = new ST_Subject(query);
                }
            }
            return result;
        }

        /// <summary>
        /// Gets a new instance of the model with default values
        /// </summary>
        public static ST_Subject GetNewST_Subject(string code, int requestorId)
        {
            // Order is set to int.MaxValue so that, when CleanupST_SubjectOrders sorts by Order,
            // this item comes after every subject with a smaller Order. OrderNo 0 is replaced by
            // AddST_Subjects, and so is SubjectKey. The requestor is stamped into both the created
            // and the edited fields.
            return new ST_Subject()
            {
                SchoolID = 0,
                Order = int.MaxValue,
                FileID = 0,
                Code = code,
                Description = "",
                Status = true,
                OrderNo = 0,
                Instances = 1,
                Load = 0.000M,
                CodeGenScheme = 0,
                SubjectKey = Guid.NewGuid(),
                CreatedBy = requestorId,
                EditedBy = requestorId,
                CreatedOn = ZenvaFen.DatesAndTimes.Now,
                EditedOn = ZenvaFen.DatesAndTimes.Now
            };
        }

        /// <summary>
        /// Gets a new instance of the model with default values
        /// </summary>
        public static ST_SubjectFaculty GetNewST_SubjectFaculty(string code, int requestorId)
        {
            // Returns a faculty link with both ids at zero; neither parameter is read.
            return new ST_SubjectFaculty()
            {
                LinkID = 0,
                FacultyID = 0
            };
        }

        #endregion

        #region Commiting
        #region Add

        /// <summary>
        /// Adds the supplied item to the database
        /// </summary>
        public static async Task<ST_Subject> AddST_Subject(int schoolId, ST_Subject item, int fileId, int requestorId)
        {
            // Wraps the item in a one-element array and takes the first reloaded model. The result
            // is null if the item came back recycled or no row was produced.
            return (await AddST_Subjects(schoolId, new ST_Subject[] { item }, fileId, requestorId)).FirstOrDefault();
        }

        /// <summary>
        /// Adds the supplied list of items to the database
        /// </summary>
        public static async Task<IEnumerable<ST_Subject>> AddST_Subjects(int schoolId, IEnumerable<ST_Subject> items, int fileId, int requestorId)
        {
            // This collects the database entities added below. After SaveChangesAsync their IDs
            // are filled in, which is what the final reload and the cleanup call rely on.
            var result = new List<DBData.Primary.Model.ST_Subject>();
            // The lock is held across validation, the per-item inserts, the renumbering and the
            // stored procedure. This stops another process from taking the same code or OrderNo
            // between the check and the insert.
            using (await ZenvaFen.Locking.Locking.CreateCrossProcessLock())
            {
                // With no items nothing is written, and the method falls through to reload an
                // empty id list.
                if (items.Any())
                {
                    await DataAccessSecurity.CheckSTFileAccess(fileId, requestorId);
                    using (var db = new DBData.Primary.TDSContext(DBData.Primary.TDSContext.ConnectionType.Primary))
                    {
                        // The timeout is raised to 600 seconds because the whole batch, the
                        // renumbering and the stored procedure share this one context.
                        db.Database.SetCommandTimeout(600);
                        foreach (ST_Subject item in items)
                        {
                            //Check for existing item
                            if (item.ID > 0)
                            {
                                // An item that already has an ID is refused; only new rows may
                                // pass. The two code checks that follow search both subjects and
                                // unscheduled duties in the file, each with its own message. A
                                // code is therefore unique across both kinds, not just within the
                                // item's own kind.
                                throw new InvalidInputException($"An existing {(item.IsUnscheduled ? "unscheduled duty" : "subject")} cannot be added, it must be updated");
                            }
                            //Requested code must be available
                            if (await db.ST_Subjects.AnyAsync(a =>
                                a.ST_FileID == fileId
                                && a.Subject.Code == item.Code
                                && !a.IsUnscheduled))
                                throw new InvalidInputException($"The given code is currently in use by another subject, please enter a unique code.");
                            //Requested code must be available
                            if (await db.ST_Subjects.AnyAsync(a =>
                                a.ST_FileID == fileId
                                && a.Subject.Code == item.Code
                                && a.IsUnscheduled))
                                throw new InvalidInputException($"The given code is currently in use by another unscheduled duty, please enter a unique code.");
                            //Minimum length constraint
                            if (item.Code == null || item.Code.Length == 0)
                            {
                                // The code rules are an empty or missing code, or a code longer
                                // than 15 characters. The name rules are the same, with a limit of
                                // 80 characters. Any failure throws InvalidInputException, and
                                // rows already saved for earlier items in the batch remain saved.
                                throw new InvalidInputException($"{(item.IsUnscheduled ? "Unscheduled Duties" : "Subjects")} must have a code");
                            }
                            //Length constraint
                            if (item.Code.Length > 15)
                            {
                                throw new InvalidInputException($"{(item.IsUnscheduled ? "Unscheduled Duty" : "Subject")} codes may only be up to 15 characters long");
                            }
                            //Minimum length constraint
                            if (item.Name == null || item.Name.Length == 0)
                            {
                                throw new InvalidInputException($"{(item.IsUnscheduled ? "Unscheduled Duties" : "Subjects")} must have a name");
                            }
                            //Length constraint
                            if (item.Name.Length > 80)
                            {
                                throw new InvalidInputException($"{(item.IsUnscheduled ? "Unscheduled Duty" : "Subject")} names may only be up to 80 characters long");
                            }
                            // Audit fields are stamped only for a model that has no backing link
                            // row. A model with one keeps the stamps it already holds.
                            if (!item.HasSTSubject)
                            {
                                item.CreatedOn = ZenvaFen.DatesAndTimes.Now;
                                item.CreatedBy = requestorId;
                                item.EditedOn = ZenvaFen.DatesAndTimes.Now;
                                item.EditedBy = requestorId;
                            }
                            // The school, the file and a fresh SubjectKey come from the arguments
                            // and always override whatever the caller set on the model.
                            item.SchoolID = schoolId;
                            item.FileID = fileId;
                            item.SubjectKey = Guid.NewGuid();
                            // The new OrderNo is one past the highest OrderNo in the file. For
                            // example, existing values 1, 2 and 5 give 6, and an empty file gives
                            // 1. Because each item is saved before the next one is handled, the
                            // next item's maximum already includes this one.
                            if (await db.ST_Subjects.Where(a => a.ST_FileID == fileId).AnyAsync()) item.OrderNo = 1 + await db.ST_Subjects.Where(a => a.ST_FileID == fileId).Select(a => a.Subject.OrderNo).MaxAsync();
                            else item.OrderNo = 1;
                            // The STSubjectData entity is what gets inserted, and it is also what
                            // result holds and what faculty links point at.
                            var data = item.STSubjectData;
                            db.ST_Subjects.Add(data);
                            // Saving per item assigns data.ID immediately, and it makes the next
                            // iteration's uniqueness and maximum-OrderNo queries see this row.
                            await db.SaveChangesAsync();
                            result.Add(data);
                            // Faculties may be null here, in which case no links are created. Each
                            // link references the entity through ST_Subject rather than by ID, and
                            // it is written by a later SaveChangesAsync.
                            if (item.Faculties != null)
                            {
                                foreach (var subItem in item.Faculties)
                                {
                                    // Each faculty link takes its file from item.FileID, which was
                                    // just set to fileId.
                                    db.ST_SubjectFaculties.Add(new DBData.Primary.Model.ST_SubjectFaculty()
                                    {
                                        ST_FileID = item.FileID,
                                        ST_FacultyID = subItem.FacultyID,
                                        ST_Subject = data,
                                        CreatedBy = requestorId,
                                        CreatedOn = ZenvaFen.DatesAndTimes.Now,
                                        EditedBy = requestorId,
                                        EditedOn = ZenvaFen.DatesAndTimes.Now,
                                    });
                                }
                            }
                        }
                        // The log is given the caller's model objects, not the inserted entities,
                        // and it shares this context so that the next save writes it together with
                        // the faculty links.
                        await Logging.Log.MultiLog(Operation.Add, Logging.Log.DataType.STSubject, null, null, "ID", null, "{Name}", "Code", "Code", items.ToArray(), requestorId, schoolId, db);
                        await db.SaveChangesAsync();

                        // Renumbers OrderNo across every row in the file, including recycled rows
                        // and both kinds. For example, 1, 2, 5, 6 becomes 1, 2, 3, 4, so gaps left
                        // by earlier deletes disappear.
                        int index = 1;
                        foreach (var item in await db.ST_Subjects
                            .Where(a => a.ST_FileID == fileId)
                            .OrderBy(a => a.Subject.OrderNo)
                            .Select(a => a.Subject)
                            .ToArrayAsync())
                        {
                            // The entities come from a tracked query, so these assignments are
                            // saved by the next SaveChangesAsync.
                            item.OrderNo = index++;
                        }
                        await db.SaveChangesAsync();

                        // The stored procedure is passed false for the flag that UpdateST_Subjects
                        // passes as updateNewClassCodes.
                        await db.StoredProcedures.ST_EnsureStaffingSubjectClasses(fileId, false);

                        // Renumbers Order only for the kind of the first added row, and the new
                        // IDs win ties. result holds at least one entry here, because items was
                        // not empty and every item either threw or was added.
                        await CleanupST_SubjectOrders(fileId, requestorId, isUnscheduled: result.FirstOrDefault().IsUnscheduled, result.Select(x => x.ID).ToArray());
                    }
                }
            }
            // Reloads only non-recycled rows by their new IDs, outside the lock.
            return await GetST_Subject_List(result.Select(a => a.ID).ToArray(), true, requestorId);
        }

        /// <summary>
        /// Rewrites Order as 1..n for one kind of subject in a file. Rows are sorted by their
        /// current Order, and on equal Order the ids in importantIds come first. For example, A
        /// with Order 1, B with Order 2 and new N with Order 2 marked important become A 1, N 2, B
        /// 3. List.Sort is not stable, so two tied rows that are both or neither important can end
        /// up in either order.
        /// </summary>
        public static async Task CleanupST_SubjectOrders(int fileId, int requestorId, bool isUnscheduled, IEnumerable<int> importantIds = null)
        {
            // This method opens its own context and runs its own access check, even when
            // AddST_Subjects calls it while holding the lock.
            await DataAccessSecurity.CheckSTFileAccess(fileId, requestorId);
            // A null list is replaced by an empty one, so no row counts as important and ties rely
            // only on the sort.
            importantIds = importantIds ?? new int[0];
            using (var db = new DBData.Primary.TDSContext(DBData.Primary.TDSContext.ConnectionType.Primary))
            {
                // Recycled rows are included, so they keep a place in the numbering.
                var sortedSubjects = await db.ST_Subjects
                    .Where(x => x.ST_FileID == fileId && x.IsUnscheduled == isUnscheduled)
                    .ToListAsync();
                sortedSubjects.Sort((x1, x2) =>
                {
                    // Order is compared first. A new item at int.MaxValue compares above every
                    // smaller value and so lands last.
                    int result = x1.Order.CompareTo(x2.Order);
                    if (result != 0) return result;
                    // importantIds.Contains is evaluated in memory for each comparison.
                    bool x1IsImportant = importantIds.Contains(x1.ID), x2IsImportant = importantIds.Contains(x2.ID);
                    if (x1IsImportant && !x2IsImportant) return -1;
                    if (!x1IsImportant && x2IsImportant) return 1;
                    return 0;
                });
                // Positions start at 1, so the lowest Order becomes 1 and the sequence has no
                // gaps.
                for (int i = 0; i < sortedSubjects.Count; i++)
                {
                    sortedSubjects[i].Order = i + 1;
                }
                await db.SaveChangesAsync();
            }
        }
        #endregion
        #region Update

        /// <summary>
        /// Updates the supplied item in the database
        /// </summary>
        public static async Task<ST_Subject> UpdateST_Subject(int schoolId, ST_Subject item, int requestorId)
        {
            // The single-item path asks the stored procedure to update new class codes, while the
            // list overload defaults to false.
            return (await UpdateST_Subjects(schoolId, new ST_Subject[] { item }, requestorId, true)).FirstOrDefault();
        }

        /// <summary>
        /// Updates the supplied list of items in the database
        /// </summary>
        public static async Task<IEnumerable<ST_Subject>> UpdateST_Subjects(int schoolId, IEnumerable<ST_Subject> items, int requestorId, bool updateNewClassCodes = false)
        {
            // The shared subject update, the link checks, the faculty changes, the log and the
            // stored procedure all run under one cross-process lock.
            using (await ZenvaFen.Locking.Locking.CreateCrossProcessLock())
            {
                // No items means no access check and no writes, and an empty list is returned.
                if (items.Any())
                {
                    // Access is checked on the link IDs. The FileID and SubjectID carried on each
                    // model are used later without a separate check.
                    await DataAccessSecurity.CheckSTSubjectAccess(items.Select(a => a.ID).ToArray(), requestorId);
                    using (var db = new DBData.Primary.TDSContext(DBData.Primary.TDSContext.ConnectionType.Primary))
                    {
                        db.Database.SetCommandTimeout(600);
                        var ids = items.Select(a => a.ID).ToArray();
                        var temp = await db.ST_Subjects
                            .Where(a => ids.Contains(a.ID))
                            .Select(a => new
                            {
                                Link = a,
                                a.Subject
                            })
                            .ToArrayAsync();
                    }
                    // The shared subject records are updated first, through the other SubjectData
                    // class in SelteRia.Business, in a step separate from the staffing link rows
                    // handled below.
                    var tdsItems = new List<SelteRia.Model.TDS_Subject>();
                    foreach (var item in items)
                    {
                        var tdsSubject = ZenvaFen.AutoMapper.MapperFactory.CreateInstance<ST_Subject, SelteRia.Model.TDS_Subject>(item);

                        // The mapped record takes the model's SubjectID, the shared subject's ID,
                        // in place of the link ID it would otherwise carry.
                        tdsSubject.ID = item.SubjectID;
                        tdsItems.Add(tdsSubject);
                    }
                    await SelteRia.Business.SubjectData.UpdateTDSSubjects(tdsItems, null, null, requestorId);
                    // One change set per item is collected here and logged in a single call after
                    // the loop.
                    var logs = new Logging.TypedLogChangeSetCollection<ST_Subject>();
                    using (var db = new DBData.Primary.TDSContext(DBData.Primary.TDSContext.ConnectionType.Primary))
                    {
                        db.Database.SetCommandTimeout(600);
                        foreach (var item in items)
                        {
                            var changeSet = new Logging.TypedLogChangeSet<ST_Subject>(item.ID, item.Name, item.Code, item, null, null, schoolId);

                            // dbData is the tracked link row. Its ST_FileID, not the model's
                            // FileID, defines the scope of the uniqueness checks below.
                            var dbData = await db.ST_Subjects.Where(a => a.ID.Equals(item.ID))
                                .FirstOrDefaultAsync();

                            // The row being updated is excluded, so keeping the same code passes.
                            // A code held by any other subject or unscheduled duty in the same
                            // file is refused.
                            if (await db.ST_Subjects.AnyAsync(a =>
                                a.ST_FileID == dbData.ST_FileID
                                && a.ID != item.ID
                                && a.Subject.Code == item.Code
                                && !a.IsUnscheduled))
                                throw new InvalidInputException($"The given code is currently in use by another subject, please enter a unique code.");

                            if (await db.ST_Subjects.AnyAsync(a =>
                                a.ST_FileID == dbData.ST_FileID
                                && a.ID != item.ID
                                && a.Subject.Code == item.Code
                                && a.IsUnscheduled))
                                throw new InvalidInputException($"The given code is currently in use by another unscheduled duty, please enter a unique code.");

                            //Minimum length constraint
                            if (item.Code == null || item.Code.Length == 0)
                            {
                                throw new InvalidInputException($"{(item.IsUnscheduled ? "Unscheduled Duties" : "Subjects")} must have a code");
                            }
                            //Length constraint
                            if (item.Code.Length > 15)
                            {
                                throw new InvalidInputException($"{(item.IsUnscheduled ? "Unscheduled Duty" : "Subject")} codes may only be up to 15 characters long");
                            }
                            //Minimum length constraint
                            if (item.Name == null || item.Name.Length == 0)
                            {
                                throw new InvalidInputException($"{(item.IsUnscheduled ? "Unscheduled Duties" : "Subjects")} must have a name");
                            }
                            //Length constraint
                            if (item.Name.Length > 80)
                            {
                                throw new InvalidInputException($"{(item.IsUnscheduled ? "Unscheduled Duty" : "Subject")} names may only be up to 80 characters long");
                            }

                            // When either balance value changes, every class of this subject gets
                            // GeneratedSubgrid set to true. The class query is enumerated while
                            // the context is open, and the flags are saved with everything else.
                            if (dbData.Balance1 != item.Balance1 || dbData.Balance2 != item.Balance2)
                            {
                                foreach (var classItem in db.ST_Classes.Where(a => a.ST_SubjectID == item.ID))
                                {
                                    classItem.GeneratedSubgrid = true;
                                }
                            }

                            // Each LoggedChange call receives the stored row, the incoming model
                            // and a property name. In the two-name forms the first name is the
                            // property on the row and the second is the one on the model, for
                            // example ST_YearLevelID and YearLevelID.
                            changeSet.LoggedChange(dbData, item, "Order");
                            changeSet.LoggedChange(dbData, item, "Core");
                            changeSet.LoggedChange(dbData, item, "Instances");
                            changeSet.LoggedChange(dbData, item, "AutoInstances");
                            changeSet.LoggedChange(dbData, item, "Balance1");
                            changeSet.LoggedChange(dbData, item, "Balance2");
                            changeSet.LoggedChange(dbData, item, "CodeGenScheme");
                            changeSet.LoggedChange(dbData, item, "ST_YearLevelID", "YearLevelID");
                            changeSet.LoggedChange(dbData, item, "DoNotStaff", nameof(ST_Subject.DoNotStaff));
                            // Edit stamps are written on the tracked row, so they are saved even
                            // if none of the logged properties differ.
                            dbData.EditedBy = requestorId;
                            dbData.EditedOn = ZenvaFen.DatesAndTimes.Now;

                            // The model's faculty list is the complete desired set. Links missing
                            // from the database are added and links absent from the list are
                            // removed. For example, stored {3, 5} with incoming {5, 7} adds 7 and
                            // removes 3.
                            var facultyIds = item.Faculties.Select(a => a.FacultyID).ToArray();
                            // The existing links are loaded and their faculty ids are taken in
                            // memory, giving the set the new ones are compared against.
                            var existingFacultyIds = (await db.ST_SubjectFaculties
                                .Where(a => a.ST_SubjectID.Equals(item.ID))
                                .ToArrayAsync())
                                .Select(a => a.ST_FacultyID).ToArray();
                            // New links point at dbData through the navigation property, so they
                            // are inserted by the same SaveChangesAsync as the row edits.
                            foreach (var subItem in item.Faculties.Where(a => !existingFacultyIds.Contains(a.FacultyID)))
                            {
                                db.ST_SubjectFaculties.Add(new DBData.Primary.Model.ST_SubjectFaculty()
                                {
                                    ST_FileID = item.FileID,
                                    ST_FacultyID = subItem.FacultyID,
                                    ST_Subject = dbData,
                                    CreatedBy = requestorId,
                                    CreatedOn = ZenvaFen.DatesAndTimes.Now,
                                    EditedBy = requestorId,
                                    EditedOn = ZenvaFen.DatesAndTimes.Now,
                                });
                            }
                            // assignments is the same DbSet as db.ST_SubjectFaculties; RemoveRange
                            // marks the links for deletion on the next save.
                            var assignments = db.ST_SubjectFaculties;
                            // Only links of this subject whose faculty is no longer listed are
                            // selected. Added links are not yet in the database, so this query
                            // cannot pick them up.
                            var removedLinks = await db.ST_SubjectFaculties
                                .Where(a => a.ST_SubjectID.Equals(item.ID) && !facultyIds.Contains(a.ST_FacultyID))
                                .ToArrayAsync();
                            assignments.RemoveRange(removedLinks);

                            logs.Add(changeSet);
                        }
                        // The change sets are logged through the same context, so the log entries
                        // and the data changes are written by the one SaveChangesAsync that
                        // follows.
                        await Logging.Log.LogTypedChangeSet(Logging.Log.Operation.Edit, Logging.Log.DataType.STSubject, null, null, logs, requestorId, db);
                        await db.SaveChangesAsync();
                        // The stored procedure runs once per distinct FileID among the models,
                        // after the save, so it sees the updated rows.
                        foreach (var key in items.GroupBy(a => a.FileID).Select(a => a.Key))
                        {
                            await db.StoredProcedures.ST_EnsureStaffingSubjectClasses(key, updateNewClassCodes);
                        }
                    }
                }
            }
            // The reload returns only non-recycled rows, so an updated recycled subject is left
            // out of the result.
            return await GetST_Subject_List(items.Select(a => a.ID).ToArray(), true, requestorId);
        }

        /// <summary>
        /// Updates the supplied list of items in the database
        /// </summary>
        public static async Task<IEnumerable<ST_Subject>> UpdateST_SubjectOrders(int schoolId, IEnumerable<ST_Subject> items, int requestorId, bool updateNewClassCodes = false)
        {
            // Only Order goes through the change set here. There is no code or name validation, no
            // faculty handling and no stored procedure.
            using (await ZenvaFen.Locking.Locking.CreateCrossProcessLock())
            {
                if (items.Any())
                {
                    // The check covers all ids before any row is loaded.
                    await DataAccessSecurity.CheckSTSubjectAccess(items.Select(p => p.ID).ToArray(), requestorId);
                    var logs = new Logging.TypedLogChangeSetCollection<ST_Subject>();
                    using (var db = new DBData.Primary.TDSContext(DBData.Primary.TDSContext.ConnectionType.Primary))
                    {
                        foreach (var item in items)
                        {
                            var changeSet = new Logging.TypedLogChangeSet<ST_Subject>(item.ID, item.Name, item.Code, item, null, null, schoolId);

                            var dbData = await db.ST_Subjects.Where(a => a.ID.Equals(item.ID))
                                .FirstOrDefaultAsync();

                            // Order is the only property passed to LoggedChange, so this path
                            // records changes to Order alone, while the edit stamps below are
                            // always written.
                            changeSet.LoggedChange(dbData, item, "Order");
                            dbData.EditedBy = requestorId;
                            dbData.EditedOn = ZenvaFen.DatesAndTimes.Now;

                            logs.Add(changeSet);
                        }
                        await Logging.Log.LogTypedChangeSet(Logging.Log.Operation.Edit, Logging.Log.DataType.STSubject, null, null, logs, requestorId, db);
                        // The log entries and the row edits are written together by this one save.
                        await db.SaveChangesAsync();

                    }
                }
            }
            // The returned models come from a fresh reload of the non-recycled rows.
            return await GetST_Subject_List(items.Select(a => a.ID).ToArray(), true, requestorId);
        }



        #endregion
        #region Recycle
        /// <summary>
        /// Recycles the supplied item in the database
        /// </summary>
        /// <param name="itemId">Id of the subject</param>
        /// <param name="requestorId">Id of the person requesting the data</param>
        public static async Task RecycleST_Subject(int itemId, int requestorId)
        {
            // Passes the single id on as a one-element list.
            await RecycleST_Subjects(new int[] { itemId }, requestorId);
        }

        /// <summary>
        /// Soft delete: the rows stay in place with RecycledOn and RecycledBy set, which is what
        /// the notRecycled filter in the list queries tests. Neither Order nor OrderNo is
        /// renumbered.
        /// </summary>
        public static async Task RecycleST_Subjects(IEnumerable<int> itemIds, int requestorId)
        {
            using (await ZenvaFen.Locking.Locking.CreateCrossProcessLock())
            {

                // Ids that don't match a row are skipped by the query below without an error.
                await DataAccessSecurity.CheckSTSubjectAccess(itemIds, requestorId);
                var items = new List<ST_Subject>();
                using (var db = new DBData.Primary.TDSContext(DBData.Primary.TDSContext.ConnectionType.Primary))
                {
                    db.Database.SetCommandTimeout(600);

                    foreach (var item in await db.ST_Subjects
                        .Where(p => itemIds.Contains(p.ID))
                        .ToArrayAsync())
                    {
                        // The model for the log is built from the row before the recycle stamps
                        // are set on it.
                        items.Add(new ST_Subject(item));
                        item.RecycledOn = ZenvaFen.DatesAndTimes.Now;
                        item.RecycledBy = requestorId;
                    }
                    await db.SaveChangesAsync();
                }
                // Logging happens after the context is disposed, without a db argument. The school
                // comes from the first recycled item, and if no ids matched it is null and the
                // item array is empty.
                await Logging.Log.MultiLog(Operation.Recycle, Logging.Log.DataType.STSubject, null, null, "ID", "{Name}", "Code", "Code", items.ToArray(), requestorId, items.FirstOrDefault()?.SchoolID);

            }
        }
        #endregion
        #region Undelete

        /// <summary>
        /// Restors a specified item
        /// </summary>
        /// <param name="itemId">Id of the subject</param>
        /// <param name="requestorId">Id of the person requesting undeletion</param>
        public static async Task RestoreST_Subject(int itemId, int requestorId)
        {
            // Passes the single id on as a one-element list.
            await RestoreST_Subjects(new int[] { itemId }, requestorId);
        }

        /// <summary>
        /// The reverse of RecycleST_Subjects. Matching rows get RecycledOn and RecycledBy cleared,
        /// so the default list queries return them again.
        /// </summary>
        public static async Task RestoreST_Subjects(IEnumerable<int> itemIds, int requestorId)
        {
            using (await ZenvaFen.Locking.Locking.CreateCrossProcessLock())
            {

                await DataAccessSecurity.CheckSTSubjectAccess(itemIds, requestorId);
                var items = new List<ST_Subject>();
                using (var db = new DBData.Primary.TDSContext(DBData.Primary.TDSContext.ConnectionType.Primary))
                {
                    db.Database.SetCommandTimeout(600);

                    foreach (var item in await db.ST_Subjects
                        .Where(p => itemIds.Contains(p.ID))
                        .ToArrayAsync())
                    {
                        items.Add(new ST_Subject(item));
                        // Clearing both fields puts the row back on the not-recycled side of the
                        // filter in GetST_Subject_List.
                        item.RecycledOn = null;
                        item.RecycledBy = null;
                    }
                    await db.SaveChangesAsync();
                }
                // The school for the log is taken from the first restored item, or null when none
                // matched.
                await Logging.Log.MultiLog(Operation.Restore, Logging.Log.DataType.STSubject, null, null, "ID", "{Name}", "Code", "Code", items.ToArray(), requestorId, items.FirstOrDefault()?.SchoolID);
            }
        }
        #endregion

        #region Delete(Hard)
        /// <summary>
        /// Deletes the supplied item from the database
        /// </summary>
        /// <param name="itemId">Id of the subject</param>
        /// <param name="requestorId">Id of the person requesting deletion</param>
        public static async Task DeleteST_Subject(int itemId, int requestorId)
        {
            // Passes the single id on as a one-element list.
            await DeleteST_Subjects(new int[] { itemId }, requestorId);
        }

        /// <summary>
        /// Hard delete. It removes the subject link rows together with their classes and faculty
        /// links, then renumbers Teacher.Order in every file that lost a subject.
        /// </summary>
        public static async Task DeleteST_Subjects(IEnumerable<int> itemIds, int requestorId)
        {
            using (await ZenvaFen.Locking.Locking.CreateCrossProcessLock())
            {

                await DataAccessSecurity.CheckSTSubjectAccess(itemIds, requestorId);
                var items = new List<ST_Subject>();
                using (var db = new DBData.Primary.TDSContext(DBData.Primary.TDSContext.ConnectionType.Primary))
                {
                    db.Database.SetCommandTimeout(600);

                    // Collects each distinct file touched by the deleted rows, for the renumbering
                    // after the delete.
                    var files = new List<int>();
                    var temp = await db.ST_Subjects
                        .Where(p => itemIds.Contains(p.ID))
                        .ToArrayAsync();
                    // A model is built from each row before removal, for the log written at the
                    // end.
                    foreach (var item in temp)
                    {
                        if (!files.Contains(item.ST_FileID))
                        {
                            files.Add(item.ST_FileID);
                        }
                        items.Add(new ST_Subject(item));
                    }
                    // Classes and faculty links are taken from each row's navigation collections
                    // and removed before the subject rows, all within one SaveChangesAsync.
                    db.ST_Classes.RemoveRange(temp.SelectMany(a => a.ST_Classes));
                    db.ST_SubjectFaculties.RemoveRange(temp.SelectMany(a => a.ST_SubjectFaculties));
                    db.ST_Subjects.RemoveRange(temp);
                    await db.SaveChangesAsync();
                    // Teacher.Order values are renumbered from 1 upward, ordered by their current
                    // Order. One counter spans all affected files together; for example, orders 2,
                    // 4, 7 become 1, 2, 3.
                    int index = 1;
                    // files.ToArray().Contains becomes an IN over the collected file ids.
                    foreach (var item in await db.ST_Teachers
                        .Where(a => files.ToArray().Contains(a.ST_FileID))
                        .OrderBy(a => a.Teacher.Order)
                        .Select(a => a.Teacher)
                        .ToArrayAsync())
                    {
                        item.Order = index++;
                    }
                    await db.SaveChangesAsync();
                }
                // The log is written after the context is closed. The school comes from the first
                // deleted item, or is null when no id matched.
                await Logging.Log.MultiLog(Operation.Delete, Logging.Log.DataType.STSubject, null, null, "ID", "{Name}", "Code", "Code", items.ToArray(), requestorId, items.FirstOrDefault()?.SchoolID);

            }
        }
        #endregion

        #endregion
    }
}
