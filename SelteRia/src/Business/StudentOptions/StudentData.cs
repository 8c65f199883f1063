/*
 * Manages the students placed in a student-options file through its SO_Student rows. It counts and
 * lists a file's non-recycled rows, imports school students into the file, edits their file-level
 * values, and removes rows. Every method awaits an access check for the requestor before it opens
 * a primary TDSContext. Each write adds its log rows through that same context, so one
 * SaveChangesAsync stores the data and the log together.
 */
using SelteRia.DBData.Primary;
using DB = SelteRia.DBData.Primary.Model;
using SelteRia.Logging;
using SelteRia.Model.StudentOptions;
using Microsoft.EntityFrameworkCore;
using ZenvaFen.Security.Errors;

namespace SelteRia.Business.StudentOptions
{
    /// <summary>
    /// The students placed in a file (its SO_Student rows over the school's students), in the simplified CRUD form of
    /// LineData. The file-level values are the row's own: year level, roll class, home group, house, units to assign,
    /// locked lessons and order; a student's preferences stay with the file's import.
    /// </summary>
    public class StudentData
    {
        /// <summary>
        /// Rows with RecycledOn set are left out of the count.
        /// </summary>
        public static async Task<int> GetStudentCount(int fileId, int requestorId)
        {
            await DataAccessSecurity.CheckSOFileAccess(fileId, requestorId);
            using (TDSContext ctx = new(TDSContext.ConnectionType.Primary))
                return await ctx.SO_Students.CountAsync(a => a.SO_FileID == fileId && a.RecycledOn == null);
        }

        /// <summary>
        /// Uses the same filter as GetStudentCount, so the list length matches the count.
        /// </summary>
        public static async Task<IEnumerable<SO_Student>> GetStudentList(int fileId, int requestorId)
        {
            await DataAccessSecurity.CheckSOFileAccess(fileId, requestorId);
            using (TDSContext ctx = new(TDSContext.ConnectionType.Primary))
                return await ctx.SO_Students.Where(a => a.SO_FileID == fileId && a.RecycledOn == null).Select(SO_Student.Projection).ToArrayAsync();
        }

        /// <summary>
        /// Places the school's students in the file, taking their file-level values from the student; students already
        /// in the file are skipped. Returns the added students inside a File object, as SubjectData.ImportSubjects does.
        /// </summary>
        public static async Task<SO_File> ImportStudents(IEnumerable<int> studentIds, int fileId, int requestorId)
        {
            await DataAccessSecurity.CheckSOFileAccess(fileId, requestorId);
            await DataAccessSecurity.CheckStudentAccess(studentIds, requestorId);
            using (TDSContext ctx = new(TDSContext.ConnectionType.Primary))
            {
                // This does not filter on RecycledOn, so a student whose row in this file is
                // recycled also counts as existing and is not added again.
                int[] existing = await ctx.SO_Students.Where(a => a.SO_FileID == fileId && studentIds.Contains(a.StudentID)).Select(a => a.StudentID).ToArrayAsync();
                // For example, if ids 1, 2 and 3 are requested and 2 is already in the file, rows
                // are built for 1 and 3. An id with no Student row is dropped without error.
                DB.Student[] students = await ctx.Students.Where(a => studentIds.Contains(a.StudentID) && !existing.Contains(a.StudentID)).ToArrayAsync();
                DB.SO_Student[] added = students.Select(a => new DB.SO_Student
                {
                    SO_FileID = fileId, StudentID = a.StudentID,
                    YearLevel = a.YearLevel, RollClass = a.RollClass, HomeGroup = a.HomeGroup, House = a.House,
                    UnitsToAssign = a.UnitsToAssign, Number = a.Number,
                    CreatedBy = requestorId, CreatedOn = DateTime.UtcNow,
                    EditedBy = requestorId, EditedOn = DateTime.UtcNow
                }).ToArray();
                // The rows are only tracked here; the database assigns their IDs at the save
                // below.
                await ctx.SO_Students.AddRangeAsync(added);
                // The log rows join the context's save.
                await Log.MultiLog(Log.Operation.Add, Log.DataType.SOStudent, ImportExport.FileType.StudentOptions, fileId, "StudentID", "Code",
                    "Code", "Code", students, requestorId, ctx);
                await ctx.SaveChangesAsync();
                // This must run after SaveChangesAsync, because the IDs are only populated once
                // the rows are inserted.
                long[] ids = added.Select(a => a.ID).ToArray();
                // Only Students is set on the returned file, and it holds just the rows added by
                // this call.
                return new SO_File
                {
                    Students = await ctx.SO_Students.Where(a => ids.Contains(a.ID)).Select(SO_Student.Projection).ToArrayAsync()
                };
            }
        }

