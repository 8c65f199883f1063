/*
 * Keeps the teacher rows of staffing files in step with the main teacher records, through one
 * TDSContext on the primary connection per call. Each method that reads or writes the database
 * first awaits a DataAccessSecurity check. AddST_Teachers creates the main teachers through the
 * other TeacherData class and joins them back by code. It then links faculties and classes,
 * renumbers orders, logs, and calls CleanupST_TeacherOrders with the new IDs. UpdateST_Teachers
 * updates the main records once, then reconciles faculty and class links, retrying on concurrency
 * conflicts. The add and update methods return the saved teachers by calling GetST_Teacher_List
 * with notRecycled set to true.
 */
using static SelteRia.Business.ImportExport;
using Microsoft.EntityFrameworkCore;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;
using SelteRia.Logging;
using SelteRia.Model.Staffing;
using ZenvaFen;
using ZenvaFen.Security.Errors;
using ST_Class = SelteRia.DBData.Primary.Model.ST_Class;
using ST_Constraint = SelteRia.DBData.Primary.Model.ST_Constraint;
using ST_Teacher = SelteRia.Model.Staffing.ST_Teacher;
using ST_TeacherClass = SelteRia.DBData.Primary.Model.ST_TeacherClass;
using ST_TeacherFaculty = SelteRia.Model.Staffing.ST_TeacherFaculty;
using Teacher = SelteRia.DBData.Primary.Model.Teacher;
using TDS_Teacher = SelteRia.Model.TDS_Teacher;

