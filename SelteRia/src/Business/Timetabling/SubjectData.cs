/*
 * Reads and writes the timetabling subjects of one file: counts, lists, single lookups, add,
 * update, reordering, recycle, restore and delete. Most methods check access through
 * DataAccessSecurity first and then open their own TDSContext, which is disposed when the method
 * ends. Single-item methods wrap the item in an array and call the batch method. An unscheduled
 * subject is stored as three rows: the subject, a class with the same code and name, and a duty
 * row that links that class to an optional teacher. Adding and deleting renumber OrderNo so the
 * subjects of a file run 1..n.
 */
using static SelteRia.Business.ImportExport;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;
using SelteRia.Logging;
using SelteRia.Model;
using ZenvaFen;
using ZenvaFen.Locking;

namespace SelteRia.Business.Timetabling
{
    public class SubjectData
    {
        #region Query

        /// <summary>
        /// Counts every subject row in the file, recycled ones included, since no RecycledOn filter
        /// is applied.
        /// </summary>
        public static async Task<int> GetTT_SubjectCount(int fileId, int requestorId)
        {
            await DataAccessSecurity.CheckTTFileAccess(fileId, requestorId);

            int output = 0;

            using TDSContext db = new TDSContext();
            output = await db.TT_Subjects
                .Where(p => p.TT_FileID.Equals(fileId))
                .CountAsync();

            return output;
        }

        /// <summary>
        /// Counts the duty rows whose class belongs to the file; the file is reached through the
        /// duty's class.
        /// </summary>
        public static async Task<int> GetTT_TeacherUnscheduledDutiesCount(int fileId, int requestorId)
        {
            await DataAccessSecurity.CheckTTFileAccess(fileId, requestorId);

            int output = 0;

            using TDSContext db = new TDSContext();
            output = await db.TT_TeacherUnscheduledDuties
                .Where(p => p.TT_Class.TT_FileID == fileId)
                .CountAsync();

            return output;
        }

        /// <summary>
        /// The filter notRecycled != RecycledOn.HasValue keeps only active rows when notRecycled is
        /// true and only recycled rows when it is false. The page number is zero-based: page 2 with
        /// pageSize 50 skips 100 rows and takes 50.
        /// </summary>
        public static async Task<IEnumerable<Model.Timetabling.TT_Subject>> GetTT_Subject_List(int fileId, bool notRecycled, int requestorId, int? page = null, int? pageSize = null)
        {
            await DataAccessSecurity.CheckTTFileAccess(fileId, requestorId);

            IEnumerable<Model.Timetabling.TT_Subject> output;

            using TDSContext db = new TDSContext();
            // The query is only built here and runs at ToArrayAsync, so the paging below becomes
            // part of the database query.
            var subjectData = db.TT_Subjects
                .Where(a => a.TT_FileID.Equals(fileId) && notRecycled != a.RecycledOn.HasValue)
                .Select(Model.Timetabling.TT_Subject.LoadModel);

            // Paging applies only when both values are given; if either is null the whole list is
            // returned.
            if (page != null && pageSize != null) subjectData = subjectData.Skip(page.Value * pageSize.Value).Take(pageSize.Value);
            output = await subjectData.ToArrayAsync();

            return output;
        }

        /// <summary>
        /// Selects subjects by ID with the same recycled rule as the file overload. IDs that match
        /// no row are absent from the result, and no paging is applied.
        /// </summary>
        public static async Task<IEnumerable<Model.Timetabling.TT_Subject>> GetTT_Subject_List(IEnumerable<long> itemIds, bool notRecycled, int requestorId)
        {
            await DataAccessSecurity.CheckTTSubjectAccess(itemIds, requestorId);

            IEnumerable<Model.Timetabling.TT_Subject> output;

            using TDSContext db = new TDSContext();
            var subjectData = db.TT_Subjects
                .Where(a => itemIds.Contains(a.ID) && notRecycled != a.RecycledOn.HasValue)
                .Select(Model.Timetabling.TT_Subject.LoadModel);
            output = await subjectData.ToArrayAsync();

            return output;
        }

