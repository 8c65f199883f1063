/*
 * Manages a school's Course Manager file records: counting, listing, creating, loading, deleting,
 * and importing the contents of a TDF timetable file into one. File_Import is the main path. It
 * finds or creates the file header by name. It then reconciles days, periods, teachers, rooms,
 * classes, lessons, class enrolments and linked files in that order, saving after each stage
 * because later stages read the database IDs of rows written earlier, through dictionaries keyed
 * by the import's own identifiers. BuildFileLinks then points each linked-file row at a preference
 * file of the same name. Every method opens its own TDSContext, so no state is shared between
 * calls.
 */
using static SelteRia.Business.ImportExport;
using Microsoft.EntityFrameworkCore;
using SelteRia.DataManagers;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;
using SelteRia.FileIO.ReaderWriters;
using SelteRia.Model;
using SelteRia.Model.CourseManager;
using SelteRia.Model.IOMapping;
using ZenvaFen;
using ZenvaFen.Dependency;
using CM_Class = SelteRia.DBData.Primary.Model.CM_Class;
using CM_Day = SelteRia.DBData.Primary.Model.CM_Day;
using CM_Lesson = SelteRia.DBData.Primary.Model.CM_Lesson;
using CM_Period = SelteRia.DBData.Primary.Model.CM_Period;
using CM_Room = SelteRia.DBData.Primary.Model.CM_Room;
using CM_Teacher = SelteRia.DBData.Primary.Model.CM_Teacher;

namespace SelteRia.Business.CourseManager;

// Inside the namespace so it wins over SelteRia.Path.
using Path = System.IO.Path;
using Room = SelteRia.Model.IOMapping.Room;

public partial class FileData
{
    #region Course manager file methods

    /// <summary>
    /// Gets the number of Course Manager files at a school
    /// </summary>
    /// <param name="schoolId"></param>
    /// <param name="requestorId"></param>
    /// <returns></returns>
    public static async Task<int> GetCM_FileCount(int schoolId, int requestorId)
    {
        // The access check is awaited before a context is opened, so no query runs ahead of it.
        await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);

        int result = 0;