namespace SelteRia.Business.Staffing
{
    /// <summary>
    /// Holds only static methods, so no state is kept between calls. Each call opens and disposes
    /// its own context.
    /// </summary>
    public class TeacherData
    {
        /// <summary>
        /// Counts every row that carries the file ID, recycled teachers included, since no
        /// RecycledOn filter is applied.
        /// </summary>
        public static async Task<int> GetST_TeacherCount(int fileId, int requestorId)
        {
            // Check if current user's school is in the same district
            await DataAccessSecurity.CheckSTFileAccess(fileId, requestorId);
            int result = 0;
            using (var db = new TDSContext(TDSContext.ConnectionType.Primary, false))
            {
                // CountAsync runs as a single COUNT query, so no teacher entities are loaded.
                result = await db.ST_Teachers
                    .Where(p => p.ST_FileID.Equals(fileId))
                    .CountAsync();
            }
            return result;
        }
        /// <summary>
        /// notRecycled chooses one set and never both. With true, RecycledOn.HasValue must be
        /// false, so only live teachers return. With false, only recycled ones return.
        /// </summary>
        public static async Task<IEnumerable<ST_Teacher>> GetST_Teacher_List(int fileId, bool notRecycled, int requestorId)
        {
            // Check if current user's school is in the same district
            await DataAccessSecurity.CheckSTFileAccess(fileId, requestorId);
            IEnumerable<ST_Teacher> result;
            using (var db = new TDSContext(TDSContext.ConnectionType.Primary, false))
            {
                // The LoadModel projection is applied inside the query, and ToArrayAsync
                // materialises the result before the context is disposed.
                result = await db.ST_Teachers
                    .Where(a => a.ST_FileID == fileId && a.RecycledOn.HasValue != notRecycled)
                    .Select(ST_Teacher.LoadModel)
                    .ToArrayAsync();
            }
            return result;
        }
        /// <summary>
        /// IDs that match no row are left out of the result without error. A teacher whose recycled
        /// state does not match notRecycled is also dropped, so the result can be shorter than ids.
        /// </summary>
        public static async Task<IEnumerable<ST_Teacher>> GetST_Teacher_List(IEnumerable<int> ids, bool notRecycled, int requestorId)
        {
            // Check if current user's school is in the same district
            await DataAccessSecurity.CheckSTTeacherAccess(ids, requestorId);
            IEnumerable<ST_Teacher> result;
            using (var db = new TDSContext(TDSContext.ConnectionType.Primary, false))
            {
                // The ID list is used inside the query, so the filter runs in the database rather
                // than in memory.
                result = await db.ST_Teachers
                    .Where(a => ids.Contains(a.ID) && a.RecycledOn.HasValue != notRecycled)
                    .Select(ST_Teacher.LoadModel)
                    .ToArrayAsync();
            }
            return result;
        }
        /// <summary>
        /// Returns null when no row has the ID. A recycled teacher is still returned, because this
        /// lookup applies no recycled filter.
        /// </summary>
        public static async Task<ST_Teacher?> GetST_Teacher(int itemId, int requestorId)
        {
            // Check if current user's school is in the same district
            await DataAccessSecurity.CheckSTTeacherAccess(itemId, requestorId);
            ST_Teacher? result = null;
            using (var db = new TDSContext(TDSContext.ConnectionType.Primary, false))
            {
                var query = await db.ST_Teachers
                    .Where(p => p.ID.Equals(itemId))
                    .FirstOrDefaultAsync();
                if (query != null)
                {
                    // The entity is loaded whole and then mapped by the ST_Teacher constructor,
                    // unlike the list methods, which project inside the query.
                    result = new ST_Teacher(query);
                }
            }
            return result;
        }
        /// <summary>
        /// Builds an unsaved model that has not been checked against the database. Order
        /// int.MaxValue makes AddST_Teachers place it last. FileID 0 is overwritten there with the
        /// target file.
        /// </summary>
        public static ST_Teacher GetNewST_Teacher(string code, int requestorId)
        {
            return new ST_Teacher
            {
                Order = int.MaxValue,
                FileID = 0,
                Code = code,
                Title = "",
                ProposedLoad = 0,
                FirstName = "",
                LastName = "",
                CreatedBy = requestorId,
                EditedBy = requestorId,
                CreatedOn = DatesAndTimes.Now,
                EditedOn = DatesAndTimes.Now
            };
        }
        /// <summary>
        /// LinkID 0 is what UpdateST_Teachers reads as a new faculty link, so a model built here is
        /// inserted rather than matched to an existing row.
        /// </summary>
        public static ST_TeacherFaculty GetNewST_TeacherFaculty(string code, int requestorId)
        {
            return new ST_TeacherFaculty
            {
                LinkID=0,
                FacultyID = 0,
                MinimumLoad = 0,
                MaximumLoad = 0
            };
        }
        /// <summary>
        /// Returns null when the batch call gives back nothing, for example when no main teacher
        /// comes back with a matching code.
        /// </summary>
        public static async Task<ST_Teacher?> AddST_Teacher(int schoolId, ST_Teacher item, int fileId, int requestorId)
        {
            return (await AddST_Teachers(schoolId, new ST_Teacher[] { item }, fileId, requestorId)).FirstOrDefault();
        }
        /// <summary>
        /// Takes a batch of new teachers for one file and runs it in one context. It saves the
        /// staffing rows and their links, renumbers the file's orders, writes the teacher log, runs
        /// the order cleanup and logs the class links. Its result is read back through
        /// GetST_Teacher_List.
        /// </summary>
        public static async Task<IEnumerable<ST_Teacher>> AddST_Teachers(int schoolId, IEnumerable<ST_Teacher> items, int fileId, int requestorId)
        {
            // Collects the entities that were added, so their database IDs can be read after the
            // first save.
            List<SelteRia.DBData.Primary.Model.ST_Teacher> result = new();
            // Gathers one log entry for each class link created, written after the order cleanup.
            List<TeacherClass> teacherClasses = new();

            // An empty batch skips every database step and ends in a lookup with no IDs.
            if (items.Any())
            {
                await DataAccessSecurity.CheckSTFileAccess(fileId, requestorId);
                using (var db = new TDSContext(TDSContext.ConnectionType.Primary, false))
                {
                    // The command timeout is 600 seconds, set on this context only.
                    db.Database.SetCommandTimeout(600);
                    // Rejects the whole batch if any incoming code already belongs to a teacher in
                    // this file. Codes are compared through the linked main Teacher record.
                    if (await db.ST_Teachers.Where(a => items.Select(b => b.Code).ToArray().Contains(a.Teacher.Code)
                                && a.ST_FileID == fileId).AnyAsync())
                    {
                        throw new InvalidInputException("The given code is currently in use by another teacher, please enter a unique code.");
                    }
                    // The main teacher records are created first; their TeacherIDs are needed
                    // before any staffing row can be linked.
                    var teachers = await SelteRia.Business.TeacherData.AddTDSTeachers(items.ToArray<TDS_Teacher>(), schoolId, requestorId);
                    // Pairs each incoming item with its new main record by Code. An item whose
                    // code has no match gets no staffing row.
                    foreach (var item in items.Join(teachers, a => a.Code, b => b.Code, (a, b) => new { Staffing = a, Main = b }))
                    {
                        // Foreign keys
                        if (!item.Staffing.HasSTTeacher)
                        {
                            item.Staffing.CreatedOn = DatesAndTimes.Now;
                            item.Staffing.CreatedBy = requestorId;
                            item.Staffing.EditedOn = DatesAndTimes.Now;
                            item.Staffing.EditedBy = requestorId;
                        }
                        // The incoming Order is treated as an offset above the current highest
                        // order in the file. For example, a highest order of 12 and an incoming 1
                        // gives 13. An empty file keeps the incoming value as it is. A sum above
                        // int.MaxValue, as for a new item still carrying int.MaxValue, is capped
                        // there, so such an item still sorts last.
                        item.Staffing.FileID = fileId;
                        // Order
                        item.Staffing.Order = (await db.ST_Teachers
                            .Where(a => a.ST_FileID == fileId)
                            .AnyAsync())
                            ? (int)Math.Min((long)await db.ST_Teachers
                                .Where(a => a.ST_FileID == fileId)
                                .Select(a => a.Teacher.Order)
                                .MaxAsync() + item.Staffing.Order, int.MaxValue)
                            : item.Staffing.Order;

                        // This is the entity that gets added. Its faculty and class links point at
                        // it by navigation, so EF Core fills in their foreign keys on save.
                        var data = item.Staffing.STTeacherData;

                        // Teacher
                        data.TeacherID = item.Main.TeacherID;

                        // Teacher
                        db.ST_Teachers.Add(data);

                        // Faculty
                        if (item.Staffing.Faculties != null)
                        {
                            // Every listed faculty becomes a new link. No LinkID check is made
                            // here, unlike in UpdateST_Teachers.
                            foreach (var subItem in item.Staffing.Faculties)
                            {
                                // The ST_Teacher navigation is used instead of an ID, because the
                                // parent row has no key until SaveChangesAsync.
                                db.ST_TeacherFaculties.Add(new SelteRia.DBData.Primary.Model.ST_TeacherFaculty()
                                {
                                    ST_FileID = fileId,
                                    ST_FacultyID = subItem.FacultyID,
                                    ST_Teacher = data,
                                    MinimumLoad = subItem.MinimumLoad,
                                    MaximumLoad = subItem.MaximumLoad,
                                    CreatedBy=requestorId,
                                    CreatedOn = DatesAndTimes.Now,
                                    EditedBy=requestorId,
                                    EditedOn = DatesAndTimes.Now,
                                });
                            }
                        }
                        // Classes
                        if (item.Staffing.Classes != null)
                        {
                            // Each class link inserts a row and also queues a log entry.
                            foreach (var subItem in item.Staffing.Classes)
                            {
                                // SplitID is stored as ST_ConstraintSplitID. Current and
                                // AutoAllocated are copied from the incoming link as they are.
                                db.ST_TeacherClasses.Add(new ST_TeacherClass()
                                {
                                    ST_FileID = fileId,
                                    ST_ClassID = subItem.ClassID,
                                    ST_ConstraintSplitID = subItem.SplitID,
                                    ST_Teacher = data,
                                    Load = subItem.Load,
                                    Current=subItem.Current,
                                    AutoAllocated = subItem.AutoAllocated,
                                    CreatedBy = requestorId,
                                    CreatedOn = DatesAndTimes.Now,
                                    EditedBy = requestorId,
                                    EditedOn = DatesAndTimes.Now,
                                });
                                // The class code comes from ClassData.GetST_Class, awaited once
                                // per class link, so large batches add one lookup per link.
                                teacherClasses.Add(new TeacherClass()
                                {
                                    TeacherID=item.Staffing.ID,
                                    TeacherName=subItem.TeacherName,
                                    ClassCode=(await ClassData.GetST_Class(subItem.ClassID, requestorId))!.Code,
                                });
                            }
                        }
                    }

                    // Save new teachers to db
                    await db.SaveChangesAsync();
                    // Ensure order is sequential and unique (Because recycled do not get given an order)
                    int index = 1;
                    // Renumbers every teacher in the file from 1 by current Order, recycled ones
                    // included. For example, orders 3, 7 and 12 become 1, 2 and 3. The Teacher
                    // entities are tracked, so the second save writes the new values.
                    foreach (var item in db.ST_Teachers
                        .Where(a => a.ST_FileID == fileId)
                        .OrderBy(a => a.Teacher.Order)
                        .Select(a => a.Teacher))
                    {
                        item.Order = index++;
                    }
                    
                    // Save order updates to db
                    await db.SaveChangesAsync();

                    // The IDs on these entities are set now, because the first save has run.
                    foreach (var item in items)
                        result.Add(item.STTeacherData);

                    // Create logs
                    await Log.MultiLog(Log.Operation.Add, Log.DataType.STTeacher, null, null, "ID", null, "{FirstName} {LastName}", "Code", "Code", items.ToArray(), requestorId, schoolId, db);
                    // Saves the log rows added to this context by MultiLog.
                    await db.SaveChangesAsync();
                    
                    // Cleanup orders
                    await CleanupST_TeacherOrders(fileId, requestorId, result.Select(x => x.ID).ToArray());

                    // Class link logs are written only after the order cleanup, and use the
                    // context that is still open.
                    await Log.MultiLog(Log.Operation.Add, Log.DataType.STTeacherClassAssociation, null, null, "TeacherID", null, "{TeacherName}", "ClassCode", "ClassCode", teacherClasses.ToArray(), requestorId, schoolId, db);
                    await db.SaveChangesAsync();
                }
            }
            // Reads the new teachers back by ID. That call runs its own access check and leaves
            // out any teacher that is recycled.
            return await GetST_Teacher_List(result.Select(a => a.ID).ToArray(), true, requestorId);
        }
        /// <summary>
        /// Loads all of the file's teachers, recycled ones included, and gives them orders 1 to n.
        /// Where two orders are equal, a teacher in importantIds goes first. For example, A=2, B=2
        /// with B important, and C=5 become B=1, A=2, C=3.
        /// </summary>
        public static async Task CleanupST_TeacherOrders(int fileId, int requestorId, IEnumerable<int>? importantIds = null)
        {
            // Check if current user's school is in the same district
            await DataAccessSecurity.CheckSTFileAccess(fileId, requestorId);
            // A null list is treated as empty, so ties are then left to the sort alone.
            importantIds = importantIds ?? Array.Empty<int>();

            using (var db = new TDSContext(TDSContext.ConnectionType.Primary, false))
            {

                // Sort by existing order then by importance to define a new order
                var sortedTeachers = await db.ST_Teachers.Where(x => x.ST_FileID == fileId).ToListAsync();
                // List.Sort is not stable, so two teachers that tie and are both important, or
                // both not, can come out in either order.
                sortedTeachers.Sort((x1, x2) =>
                {
                    // This is the Order on the staffing row, compared first.
                    var result = x1.Order.CompareTo(x2.Order);
                    if (result != 0)
                    {
                        // Compare by order
                        return result;
                    }
                    else
                    {
                        // Check if one is important
                        var x1IsImportant = importantIds.Contains(x1.ID);
                        var x2IsImportant = importantIds.Contains(x2.ID);
                        if (x1IsImportant && !x2IsImportant)
                        {
                            // Puts the important teacher ahead when orders are equal.
                            return -1;
                        }
                        else if (!x1IsImportant && x2IsImportant)
                        {
                            // The mirror case keeps the comparer consistent in both directions.
                            return 1;
                        }
                        else
                        {
                            return 0;
                        }
                    }
                });
                // Set order to be unique and sequential.
                for (int i = 0; i < sortedTeachers.Count; i++)
                {
                    // Orders are one-based and have no gaps. An empty file gives an empty list,
                    // and the save then has nothing to write.
                    sortedTeachers[i].Order = i + 1;
                }
                await db.SaveChangesAsync();
            }

        }
        /// <summary>
        /// Returns null when the batch update returns nothing, for example when the teacher is
        /// recycled.
        /// </summary>
        public static async Task<ST_Teacher?> UpdateST_Teacher(int schoolId, ST_Teacher item, int requestorId)
        {
            return (await UpdateST_Teachers(schoolId, new[] { item }, requestorId)).FirstOrDefault();
        }
        /// <summary>
        /// Updates staffing teachers in one pass per item. It checks code and names, updates the
        /// edit stamps, adds, updates and removes faculty links by LinkID, and does the same for
        /// current class links. It then removes duplicate allocations and logs class links added
        /// and removed. The staffing work is retried after a concurrency conflict.
        /// </summary>
        public static async Task<IEnumerable<ST_Teacher>> UpdateST_Teachers(int schoolId, IEnumerable<ST_Teacher> items, int requestorId)
        {
            if (items.Any())
            {
                // Access is checked on the incoming IDs before the main records are changed.
                await DataAccessSecurity.CheckSTTeacherAccess(items.Select(p => p.ID).ToArray(), requestorId);
                // UpdateTDSTeachers runs once, before the retry loop and before the code and name
                // checks below, so a retry repeats only the staffing work.
                await SelteRia.Business.TeacherData.UpdateTDSTeachers(items.Cast<TDS_Teacher>().ToArray(), schoolId, requestorId);
                // Cleared for each item, so every log call covers only that item's class changes.
                List<TeacherClass> teacherClasses = new();
                List<TeacherClass> teacherClassesDeleted = new();
                // The loop ends when an attempt finishes, or rethrows after the third conflict.
                bool completed = false;
                int tryCount = 0;
                while (!completed)
                {
                    try
                    {
                        // Made again on each attempt, so change sets from a failed attempt are
                        // discarded with it.
                        var logs = new TypedLogChangeSetCollection<ST_Teacher>();
                        // A new context on each attempt drops the tracked state that caused the
                        // conflict.
                        using (var db = new TDSContext(TDSContext.ConnectionType.Primary, false))
                        {
                            db.Database.SetCommandTimeout(600);
                            foreach (var item in items)
                            {
                                // The change set records this item's ID, full name and code for
                                // the edit log.
                                var changeSet = new TypedLogChangeSet<ST_Teacher>(item.ID, item.FullName, item.Code, item);
                                teacherClasses.Clear();
                                teacherClassesDeleted.Clear();
                                var dbData = await db.ST_Teachers
                                    .Where(a => a.ID.Equals(item.ID))
                                    .FirstOrDefaultAsync();
                                // A code is unique per file. The teacher's own row is excluded, so
                                // keeping the same code passes.
                                if (await db.ST_Teachers
                                    .Where(a => a.Teacher.Code == item.Code && a.ST_FileID == dbData.ST_FileID && a.ID != item.ID)
                                    .AnyAsync())
                                {
                                    throw new InvalidInputException("The given code is currently in use by another teacher, please enter a unique code.");
                                }
                                // Codes must hold 1 to 15 characters. An empty code is rejected
                                // even if no other teacher has it.
                                if (string.IsNullOrEmpty(item.Code))
                                {
                                    throw new InvalidInputException("Teachers must have a code");
                                }
                                if (item.Code.Length > 15)
                                {
                                    throw new InvalidInputException("Teacher codes may only be up to 15 characters long");
                                }
                                // First names must hold 1 to 80 characters.
                                if (string.IsNullOrEmpty(item.FirstName))
                                {
                                    throw new InvalidInputException("Teachers must have a first name");
                                }
                                if (item.FirstName.Length > 80)
                                {
                                    throw new InvalidInputException("Teacher first names may only be up to 80 characters long");
                                }
                                // Last names must hold 1 to 80 characters, checked in the same way
                                // as first names.
                                if (string.IsNullOrEmpty(item.LastName))
                                {
                                    throw new InvalidInputException("Teachers must have a last name");
                                }
                                if (item.LastName.Length > 80)
                                {
                                    throw new InvalidInputException("Teacher last names may only be up to 80 characters long");
                                }
                                changeSet.LoggedChange(dbData, item, nameof(item.Order));
                                dbData.EditedBy = requestorId;
                                dbData.EditedOn = DatesAndTimes.Now;
                                // Faculty
                                var facultyIds = item.Faculties.Select(a => a.LinkID).ToArray();
                                var existingFaculties = await db.ST_TeacherFaculties
                                    .Where(a => a.ST_TeacherID.Equals(item.ID))
                                    .ToArrayAsync();
                                // The inbound link overwrites faculty, minimum load and maximum
                                // load on the existing row with the same ID.
                                foreach (var subItem in existingFaculties.Join(item.Faculties, a => a.ID, b => b.LinkID, (a, b) => new { Exitsing = a, Inbound = b }))
                                {
                                    subItem.Exitsing.ST_FacultyID = subItem.Inbound.FacultyID;
                                    subItem.Exitsing.MinimumLoad = subItem.Inbound.MinimumLoad;
                                    subItem.Exitsing.MaximumLoad = subItem.Inbound.MaximumLoad;
                                }
                                // A LinkID of 0 marks a link that is not yet stored.
                                foreach (var subItem in item.Faculties.Where(a => a.LinkID == 0))
                                {
                                    db.ST_TeacherFaculties.Add(new SelteRia.DBData.Primary.Model.ST_TeacherFaculty()
                                    {
                                        ST_FileID = item.FileID,
                                        ST_FacultyID = subItem.FacultyID,
                                        ST_Teacher = dbData,
                                        MinimumLoad = subItem.MinimumLoad,
                                        MaximumLoad = subItem.MaximumLoad,
                                        CreatedBy= requestorId,
                                        CreatedOn = DatesAndTimes.Now,
                                        EditedBy= requestorId,
                                        EditedOn = DatesAndTimes.Now,
                                    });
                                }
                                // This query reads the database, so rows inserted in this pass are
                                // not yet there and are never picked for removal.
                                var removeTeacherFaculties = await db.ST_TeacherFaculties
                                    .Where(a => a.ST_TeacherID.Equals(item.ID) && !facultyIds.Contains(a.ID))
                                    .ToArrayAsync();
                                db.ST_TeacherFaculties.RemoveRange(removeTeacherFaculties);
                                // Classes
                                var classLinkIds = item.Classes.Select(a => a.LinkID).ToArray();
                                var existingClasses = await db.ST_TeacherClasses
                                    .Where(a => a.ST_TeacherID.Equals(item.ID) && a.Current == true)
                                    .ToArrayAsync();
                                // Matches on class, split and Current rather than on LinkID, so an
                                // incoming link updates the Load of every current row for the same
                                // class and split. Current is cast to bool? to match the nullable
                                // column.
                                foreach (var subItem in existingClasses.Join(item.Classes, a => new { ClassID = a.ST_ClassID, SplitID = a.ST_ConstraintSplitID, Current = a.Current }, b => new { ClassID = b.ClassID, SplitID = b.SplitID, Current = (bool?)b.Current }, (a, b) => new { Exitsing = a, Inbound = b }))
                                {
                                    subItem.Exitsing.Load = subItem.Inbound.Load;
                                }
                                // A LinkID of 0 adds a new current or non-current row, as given,
                                // and queues an add log entry.
                                foreach (var subItem in item.Classes.Where(a => a.LinkID == 0))
                                {
                                    db.ST_TeacherClasses.Add(new ST_TeacherClass()
                                    {
                                        ST_FileID = item.FileID,
                                        ST_ClassID = subItem.ClassID,
                                        ST_ConstraintSplitID = subItem.SplitID,
                                        ST_Teacher = dbData,
                                        Load = subItem.Load,
                                        Current=subItem.Current,
                                        AutoAllocated=subItem.AutoAllocated,
                                        CreatedBy = requestorId,
                                        CreatedOn = DatesAndTimes.Now,
                                        EditedBy = requestorId,
                                        EditedOn = DatesAndTimes.Now,
                                    });
                                    teacherClasses.Add(new TeacherClass()
                                    {
                                        TeacherID = item.ID,
                                        TeacherName = item.FullName,
                                        ClassCode = (await ClassData.GetST_Class(subItem.ClassID, requestorId)).Code,
                                    });

                                }
                                // Removes current rows whose ID is missing from the incoming
                                // LinkIDs.
                                var removeTeacherClasses = await db.ST_TeacherClasses
                                    .Where(a => a.ST_TeacherID.Equals(item.ID) && !classLinkIds.Contains(a.ID) && a.Current==true)
                                    .ToArrayAsync();
                                db.ST_TeacherClasses.RemoveRange(removeTeacherClasses);
                                // Update Allocations
                                var dup = await db.ST_TeacherClasses
                                    .Where(a => a.ST_TeacherID.Equals(item.ID) && a.Current==true)
                                    .ToArrayAsync();
                                // Keeps one row ID for each class and split pair. For example,
                                // current rows 20 and 21 for class 9 with no split leave only one
                                // of them. Which one is kept depends on the order the query
                                // returns, since it has no OrderBy.
                                int[] allocation = dup
                                    .GroupBy(a => new { ClassID = a.ST_ClassID, SplitID = a.ST_ConstraintSplitID })
                                    .Select(a => a.FirstOrDefault().ID)
                                    .ToArray();
                                // Every current row outside the kept IDs is marked for removal.
                                var remove = await db.ST_TeacherClasses
                                    .Where(a => a.ST_TeacherID.Equals(item.ID) && a.Current == true && !allocation.Contains(a.ID))
                                    .ToArrayAsync();
                                db.ST_TeacherClasses.RemoveRange(remove);
                                // Runs before the save, so the database still holds the rows
                                // marked for removal above, and they can be named in the delete
                                // log.
                                foreach (var teacherClassItem in await db.ST_TeacherClasses.Where(a => a.ST_TeacherID.Equals(item.ID) && a.Current==true && (!allocation.Contains(a.ID) || !classLinkIds.Contains(a.ID))).Distinct().ToArrayAsync())
                                {
                                    // Each removed link is logged with the class code from a
                                    // separate ClassData lookup.
                                    teacherClassesDeleted.Add(new TeacherClass()
                                    {
                                        TeacherID = item.ID,
                                        TeacherName = item.FullName,
                                        ClassCode = (await ClassData.GetST_Class(teacherClassItem.ST_ClassID, requestorId)).Code,
                                    });
                                }
                                logs.Add(changeSet);
                                await Log.MultiLog(Log.Operation.Add, Log.DataType.STTeacherClassAssociation, null, null, "TeacherID", null, "{TeacherName}", "ClassCode", "ClassCode", teacherClasses.ToArray(), requestorId, schoolId, db);
                                await Log.MultiLog(Log.Operation.Delete, Log.DataType.STTeacherClassAssociation, null, null, "TeacherID", null, "{TeacherName}", "ClassCode", "ClassCode", teacherClassesDeleted.ToArray(), requestorId, schoolId, db);
                                // Saves after each item. If a conflict arises on a later item, the
                                // earlier items are already saved, and the retry goes through them
                                // again.
                                await db.SaveChangesAsync();
                            }
                            // The edit change sets for all items are logged together, once the
                            // last item is saved.
                            await Log.LogTypedChangeSet(Log.Operation.Edit, Log.DataType.STTeacher, null, null, logs, requestorId, db);
                            await db.SaveChangesAsync();
                            completed = true;
                        }
                    }
                    catch (DbUpdateConcurrencyException)
                    {
                        tryCount++;
                        // At most three attempts are made. Validation errors and other exceptions
                        // are not caught and pass straight out.
                        if (tryCount >= 3)
                        {
                            throw;
                        }
                    }
                }
            }
            // Recycled teachers are left out of the returned list.
            return await GetST_Teacher_List(items.Select(a => a.ID).ToArray(), true, requestorId);
        }
        /// <summary>
        /// Changes only what LoggedChange copies and the edit stamps. No code or name checks, link
        /// changes, renumbering or retry take place. Everything is saved in one call at the end.
        /// </summary>
        public static async Task<IEnumerable<ST_Teacher>> UpdateST_TeacherOrders(int schoolId, IEnumerable<ST_Teacher> items, int requestorId)
        {
            if (items.Any())
            {
                await DataAccessSecurity.CheckSTTeacherAccess(items.Select(p => p.ID).ToArray(), requestorId);

                var logs = new TypedLogChangeSetCollection<ST_Teacher>();
                using (var db = new TDSContext(TDSContext.ConnectionType.Primary, false))
                {
                    foreach (var item in items)
                    {
                        // Unlike UpdateST_Teachers, this change set is also given the school ID.
                        var changeSet = new TypedLogChangeSet<ST_Teacher>(item.ID, item.FullName, item.Code, item, null, schoolId);
                        var dbData = await db.ST_Teachers
                            .Where(a => a.ID.Equals(item.ID))
                            .FirstOrDefaultAsync();
                        changeSet.LoggedChange(dbData, item, nameof(item.Order));
                        dbData.EditedBy = requestorId;
                        dbData.EditedOn = DatesAndTimes.Now;
                        logs.Add(changeSet);
                    }
                    await Log.LogTypedChangeSet(Log.Operation.Edit, Log.DataType.STTeacher, null, null, logs, requestorId, db);
                    // The log rows and the teacher changes are written together in this single
                    // save.
                    await db.SaveChangesAsync();
                }
            }
            return await GetST_Teacher_List(items.Select(a => a.ID).ToArray(), true, requestorId);
        }
        /// <summary>
        /// Takes every current class allocation of the teachers in the file away, as UpdateST_Teachers does for a class
        /// left out of a teacher's list; the teachers, their faculties and earlier allocations stay.
        /// </summary>
        public static async Task RemoveAllStaffing(int fileId, IEnumerable<int> teacherIds, int schoolId, int requestorId)
        {
            // Both checks must pass: access to the file and access to every listed teacher.
            await DataAccessSecurity.CheckSTFileAccess(fileId, requestorId);
            await DataAccessSecurity.CheckSTTeacherAccess(teacherIds, requestorId);
            using (var db = new TDSContext(TDSContext.ConnectionType.Primary, false))
            {
                // Projects the teacher names and class code in the same query, so no lookup per
                // row is needed. Listed teachers that are not in the file match nothing.
                var removed = await db.ST_TeacherClasses
                    .Where(a => a.ST_FileID == fileId && teacherIds.Contains(a.ST_TeacherID) && a.Current == true)
                    .Select(a => new { Link = a, a.ST_Teacher.Teacher.Person.FirstName, a.ST_Teacher.Teacher.Person.LastName, a.ST_Class.Code })
                    .ToArrayAsync();
                db.ST_TeacherClasses.RemoveRange(removed.Select(a => a.Link));
                // The log name is first and last name joined by one space.
                var teacherClassesDeleted = removed.Select(a => new TeacherClass() { TeacherID = a.Link.ST_TeacherID, TeacherName = a.FirstName + " " + a.LastName, ClassCode = a.Code }).ToArray();
                // The delete log is added before the save, so the removals and their log rows are
                // saved in one call.
                await Log.MultiLog(Log.Operation.Delete, Log.DataType.STTeacherClassAssociation, null, null, "TeacherID", null, "{TeacherName}", "ClassCode", "ClassCode", teacherClassesDeleted, requestorId, schoolId, db);
                await db.SaveChangesAsync();
            }
        }
        /// <summary>
        /// Wraps the batch method for a single ID.
        /// </summary>
        public static async Task RecycleST_Teacher(int itemId, int requestorId)
        {
            await RecycleST_Teachers(new[] { itemId }, requestorId);
        }
        /// <summary>
        /// Marks the teachers as recycled without touching their order, faculties or class links.
        /// </summary>
        public static async Task RecycleST_Teachers(IEnumerable<int> itemIds, int requestorId)
        {
            await DataAccessSecurity.CheckSTTeacherAccess(itemIds, requestorId);
            var items = new List<ST_Teacher>();
            using (var db = new TDSContext(TDSContext.ConnectionType.Primary, false))
            {
                db.Database.SetCommandTimeout(600);
                foreach (var item in await db.ST_Teachers.Where(p => itemIds.Contains(p.ID)).ToArrayAsync())
                {
                    // The model is taken before RecycledOn is set, so the log records the teacher
                    // as it was before recycling.
                    items.Add(new ST_Teacher(item));
                    item.RecycledOn = DatesAndTimes.Now;
                    item.RecycledBy = requestorId;
                }
                // Save recycle changes
                await db.SaveChangesAsync();
            }
            // Create logs
            var schoolId = (await FileData.GetST_File(items.FirstOrDefault().FileID, requestorId))?.SchoolID;
            // The context is already disposed here, so no context is passed to MultiLog. The
            // school is taken from the first teacher's file and used for the whole batch.
            await Log.MultiLog(Log.Operation.Recycle, Log.DataType.STTeacher, null, null, "ID", "{FirstName} {LastName}", "ID", "ID", items.ToArray(), requestorId, schoolId);
        }