        /// <summary>
        /// Inner joins subject to class to duty, so a subject appears only when one of its classes
        /// has a duty row. A subject with several such classes or duties gives one result per
        /// combination.
        /// </summary>
        public static async Task<IEnumerable<Model.Timetabling.TT_Subject>> GetTT_TeacherUnscheduledDuties_List(int fileId, bool notRecycled, int requestorId, int? page = null, int? pageSize = null)
        {
            await DataAccessSecurity.CheckTTFileAccess(fileId, requestorId);

            List<Model.Timetabling.TT_Subject> output = new List<Model.Timetabling.TT_Subject>();

            using TDSContext db = new TDSContext();

            // The joins load every matching row of the file; paging is applied later, in memory.
            var dbSubject = await db.TT_Subjects
                .Where(p => p.TT_FileID.Equals(fileId) && notRecycled != p.RecycledOn.HasValue)
                .Join(db.TT_Classes,
                    tt_Subject => tt_Subject.ID,
                    tt_Class => tt_Class.TT_SubjectID,
                    (tt_Subject, tt_Class) => new
                    {
                        Subject = tt_Subject,
                        Class = tt_Class
                    })
                .Join(db.TT_TeacherUnscheduledDuties,
                    subject => subject.Class.ID,
                    duty => duty.TT_ClassID,
                    (subject, duty) => new
                    {
                        Subject = subject.Subject,
                        Class = subject.Class,
                        Duty = duty
                    })
                .ToArrayAsync();

            foreach (var item in dbSubject)
            {
                // Code and Name are overwritten with the class's values, and ClassID is set so
                // that updates and deletes can find the duty through this class.
                Model.Timetabling.TT_Subject tt_Subject = new Model.Timetabling.TT_Subject(item.Subject);
                tt_Subject.ClassID = item.Class.ID;
                tt_Subject.Code = item.Class.Code;
                tt_Subject.Name = item.Class.Name;
                tt_Subject.IsUnscheduled = true;

                if (item.Duty != null)
                {
                    tt_Subject.TeacherID = item.Duty.TT_TeacherID;
                }

                output.Add(tt_Subject);
            }

            // Zero-based paging in memory, after all rows are loaded: page 1 with pageSize 20
            // returns items 21 to 40.
            if (page != null && pageSize != null) output = output.Skip(page.Value * pageSize.Value).Take(pageSize.Value).ToList();

            return output;
        }

        /// <summary>
        /// Returns null when no subject has the ID.
        /// </summary>
        public static async Task<Model.Timetabling.TT_Subject> GetTT_Subject(long itemId, int requestorId)
        {
            await DataAccessSecurity.CheckTTSubjectAccess(itemId, requestorId);

            Model.Timetabling.TT_Subject output;

            using TDSContext db = new TDSContext();
            var subjectData = db.TT_Subjects
                .Where(a => a.ID == itemId)
                .Select(Model.Timetabling.TT_Subject.LoadModel);
            output = await subjectData.FirstOrDefaultAsync();

            return output;
        }

        #endregion Query

        #region Business Required

        /// <summary>
        /// Builds an unsaved template. SchoolID comes from the loaded file, and FileID stays 0
        /// until AddTT_Subjects sets it.
        /// </summary>
        public static async Task<Model.Timetabling.TT_Subject> GetNewTT_Subject(int fileId, string code, int requestorId)
        {
            Model.Timetabling.TT_File file = await FileData.GetTT_File(fileId, requestorId);

            return new Model.Timetabling.TT_Subject
            {
                SchoolID = file.SchoolID,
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
                EditedOn = DatesAndTimes.Now
            };
        }

        /// <summary>
        /// Builds an empty faculty link. LinkID 0 marks it as not yet saved, and code and
        /// requestorId are not read.
        /// </summary>
        public static Model.Timetabling.TT_SubjectFaculty GetNewTT_SubjectFaculty(string code, int requestorId)
        {
            return new Model.Timetabling.TT_SubjectFaculty
            {
                LinkID = 0,
                FacultyID = 0
            };
        }

        #endregion

        #region Add

        /// <summary>
        /// Returns null when the batch returns nothing.
        /// </summary>
        public static async Task<Model.Timetabling.TT_Subject> AddTT_Subject(Model.Timetabling.TT_Subject item, int fileId, int schoolId, int requestorId)
        {
            return (await AddTT_Subjects(new Model.Timetabling.TT_Subject[] { item }, fileId, schoolId, requestorId)).FirstOrDefault();
        }