        public static async Task<IEnumerable<SO_Student>> UpdateStudents(IEnumerable<SO_Student> items, int requestorId)
        {
            await DataAccessSecurity.CheckSOStudentAccess(items.Select(a => a.ID), requestorId);
            TypedLogChangeSetCollection<SO_Student> logs = [];
            using (TDSContext ctx = new(TDSContext.ConnectionType.Primary))
            {
                // An ID of 0 marks a row that has never been saved. The whole batch is rejected
                // before anything is read.
                if (items.Any(a => a.ID == 0))
                    throw new InvalidInputException("New records cannot be updated, they must be added");
                long[] ids = items.Select(a => a.ID).ToArray();
                DB.SO_Student[] dbItems = await ctx.SO_Students.Where(a => ids.Contains(a.ID)).ToArrayAsync();
                foreach (SO_Student item in items)
                {
                    DB.SO_Student? dbItem = dbItems.FirstOrDefault(a => a.ID == item.ID);
                    // An item whose ID has no matching row is skipped here but is still part of
                    // the returned collection.
                    if (dbItem == null) continue;
                    TypedLogChangeSet<SO_Student> changeSet = new(item.ID, item.Code, item.ID.ToString(), item);
                    changeSet.LoggedChange(dbItem, item, "YearLevel");
                    changeSet.LoggedChange(dbItem, item, "RollClass");
                    changeSet.LoggedChange(dbItem, item, "HomeGroup");
                    changeSet.LoggedChange(dbItem, item, "House");
                    changeSet.LoggedChange(dbItem, item, "UnitsToAssign");
                    changeSet.LoggedChange(dbItem, item, "LockLessons");
                    changeSet.LoggedChange(dbItem, item, "Number", "Order");
                    // The edit stamp is set on every matched row, even when no tracked field
                    // differs.
                    dbItem.EditedBy = requestorId;
                    dbItem.EditedOn = DateTime.UtcNow;
                    logs.Add(changeSet);
                }
                // The file ID comes from the first loaded row and is null when no IDs matched. The
                // whole batch is logged under that one file.
                await Log.LogTypedChangeSet(Log.Operation.Edit, Log.DataType.SOStudent, ImportExport.FileType.StudentOptions, dbItems.FirstOrDefault()?.SO_FileID, logs, requestorId, ctx);
                await ctx.SaveChangesAsync();
            }

            // The caller's own objects are returned as passed in; they are not re-read from the
            // database.
            return items;
        }

        /// <summary>
        /// Takes the students out of their files; the school's students stay.
        /// </summary>
        public static async Task DeleteStudents(IEnumerable<long> studentIds, int requestorId)
        {
            await DataAccessSecurity.CheckSOStudentAccess(studentIds, requestorId);
            using (TDSContext ctx = new(TDSContext.ConnectionType.Primary))
            {
                // Student is included because the log records the linked Student entities rather
                // than the SO_Student rows. Only the SO_Student rows are removed.
                DB.SO_Student[] items = await ctx.SO_Students.Include(a => a.Student).Where(a => studentIds.Contains(a.ID)).ToArrayAsync();
                ctx.SO_Students.RemoveRange(items);
                // As in UpdateStudents, the first row's file ID labels the whole batch, and it is
                // null when nothing matched.
                await Log.MultiLog(Log.Operation.Delete, Log.DataType.SOStudent, ImportExport.FileType.StudentOptions, items.FirstOrDefault()?.SO_FileID, "StudentID", "Code",
                    "Code", "Code", items.Select(a => a.Student), requestorId, ctx);
                await ctx.SaveChangesAsync();
            }
        }
    }
}
