using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;
using SelteRia.FileIO.ReaderWriters;
using SelteRia.Model;
using SelteRia.Model.IOMapping;
using Faculty = SelteRia.Model.IOMapping.Faculty;

namespace SelteRia.DataManagers
{
    /// <summary>
    /// Inherits from TypedFileManager to provide functionality for handling data files.
    /// </summary>
    /// <remarks>
    /// This class is designed to manage data files associated with a specific type.
    /// It delegates the reading, writing, or processing of files to an underlying 
    /// DataFileReaderWriter, promoting separation of concerns and flexibility in file handling operations.
    /// </remarks>
    /// <typeparam name="T">The type of the entity that this data file manager handles. Must inherit from DataFile.</typeparam>
    /// <typeparam name="U">The type of the reader-writer used by this data file manager. Must inherit from DataFileReaderWriter.</typeparam>
    public abstract partial class DataFileManager<T, U> : TypedFileManager<T> where T : DataFile where U : DataFileReaderWriter
    {

        /// <summary>
        /// Processes faculties from an imported archive and synchronizes them with the local database.
        /// </summary>
        /// <param name="importFaculties">A collection of Faculty entities from the imported archive.</param>
        /// <param name="importFacultyGroups">A collection of FacultyGroup entities from the imported archive.</param>
        /// <param name="importFacultyTeachers">A collection of FacultyTeacher entities from the imported archive.</param>
        /// <param name="tdArchiveId">The ID of the archive associated with the import.</param>
        /// <returns>A dictionary containing the faculty IDs from the imported archive mapped to their corresponding IDs in the local database.</returns>
        protected async Task<Dictionary<Guid, int>> ProcessImportFacultiesArchive(IEnumerable<Faculty> importFaculties, IEnumerable<FacultyGroup> importFacultyGroups, IEnumerable<FacultyTeacher> importFacultyTeachers, int tdArchiveId)
        {
            // Duplicates by MyGuid collapse to the last occurrence, so a later entry in the import
            // overrides an earlier one with the same key.
            List<FacultyGroup> importFacultyGroupList = importFacultyGroups.GroupBy(a => a.MyGuid).Select(b => b.Last()).ToList();
            List<Faculty> importFacultyList = importFaculties.GroupBy(a => a.MyGuid).Select(b => b.Last()).ToList();
            // Faculty-teacher links are deduplicated on the (FacultyID, TeacherID) pair, keeping
            // the last; these IDs are import-side keys, not database ids.
            List<FacultyTeacher> importFacultyTeacherList = importFacultyTeachers.GroupBy(a => new { a.FacultyID, a.TeacherID }).Select(b => b.Last()).ToList();

            Dictionary<Guid, int> facultyIdLookup = new Dictionary<Guid, int>();

            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary, false, true))
            {

                db.Database.SetCommandTimeout(300);

                #region Faculty Groups
                var existingFacultyGroups = await db.Archive_FacultyGroups.Where(a => a.Archive_TDID == tdArchiveId).ToArrayAsync();
                // Existing groups are first reduced to one row per Key, so only the first of any
                // duplicate stored keys is updated; the rest are left untouched by the update
                // pass.
                var diffQueryFacultyGroups = importFacultyGroupList.GroupJoin(existingFacultyGroups.GroupBy(r => r.Key).Select(r => r.First()), (p => (Guid?)p.MyGuid), (q => q.Key), (p, q2) => new { p, q2 })
                    .SelectMany(a => a.q2.DefaultIfEmpty(), (a, q) => new
                    {
                        Import = a.p,
                        Existing = q,
                        Order = importFacultyGroupList.IndexOf(a.p) + 1
                    }).ToArray();

                foreach (var item in diffQueryFacultyGroups.Where(p => p.Existing != null))
                {
                    item.Existing!.Code = item.Import.FacultyGroupCode;
                    item.Existing!.Name = item.Import.FacultyGroupName;
                    item.Existing!.Order = item.Order;
                }
                db.Archive_FacultyGroups.AddRange(diffQueryFacultyGroups.Where(a => a.Existing == null).Select(a => new Archive_FacultyGroup
                {
                    Code = a.Import.FacultyGroupCode,
                    Name = a.Import.FacultyGroupName,
                    Order = a.Order,
                    Key = a.Import.MyGuid,
                    Archive_TDID = tdArchiveId
                }).ToArray());

                // New groups must be saved before the id lookup below so their generated IDs can
                // be read back.
                await db.SaveChangesAsync();

                // Fac Group on the list of Faculties exist in the DB, clean up if it does not.
                Guid?[] keepgroupIds = importFacultyGroupList.Select(a => (Guid?)a.MyGuid).ToArray();
                // Removal uses the snapshot taken before the insert, so groups added in this call
                // are never candidates for deletion.
                db.Archive_FacultyGroups.RemoveRange(existingFacultyGroups.Where(a => !keepgroupIds.Contains(a.Key)).ToArray());

                await db.SaveChangesAsync();

                // Keys are read with .Value, so every group row in this archive must have a
                // non-null Key or this throws; duplicate keys would also make the dictionary build
                // fail.
                var facultyGroupIdLookup 
                    = await db.Archive_FacultyGroups.Where(a => a.Archive_TDID == tdArchiveId).ToDictionaryAsync(a => a.Key.Value, a => a.ID);
                #endregion

                #region Faculty

                var existingFaculties = await db.Archive_Faculties.Where(a => a.Archive_TDID == tdArchiveId).ToArrayAsync();
                var diffQueryFaculties = importFacultyList.GroupJoin(existingFaculties.GroupBy(r => r.FacultyKey).Select(r => r.First()), (p => (Guid?)p.MyGuid), (q => q.FacultyKey), (p, q2) => new { p, q2 })
                    .SelectMany(a => a.q2.DefaultIfEmpty(), (a, q) => new
                    {
                        Import = a.p,
                        Existing = q,
                        Order = importFacultyList.IndexOf(a.p) + 1
                    }).ToArray();

                foreach (var item in diffQueryFaculties.Where(p => p.Existing != null))
                {
                    item.Existing!.Code = item.Import.FacultyCode;
                    item.Existing!.Name = item.Import.FacultyName;
                    // LoadLimit is divided by 100 before the cast, so an import value of 250 is
                    // stored as 2.5; if LoadLimit is an integral type the division truncates
                    // first, giving 2.
                    item.Existing!.LoadLimit = item.Import.LoadLimit / 100;
                    // An import faculty whose FacultyGroupID is not among the imported groups
                    // throws KeyNotFoundException here, because the lookup only holds groups kept
                    // above.
                    item.Existing!.FacultyGroupID = item.Import.FacultyGroupID.HasValue
                        ? facultyGroupIdLookup[item.Import.FacultyGroupID.Value]
                        : null;

                    item.Existing!.Order = item.Order;
                }
                db.Archive_Faculties.AddRange(diffQueryFaculties.Where(a => a.Existing == null).Select(a => new Archive_Faculty
                {
                    Code = a.Import.FacultyCode,
                    Name = a.Import.FacultyName,
                    Order = a.Order,
                    LoadLimit = a.Import.LoadLimit / 100,
                    FacultyGroupID = a.Import.FacultyGroupID.HasValue
                        ? facultyGroupIdLookup[a.Import.FacultyGroupID.Value]
                        : null,
                    FacultyKey = a.Import.MyGuid,
                    Archive_TDID = tdArchiveId
                }));

                // Faculties are saved before removing stale ones so the lookup below includes the
                // new IDs.
                await db.SaveChangesAsync();

                // Faculties on the list of Faculties exist in the DB, clean up if it does not.
                Guid?[] keepFacIds = importFacultyList.Select(a => (Guid?)a.MyGuid).ToArray();
                db.Archive_Faculties.RemoveRange(existingFaculties.Where(a => !keepFacIds.Contains(a.FacultyKey)).ToArray());

                await db.SaveChangesAsync();

                // This lookup is the method's return value and covers every faculty now stored for
                // the archive, not only the imported ones.
                facultyIdLookup = await db.Archive_Faculties.Where(a => a.Archive_TDID == tdArchiveId).ToDictionaryAsync(a => a.FacultyKey!.Value, a => a.ID);



                #endregion

                #region Faculty Teachers

                // Teachers without a TeacherKey cannot be matched to import links and are
                // excluded.
                var teacherIdLookup
                    = await db.Archive_Teachers.Where(a => a.Archive_TDID == tdArchiveId && a.TeacherKey != null).ToDictionaryAsync(a => a.TeacherKey!.Value, a => a.ID);

                var existingFacultyTeachers
                    = await db.Archive_FacultyTeachers.Include(a => a.Teacher).Where(a => a.Teacher.Archive_TDID == tdArchiveId).ToArrayAsync();

                // Inner joins drop any import link whose teacher or faculty is unknown in this
                // archive; such links are silently skipped rather than added.
                var diffQueryFacultyTeachers =
                    importFacultyTeacherList
                    .Join(teacherIdLookup, p => p.TeacherID, r => r.Key, (p, r) => new { p, r })
                    .Join(facultyIdLookup, p => p.p.FacultyID, s => s.Key, (a, s) => new { a, s })
                    .GroupJoin(existingFacultyTeachers, a => new { r = a.a.r.Value, s = a.s.Value }, q => new { r = q.TeacherID, s = q.FacultyID }, (a, q2) => new { a, q2 = q2.DefaultIfEmpty() })
                    .SelectMany(a => a.q2, (a, q) => new
                    {
                        ImportFacultyTeacher = a.a.a.p,
                        ExistingFacultyTeacher = q,
                        Faculty = a.a.s.Value,
                        Teacher = a.a.a.r.Value
                    }).ToArray();

                // Matched links already hold these same IDs, since matching was on those two
                // values, so this pass changes nothing in practice.
                foreach (var item in diffQueryFacultyTeachers.Where(p => p.ExistingFacultyTeacher != null))
                {
                    item.ExistingFacultyTeacher!.FacultyID = item.Faculty;
                    item.ExistingFacultyTeacher!.TeacherID = item.Teacher;
                }
                db.Archive_FacultyTeachers.AddRange(diffQueryFacultyTeachers.Where(a => a.ExistingFacultyTeacher == null).Select(a => new Archive_FacultyTeacher
                {
                    FacultyID = a.Faculty,
                    TeacherID = a.Teacher
                }).ToArray());

                // Clean up Teacher in a Faculty when it no longer exist
                db.Archive_FacultyTeachers.RemoveRange(
                    existingFacultyTeachers
                    .Join(teacherIdLookup, p => p.TeacherID, s => s.Value, (p, s) => new { p, s })
                    .Join(facultyIdLookup, a => a.p.FacultyID, t => t.Value, (a, t) => new { a, t })
                    .GroupJoin(importFacultyTeacherList, a => new { r = a.a.s.Key, s = a.t.Key }, q => new { r = q.TeacherID, s = q.FacultyID }, (a, q2) => new { a, q2 })
                    .SelectMany(a => a.q2.DefaultIfEmpty(), (a, q) => new { a, q })
                    .Where(a => a.q == null)
                    .Select(a => a.a.a.a.p).ToArray());

                // Link inserts and removals are committed together in this single save.
                await db.SaveChangesAsync();
                #endregion
            }

            return facultyIdLookup;
        }

    }
}