        /// <summary>
        /// Adds subjects to a file and returns new models built from the saved rows. An empty input
        /// returns an empty list without checking access or opening a context. Any validation
        /// failure throws an Exception with a user-facing message.
        /// </summary>
        public static async Task<IEnumerable<Model.Timetabling.TT_Subject>> AddTT_Subjects(IEnumerable<Model.Timetabling.TT_Subject> items, int fileId, int schoolId, int requestorId)
        {
            List<Model.Timetabling.TT_Subject> output = new List<Model.Timetabling.TT_Subject>();

            if (items.Any())
            {
                await DataAccessSecurity.CheckTTFileAccess(fileId, requestorId);

                using TDSContext db = new TDSContext();
                // The timeout is in seconds; large batches run many queries on this one context.
                db.Database.SetCommandTimeout(600);
                foreach (Model.Timetabling.TT_Subject item in items)
                {
                    // A positive ID means the row already exists, so it must go through
                    // UpdateTT_Subjects instead.
                    if (item.ID > 0)
                    {
                        throw new Exception("An existing subject cannot be added, it must be updated");
                    }

                    // A code clashes if an earlier item in this batch has it, or if a saved
                    // subject of this file has it, recycled ones included. Example: a batch with
                    // codes MA, EN, MA fails on the third item. This check runs before the null
                    // and length checks.
                    if (items.TakeWhile(a => a != item).Any(a => a.Code == item.Code) || await db.TT_Subjects.Where(a => a.Subject.Code == item.Code && a.TT_FileID == fileId).AnyAsync())
                    {
                        throw new Exception("The given code is currently in use by another subject, please enter a unique code.");
                    }

                    if (item.Code == null || item.Code.Length == 0)
                    {
                        throw new Exception("Subjects must have a code");
                    }
                    if (item.Code.Length > 30)
                    {
                        throw new Exception("Subject codes may only be up to 30 characters long");
                    }

                    if (item.Name == null || item.Name.Length == 0)
                    {
                        throw new Exception("Subjects must have a name");
                    }
                    if (item.Name.Length > 60)
                    {
                        throw new Exception("Subject names may only be up to 60 characters long");
                    }
                    

                    // Audit fields are filled only when the item has no data behind it. Otherwise
                    // the values already on the item are kept.
                    if (!item.HasData)
                    {
                        item.Description ??= string.Empty;

                        item.CreatedOn = DatesAndTimes.Now;
                        item.CreatedBy = requestorId;
                        item.EditedOn = DatesAndTimes.Now;
                        item.EditedBy = requestorId;
                    }

                    // School and file always come from the arguments and override whatever the
                    // item carried.
                    item.SchoolID = schoolId;
                    item.FileID = fileId;

                    if (item.SubjectKey == Guid.Empty)
                    {
                        item.SubjectKey = Guid.NewGuid();
                    }

                    // New subjects go after the current highest saved order, or get 1 in an empty
                    // file; example: highest 7 gives 8. Unsaved items of the same batch are not
                    // seen, so they can share a number until the renumbering below.
                    item.OrderNo = await db.TT_Subjects.Where(a => a.TT_FileID == fileId).AnyAsync()
                        ? await db.TT_Subjects.Where(a => a.TT_FileID == fileId).Select(a => a.Subject.OrderNo).MaxAsync() + 1
                        : 1;

                    TT_Subject data = item.Data;

                    db.TT_Subjects.Add(data);

                    // Links point at the tracked entity rather than at an ID, so the key is filled
                    // in when they are saved together with the subject.
                    if (item.Faculties != null)
                    {
                        foreach (Model.Timetabling.TT_SubjectFaculty subItem in item.Faculties)
                        {
                            db.TT_SubjectFaculties.Add(new TT_SubjectFaculty()
                            {
                                TT_FileID = item.FileID,
                                TT_FacultyID = subItem.FacultyID,

                                TT_Subject = data,

                                CreatedBy = requestorId,
                                CreatedOn = DatesAndTimes.Now,
                                EditedBy = requestorId,
                                EditedOn = DatesAndTimes.Now
                            });
                        }
                    }

                    if (item.IsUnscheduled)
                    {
                        // The subject is saved here so that data.ID holds the database-generated
                        // key that the new class needs. This also stores every row added so far in
                        // this batch, before later items are validated.
                        await db.SaveChangesAsync();

                        //create tt_class to go with the subject
                        Model.Timetabling.TT_Class newTTClass = ClassData.GetNewTT_Class(string.Empty, requestorId);
                        newTTClass.SubjectID = data.ID;
                        newTTClass.Name = item.Name;
                        newTTClass.Code = item.Code;
                        // The class gets the subject's name and code and is added through
                        // ClassData. Its ID then links the duty row.
                        long ttClassId = (await ClassData.AddTT_Class(newTTClass, item.FileID, schoolId, requestorId)).Data.ID;

                        // A TeacherID of -1 means no teacher, and it is stored as null.
                        if (item.TeacherID == -1)
                        {
                            item.TeacherID = null;
                        }

                        db.TT_TeacherUnscheduledDuties.Add(new TT_TeacherUnscheduledDuty()
                        {
                            TT_ClassID = ttClassId,
                            TT_TeacherID = item.TeacherID,
                        });
                    }
                }

                await db.SaveChangesAsync();

                // Renumbers every subject in the file, recycled ones included, to 1..n by current
                // OrderNo. Example: orders 1, 2, 5, 5 become 1, 2, 3, 4.
                int index = 1;
                foreach (var item in await db.TT_Subjects.Where(a => a.TT_FileID == fileId).OrderBy(a => a.Subject.OrderNo).Select(a => a.Subject).ToArrayAsync())
                {
                    item.OrderNo = index++;
                }

                await db.SaveChangesAsync();

                // The results follow the input order and are built from each item's data after
                // saving.
                foreach (Model.Timetabling.TT_Subject item in items)
                {
                    output.Add(new Model.Timetabling.TT_Subject(item.Data));
                }

                foreach (Model.Timetabling.TT_Subject item in output)
                {
                    // Runs after saving so the database-generated IDs are present on the returned
                    // items.
                    item.RefreshIDs();
                }

                // The audit log is written only after all the saves have succeeded.
                await Log.MultiLog(Log.Operation.Add, Log.DataType.TTSubject, null, null, "SubjectID", null, "{Name}", "Code", "Code", output.ToArray(), requestorId, schoolId);
            }

            return output;
        }