        using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary, false, false))
        {
            // Recycled files are included in this count. GetCM_File_List with notRecycled set to
            // true leaves them out, so the two numbers can differ.
            result = db.CM_Files.Where(p => p.SchoolID == schoolId).Count();
        }

        return result;
    }

    /// <summary>
    /// Gets a list of Course Manager files at a school
    /// </summary>
    /// <param name="schoolId"></param>
    /// <param name="notRecycled"></param>
    /// <param name="requestorId"></param>
    /// <returns></returns>
    public static async Task<IEnumerable<Model.CourseManager.CM_File>> GetCM_File_List(int schoolId, bool notRecycled, int requestorId)
    {
        // notRecycled true keeps only files whose RecycledOn is null; false returns recycled files
        // as well.
        await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);

        List<Model.CourseManager.CM_File> result = new List<Model.CourseManager.CM_File>();

        using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary, false, false))
        {
            // This is a left join from files to their linked preference files. DefaultIfEmpty
            // yields one row with a null link for a file with no links, so that file still
            // appears. AsEnumerable moves the grouping into memory. For example, a file with two
            // links gives two rows and one group of two, while a file with none gives one row
            // whose group holds a single null.
            IEnumerable<IGrouping<DBData.Primary.Model.CM_File, CM_FileWPFile>> files = db.CM_Files.Where(p => p.SchoolID == schoolId &&
                                                                (!notRecycled || p.RecycledOn == null))
                                                                .SelectMany(p => p.CM_FileWPFiles.DefaultIfEmpty(), (a, b) => new { a, b })
                                                                .AsEnumerable()
                                                                .GroupBy(a => a.a, a => a.b);

            foreach (IGrouping<DBData.Primary.Model.CM_File, CM_FileWPFile> file in files)
            {
                // The null filter removes the placeholder row from DefaultIfEmpty, so a file
                // without links gets an empty array rather than one null entry.
                result.Add(new Model.CourseManager.CM_File(file.Key, file.Where(a => a != null).ToArray()));
            }
        }

        return result;
    }

    /// <summary>
    /// Gets an existing or a new Course Manager file
    /// </summary>
    /// <param name="name"></param>
    /// <param name="requestorId"></param>
    /// <returns></returns>
    public static Model.CourseManager.CM_File GetNewCM_File(string name, int requestorId)
    {
        // The entity is never added to a context, so its ID stays 0. AddCM_Files and File_Import
        // use that 0 to treat the file as new. Code is a fresh random GUID string.
        return new Model.CourseManager.CM_File(new DBData.Primary.Model.CM_File
        {
            Code = Guid.NewGuid().ToString(),
            Name = name,
            CreatedBy = requestorId,
            EditedBy = requestorId,
            CreatedOn = DatesAndTimes.Now,
            EditedOn = DatesAndTimes.Now
        });
    }

    /// <summary>
    /// Gets an existing Course Manager file by ID
    /// </summary>
    /// <param name="itemId"></param>
    /// <param name="requestorId"></param>
    /// <returns></returns>
    public static async Task<Model.CourseManager.CM_File> GetCM_File(int itemId, int requestorId)
    {
        // Access here is checked against the file itself rather than against a school ID.
        await DataAccessSecurity.CheckCMFileAccess(itemId, requestorId);

        Model.CourseManager.CM_File result = null;

        using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary, false, false))
        {
            // If no row has this ID, result stays null and the caller receives null.
            DBData.Primary.Model.CM_File file = await db.CM_Files.Where(a => a.ID == itemId).FirstOrDefaultAsync();

            if (file != null)
            {
                CM_Day[] days = [];
                CM_Period[] periods = [];
                // Teachers, rooms, classes, lessons and links are loaded by CM_FileID. Days,
                // periods and class students are passed to the model as empty arrays.
                CM_Teacher[] teachers = db.CM_Teachers.Where(a => a.CM_FileID == itemId).ToArray();
                CM_Room[] rooms = db.CM_Rooms.Where(a => a.CM_FileID == itemId).ToArray();
                CM_Class[] classes = db.CM_Classes.Where(a => a.CM_FileID == itemId).ToArray();
                CM_Lesson[] lessons = db.CM_Lessons.Where(a => a.CM_FileID == itemId).ToArray();
                CM_ClassStudent[] students = [];
                CM_FileWPFile[] fileLinks = db.CM_FileWPFiles.Where(a => a.CM_FileID == itemId).ToArray();

                result = new Model.CourseManager.CM_File(file, days, periods, teachers, rooms, classes, lessons, students, fileLinks);
            }
        }

        return result;
    }

    /// <summary>
    /// Adds a new Course Manager file
    /// </summary>
    /// <param name="item"></param>
    /// <param name="schoolId"></param>
    /// <param name="requestorId"></param>
    /// <returns></returns>
    public static async Task<Model.CourseManager.CM_File> AddCM_File(Model.CourseManager.CM_File item, int schoolId, int requestorId)
    {
        // The item is wrapped in a one-element array. The batch method returns one result per
        // input item, so FirstOrDefault yields either the added file or the existing file with the
        // same name.
        return (await AddCM_Files([item], schoolId, requestorId)).FirstOrDefault();
    }

    /// <summary>
    /// Adds a set of new Course Manager files
    /// </summary>
    /// <param name="items"></param>
    /// <param name="schoolId"></param>
    /// <param name="requestorId"></param>
    /// <returns></returns>
    public static async Task<IEnumerable<Model.CourseManager.CM_File>> AddCM_Files(IEnumerable<Model.CourseManager.CM_File> items, int schoolId, int requestorId)
    {
        List<Model.CourseManager.CM_File> result = new List<Model.CourseManager.CM_File>();

        // An empty input returns an empty list without an access check or a database call.
        if (items.Any())
        {
            await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);

            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary, false, false))
            {
                // The 600-second command timeout applies to every command on this context,
                // including the save at the end.
                db.Database.SetCommandTimeout(600);

                foreach (Model.CourseManager.CM_File item in items)
                {
                    // A positive ID marks an already stored file. The exception is thrown before
                    // SaveChangesAsync, so nothing from this batch, including earlier items, is
                    // written.
                    if (item.ID > 0)
                    {
                        throw new Exception("An existing file cannot be added, it must be updated");
                    }

                    // Names are de-duplicated only against non-recycled files of the same school.
                    // The query reads the database, not pending additions, so two new items
                    // sharing a name in one batch are both added.
                    DBData.Primary.Model.CM_File existing = db.CM_Files.Where(a => a.Name == item.Name &&
                                                                             a.SchoolID == schoolId &&
                                                                             a.RecycledOn == null

                                                                     ).FirstOrDefault();
                    DBData.Primary.Model.CM_File data;

                    if (existing == null)
                    {
                        // Audit fields are stamped only when the item carries no data of its own;
                        // otherwise its existing created and edited values are kept.
                        if (item.HasData == false)
                        {
                            item.CreatedOn = DatesAndTimes.Now;
                            item.CreatedBy = requestorId;
                            item.EditedOn = DatesAndTimes.Now;
                            item.EditedBy = requestorId;
                        }

                        item.SchoolID = schoolId;

                        // The underlying entity of the model is the object handed to the context,
                        // so keys assigned on save land on that same entity.
                        data = item.FileData;

                        db.CM_Files.Add(data);
                    }
                    else
                    {
                        // When a same-named file already exists, the incoming item's values are
                        // discarded and the stored entity is returned in its place.
                        data = existing;
                    }

                    // Each result wraps the entity that was added or found, not the caller's model
                    // object.
                    result.Add(new Model.CourseManager.CM_File(data));
                }

                // The log is written through the same context before the save, at a point where
                // new files still have ID 0. That is why RefreshIDs runs afterwards.
                await Logging.Log.MultiLog(Logging.Log.Operation.Add, Logging.Log.DataType.CMFile, null, null, "ID", null, "{Name}", "ID", "ID", result.ToArray(), requestorId, schoolId, db);

                await db.SaveChangesAsync();

                foreach (Model.CourseManager.CM_File item in result)
                {
                    // RefreshIDs runs after SaveChangesAsync, once the database has assigned keys
                    // to the added entities.
                    item.RefreshIDs();
                }
            }
        }

        return result;
    }

    /// <summary>
    /// Imports a TDF files into a Course Manager file
    /// </summary>
    /// <param name="schoolId"></param>
    /// <param name="tdfId"></param>
    /// <param name="requestorId"></param>
    /// <param name="authenticationSession"></param>
    /// <param name="logger"></param>
    /// <returns></returns>
    public static async Task<IEnumerable<ISpreadsheetImportResult>> File_Import(int schoolId, int tdfId, int requestorId, Guid authenticationSession, Microsoft.Extensions.Logging.ILogger logger)
    {
        //Do security checks
        await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);
        // A second check covers the TDF file being read, in addition to the school check above.
        await DataAccessSecurity.CheckListForTDFX(tdfId, requestorId);

        //Create/update the CM_File header
        TDFFileManager tdfData = FileManager.GetTDF(tdfId, requestorId, logger, authenticationSession: authenticationSession);

        // Only non-recycled files take part in the name match. Importing "Senior.tdf" reuses the
        // live file named "Senior", or creates one if there is none.
        IEnumerable<Model.CourseManager.CM_File> currentFiles = await GetCM_File_List(schoolId, true, requestorId);

        Model.CourseManager.CM_File importFile = currentFiles.Where(a => a.Name == Path.GetFileNameWithoutExtension(tdfData.FileName)).FirstOrDefault();

        if (importFile == null)
        {
            importFile = GetNewCM_File(Path.GetFileNameWithoutExtension(tdfData.FileName), requestorId);
        }

        // An ID of 0 means the header came from GetNewCM_File and has not been saved. AddCM_File
        // may still return an existing same-named file in place of inserting a new one.
        if (importFile.ID == 0)
        {
            importFile.Name = Path.GetFileNameWithoutExtension(tdfData.FileName);
            importFile = await AddCM_File(importFile, schoolId, requestorId);
        }

        //Prepare the data headers
        List<ISpreadsheetImportResult> result = [];

        // Seven counters are created and added to the result in a fixed order. Each stage below
        // increments its own InsertCount or UpdateCount.
        ISpreadsheetImportResult dayCounts = new ISpreadsheetImportResult { Name = "Days" };
        ISpreadsheetImportResult periodCounts = new ISpreadsheetImportResult { Name = "Periods" };
        ISpreadsheetImportResult teacherCounts = new ISpreadsheetImportResult { Name = "Teachers" };
        ISpreadsheetImportResult roomCounts = new ISpreadsheetImportResult { Name = "Rooms" };
        ISpreadsheetImportResult classCounts = new ISpreadsheetImportResult { Name = "Classes" };
        ISpreadsheetImportResult lessonsCounts = new ISpreadsheetImportResult { Name = "Lessons" };
        ISpreadsheetImportResult fileLinkCounts = new ISpreadsheetImportResult { Name = "Linked Files" };

        result.Add(dayCounts);
        result.Add(periodCounts);
        result.Add(teacherCounts);
        result.Add(roomCounts);
        result.Add(classCounts);
        result.Add(lessonsCounts);
        result.Add(fileLinkCounts);

        //Load the TDF File
        TDFFileReaderWriter readerWriter = await tdfData.GetReaderWriter();

        //Get all the existing data
        using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary, false, false))
        {
            //Days
            IEnumerable<Day> dayData = readerWriter.ReadDays();
            // Periods are loaded as a List so that periods belonging to removed days can also be
            // taken out of this in-memory copy. That keeps them out of the period matching further
            // down.
            CM_Day[] days = db.CM_Days.Where(a => a.CM_FileID == importFile.ID).ToArray();
            List<CM_Period> periods = db.CM_Periods.Where(a => a.CM_FileID == importFile.ID).ToList();

            Dictionary<Guid, CM_Day> dayLookup = [];

            // This is a left join of imported days onto stored days by code; an imported day with
            // no stored match gets a null Exsiting. Dictionary.Add at the end of the loop throws
            // on a repeated key. The loop therefore needs each imported MyGuid to produce only one
            // row, which holds only while stored day codes are unique.
            foreach (var item in dayData.GroupJoin(days, a => a.DayCode, b => b.Code, (a, b2) => new { a, b2 }).SelectMany(x => x.b2.DefaultIfEmpty(), (a, b) => new { Import = a.a, Exsiting = b }))
            {
                // Number is set to 0 here and then overwritten from the import a few lines below.
                CM_Day nDay = item.Exsiting ?? new CM_Day
                {
                    CM_FileID = importFile.ID,
                    Code = item.Import.DayCode,
                    Number = 0,
                    CreatedBy = requestorId,
                    CreatedOn = DatesAndTimes.Now
                };

                nDay.Name = item.Import.DayName;
                nDay.Number = item.Import.DayNo;
                nDay.EditedBy = requestorId;
                nDay.EditedOn = DatesAndTimes.Now;

                // An ID of 0 means the day is not yet in the database, so it is added and counted
                // as an insert. Matched days are counted as updates.
                if (nDay.ID == 0)
                {
                    db.CM_Days.Add(nDay);
                    dayCounts.InsertCount++;
                }
                else
                {
                    dayCounts.UpdateCount++;
                }

                // The lookup is keyed by the import's GUID because imported periods refer to their
                // day by that GUID, not by code.
                dayLookup.Add(item.Import.MyGuid, nDay);
            }

            // Stored days that were not matched to an imported day are removed.
            IEnumerable<CM_Day> removalDays = days.Where(a => !dayLookup.Values.Contains(a));

            if (removalDays.Any())
            {
                //First Delete Linked Parts
                IEnumerable<CM_Period> linkedPeriods = periods.Where(a => removalDays.Select(b => b.ID).Contains(a.CM_DayID));

                if (linkedPeriods.Any())
                {
                    db.CM_Periods.RemoveRange(linkedPeriods);

                    // linkedPeriods is a lazy query over periods. ToArray takes a snapshot first,
                    // because removing items from a list while enumerating a query over that list
                    // throws.
                    foreach (CM_Period item in linkedPeriods.ToArray())
                    {
                        periods.Remove(item);
                    }
                }

                //Delete Day/Files
                db.CM_Days.RemoveRange(removalDays);
            }

            // The save assigns IDs to new days. Period matching and CM_DayID below read
            // dayLookup[...].ID, which would still be 0 for unsaved days.
            await db.SaveChangesAsync();

            //Peroids
            IEnumerable<Period> periodData = readerWriter.ReadPeriods();

            Dictionary<Guid, CM_Period> periodLookup = [];

            // Periods match on day ID together with period code, so the same code under two days
            // gives two separate periods. The dayLookup indexer throws KeyNotFoundException if a
            // period names a DayID that the imported days do not contain.
            foreach (var item in periodData.GroupJoin(periods, a => new { DAY = dayLookup[a.DayID].ID, CODE = a.PeriodCode }, b => new { DAY = b.CM_DayID, CODE = b.Code }, (a, b2) => new { a, b2 }).SelectMany(x => x.b2.DefaultIfEmpty(), (a, b) => new { Import = a.a, Exsiting = b }))
            {
                CM_Period nPeriod = item.Exsiting ?? new CM_Period
                {
                    CM_FileID = importFile.ID,
                    Code = item.Import.PeriodCode,
                    Number = item.Import.PeriodNo,
                    CreatedBy = requestorId,
                    CreatedOn = DatesAndTimes.Now,
                };

                nPeriod.Code = item.Import.PeriodCode;
                nPeriod.Name = item.Import.PeriodName;
                nPeriod.Number = item.Import.PeriodNo;
                // The day is re-read from dayLookup so that a new period gets the saved ID of its
                // day.
                nPeriod.CM_DayID = dayLookup[item.Import.DayID].ID;
                nPeriod.EditedBy = requestorId;
                nPeriod.EditedOn = DatesAndTimes.Now;

                if (nPeriod.ID == 0)
                {
                    db.CM_Periods.Add(nPeriod);
                    periodCounts.InsertCount++;
                }
                else
                {
                    periodCounts.UpdateCount++;
                }

                periodLookup.Add(item.Import.MyGuid, nPeriod);
            }

            // Stored periods that were not matched to an imported period are removed.
            IEnumerable<CM_Period> removalPeriods = periods.Where(a => !periodLookup.Values.Contains(a));

            if (removalPeriods.Any())
            {
                //Delete Period/Files
                db.CM_Periods.RemoveRange(removalPeriods);
            }

            // The save gives new periods their IDs, which the lesson stage reads through
            // periodLookup.
            await db.SaveChangesAsync();

            //Teachers
            IEnumerable<TDS_Teacher> teacherData = readerWriter.ReadTeachers();
            Dictionary<Guid, CM_Teacher> teacherLookup = [];

            // Stored teachers are reloaded for this file only. Matching is by Code, and any stored
            // teacher whose code is absent from the import is removed below.
            CM_Teacher[] teachers = db.CM_Teachers.Where(a => a.CM_FileID == importFile.ID).ToArray();

            foreach (var item in teacherData.GroupJoin(teachers, a => a.Code, b => b.Code, (a, b2) => new { a, b2 }).SelectMany(x => x.b2.DefaultIfEmpty(), (a, b) => new { Import = a.a, Exsiting = b }))
            {
                CM_Teacher nTeacher = item.Exsiting ?? new CM_Teacher
                {
                    CM_FileID = importFile.ID,
                    Code = item.Import.Code,
                    CreatedBy = requestorId,
                    CreatedOn = DatesAndTimes.Now,
                };

                nTeacher.FirstName = item.Import.FirstName ?? "";
                nTeacher.MiddleName = item.Import.MiddleName ?? "";
                nTeacher.LastName = item.Import.LastName ?? "";
                nTeacher.PreferredName = item.Import.FirstName ?? "";
                nTeacher.EditedBy = requestorId;
                nTeacher.EditedOn = DatesAndTimes.Now;

                if (nTeacher.ID == 0)
                {
                    db.CM_Teachers.Add(nTeacher);
                    teacherCounts.InsertCount++;
                }
                else
                {
                    teacherCounts.UpdateCount++;
                }

                // This lookup is keyed by TeacherKey, not by MyGuid. The lesson stage resolves a
                // course's TeacherID against these keys.
                teacherLookup.Add(item.Import.TeacherKey, nTeacher);
            }

            // Removal compares codes rather than references. A stored teacher is removed only when
            // no imported teacher carries its code.
            IEnumerable<CM_Teacher> removalTeachers = teachers.Where(a => !teacherData.Select(b => b.Code).Contains(a.Code));

            if (removalTeachers.Any())
            {
                db.CM_Teachers.RemoveRange(removalTeachers);
            }

            // The save gives new teachers their IDs before lessons refer to them.
            await db.SaveChangesAsync();

            //Rooms
            IEnumerable<Room> roomData = readerWriter.ReadRooms();

            CM_Room[] rooms = db.CM_Rooms.Where(a => a.CM_FileID == importFile.ID).ToArray();
            Dictionary<Guid, CM_Room> roomLookup = [];

            // Rooms match by code. The lookup is keyed by the room's MyGuid, which lessons use as
            // RoomID.
            foreach (var item in roomData.GroupJoin(rooms, a => a.RoomCode, b => b.Code, (a, b2) => new { a, b2 }).SelectMany(x => x.b2.DefaultIfEmpty(), (a, b) => new { Import = a.a, Exsiting = b }))
            {
                CM_Room nRoom = item.Exsiting ?? new CM_Room
                {
                    CM_FileID = importFile.ID,
                    Code = item.Import.RoomCode,
                    CreatedBy = requestorId,
                    CreatedOn = DatesAndTimes.Now,
                };

                nRoom.Name = item.Import.RoomName;
                nRoom.EditedBy = requestorId;
                nRoom.EditedOn = DatesAndTimes.Now;

                if (nRoom.ID == 0)
                {
                    db.CM_Rooms.Add(nRoom);
                    roomCounts.InsertCount++;
                }
                else
                {
                    roomCounts.UpdateCount++;
                }

                roomLookup.Add(item.Import.MyGuid, nRoom);
            }

            // A stored room is removed only when no imported room has the same code.
            IEnumerable<CM_Room> removalRooms = rooms.Where(a => !roomData.Select(b => b.RoomCode).Contains(a.Code));

            if (removalRooms.Any())
            {
                db.CM_Rooms.RemoveRange(removalRooms);
            }

            // The save gives new rooms their IDs before lessons refer to them.
            await db.SaveChangesAsync();

            //Classes
            IEnumerable<SchoolClass> classData = readerWriter.ReadClasses();

            CM_Class[] classes = db.CM_Classes.Where(a => a.CM_FileID == importFile.ID).ToArray();
            Dictionary<Guid, CM_Class> classLookup = [];

            // Classes match by code, in the same pattern as the stages above.
            foreach (var item in classData.GroupJoin(classes, a => a.ClassCode, b => b.Code, (a, b2) => new { a, b2 }).SelectMany(x => x.b2.DefaultIfEmpty(), (a, b) => new { Import = a.a, Exsiting = b }))
            {
                CM_Class nClass = item.Exsiting ?? new CM_Class
                {
                    CM_FileID = importFile.ID,
                    Code = item.Import.ClassCode,
                    CreatedBy = requestorId,
                    CreatedOn = DatesAndTimes.Now,
                };

                nClass.Name = item.Import.ClassName;
                nClass.EditedBy = requestorId;
                nClass.EditedOn = DatesAndTimes.Now;

                if (nClass.ID == 0)
                {
                    db.CM_Classes.Add(nClass);
                    classCounts.InsertCount++;
                }
                else
                {
                    classCounts.UpdateCount++;
                }

                // Unlike the other stages, a repeated MyGuid is ignored and the first class stays
                // in the lookup, so a duplicate join row does not throw.
                if (!classLookup.ContainsKey(item.Import.MyGuid))
                {
                    classLookup.Add(item.Import.MyGuid, nClass);
                }
            }

            // Any stored class whose code is missing from the import is removed.
            IEnumerable<CM_Class> removalClasses = classes.Where(a => !classData.Select(b => b.ClassCode).Contains(a.Code));

            if (removalClasses.Any())
            {
                db.CM_Classes.RemoveRange(removalClasses);
            }

            // The save gives new classes their IDs. Both the lessons and the enrolments read them
            // through classLookup.
            await db.SaveChangesAsync();

            //Lessons
            IEnumerable<Course> courseData = readerWriter.ReadCourses();
            IEnumerable<Allocation> allocationData = readerWriter.ReadAllocations();

            // Each course is left-joined to the allocations that share its ClassGroupID, giving
            // one row per allocated period; a course with three allocations gives three rows. A
            // course with no allocation gives one row with a null allocation, which becomes a
            // lesson without a period. Rows whose class, teacher, room or period was not imported
            // are dropped. An empty teacher GUID, or a null or empty room GUID, means none, and
            // the IDs are then mapped to the saved database keys.
            var lessonData = courseData.GroupJoin(allocationData, a => a.ClassGroupID, b => b.ClassGroupID, (a, b2) => new { a, b2 })
                                       .SelectMany(x => x.b2.DefaultIfEmpty(), (a, b) => new { a.a, b })
                                       .Where(a =>
                                               classLookup.ContainsKey(a.a.ClassID) &&
                                               (a.a.TeacherID == Guid.Empty || teacherLookup.ContainsKey(a.a.TeacherID)) &&
                                               (a.a.RoomID == null || a.a.RoomID == Guid.Empty || roomLookup.ContainsKey(a.a.RoomID.Value)) &&
                                               (a.b == null || periodLookup.ContainsKey(a.b.PeriodID))
                                       ).Select(a => new
                                       {
                                           a.a.CourseID,
                                           CM_ClassID = classLookup[a.a.ClassID].ID,
                                           CM_TeacherID = a.a.TeacherID == Guid.Empty ? null : (long?)teacherLookup[a.a.TeacherID].ID,
                                           CM_RoomID = a.a.RoomID == null || a.a.RoomID == Guid.Empty ? null : (long?)roomLookup[a.a.RoomID.Value].ID,
                                           CM_PeriodID = a.b == null ? null : (long?)periodLookup[a.b.PeriodID].ID
                                       });

            // lessonData is a lazy query. It is evaluated twice, here in the join and again in the
            // removal join, and gives the same rows both times because the lookups do not change
            // between the two uses.
            CM_Lesson[] lessons = db.CM_Lessons.Where(a => a.CM_FileID == importFile.ID).ToArray();

            int courseIndex = 0;

            // Lessons match on class plus period. A null period is compared as 0, so unscheduled
            // lessons of a class match each other.
            foreach (var item in lessonData.GroupJoin(lessons, a => new { CLASS = a.CM_ClassID, PERIOD = a.CM_PeriodID ?? 0 }, b => new { CLASS = b.CM_ClassID, PERIOD = b.CM_PeriodID ?? 0 }, (a, b2) => new { a, b2 }).SelectMany(x => x.b2.DefaultIfEmpty(), (a, b) => new { Import = a.a, Exsiting = b }))
            {
                CM_Lesson nLesson = item.Exsiting ?? new CM_Lesson
                {
                    CM_FileID = importFile.ID,
                    CM_ClassID = item.Import.CM_ClassID,
                    CM_PeriodID = item.Import.CM_PeriodID,
                    CreatedBy = requestorId,
                    CreatedOn = DatesAndTimes.Now,
                };

                nLesson.CM_TeacherID = item.Import.CM_TeacherID;
                nLesson.CM_RoomID = item.Import.CM_RoomID;
                // Order is the position of the row in this import, counting from 1. The first row
                // gets 1 and the third gets 3, whether the lesson is new or matched.
                nLesson.Order = ++courseIndex;
                nLesson.EditedBy = requestorId;
                nLesson.EditedOn = DatesAndTimes.Now;

                if (nLesson.ID == 0)
                {
                    db.CM_Lessons.Add(nLesson);
                    lessonsCounts.InsertCount++;
                }
                else
                {
                    lessonsCounts.UpdateCount++;
                }
            }

            // A stored lesson is removed when no imported row has the same class and period pair,
            // with a null period again compared as 0.
            IEnumerable<CM_Lesson> removalLessons = lessons.GroupJoin(lessonData, a => new { CLASS = a.CM_ClassID, PERIOD = a.CM_PeriodID ?? 0 }, b => new { CLASS = b.CM_ClassID, PERIOD = b.CM_PeriodID ?? 0 }, (a, b2) => new { a, b2 }).SelectMany(x => x.b2.DefaultIfEmpty(), (a, b) => new { a.a, b })
                                                          .Where(a => a.b == null).Select(a => a.a);

            if (removalLessons.Any())
            {
                db.CM_Lessons.RemoveRange(removalLessons);
            }

            // Lessons are saved before enrolments; the enrolment stage reads only classes, not
            // lessons.
            await db.SaveChangesAsync();

            //Students/Classes
            IEnumerable<StudentLesson> studentClassData = readerWriter.ReadStudentLessons();

            // Enrolments join on the classes kept or added by the class import. Rows with
            // LessonType "O" are not enrolled.
            var classStudentData = studentClassData.Join(classLookup.Values, a => a.ClassCode, b => b.Code, (a, b) => new { a, b })
                                                                 .Where(a => a.a.LessonType != "O").Select(a => new
                                                                 {
                                                                     StudentKey = a.a.StudentID,
                                                                     CM_ClassID = a.b.ID
                                                                 });

            // Existing enrolments are collected through the classes of this file, since the
            // enrolment rows are linked to classes rather than to the file.
            CM_ClassStudent[] studentClasses = db.CM_Classes.Where(a => a.CM_FileID == importFile.ID).SelectMany(a => a.CM_ClassStudents).ToArray();

            // Only class and student pairs not already stored are added. Pairs that exist on both
            // sides are left unchanged.
            db.CM_ClassStudents.AddRange(classStudentData.GroupJoin(studentClasses, a => new { CLASS = a.CM_ClassID, STU = a.StudentKey }, b => new { CLASS = b.CM_ClassID, STU = b.StudentKey }, (a, b2) => new { a, b2 })
                                                         .SelectMany(x => x.b2.DefaultIfEmpty(), (a, b) => new { a.a, b })
                                                         .Where(a => a.b == null)
                                                         .Select(a => new CM_ClassStudent
                                                         {
                                                             CM_ClassID = a.a.CM_ClassID,
                                                             StudentKey = a.a.StudentKey
                                                         }));

            // A stored enrolment is removed when its class and student pair is absent from the
            // imported enrolments.
            IEnumerable<CM_ClassStudent> removalClassStudents = studentClasses.GroupJoin(classStudentData, a => new { CLASS = a.CM_ClassID, STU = a.StudentKey }, b => new { CLASS = b.CM_ClassID, STU = b.StudentKey }, (a, b2) => new { a, b2 })
                                                                              .SelectMany(x => x.b2.DefaultIfEmpty(), (a, b) => new { a.a, b })
                                                                              .Where(a => a.b == null)
                                                                              .Select(a => a.a);

            if (removalClassStudents.Any())
            {
                db.CM_ClassStudents.RemoveRange(removalClassStudents);
            }

            await db.SaveChangesAsync();

            //Linked Files
            IEnumerable<TDFLinkedFile> linkedFileData = readerWriter.ReadLinkedFiles();

            // The separator that is foreign to the current platform is rewritten to the native
            // one. On Linux, "Folder\Prefs.x" becomes "Folder/Prefs.x", so
            // GetFileNameWithoutExtension returns "Prefs" rather than the whole string.
            char replaceSeperator = (Path.DirectorySeparatorChar == '\\' ? '/' : '\\');

            // The later join and removal enumerate linkedFileData again and depend on seeing these
            // rewritten names.
            foreach (TDFLinkedFile item in linkedFileData)
            {
                item.FileName = item.FileName.Replace(replaceSeperator, Path.DirectorySeparatorChar);
            }

            CM_FileWPFile[] linkedFiles = db.CM_FileWPFiles.Where(a => a.CM_FileID == importFile.ID).ToArray();

            // Links match on the imported name without folder or extension against the stored
            // FileName.
            foreach (var item in linkedFileData.GroupJoin(linkedFiles, a => Path.GetFileNameWithoutExtension(a.FileName), b => b.FileName, (a, b2) => new
            {
                a,
                b2
            }).SelectMany(x => x.b2.DefaultIfEmpty(), (a, b) => new
            {
                Import = a.a,
                Exsiting = b
            }))
            {
                CM_FileWPFile nFileLink = item.Exsiting ?? new CM_FileWPFile
                {
                    CM_FileID = importFile.ID,
                    FileName = Path.GetFileNameWithoutExtension(item.Import.FileName)
                };

                nFileLink.Lines = item.Import.LineNumbers;

                // New links are detected from the join result instead of an ID check.
                if (item.Exsiting == null)
                {
                    db.CM_FileWPFiles.Add(nFileLink);
                    fileLinkCounts.InsertCount++;
                }
                else
                {
                    fileLinkCounts.UpdateCount++;
                }
            }

            // A stored link is removed when no imported file reduces to the same bare name.
            IEnumerable<CM_FileWPFile> removalLinks = linkedFiles.Where(a => !linkedFileData.Select(b => Path.GetFileNameWithoutExtension(b.FileName)).Contains(a.FileName));

            if (removalLinks.Any())
            {
                db.CM_FileWPFiles.RemoveRange(removalLinks);
            }

            await db.SaveChangesAsync();
        }

        // Runs after the import context is disposed and all stages are saved, so BuildFileLinks
        // reads the final set of link rows in its own context.
        await FileData.BuildFileLinks(schoolId, importFile.ID);

        return result;
    }

    /// <summary>
    /// Builds the file links for a given SWPF file
    /// </summary>
    /// <param name="schoolId"></param>
    /// <param name="wpFileId"></param>
    /// <returns></returns>
    public static async Task BuildFileLinksForWP(int schoolId, int wpFileId)
    {
        // Given a preference file, this finds a course file that links to it by name and rebuilds
        // that file's links. FirstOrDefault picks a single course file, so only one course file is
        // rebuilt even if several link the same name.
        int? cmFileId;

        using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary, false, false))
        {
            string wpName = db.WP_Files.FirstOrDefault(a => a.ID == wpFileId)?.Name;

            cmFileId = db.CM_FileWPFiles.FirstOrDefault(a => a.CM_File.SchoolID == schoolId && a.FileName == wpName)?.CM_FileID;
        }

        // When no course file links this preference file, nothing is rebuilt.
        if (cmFileId.HasValue)
        {
            await BuildFileLinks(schoolId, cmFileId.Value);
        }
    }

    /// <summary>
    /// Points each of the course file's links at the school's live preference file of the same
    /// name; a link whose name matches none is cleared.
    /// </summary>
    private static async Task BuildFileLinks(int schoolId, int cmFileId)
    {
        using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary, false, false))
        {
            // Each link runs its own query. It takes the first non-recycled preference file in the
            // school with exactly the link's name, or null when there is none.
            foreach (CM_FileWPFile link in db.CM_FileWPFiles.Where(a => a.CM_FileID == cmFileId).ToArray())
            {
                link.WP_FileID = db.WP_Files.Where(a => a.SchoolID == schoolId && a.Name == link.FileName && !a.RecycledOn.HasValue)
                    .Select(a => (int?)a.ID).FirstOrDefault();
            }

            // All link updates are written in a single save.
            await db.SaveChangesAsync();
        }
    }

    #endregion

    /// <summary>
    /// Deletes a Cousrse Manager file agaisnt the logged in requestor
    /// </summary>
    /// <param name="itemId"></param>
    /// <param name="requestorId"></param>
    /// <returns></returns>
    public static async Task DeleteCM_File(int itemId, int requestorId)
    {
        await DeleteCM_Files([itemId], requestorId);
    }

    /// <summary>
    /// Deletes a batch of Course Manager files agaisnt the logged in requestor
    /// </summary>
    /// <param name="itemIds"></param>
    /// <param name="requestorId"></param>
    /// <returns></returns>
    public static async Task DeleteCM_Files(IEnumerable<int> itemIds, int requestorId)
    {
        // Duplicate IDs are collapsed first. An empty input does nothing at all.
        int[] tempIds = itemIds.Distinct().ToArray();

        if (tempIds.Any())
        {
            //School security check is done on each prent item

            List<Model.CourseManager.CM_File> removal = new List<Model.CourseManager.CM_File>();

            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary, false, false))
            {
                IQueryable<DBData.Primary.Model.CM_File> files = db.CM_Files.Where(a => tempIds.Contains(a.ID));

                // Enumerating the query loads the files and checks access once per file's school.
                // An exception from a check stops the loop before RemoveRange, so nothing is
                // deleted.
                foreach (DBData.Primary.Model.CM_File file in files)
                {
                    await DataAccessSecurity.CheckSchoolAccess(file.SchoolID, requestorId);

                    removal.Add(new Model.CourseManager.CM_File(file));
                }

                // RemoveRange enumerates the same query again, so the rows removed are the ones
                // the database returns at this point.
                db.CM_Files.RemoveRange(files);
                // The log records the school of the first removed file. FirstOrDefault on an empty
                // sequence of ints gives 0 when no ID matched.
                await Logging.Log.MultiLog(Logging.Log.Operation.Delete, Logging.Log.DataType.CMFile, null, null, "ID", null, "{Name}", "ID", "ID", removal.ToArray(), requestorId, removal.Select(a => a.SchoolID).FirstOrDefault(), db);
                await db.SaveChangesAsync();
            }
        }
    }

    #region Course Manager Lesson methods

    /// <summary>
    /// Gets the course changes recorded for a file within a date range, optionally for a single student.
    /// </summary>
    /// <param name="fileId"></param>
    /// <param name="studentCode"></param>
    /// <param name="startDate"></param>
    /// <param name="endDate"></param>
    /// <param name="requestorId"></param>
    /// <returns></returns>
    public static async Task<IEnumerable<DBData.Primary.SPModels.CM_GetFileChanges>> GetCourseChanges(int fileId, string studentCode, DateTime startDate, DateTime endDate, int requestorId)
    {
        // Access here is checked through CheckWPFileAccess on the given file ID.
        await DataAccessSecurity.CheckWPFileAccess(fileId, requestorId);

        // The start is moved to midnight and the end to 23:59:59 of its day, so both dates cover
        // whole days; a start at 10:30 becomes 00:00:00. The new values have Unspecified kind.
        startDate = new DateTime(startDate.Year, startDate.Month, startDate.Day, 0, 0, 0);
        endDate = new DateTime(endDate.Year, endDate.Month, endDate.Day, 23, 59, 59);

        using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary, false, false))
        {
            // The result is awaited inside the using block, so the context stays open until the
            // stored procedure returns.
            return await db.StoredProcedures.CM_GetFileChanges(fileId, startDate, endDate, studentCode);
        }
    }

    #endregion

    /// <summary>
    /// Each member has an explicit number, so reordering the members does not change any value.
    /// </summary>
    public enum CourseChangeTypes
    {
        AssignmentRemove = 0,
        PreferenceRemove = 1,
        AssignmentAssign = 2,
        PreferenceAssign = 3
    }

}