        /// <summary>
        /// Wraps the batch method for a single ID.
        /// </summary>
        public static async Task RestoreST_Teacher(int itemId, int requestorId)
        {
            await RestoreST_Teachers(new[] { itemId }, requestorId);
        }
        /// <summary>
        /// Clears RecycledOn and RecycledBy, so the teachers appear again when notRecycled is true.
        /// Their orders are left as they were.
        /// </summary>
        public static async Task RestoreST_Teachers(IEnumerable<int> itemIds, int requestorId)
        {
            await DataAccessSecurity.CheckSTTeacherAccess(itemIds, requestorId);
            var items = new List<ST_Teacher>();
            using (var db = new TDSContext(TDSContext.ConnectionType.Primary, false))
            {
                db.Database.SetCommandTimeout(600);
                foreach (var item in await db.ST_Teachers.Where(p => itemIds.Contains(p.ID)).ToArrayAsync())
                {
                    items.Add(new ST_Teacher(item));
                    item.RecycledOn = null;
                    item.RecycledBy = null;
                }
                // Save restore changes
                await db.SaveChangesAsync();
            }
            // Create logs
            var schoolId = (await FileData.GetST_File(items.FirstOrDefault().FileID, requestorId))?.SchoolID;
            // The school is taken from the first teacher's file, as in the recycle path.
            await Log.MultiLog(Log.Operation.Restore, Log.DataType.STTeacher, null, null, "ID", "{FirstName} {LastName}", "ID", "ID", items.ToArray(), requestorId, schoolId);
        }