        #endregion Add

        #region Update

        public static async Task<Model.Timetabling.TT_Subject> UpdateTT_Subject(Model.Timetabling.TT_Subject item, int requestorId)
        {
            return (await UpdateTT_Subjects(new Model.Timetabling.TT_Subject[] { item }, requestorId)).FirstOrDefault();
        }

        /// <summary>
        /// Writes the inbound values onto the stored subject rows, logs each change and returns the
        /// inbound items as given, not reloaded.
        /// </summary>
        public static async Task<IEnumerable<Model.Timetabling.TT_Subject>> UpdateTT_Subjects(IEnumerable<Model.Timetabling.TT_Subject> items, int requestorId)
        {
            List<Model.Timetabling.TT_Subject> output = new List<Model.Timetabling.TT_Subject>();

            if (items.Any())
            {
                await DataAccessSecurity.CheckTTSubjectAccess(items.Select(p => p.ID).ToArray(), requestorId);

                TypedLogChangeSetCollection<Model.Timetabling.TT_Subject> logs = new TypedLogChangeSetCollection<Model.Timetabling.TT_Subject>();

                using TDSContext db = new TDSContext();
                db.Database.SetCommandTimeout(600);
                long[] subjectIds = items.Select(a => a.ID).ToArray();
                // Only the rows of the subjects in this batch are loaded. The code check below
                // compares against these rows alone, not against the rest of the file.
                TT_Subject[] dbData = await db.TT_Subjects.Where(a => subjectIds.Contains(a.ID)).ToArrayAsync();

                foreach (Model.Timetabling.TT_Subject item in items)
                {
                    // The subject's own row is excluded, so keeping an unchanged code passes.
                    // Example: two items whose stored codes are A and B fail if the first is now
                    // given code B.
                    if (dbData.Any(a => a.Subject.Code == item.Code && a.ID != item.ID))
                    {
                        throw new Exception("The given code is currently in use by another subject, please enter a unique code.");
                    }

                    TypedLogChangeSet<Model.Timetabling.TT_Subject> changeSet = new TypedLogChangeSet<Model.Timetabling.TT_Subject>(item.ID, item.Name, item.Code, item, currentSchoolId: item.SchoolID);

                    // Instances lives on the timetabling row, while name, description, order,
                    // load, scheme and key live on the linked Subject row.
                    TT_Subject data = dbData.FirstOrDefault(a => a.ID == item.ID);

                    // Each change is logged against the row that holds the column and written to it.
                    changeSet.LoggedChange(data.Subject, nameof(data.Subject.Name), (object)item.Name);
                    changeSet.LoggedChange(data.Subject, nameof(data.Subject.Description), (object)item.Description);
                    // The model's Order is written to the Subject row's OrderNo.
                    changeSet.LoggedChange(data.Subject, nameof(data.Subject.OrderNo), item.Order);
                    changeSet.LoggedChange(data, nameof(data.Instances), item.Instances);
                    changeSet.LoggedChange(data.Subject, nameof(data.Subject.Load), item.Load);
                    changeSet.LoggedChange(data.Subject, nameof(data.Subject.CodeGenScheme), (long)item.CodeGenScheme);
                    changeSet.LoggedChange(data.Subject, nameof(data.Subject.Key), item.SubjectKey);
                    // Both rows get edit stamps, because either one may have changed.
                    data.Subject.EditedOn = DatesAndTimes.Now;
                    data.Subject.EditedBy = requestorId;
                    data.EditedOn = DatesAndTimes.Now;
                    data.EditedBy = requestorId;

                    logs.Add(changeSet);
                }

                // The change sets are handed this same context before SaveChangesAsync.
                await Log.LogTypedChangeSet(Log.Operation.Edit, Log.DataType.TTSubject, null, null, logs, requestorId, db);

                await db.SaveChangesAsync();

                output = items.ToList();
            }

            return output;
        }


