/*
 * Timetabling students within one timetable file are counted, read, listed, given defaults, added,
 * updated, recycled, restored and deleted here. Each method that reaches the database awaits a
 * DataAccessSecurity check before opening its own Primary TDSContext, which is disposed before the
 * method returns. Single-item methods wrap their argument in a one-element array and delegate to
 * the batch methods. The add path validates each item, creates its underlying student through
 * Business.StudentData.AddTDSStudents, links the returned StudentID, stages the row, then logs,
 * saves and re-reads the rows. Updates are validated here but written by
 * Business.StudentData.UpdateTDSStudents.
 */
using SelteRia.DBData.Primary;
using SelteRia.Model.Timetabling;
using ZenvaFen;
using static SelteRia.Business.ImportExport;
using Microsoft.EntityFrameworkCore;
using SelteRia.DBData.Primary.Model;
using SelteRia.Logging;
using SelteRia.Model;
using SelteRia.Business;
using TT_Student = SelteRia.Model.Timetabling.TT_Student;
using StudentRow = SelteRia.DBData.Primary.Model.TT_Student;

namespace SelteRia.Business.Timetabling
{
    public class StudentData
    {
        #region Count and Get

        /// <summary>
        /// Counts every row in the file, recycled or not, because no RecycledOn filter is applied.
        /// </summary>
        public static async Task<int> GetTT_StudentCount(int fileId, int requestorId)
        {
            await DataAccessSecurity.CheckTTFileAccess(
                fileId,
                requestorId);

            int result = 0;

            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                result = await db.TT_Students.Where(p => p.TT_FileID.Equals(fileId)).CountAsync();
            }

            return result;
        }

        /// <summary>
        /// Returns null when no row has the given ID; the access check runs first either way.
        /// </summary>
        public static async Task<TT_Student?> GetTT_Student(long itemId, int requestorId)
        {
            await DataAccessSecurity.CheckTTStudentAccess(
                itemId,
                requestorId);

            TT_Student? result = null;

            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                var query = await db.TT_Students
                    .Where(p => p.ID.Equals(itemId)).FirstOrDefaultAsync();

                if (query != null)
                {
                    result = new TT_Student(query);
                }
            }