        /// <summary>
        /// Wraps the batch method for a single ID.
        /// </summary>
        public static async Task DeleteST_Teacher(int itemId, int requestorId)
        {
            await DeleteST_Teachers(new[] { itemId }, requestorId);
        }
        /// <summary>
        /// Removes the teachers together with the class, faculty and constraint rows reached
        /// through their collections, in one save. It then renumbers the affected files and logs
        /// the deletion.
        /// </summary>
        public static async Task DeleteST_Teachers(IEnumerable<int> itemIds, int requestorId)
        {
            await DataAccessSecurity.CheckSTTeacherAccess(itemIds, requestorId);
            var items = new List<ST_Teacher>();
            using (var db = new TDSContext(TDSContext.ConnectionType.Primary, false))
            {
                db.Database.SetCommandTimeout(600);
                // Files
                List<int> files = new List<int>();
                // The loaded entities provide the distinct file IDs for renumbering and the models
                // used for the log.
                var temp = await db.ST_Teachers.Where(p => itemIds.Contains(p.ID)).ToArrayAsync();
                foreach (var item in temp)
                {
                    if (!files.Contains(item.ST_FileID))
                    {
                        files.Add(item.ST_FileID);
                    }
                    items.Add(new ST_Teacher(item));
                }

                // Dependent rows are removed in the same save as their teacher.
                db.ST_TeacherClasses.RemoveRange(temp.SelectMany(a => a.ST_TeacherClasses));
                db.ST_TeacherFaculties.RemoveRange(temp.SelectMany(a => a.ST_TeacherFaculties));
                db.ST_Constraints.RemoveRange(temp.SelectMany(a => a.ST_Constraints));
                db.ST_Teachers.RemoveRange(temp);
                await db.SaveChangesAsync();
                // Ensure order is sequential and unique (Because recycled do not get given an order)
                int index = 1;
                // One counter runs across every affected file. With teachers from two files, the
                // numbers interleave by current order rather than starting again at 1 in each
                // file.
                foreach (var item in await db.ST_Teachers
                    .Where(a => files.ToArray().Contains(a.ST_FileID))
                    .OrderBy(a => a.Teacher.Order)
                    .Select(a => a.Teacher)
                    .ToArrayAsync())
                {
                    item.Order = index++;
                }
                // Save order updates to db
                await db.SaveChangesAsync();
            }
            // Create logs
            var schoolId = (await FileData.GetST_File(items.FirstOrDefault().FileID, requestorId))?.SchoolID;
            // The delete log runs after the context is disposed, and uses the school of the first
            // teacher's file.
            await Log.MultiLog(Log.Operation.Delete, Log.DataType.STTeacher, null, null, "ID", "{FirstName} {LastName}", "ID", "ID", items.ToArray(), requestorId, schoolId);
        }
    }
}