        /// <summary>
        /// Writes new orders to the school-level Subject rows while holding a cross-process lock.
        /// The lock is released when the using block ends, before the reload.
        /// </summary>
        public static async Task<IEnumerable<Model.Timetabling.TT_Subject>> UpdateTT_SubjectOrders(int schoolId, IEnumerable<Model.Timetabling.TT_Subject> items, int requestorId, bool updateNewClassCodes = false)
        {
            using (var locker = await Locking.CreateCrossProcessLock())
            {
                if (items.Any())
                {
                    await DataAccessSecurity.CheckTTSubjectAccess(items.Select(p => p.ID).ToArray(), requestorId);

                    TypedLogChangeSetCollection<Model.Timetabling.TT_Subject> logs = new TypedLogChangeSetCollection<Model.Timetabling.TT_Subject>();

                    using TDSContext db = new TDSContext();
                    // The rows are matched on SubjectID, the school-level subject key, not on the
                    // timetabling row ID.
                    int[] subjectIds = items.Select(a => a.SubjectID).ToArray();
                    Subject[] dbData = await db.Subjects.Where(a => subjectIds.Contains(a.ID)).ToArrayAsync();

                    foreach (Model.Timetabling.TT_Subject item in items)
                    {
                        TypedLogChangeSet<Model.Timetabling.TT_Subject> changeSet = new TypedLogChangeSet<Model.Timetabling.TT_Subject>(item.ID, item.Name, item.Code, item, currentSchoolId: schoolId);

                        Subject data = dbData.FirstOrDefault(a => a.ID == item.SubjectID);
                        changeSet.LoggedChange(data, nameof(data.OrderNo), item.Order);

                        logs.Add(changeSet);
                    }

                    // These changes are logged under the STSubject data type, not TTSubject.
                    await Log.LogTypedChangeSet(Log.Operation.Edit, Log.DataType.STSubject, null, null, logs, requestorId, db);

                    await db.SaveChangesAsync();
                }
            }
            // The reload passes notRecycled true, so only active subjects come back. It also runs
            // when the input is empty.
            return await GetTT_Subject_List(items.Select(a => a.ID).ToArray(),true, requestorId);

        }
        public static async Task<IEnumerable<Model.Timetabling.TT_Subject>> UpdateTT_TeacherUnscheduledDuty(Model.Timetabling.TT_Subject item, int requestorId)
        {
            return await UpdateTT_TeacherUnscheduledDuties(new Model.Timetabling.TT_Subject[] { item }, requestorId);
        }