            return result;
        }

        /// <summary>
        /// The file's students with their student and person rows, filtered on RecycledOn the same
        /// way as TeacherData.GetTT_Teacher_List.
        /// </summary>
        public static async Task<IEnumerable<TT_Student>> GetTT_Student_List(int fileId, bool notRecycled, int requestorId)
        {
            await DataAccessSecurity.CheckTTFileAccess(fileId, requestorId);

            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                var query = await db.TT_Students
                    .Include(p => p.Student).ThenInclude(p => p.Person)
                    .Where(p => notRecycled || !p.RecycledOn.HasValue)
                    .Where(p => p.TT_FileID.Equals(fileId))
                    .ToListAsync();

                // The rows are materialised and converted before the context is disposed at the
                // end of the using block.
                return query.Select(p => new TT_Student(p)).ToList();
            }
        }

        /// <summary>
        /// The fileId argument is not used here and FileID is left at 0. AddTT_Students overwrites
        /// it with its own fileId before staging the row. Every breach allowance starts as true,
        /// and both audit pairs are stamped with the requestor and the current time.
        /// </summary>
        public static TT_Student GetNewTT_Student(int fileId, string code, int requestorId)
        {
            return new TT_Student()
            {
                FileID = 0,
                Code = code,
                Title = "",
                FirstName = "New Student",
                LastName = "New Student",
                Status = true,
                AllowPrerequisiteBreaches = true,
                AllowGenderBreaches = true,
                AllowUnitBreaches = true,
                AllowMinPreferenceBreaches = true,
                
                CreatedBy = requestorId,
                EditedBy = requestorId,
                CreatedOn = DatesAndTimes.Now,
                EditedOn = DatesAndTimes.Now
            };
        }
        #endregion
        #region Add

        public static async Task<TT_Student> AddTT_Student(string code, int fileId, int schoolId, int requestorId)
        {
            // Builds a default student for the code, then goes through the normal single-item add
            // path, so the same validation and student creation apply.
            return await AddTT_Student(
                GetNewTT_Student(fileId, code, requestorId),
                fileId,
                schoolId,
                requestorId);
        }

        public static async Task<TT_Student> AddTT_Student(TT_Student item, int fileId, int schoolId, int requestorId)
        {
            // The one-element batch either throws on validation or returns the re-read row. The
            // null-forgiving FirstOrDefault takes that single result.
            return (await AddTT_Students(new TT_Student[] { item }, fileId, schoolId, requestorId)).FirstOrDefault()!;
        }

        public static async Task<IEnumerable<TT_Student>> AddTT_Students(IEnumerable<TT_Student> items, int fileId, int schoolId, int requestorId)
        {
            List<TT_Student> result = new List<TT_Student>();
            // An empty sequence returns an empty list with no access check and no database work.
            if (items.Any())
            {
                //user must have same access to all modules
                await DataAccessSecurity.CheckTTFileAccess(
                    fileId,
                    requestorId);
                List<StudentRow> outData = new List<StudentRow>();

                using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
                {
                    // Raises the command timeout to 600 seconds for this context, since the batch
                    // runs one query per item.
                    db.Database.SetCommandTimeout(600);

                    foreach (TT_Student item in items)
                    {
                        // A positive ID marks a row that already exists, which must go through
                        // UpdateTT_Students instead.
                        if (item.ID > 0)
                        {
                            throw new Exception("An existing student cannot be added, it must be updated");
                        }

                        // Uniqueness is checked against stored rows in this file, matched through
                        // the linked student's Code. Rows staged earlier in the same batch are not
                        // saved until SaveChangesAsync, so this query does not see them.
                        if (await db.TT_Students.Where(a => a.Student.Code == item.Code && a.TT_FileID == fileId).AnyAsync())
                        {
                            throw new Exception("The given code is currently in use by another student, please enter a unique code.");
                        }

                        // The first failing check throws and ends the whole batch before
                        // SaveChangesAsync, so no staged row from this context is saved. The
                        // limits are 30 characters for the code and 80 for each name; an empty
                        // string fails just as null does.
                        if (item.Code == null || item.Code.Length == 0)
                        {
                            throw new Exception("Students must have a code");
                        }

                        if (item.Code.Length > 30)
                        {
                            throw new Exception("Student codes may only be up to 30 characters long");
                        }

                        if (item.FirstName == null || item.FirstName.Length == 0)
                        {
                            throw new Exception("Students must have a first name");
                        }

                        if (item.FirstName.Length > 80)
                        {
                            throw new Exception("Student first names may only be up to 80 characters long");
                        }

                        if (item.LastName == null || item.LastName.Length == 0)
                        {
                            throw new Exception("Student must have a last name");
                        }

                        if (item.LastName.Length > 80)
                        {
                            throw new Exception("Student last names may only be up to 80 characters long");
                        }

                        //make sure we're not looking at a populated object
                        if (!item.HasData)
                        {
                            // Defaults are applied only to items without a populated backing row.
                            // A null YearLevel becomes "0", and both audit pairs are stamped with
                            // the requestor and the current time. Items that already carry data
                            // keep their own audit values.
                            item.YearLevel = item.YearLevel == null ? "0" : item.YearLevel;
                            item.CreatedOn = DatesAndTimes.Now;
                            item.CreatedBy = requestorId;
                            item.EditedOn = DatesAndTimes.Now;
                            item.EditedBy = requestorId;
                        }

                        // Forces the row into the target file, replacing any FileID the caller
                        // set, such as the 0 from GetNewTT_Student.
                        item.FileID = fileId;

                        StudentRow data = item.Data;

                        // The item is passed as a NORLAVEX_Student to create the underlying
                        // student record for the given school. The first returned StudentID links
                        // this timetable row to it.
                        data.StudentID = (await Business.StudentData.AddTDSStudents(new NORLAVEX_Student[] { item }, schoolId, requestorId)).First().StudentID;

                        // The row is only staged here; nothing is written to this context until
                        // the save below.
                        db.TT_Students.Add(data);

                        outData.Add(data);
                    }

                    // The log call receives this context and the school ID and runs before
                    // SaveChangesAsync. This ordering differs from recycle, restore and delete,
                    // which log only after their context is disposed.
                    await Log.MultiLog(Log.Operation.Add, Log.DataType.TTStudent, null, null, "StudentID", null, "{FirstName} {LastName}", "Code", "Code", items.ToArray(), requestorId, schoolId, db);

                    await db.SaveChangesAsync();

                    // After the save, the generated keys are on the rows in outData. The inserted
                    // rows are re-read by those IDs to build the returned models.
                    foreach (StudentRow item in await db.TT_Students.Where(a => outData.Select(b => b.ID).Contains(a.ID)).ToArrayAsync())
                    {
                        result.Add(new TT_Student(item));
                    }
                    
                    // Updating IDs within the objects that have been inserted
                    foreach (TT_Student item in result)
                    {
                        item.RefreshIDs();
                    }
                }
            }

            return result;
        }
        #endregion
        #region Update

        public static async Task<TT_Student?> UpdateTT_Student(TT_Student item, int schoolId, int requestorId)
        {
            // Returns the caller's own object from the batch result rather than a reloaded copy.
            return (await UpdateTT_Students(new TT_Student[] { item }, schoolId, requestorId)).FirstOrDefault();
        }

        public static async Task<IEnumerable<TT_Student>?> UpdateTT_Students(IEnumerable<TT_Student> items, int schoolId, int requestorId)
        {
            // An empty sequence skips the access check and is returned as is.
            if (items.Any())
            {
                //user must have same access to all modules
                await DataAccessSecurity.CheckTTStudentAccess(
                    items.Select(p => p.ID).ToArray(),
                    requestorId);

                using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
                {
                    db.Database.SetCommandTimeout(600);

                    foreach (TT_Student item in items)
                    {
                        // The stored row supplies TT_FileID, so the duplicate check looks in the
                        // file the student is saved in rather than trusting the incoming item. The
                        // check excludes the student's own ID.
                        StudentRow dbData = await db.TT_Students.Where(a => a.ID.Equals(item.ID)).FirstOrDefaultAsync();

                        if (await db.TT_Students.Where(a => a.Student.Code == item.Code && a.TT_FileID == dbData.TT_FileID && a.ID != item.ID).AnyAsync())
                        {
                            throw new Exception("The given code is currently in use by another student, please enter a unique code.");
                        }

                        if (item.Code == null || item.Code.Length == 0)
                        {
                            throw new Exception("Students must have a code");
                        }

                        if (item.Code.Length > 30)
                        {
                            throw new Exception("Student codes may only be up to 30 characters long");
                        }

                        if (item.FirstName == null || item.FirstName.Length == 0)
                        {
                            throw new Exception("Students must have a first name");
                        }

                        if (item.FirstName.Length > 80)
                        {
                            throw new Exception("Student first names may only be up to 80 characters long");
                        }

                        if (item.LastName == null || item.LastName.Length == 0)
                        {
                            throw new Exception("Student must have a last name");
                        }

                        if (item.LastName.Length > 80)
                        {
                            throw new Exception("Student last names may only be up to 80 characters long");
                        }
                    }

                    // This runs only after every item has passed validation, so one bad item stops
                    // the whole batch from reaching the update. This context is used only for
                    // reads and is never saved; each item must be castable to NORLAVEX_Student.
                    await Business.StudentData.UpdateTDSStudents(items.Cast<NORLAVEX_Student>().ToArray(), schoolId, requestorId);
                }
            }
            // Returns the input sequence itself, not values read back from the database.
            return items;
        }
        #endregion
        #region Recycle

        public static async Task RecycleTT_Student(long itemId, int requestorId)
        {
            await RecycleTT_Students(new long[] { itemId }, requestorId);
        }

        /// <summary>
        /// IDs with no matching row are skipped without error, because only the rows found are
        /// changed and logged.
        /// </summary>
        public static async Task RecycleTT_Students(IEnumerable<long> itemIds, int requestorId)
        {
            //user must have same access to all modules
            await DataAccessSecurity.CheckTTStudentAccess(
                itemIds,
                requestorId);

            List<TT_Student> items = new List<TT_Student>();

            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                db.Database.SetCommandTimeout(600);

                foreach (var row in await db.TT_Students
                        .Where(p => itemIds.Contains(p.ID)).ToArrayAsync())
                {
                    // Model objects built from the rows feed the log call, which runs after the
                    // context is gone.
                    items.Add(new TT_Student(row));

                    // Recycling is a soft delete: the row stays, and GetTT_Student_List with
                    // notRecycled false stops returning it.
                    row.RecycledOn = DatesAndTimes.Now;
                    row.RecycledBy = requestorId;
                }

                await db.SaveChangesAsync();
            }

            // Logging happens after the save has completed and without the context being passed
            // in.
            await Log.MultiLog(Log.Operation.Recycle, Log.DataType.TTStudent, null, null, "StudentID", "{FirstName} {LastName}", "Code", "Code", items.ToArray(), requestorId);
        }
        #endregion
        #region Restore

        public static async Task RestoreTT_Student(long itemId, int requestorId)
        {
            await RestoreTT_Students(new long[] { itemId }, requestorId);
        }

        public static async Task RestoreTT_Students(IEnumerable<long> itemIds, int requestorId)
        {
            //user must have same access to all modules
            await DataAccessSecurity.CheckTTStudentAccess(
                itemIds,
                requestorId);

            List<TT_Student> items = new List<TT_Student>();

            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                db.Database.SetCommandTimeout(600);

                foreach (var row in await db.TT_Students
                        .Where(p => itemIds.Contains(p.ID)).ToArrayAsync())
                {
                    items.Add(new TT_Student(row));

                    // Clearing both fields lets the row pass the !RecycledOn.HasValue filter in
                    // GetTT_Student_List again.
                    row.RecycledOn = null;
                    row.RecycledBy = null;
                }

                await db.SaveChangesAsync();
            }

            await Log.MultiLog(Log.Operation.Restore, Log.DataType.TTStudent, null, null, "StudentID", "{FirstName} {LastName}", "Code", "Code", items.ToArray(), requestorId);
        }
        #endregion
        #region Delete

        public static async Task DeleteTT_Student(long itemId, int requestorId)
        {
            await DeleteTT_Students(new long[] { itemId }, requestorId);
        }

        public static async Task DeleteTT_Students(IEnumerable<long> itemIds, int requestorId)
        {
            //user must have same access to all modules
            await DataAccessSecurity.CheckTTStudentAccess(
                itemIds,
                requestorId);

            List<TT_Student> items = new List<TT_Student>();

            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                db.Database.SetCommandTimeout(600);

                // The rows are materialised so the same array can build the log models and then be
                // passed to RemoveRange.
                StudentRow[] temp = await db.TT_Students
                    .Where(p => itemIds.Contains(p.ID))
                    .ToArrayAsync();

                foreach (StudentRow item in temp)
                {
                    items.Add(new TT_Student(item));
                }

                // Unlike recycling, the rows are removed from the table when SaveChangesAsync
                // runs.
                db.TT_Students.RemoveRange(temp);

                await db.SaveChangesAsync();
            }

            // Log entries are built from the models captured before removal, as the rows no longer
            // exist at this point.
            await Log.MultiLog(Log.Operation.Delete, Log.DataType.TTStudent, null, null, "StudentID", "{FirstName} {LastName}", "Code", "Code", items.ToArray(), requestorId);
        }
        #endregion
    }
}
