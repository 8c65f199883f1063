/*
 * Imports teacher-related rows from a TDF file into the database context and reconciles them with
 * the rows already stored for the same TT_File. Each Import_Create method left-joins the import
 * rows to the existing entities by a key. It builds a new entity where nothing matches, overwrites
 * the imported fields, and passes only the new entities to AddRange, so matched entities are
 * changed in place. The faculty-link and unavailability imports receive already resolved
 * TT_Faculty, TT_Period and TT_Teacher collections, which they use to turn file keys into database
 * IDs. The Import_Get methods return this file's existing rows as arrays, and nothing here saves
 * the context.
 */
using System.Collections.Generic;
using System.Linq;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;
using SelteRia.FileIO.ReaderWriters;
using SelteRia.Model;
using SelteRia.Model.IOMapping;
using ZenvaFen;
using Teacher = SelteRia.DBData.Primary.Model.Teacher;

namespace SelteRia.DataManagers
{
    public partial class TDFFileManager : DataFileManager<TDF, TDFFileReaderWriter>
    {
        /// <summary>
        /// Teachers are matched on TeacherKey against Teacher.Key. Existing teachers that are
        /// absent from importData are left as they are and are not removed.
        /// </summary>
        private void Import_CreateTeachers(TT_File file, IEnumerable<TDS_Teacher> importData, TDSContext db)
        {
            // get existing
            var existingData = db.TT_Teachers.Where(a => a.TT_FileID == file.ID);

            // arrange lists for adding and updating
            var add = new List<TT_Teacher>();
            var update = new List<TT_Teacher>();

            // create / update items
            var order = 1;
            // GroupJoin plus DefaultIfEmpty and SelectMany forms a left outer join, giving one row
            // per matching existing teacher or one row with b null. For example, with import keys
            // A and B where only A exists, the rows are (A, existing A) and (B, null). An import
            // key that matches two stored teachers updates both, and duplicated new import keys
            // create separate teachers.
            foreach (var row in importData.GroupJoin(existingData, a => a.TeacherKey, b => b.Teacher.Key, (a, b) => new { a, b = b.DefaultIfEmpty() }).SelectMany(a => a.b, (a, b) => new { a.a, b }))
            {
                // get existing or new
                var item = row.b;
                // A null b means no stored teacher has this key, so a full TT_Teacher, Teacher and
                // Person graph is created.
                if (item == null)
                {
                    item = new TT_Teacher
                    {
                        TT_FileID = file.ID,
                        Teacher = new Teacher
                        {
                            Key = row.a.TeacherKey,
                            Person = new Person
                            {
                                Gender = "N",
                                Status = true,
                                CreatedOn = DatesAndTimes.Now,
                                CreatedBy = UserContext,
                                EditedOn = DatesAndTimes.Now,
                                EditedBy = UserContext,
                                SchoolPeople = new SchoolPerson[]
                                {
                                    new SchoolPerson
                                    {
                                        // Each new person is linked to the current school through
                                        // a single SchoolPerson.
                                        SchoolID = DataContainer.SchoolID,
                                    },
                                },
                            },
                            CreatedOn = DatesAndTimes.Now,
                            CreatedBy = UserContext,
                            EditedOn = DatesAndTimes.Now,
                            EditedBy = UserContext,
                        },
                        CreatedOn = DatesAndTimes.Now,
                        CreatedBy = UserContext,
                        EditedOn = DatesAndTimes.Now,
                        EditedBy = UserContext,
                    };
                }

                // Order counts joined rows from 1 in import order, so an import row that matched
                // two existing teachers uses two numbers.
                item.Teacher.Order = order++;
                item.Teacher.Code = row.a.Code;
                // Null text fields from the import are stored as empty strings, while Code and the
                // numeric fields are copied as they are.
                item.Teacher.Person.Title = row.a.Title ?? "";
                item.Teacher.Person.FirstName = row.a.FirstName ?? "";
                item.Teacher.Person.MiddleName = row.a.MiddleName ?? "";
                item.Teacher.Person.LastName = row.a.LastName ?? "";
                item.Teacher.DaysUnavailable = row.a.DaysUnavailable;
                item.Teacher.PeriodsUnavailable = row.a.PeriodsUnavailable;
                item.Teacher.ProposedAllotment = row.a.ProposedAllotment;
                item.Teacher.ProposedLoad = row.a.ProposedLoad;
                item.Teacher.MaxYDLoad = row.a.MaxYDLoad;
                item.Teacher.ConsecutivePeriods = row.a.ConsecutivePeriods;
                item.Teacher.PeriodsOff = row.a.PeriodsOff;
                item.Teacher.SpareField1 = row.a.SpareField1 ?? "";
                item.Teacher.SpareField2 = row.a.SpareField2 ?? "";
                item.Teacher.SpareField3 = row.a.SpareField3 ?? "";

                // add/update
                if (item.ID <= 0)
                {
                    // An ID of zero or less marks an entity that has not been saved yet, so only
                    // these entities are queued for AddRange.
                    add.Add(item);
                }
                else
                {
                    update.Add(item);
                }
            }

            // add
            db.TT_Teachers.AddRange(add);
        }