        /// <summary>
        /// First updates the subject fields through UpdateTT_Subjects, which uses its own context
        /// and saves. It then sets the teacher on each item's duty row in a second context.
        /// </summary>
        public static async Task<IEnumerable<Model.Timetabling.TT_Subject>> UpdateTT_TeacherUnscheduledDuties(IEnumerable<Model.Timetabling.TT_Subject> items, int requestorId)
        {
            if (items.Any())
            {
                await DataAccessSecurity.CheckTTSubjectAccess(items.Select(p => p.ID).ToArray(), requestorId);

                await UpdateTT_Subjects(items, requestorId);

                using TDSContext db = new TDSContext();
                db.Database.SetCommandTimeout(600);
                foreach (Model.Timetabling.TT_Subject item in items)
                {
                    // The duty is found by the item's ClassID. Items whose class has no duty row
                    // are left unchanged.
                    TT_TeacherUnscheduledDuty teacherUnscheduledDuty = await db.TT_TeacherUnscheduledDuties
                        .Where(a => a.TT_ClassID.Equals(item.ClassID))
                        .FirstOrDefaultAsync();
                    if (teacherUnscheduledDuty != null)
                    {
                        teacherUnscheduledDuty.TT_ClassID = item.ClassID;
                        teacherUnscheduledDuty.TT_TeacherID = item.TeacherID;

                        // -1 is the no-teacher value and is stored as null, the same as when
                        // adding.
                        if (item.TeacherID == -1)
                        {
                            teacherUnscheduledDuty.TT_TeacherID = null;
                        }
                    }
                }

                await db.SaveChangesAsync();
            }

            // The inbound items are returned as given.
            return items;
        }

        #endregion Update

        #region Recycling

        public static async Task RecycleTT_Subject(long itemId, int requestorId)
        {
            await RecycleTT_Subjects(new long[] { itemId }, requestorId);
        }

        /// <summary>
        /// A soft delete: the rows stay and get RecycledOn and RecycledBy stamps. IDs with no row
        /// are ignored.
        /// </summary>
        public static async Task RecycleTT_Subjects(IEnumerable<long> itemIds, int requestorId)
        {
            await DataAccessSecurity.CheckTTSubjectAccess(itemIds, requestorId);

            List<Model.Timetabling.TT_Subject> items = new List<Model.Timetabling.TT_Subject>();

            using TDSContext db = new TDSContext();
            db.Database.SetCommandTimeout(600);
            foreach (TT_Subject item in await db.TT_Subjects.Where(p => itemIds.Contains(p.ID)).ToArrayAsync())
            {
                // The snapshot is taken before stamping, so the log records the subject as it was.
                items.Add(new Model.Timetabling.TT_Subject(item));

                item.RecycledOn = DatesAndTimes.Now;
                item.RecycledBy = requestorId;
            }

            await db.SaveChangesAsync();

            // The log is written after the context is disposed and the change is saved.
            await Log.MultiLog(Log.Operation.Recycle, Log.DataType.TTSubject, null, null, "SubjectID", "{Name}", "Code", "Code", items.ToArray(), requestorId);
        }

        public static async Task RestoreTT_Subject(long itemId, int requestorId)
        {
            await RestoreTT_Subjects(new long[] { itemId }, requestorId);
        }

        /// <summary>
        /// Clears the recycle stamps of the given subjects and logs the restore.
        /// </summary>
        public static async Task RestoreTT_Subjects(IEnumerable<long> itemIds, int requestorId)
        {
            await DataAccessSecurity.CheckTTSubjectAccess(itemIds, requestorId);

            List<Model.Timetabling.TT_Subject> items = new List<Model.Timetabling.TT_Subject>();

            using TDSContext db = new TDSContext();
            db.Database.SetCommandTimeout(600);
            foreach (TT_Subject item in await db.TT_Subjects.Where(p => itemIds.Contains(p.ID)).ToArrayAsync())
            {
                items.Add(new Model.Timetabling.TT_Subject(item));

                item.RecycledOn = null;
                item.RecycledBy = null;
            }

            await db.SaveChangesAsync();

            await Log.MultiLog(Log.Operation.Restore, Log.DataType.TTSubject, null, null, "SubjectID", "{Name}", "Code", "Code", items.ToArray(), requestorId);
        }

