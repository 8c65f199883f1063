/*
 * Reads and imports a timetable file's faculties and students through the database context. Each
 * Import_Get method loads every row of one entity tied to a given TT_File into an array. The
 * create methods left-join the imported records to the file's existing rows by key. They update
 * matched rows in place, build new wrapped entities with audit fields for the rest, and stage only
 * the new ones with AddRange. Faculty groups are handled before plain faculties, because faculties
 * link to groups built earlier in the same call.
 */
using System.Collections.Generic;
using Microsoft.Data.SqlClient;
using System.Linq;
using SelteRia.Model;
using SelteRia.DBData.Primary;
using ZenvaFen;
using SelteRia.FileIO;
using SelteRia.FileIO.ReaderWriters;
using SelteRia.DBData.Primary.Model;
using SelteRia.Model.IOMapping;
using EFCore.BulkExtensions;
using System.Runtime.CompilerServices;
using Microsoft.EntityFrameworkCore;
using System.Net.Http.Headers;
using System.Runtime.ExceptionServices;
using Student = SelteRia.DBData.Primary.Model.Student;

namespace SelteRia.DataManagers
{
    public partial class TDFFileManager : DataFileManager<TDF, TDFFileReaderWriter>
    {
        /// <summary>
        /// Runs the query at once with ToArray, so callers get a fixed snapshot of the file's
        /// faculties. No parent filter is applied, so groups and plain faculties both come back.
        /// </summary>
        IEnumerable<TT_Faculty> Import_GetFaculties(TT_File file, TDSContext db)
        {
            return db.TT_Faculties
                 .Where(a => a.TT_FileID == file.ID)
                 .ToArray();
        }
        /// <summary>
        /// importData holds faculty groups and importData2 holds plain faculties, and both become
        /// TT_Faculty rows. The method only edits and stages entities in db; nothing here calls
        /// SaveChanges.
        /// </summary>
        void Import_CreateFaculties(TT_File file, IEnumerable<FacultyGroup> importData, IEnumerable<SelteRia.Model.IOMapping.Faculty> importData2, TDSContext db)
        {

            // Groups are looked up among the TT_Faculty rows with no parent (TT_FacultyID null);
            // plain faculties among all the file's rows, as a faculty with no group has no parent
            // either. Keys are per faculty, so the two passes never match each other's records.
            var existingData = db.TT_Faculties
                .Where(a => a.TT_FileID == file.ID && a.TT_FacultyID == null);

            var existingData2 = db.TT_Faculties
            .Where(a => a.TT_FileID == file.ID);


            // Rows with no saved ID collect here, and they are the only ones passed to AddRange.
            // Matched rows are changed in place on the entities the query returned.
            var newRecords = new List<TT_Faculty>();
            var updatedRecords = new List<TT_Faculty>();

            // Holds every group from the first pass, new or existing, so the second pass can
            // attach faculties to a group created in this same call.
            var ttFacultiesCollection = new List<TT_Faculty>();
            // In this left join, an import row with no match yields one pair with ExistingData
            // null, and a row matching two existing rows yields two pairs. Duplicate GUIDs in the
            // import with no match create one new record each.
            foreach (var i in
                 from a in importData
                 join b in existingData on a.MyGuid equals b.Faculty.Key into grp
                 from c in grp.DefaultIfEmpty()
                 select new { NewData = a, ExistingData = c })
            {
                var imr = i.ExistingData
                    ?? new TT_Faculty
                    {
                        TT_FileID = file.ID,
                        Faculty = new SelteRia.DBData.Primary.Model.Faculty
                        {
                            SchoolID = DataContainer.SchoolID,
                            Key = i.NewData.MyGuid,
                            CreatedOn = DatesAndTimes.Now,
                            CreatedBy = UserContext,
                            EditedOn = DatesAndTimes.Now,
                            EditedBy = UserContext,

                        },
                        CreatedOn = DatesAndTimes.Now,
                        CreatedBy = UserContext,
                        EditedOn = DatesAndTimes.Now,
                        EditedBy = UserContext
                    };

                // Group codes get a leading "&". A null FacultyGroupCode gives Code "&", since
                // string concatenation treats null as empty, while Name falls back to "". For code
                // "SCI", Code is "&SCI" and Name is "SCI".
                imr.Faculty.Code = "&" + i.NewData.FacultyGroupCode;
                imr.Faculty.Name = i.NewData.FacultyGroupCode ?? "";
                // New entities still hold the default ID of 0, so this check tells unsaved rows
                // from loaded ones.
                if (imr.ID <= 0)
                {
                    newRecords.Add(imr);
                }
                else
                {
                    updatedRecords.Add(imr);
                }
                ttFacultiesCollection.Add(imr);
            }

            // The second left join matches each faculty's FacultyGroupID against the keys of the
            // groups collected above.
            foreach (var i in
             from a in importData2
             join b in existingData2 on a.MyGuid equals b.Faculty.Key into grp
             from c in grp.DefaultIfEmpty()
             join d in ttFacultiesCollection on a.FacultyGroupID equals d.Faculty.Key into grp2
             from e in grp2.DefaultIfEmpty()
             select new { NewData = a, ExistingData = c, Group = e })
            {
                var imr = i.ExistingData
                    ?? new TT_Faculty
                    {
                        TT_FileID = file.ID,
                        Faculty = new SelteRia.DBData.Primary.Model.Faculty
                        {
                            SchoolID = DataContainer.SchoolID,
                            Key = i.NewData.MyGuid,
                            CreatedOn = DatesAndTimes.Now,
                            CreatedBy = UserContext,
                            EditedOn = DatesAndTimes.Now,
                            EditedBy = UserContext,

                        },

                        CreatedOn = DatesAndTimes.Now,
                        CreatedBy = UserContext,
                        EditedOn = DatesAndTimes.Now,
                        EditedBy = UserContext
                    };

                // When no group matches, an existing faculty keeps its current parent, and a new
                // faculty is left with none.
                if (i.Group != null)
                {
                    // The link is set through the navigation rather than an ID, so it holds even
                    // when the group is new and has no ID yet.
                    imr.TT_FacultyNavigation = i.Group;
                }
                // Unlike Name, Code is copied as is, null included.
                imr.Faculty.Code = i.NewData.FacultyCode;
                imr.Faculty.Name = i.NewData.FacultyName ?? "";

                if (imr.ID <= 0)
                {
                    newRecords.Add(imr);
                }
                else
                {
                    updatedRecords.Add(imr);
                }

            }

            //new data
            db.TT_Faculties.AddRange(newRecords);
        }
        /// <summary>
        /// Runs the query at once and returns every student row of the file as an array.
        /// </summary>
        IEnumerable<TT_Student> Import_GetStudents(TT_File file, TDSContext db)
        {
            return db.TT_Students
                 .Where(a => a.TT_FileID == file.ID)
                 .ToArray();
        }
        /// <summary>
        /// Matches imported students to the file's TT_Student rows by StudentKey. Matches have
        /// their name and class fields overwritten, and the rest get new Student and Person
        /// records.
        /// </summary>
        void Import_CreateStudents(TT_File file, IEnumerable<NORLAVEX_Student> importData, TDSContext db)
        {

            var existingData = db.TT_Students
                .Where(a => a.TT_FileID == file.ID);

            var newRecords = new List<TT_Student>();
            var updatedRecords = new List<TT_Student>();







            // Numbers are given in the order the join yields pairs, starting at 1, and they
            // overwrite existing students' numbers too. Three imported students get 1, 2 and 3.
            int num = 1;
            foreach (var i in
                 from a in importData
                 join b in existingData on a.StudentKey equals b.Student.Key into grp
                 from c in grp.DefaultIfEmpty()
                 select new { NewData = a, ExistingData = c })
            {
                // New people start with gender "N", Status true and one SchoolPerson for the
                // current school. Existing people keep these values, as only the fields below are
                // written.
                var imr = i.ExistingData
                    ?? new TT_Student
                    {
                        TT_FileID = file.ID,
                        Student = new Student
                        {
                            Key = i.NewData.StudentKey,
                            Person = new Person
                            {
                                Gender = "N",
                                Status = true,
                                CreatedOn = DatesAndTimes.Now,
                                CreatedBy = UserContext,
                                EditedOn = DatesAndTimes.Now,
                                EditedBy = UserContext,
                                SchoolPeople = new SchoolPerson[] { new SchoolPerson { SchoolID = DataContainer.SchoolID } }
                            },
                            CreatedOn = DatesAndTimes.Now,
                            CreatedBy = UserContext,
                            EditedOn = DatesAndTimes.Now,
                            EditedBy = UserContext,
                        },
                        CreatedOn = DatesAndTimes.Now,
                        CreatedBy = UserContext,
                        EditedOn = DatesAndTimes.Now,
                        EditedBy = UserContext
                    };



                imr.Student.Number = num++;
                // Code is copied as is; every other text field below falls back to "" when the
                // import value is null.
                imr.Student.Code = i.NewData.Code;
                imr.Student.Person.Title = i.NewData.Title ?? "";
                imr.Student.Person.FirstName = i.NewData.FirstName ?? "";
                imr.Student.Person.MiddleName = i.NewData.MiddleName ?? "";
                imr.Student.Person.LastName = i.NewData.LastName ?? "";
                imr.Student.YearLevel = i.NewData.YearLevel ?? "";
                imr.Student.House = i.NewData.House ?? "";
                imr.Student.HomeGroup = i.NewData.HomeGroup ?? "";
                imr.Student.RollClass = i.NewData.RollClass ?? "";
                imr.Student.BOSCode = i.NewData.BOSCode ?? "";
                imr.Student.SpareField1 = i.NewData.SpareField1 ?? "";
                imr.Student.SpareField2 = i.NewData.SpareField2 ?? "";
                imr.Student.SpareField3 = i.NewData.SpareField3 ?? "";

                if (imr.ID <= 0)
                {
                    newRecords.Add(imr);
                }
                else
                {
                    updatedRecords.Add(imr);
                }

            }

            // Only unsaved students are staged here; matched ones carry their edits on the loaded
            // entities.
            db.TT_Students.AddRange(newRecords);
        }
        /// <summary>
        /// Reads every teacher row of the file into an array; no teacher import is done in this
        /// code.
        /// </summary>
        IEnumerable<TT_Teacher> Import_GetTeachers(TT_File file, TDSContext db)
        {
            return db.TT_Teachers
                 .Where(a => a.TT_FileID == file.ID)
                 .ToArray();
        }
    }
}