        private IEnumerable<TT_TeacherFaculty> Import_GetFacultyTeachers(TT_File file, TDSContext db)
        {
            // get existing
            return db.TT_TeacherFaculties.Where(a => a.TT_FileID == file.ID).ToArray();
        }

        private void Import_CreateFacultyTeachers(TT_File file, IEnumerable<FacultyTeacher> importData, IEnumerable<TT_Faculty> importData2, IEnumerable<TT_Teacher> importData3, TDSContext db)
        {
            // get existing user faculty teachers
            var existingData = db.TT_TeacherFaculties.Where(a => a.TT_FileID == file.ID);

            // arrange lists for adding and updating
            var add = new List<TT_TeacherFaculty>();
            var update = new List<TT_TeacherFaculty>();

            // create / update items
            foreach (var row in importData.Join(importData2, a => a.FacultyID, b => b.Faculty.Key, (a, b) => new { a, b }).Join(importData3, a => a.a.TeacherID, c => c.Teacher.Key, (a, c) => new { TT_FacultyID = a.b.ID, TT_TeacherID = c.ID }).GroupJoin(existingData, a => new { a.TT_FacultyID, a.TT_TeacherID }, b => new { b.TT_FacultyID, b.TT_TeacherID }, (a, b) => new { a, b = b.DefaultIfEmpty() }).SelectMany(a => a.b, (a, b) => new { a.a, b }))
            {
                // get existing or new
                var item = row.b;
                if (item == null)
                {
                    // New links get the file ID and audit fields, while existing links keep
                    // theirs.
                    item = new TT_TeacherFaculty { TT_FileID = file.ID, CreatedOn = DatesAndTimes.Now, CreatedBy = UserContext, EditedOn = DatesAndTimes.Now, EditedBy = UserContext };
                }

                item.TT_FacultyID = row.a.TT_FacultyID;
                item.TT_TeacherID = row.a.TT_TeacherID;
                // Minimum and maximum loads are reset to zero on every import, including for links
                // that already exist.
                item.MinimumLoad = decimal.Zero;
                item.MaximumLoad = decimal.Zero;

                // add/update
                if (item.ID <= 0)
                {
                    add.Add(item);
                }
                else
                {
                    update.Add(item);
                }
            }

            // add
            db.TT_TeacherFaculties.AddRange(add);
        }

        private IEnumerable<TT_TeacherUnavailable> Import_GetTeacherUnavailables(TT_File file, TDSContext db)
        {
            // get existing
            return db.TT_TeacherUnavailables.Where(a => a.TT_FileID == file.ID).ToArray();
        }

        private void Import_CreateTeacherUnavailables(TT_File file, IEnumerable<TeacherUnavailable> importData, IEnumerable<TT_Period> importData2, IEnumerable<TT_Teacher> importData3, TDSContext db)
        {
            // get existing
            var existingData = db.TT_TeacherUnavailables.Where(a => a.TT_FileID == file.ID);

            // arrange lists for adding and updating
            var add = new List<TT_TeacherUnavailable>();
            var update = new List<TT_TeacherUnavailable>();

            // create / update items
            foreach (var row in importData.Join(importData2, a => a.PeriodID, b => b.Key, (a, b) => new { a, b }).Join(importData3, a => a.a.TeacherID, b => b.Teacher.Key, (a, b) => new { a.a, a.b, c = b }).Select(a => new { TT_TeacherID = a.c.ID, TT_PeriodID = a.b.ID, Reason = a.a.Reason }).GroupJoin(existingData, a => new { a.TT_TeacherID, a.TT_PeriodID }, b => new { b.TT_TeacherID, b.TT_PeriodID }, (a, b) => new { a, b = b.DefaultIfEmpty() }).SelectMany(a => a.b, (a, b) => new { a.a, b }))
            {
                // get existing or new
                var item = row.b;
                if (item == null)
                {
                    // New unavailability rows are given only the file ID, with no audit fields.
                    item = new TT_TeacherUnavailable { TT_FileID = file.ID };
                }

                item.TT_TeacherID = row.a.TT_TeacherID;
                item.TT_PeriodID = row.a.TT_PeriodID;
                // The Reason from the import replaces any stored reason for the same teacher and
                // period.
                item.Reason = row.a.Reason;

                // add/update
                if (item.ID <= 0)
                {
                    add.Add(item);
                }
                else
                {
                    update.Add(item);
                }
            }

            // add
            db.TT_TeacherUnavailables.AddRange(add);
        }

        private IEnumerable<TT_Subject> Import_GetSubjects(TT_File file, TDSContext db)
        {
            // get existing
            return db.TT_Subjects.Where(a => a.TT_FileID == file.ID).ToArray();
        }
    }
}