        #endregion Recycling

        #region Deleting

        public static async Task DeleteTT_Subject(long itemId, int requestorId)
        {
            await DeleteTT_Subjects(new long[] { itemId }, requestorId);
        }

        /// <summary>
        /// A hard delete of the subjects and their faculty links, followed by renumbering the
        /// remaining subjects in each affected file.
        /// </summary>
        public static async Task DeleteTT_Subjects(IEnumerable<long> itemIds, int requestorId)
        {
            await DataAccessSecurity.CheckTTSubjectAccess(itemIds, requestorId);

            List<Model.Timetabling.TT_Subject> items = new List<Model.Timetabling.TT_Subject>();

            using (TDSContext db = new TDSContext())
            {
                db.Database.SetCommandTimeout(600);
                // Holds the distinct file IDs of the deleted subjects, used to limit the
                // renumbering.
                List<int> files = new List<int>();
                TT_Subject[] temp = await db.TT_Subjects.Where(p => itemIds.Contains(p.ID)).ToArrayAsync();
                foreach (TT_Subject item in temp)
                {
                    item.Subject = null;
                    if (!files.Contains(item.TT_FileID))
                    {
                        files.Add(item.TT_FileID);
                    }
                    items.Add(new Model.Timetabling.TT_Subject(item));
                }
                // The faculty links are removed in the same save as their subjects.
                db.TT_SubjectFaculties.RemoveRange(temp.SelectMany(a => a.TT_SubjectFaculties));
                db.TT_Subjects.RemoveRange(temp);

                await db.SaveChangesAsync();

                // One counter spans all affected files. Example: deleting from two files that keep
                // three and two subjects numbers them 1 to 5 together, in OrderNo order, instead
                // of restarting at 1.
                int index = 1;
                foreach (var item in await db.TT_Subjects.Where(a => files.ToArray().Contains(a.TT_FileID)).OrderBy(a => a.Subject.OrderNo).Select(a => a.Subject).ToArrayAsync())
                {
                    item.OrderNo = index++;
                }

                await db.SaveChangesAsync();
            }

            // The log uses the snapshots taken before removal, because the rows no longer exist.
            await Log.MultiLog(Log.Operation.Delete, Log.DataType.TTSubject, null, null, "SubjectID", "{Name}", "Code", "Code", items.ToArray(), requestorId);
        }

        /// <summary>
        /// itemId is a class ID. The method removes that class's duty row, then the subject that
        /// owns the class together with a class joined to it.
        /// </summary>
        public static async Task DeleteTT_TeacherUnscheduledDuty(long itemId, int requestorId)
        {
            using TDSContext db = new TDSContext();
            db.Database.SetCommandTimeout(600);

            long? classSubjectId = await db.TT_Classes
                .Where(a => a.ID == itemId)
                .Select(a => (long?)a.TT_SubjectID)
                .FirstOrDefaultAsync();
            // Access is checked against the class's subject. When no class has this ID, it is
            // checked against itemId itself.
            await DataAccessSecurity.CheckTTSubjectAccess(classSubjectId ?? itemId, requestorId);

            //first delete the unscheduled teacher
            var teacherUnscheduled = await db.TT_TeacherUnscheduledDuties.Where(a => a.TT_ClassID == itemId).FirstOrDefaultAsync();
            if(teacherUnscheduled != null) db.TT_TeacherUnscheduledDuties.Remove(teacherUnscheduled);
            //then delete the class and subject
            var dbSubject = await db.TT_Subjects
                .Where(a => a.TT_Classes.Any(b => b.ID == itemId))
                .Join(db.TT_Classes,
                    tt_Subject => tt_Subject.ID,
                    tt_Class => tt_Class.TT_SubjectID,
                    (tt_Subject, tt_Class) => new
                    {
                        Subject = tt_Subject,
                        Class = tt_Class
                    }).FirstOrDefaultAsync();

            if (dbSubject != null)
            {
                db.TT_Subjects.Remove(dbSubject.Subject);
                db.TT_Classes.Remove(dbSubject.Class);

                // Everything, including the duty removal above, is saved only when the subject is
                // found.
                await db.SaveChangesAsync();
            }
        }

        #endregion Deleting
    }
}
