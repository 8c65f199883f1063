/*
 * Exports the timetable linked to the current data container. For students, teachers, subjects,
 * faculties, days, periods and rooms, it loads the records, gives a new GUID to any record whose
 * key is empty, saves those records back, then writes them. Later sections reuse the collections
 * already loaded and join on internal IDs, so the output links records by their GUID keys rather
 * than by database IDs. Because of those joins, the sections run in a fixed order: days before
 * periods, year levels before roll classes, class groups before allocations and courses. The
 * writer's FlushAll call comes last.
 */
#region Imports

using Microsoft.WindowsAzure.Storage.File;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SelteRia.Business.Timetabling;
using SelteRia.FileIO.ReaderWriters;
using SelteRia.Model;
using SelteRia.Model.IOMapping;
using SelteRia.Model.Timetabling;

#endregion

namespace SelteRia.DataManagers
{
    public partial class TDFFileManager : DataFileManager<TDF, TDFFileReaderWriter>
    {

        #region Export Methods

        /// <summary>
        /// Runs every load, save and write in sequence on the one reader-writer. Each later join
        /// depends on collections loaded earlier in this method, so moving a section above the data
        /// it joins against will not compile or will use the wrong data.
        /// </summary>
        private async Task ExportStandard(TDFFileReaderWriter readerWriter)
        {

            // Get Data
            TT_File timetable = await FileData.GetTT_FileByTDF(DataContainer.ID, UserContext);

            // Students
            IEnumerable<TT_Student> students = await StudentData.GetTT_Student_List(timetable.ID, true,
                UserContext);

            // Update Student that don't have Keys
            IEnumerable<TT_Student> updateStudents = students.Where(a => a.StudentKey == Guid.Empty).ToList();
            // The ToList above fixes which records get new keys. Without it, updateStudents would
            // re-run its filter when ToArray is called below. By then the keys are set, so the
            // filter would match nothing and no keys would be saved.
            foreach (TT_Student student in updateStudents)
            {
                student.StudentKey = Guid.NewGuid();
            }

            // The new keys are stored before the students are written, so the GUIDs in the export
            // match the database on the next export. The update is called even when the array is
            // empty. The student and teacher updates take the school ID, but the other update
            // calls do not.
            await StudentData.UpdateTT_Students(updateStudents.ToArray(), DataContainer.SchoolID, UserContext);

            // Write Students
            readerWriter.WriteStudents(students);

            // Teachers
            IEnumerable<TT_Teacher> teachers = await TeacherData.GetTT_Teacher_List(timetable.ID, true,
                UserContext);

            // Update Teachers that don't have Keys
            IEnumerable<TT_Teacher> updateTeachers = teachers.Where(a => a.TeacherKey == Guid.Empty).ToList();
            // Same key-filling step as for students. These TeacherKey values are what the course
            // section below uses as TeacherID.
            foreach (TT_Teacher teacher in updateTeachers)
            {
                teacher.TeacherKey = Guid.NewGuid();
            }
            await TeacherData.UpdateTT_Teachers(updateTeachers.ToArray(), DataContainer.SchoolID, UserContext);

            // Write Teachers
            readerWriter.WriteTeachers(teachers);

            // Subjects
            IEnumerable<TT_Subject> subjects = await SubjectData.GetTT_Subject_List(timetable.ID, true, UserContext);

            // Update Subjects that don't have Keys
            IEnumerable<TT_Subject> updateSubjects = subjects.Where(a => a.SubjectKey == Guid.Empty).ToList();
            // Same key-filling step as for students. The updated subject keys are saved before the
            // write.
            foreach (TT_Subject subject in updateSubjects)
            {
                subject.SubjectKey = Guid.NewGuid();
            }
            await SubjectData.UpdateTT_Subjects(updateSubjects.ToArray(), UserContext);

            // Write Subjects
            readerWriter.WriteSubjects(subjects);

            // Faculties
            IEnumerable<TT_Faculty> faculties = await FacultyData.GetTT_Faculties_List(timetable.ID, UserContext);

            // Update Faculties that don't have Keys
            IEnumerable<TT_Faculty> updateFaculties = faculties.Where(a => a.FacultyKey == Guid.Empty).ToList();
            // Fills empty faculty keys. The class export below uses FacultyKey as FacultyID, so a
            // key left empty there would be indistinguishable from "no faculty".
            foreach (TT_Faculty faculty in updateFaculties)
            {
                faculty.FacultyKey = Guid.NewGuid();
            }
            await FacultyData.UpdateTT_Faculties(updateFaculties.ToArray(), UserContext);

            // Write Faculties
            readerWriter.WriteFaculties(Faculty.MapFaculties(faculties));

            // Days
            IEnumerable<TT_Day> days = await DayData.GetTT_Days_List(timetable.ID, UserContext);

            // Update Days that don't have Keys
            IEnumerable<TT_Day> updateDays = days.Where(a => a.Key == Guid.Empty).ToList();
            // Fills empty day keys before the day records are built. The period section below
            // reads day.Key, so these keys must be set first.
            foreach (TT_Day day in updateDays)
            {
                day.Key = Guid.NewGuid();
            }
            await DayData.UpdateTT_Days(updateDays.ToArray(), UserContext);

            // Write Days
            List<Day> exportDays = new List<Day>();
            // Maps every loaded day to a Day record. The day's Key becomes MyGuid, and its Number
            // and Code become DayNo and DayCode.
            foreach (TT_Day day in days)
            {
                exportDays.Add(new Day
                {
                    MyGuid = day.Key,
                    DayNo = day.Number,
                    DayCode = day.Code,
                    DayName = day.Name,
                });
            }
            readerWriter.WriteDays(exportDays);

            // Periods
            IEnumerable<TT_Period> periods = await PeriodData.GetTT_Periods_List(timetable.ID, UserContext);

            // Update Periods that don't have Keys
            IEnumerable<TT_Period> updatePeriods = periods.Where(a => a.Key == Guid.Empty).ToList();
            // Fills empty period keys. Both the period export and the allocation export below use
            // the period's Key.
            foreach (TT_Period period in updatePeriods)
            {
                period.Key = Guid.NewGuid();
            }
            await PeriodData.UpdateTT_Periods(updatePeriods.ToArray(), UserContext);

            // Write Periods
            List<Period> exportPeriods = new List<Period>();
            // Inner join of periods to days on DayID. A period whose DayID matches no loaded day
            // is left out of the export. Each exported period carries its day's Key and Number
            // instead of the internal day ID.
            foreach (var period in
                from a in periods
                join b in days on a.DayID equals b.ID
                select new { Day = b, Period = a })
            {
                // Load is scaled by 100 and rounded up to an integer. For example, 0.333 becomes
                // 33.3, which is written as 34, and 0.5 is written as 50.
                exportPeriods.Add(new Period
                {
                    MyGuid = period.Period.Key,
                    DayID = period.Day.Key,
                    DayNo = period.Day.Number,
                    Index = period.Period.Index,
                    PeriodCode = period.Period.Code,
                    PeriodName = period.Period.Name,
                    PeriodNo = period.Period.Number,
                    Triples = period.Period.Triples,
                    Doubles = period.Period.Doubles,
                    Quadruples = period.Period.Quadruples,
                    Load = (int)Math.Ceiling(period.Period.Load * 100),
                    SiteMove = period.Period.SiteMove,
                    StartTime = period.Period.StartTime,
                    EndTime = period.Period.EndTime
                });
            }
            readerWriter.WritePeriods(exportPeriods);

            // Rooms
            IEnumerable<TT_Room> rooms = await RoomData.GetTT_Rooms_List(timetable.ID, UserContext);

            // Update Rooms that don't have Keys
            IEnumerable<TT_Room> updateRooms = rooms.Where(a => a.RoomKey == null || a.RoomKey == Guid.Empty).ToList();
            // RoomKey can be null, so both null and empty keys get a new GUID here.
            foreach (TT_Room room in updateRooms)
            {
                room.RoomKey = Guid.NewGuid();
            }
            await RoomData.UpdateTT_Rooms(updateRooms.ToArray(), UserContext);

            // Write Rooms
            List<Room> exportRooms = new List<Room>();
            foreach (TT_Room room in rooms)
            {
                // The (Guid) cast on RoomKey relies on the null keys having been replaced in the
                // loop above.
                exportRooms.Add(new Model.IOMapping.Room
                {
                    MyGuid = (Guid)room.RoomKey,
                    RoomCode = room.Code,
                    RoomName = room.Name,
                    RoomNo = room.Number,
                    RoomNotes = room.Notes,
                    RoomSeats = room.Capacity,
                    SiteNo = room.Site
                });
            }
            readerWriter.WriteRooms(exportRooms);

            // Get Year Levels
            IEnumerable<TT_YearLevel> yearLevels = await YearLevelData.GetTT_YearLevel_List(timetable.ID, UserContext);

            // Write Year Levels
            List<YearLevel> exportYearLevels = new List<YearLevel>();
            // Year levels are not given new keys. Their Key is written as stored and becomes the
            // YearLevelID that roll classes refer to.
            foreach (TT_YearLevel yearLevel in yearLevels)
            {
                exportYearLevels.Add(new YearLevel
                {
                    YearLevelID = yearLevel.Key,
                    Code = yearLevel.Code
                });
            }
            readerWriter.WriteYearLevels(exportYearLevels);

            // Get Roll Class
            IEnumerable<TT_RollClass> rollClasses = await RollClassData.GetTT_RollClass_List(timetable.ID, UserContext);

            // Write Roll Class
            List<RollClass> exportRollClasses = new List<RollClass>();
            // Inner join of roll classes to year levels on YearLevelID. A roll class whose year
            // level is not loaded is dropped. The year level's Key is written in place of the
            // internal ID.
            foreach (var rollClass in
                            from a in rollClasses
                            join b in yearLevels on a.YearLevelID equals b.ID
                            select new { RollClass = a, YearLevel = b })
            {
                exportRollClasses.Add(new RollClass
                {
                    YearLevelID = rollClass.YearLevel.Key,
                    RollClassID = rollClass.RollClass.Key,
                    Code = rollClass.RollClass.Code,
                    Name = rollClass.RollClass.Name
                });
            }
            readerWriter.WriteRollClasses(exportRollClasses);

            // Get Class Groups
            IEnumerable<TT_RollClassGroup> rollClassGroups = await RollClassGroupData.GetTT_RollClassGroup_List(timetable.ID, UserContext);

            // Export Class Groups
            List<RollClassGroup> exportRollClassGroups = new List<RollClassGroup>();
            // Inner join of class groups to roll classes. A group whose RollClassID matches no
            // loaded roll class is not exported. Load is scaled by 100 and rounded up, the same
            // way as for periods.
            foreach (var rollClassGroup in
                from a in rollClassGroups
                join b in rollClasses on a.RollClassID equals b.ID
                select new { RollClassGroup = a, RollClass = b })
            {
                exportRollClassGroups.Add(new RollClassGroup
                {
                    RollClassID = rollClassGroup.RollClass.Key,
                    ClassGroupID = rollClassGroup.RollClassGroup.Key,
                    RollClassBlock = rollClassGroup.RollClassGroup.Block,
                    Load = (int)Math.Ceiling(rollClassGroup.RollClassGroup.Load * 100),
                    Periods = rollClassGroup.RollClassGroup.Periods,
                    Doubles = rollClassGroup.RollClassGroup.Doubles,
                    Triples = rollClassGroup.RollClassGroup.Triples,
                    Quadruples = rollClassGroup.RollClassGroup.Quadruples,
                    ColourCode = rollClassGroup.RollClassGroup.ColourCode
                });
            }

            readerWriter.WriteClassGroups(exportRollClassGroups);

            // Get Multi Roll Class Groups
            IEnumerable<TT_MultiRollClassGroup> multiRollClassGroups = await MultiRollClassGroupData.GetTT_MultiRollClassGroup_List(timetable.ID, UserContext);

            // Export Multi Roll Class Groups
            List<MultiRollClassGroup> exportMultiRollClassGroups = new List<MultiRollClassGroup>();
            // One MultiRollClassGroup record per loaded group, keyed by the group's own Key.
            foreach (TT_MultiRollClassGroup multiRollClassGroup in multiRollClassGroups)
            {
                exportMultiRollClassGroups.Add(new MultiRollClassGroup
                {
                    MRCGID = multiRollClassGroup.Key,
                    Code = multiRollClassGroup.Code,
                    DefaultCode = multiRollClassGroup.DefaultCode,
                    Name = multiRollClassGroup.Name,
                });
            }
            readerWriter.WriteMRCGs(exportMultiRollClassGroups);

            // Export Multi Roll Class Groups - Class Groups
            List<MRCGClassGroup> exportMultiRollClassGroupGroups = new List<MRCGClassGroup>();
            // SelectMany turns each group into one pair per entry in RollClassGroupIDs. The join
            // then swaps each ID for that class group's Key. For example, a group listing IDs 5
            // and 9 yields two rows if both class groups were loaded, and one row if only one was.
            foreach (var multiRollClassGroup in
                                from a in multiRollClassGroups.SelectMany(a => a.RollClassGroupIDs, (a, b) => (a, b))
                                join b in rollClassGroups on a.b equals b.ID
                                select (a.a, b))
            {
                exportMultiRollClassGroupGroups.Add(new MRCGClassGroup()
                {
                    MRCGID = multiRollClassGroup.a.Key,
                    ClassGroupID = multiRollClassGroup.b.Key
                });
            }
            readerWriter.WriteMRCGClassGroups(exportMultiRollClassGroupGroups);

            // Export Allocation
            List<Allocation> exportAllocation = new List<Allocation>();
            // Flattens every class group's allocations and joins each allocation to its period on
            // PeriodID. Allocations pointing at an unloaded period are dropped. AllocationID is a
            // fresh GUID on every export and is not saved, so it differs between runs.
            foreach (var rollClassGroup in
                from a in rollClassGroups.SelectMany(a => a.Allocations, (a, b) => (a, b))
                join b in periods on a.b.PeriodID equals b.ID
                select (RollClassGroup: a.a, Allocation: a.b, Period: b))
            {
                exportAllocation.Add(new Allocation()
                {
                    AllocationID = Guid.NewGuid(),
                    ClassGroupID = rollClassGroup.RollClassGroup.Key,
                    Manual = rollClassGroup.Allocation.Manual,
                    PeriodID = rollClassGroup.Period.Key
                });
            }
            readerWriter.WriteAllocations(exportAllocation);

            // Get Classes
            IEnumerable<TT_Class> classes = await ClassData.GetTT_Class_List(timetable.ID, UserContext);

            // Export Classes
            List<SchoolClass> exportClasses = new List<SchoolClass>();
            // Inner join of classes to subjects, so a class without a loaded subject is skipped.
            // The faculty is a left join on the subject's first listed faculty only. When there is
            // no faculty or no match, FacultyID is written as Guid.Empty.
            foreach (var schoolClass in
                from a in classes
                join b in subjects on a.SubjectID equals b.ID
                join c in faculties on b.Faculties.FirstOrDefault()?.FacultyID equals c.ID into c2
                from c in c2.DefaultIfEmpty()
                select new { Subject = b, Class = a, Faculty = c })
            {
                // ClassSuffix removes every occurrence of the subject code from the class code.
                // For example, class "MATH10A" with subject "MATH" gives "10A". The subject's code
                // and name are written as the option code and name.
                exportClasses.Add(new SchoolClass
                {
                    MyGuid = (Guid)schoolClass.Class.Key,
                    ClassCode = schoolClass.Class.Code,
                    ClassName = schoolClass.Class.Name,
                    FacultyID = schoolClass.Faculty != null ? schoolClass.Faculty.FacultyKey : Guid.Empty,
                    ClassSuffix = schoolClass.Class.Code.Replace(schoolClass.Subject.Code, ""),
                    OptionCode = schoolClass.Subject.Code,
                    OptionName = schoolClass.Subject.Name,
                    BOSClassCode = schoolClass.Class.BOSCode1,
                    BOSCode2 = schoolClass.Class.BOSCode2,
                    BOSCode3 = schoolClass.Class.BOSCode3,
                    ClassCodeCheck = true
                });
            }
            readerWriter.WriteClasses(exportClasses);

            // Get Courses
            IEnumerable<TT_Course> courses = await CourseData.GetTT_Course_List(timetable.ID, UserContext);

            // Export Courses
            List<Course> exportCourses = new List<Course>();
            // Each course must match a loaded class group and a loaded class, or it is dropped.
            // The teacher and room use left joins on the first entry of the course's Teachers and
            // Rooms lists only, so further teachers or rooms are not written here. A course with
            // no match gets Guid.Empty.
            foreach (var course in
                from a in courses
                join b in rollClassGroups on a.RollClassGroupID equals b.ID
                join c in teachers on a.Teachers.FirstOrDefault()?.TeacherID equals c.ID into c2
                from c in c2.DefaultIfEmpty()
                join d in rooms on a.Rooms.FirstOrDefault()?.RoomID equals d.ID into d2
                from d in d2.DefaultIfEmpty()
                join e in classes on a.ClassID equals e.ID
                select new { a, RollClassGroup = b, Teacher = c, Room = d, Class = e })
            {
                // CourseID and ClassID cast nullable keys to Guid. SiteNo is always written as 1,
                // whatever the room's site.
                exportCourses.Add(new Course
                {
                    CourseID = (Guid)course.a.Key,
                    ClassGroupID = course.RollClassGroup.Key,
                    TeacherID = course.Teacher != null ? course.Teacher.TeacherKey : Guid.Empty,
                    RoomID = course.Room != null ? course.Room.RoomKey : Guid.Empty,
                    TeacherShare = course.a.ShareTeachers,
                    RoomShare = course.a.ShareRooms,
                    ClassID = (Guid)course.Class.Key,
                    Row = course.a.Row,
                    SiteNo = 1
                });
            }

            readerWriter.WriteCourses(exportCourses);

            // Build student lesson
            List<StudentLesson> exportStudentLessons = (from a in classes
                                                        from b in a.Students
                                                        join c in students on b.StudentID equals c.ID
                                                        join d in courses.Join(rollClassGroups, a => a.RollClassGroupID, b => b.ID, (a, b) => (a, b)).Join(rollClasses, a => a.b.RollClassID, c => c.ID, (a, c) => (a.a, c)).GroupBy(a => a.a.ClassID, a => a.c.Code).Select(a => new { ClassID = a.Key, RollClass = a.First() }) on a.ID equals d.ClassID into d2
                                                        from d in d2.DefaultIfEmpty()
                                                        select new StudentLesson
                                                        {
                                                            // Produces one row per student entry in each class,
                                                            // joined to the loaded students by StudentID. The
                                                            // roll class code comes from the chain course, then
                                                            // class group, then roll class, grouped by ClassID,
                                                            // taking the first code in each group. A class with
                                                            // no such course gets an empty RollClassCode.
                                                            StudentID = c.StudentKey,
                                                            ClassCode = a.Code,
                                                            RollClassCode = d?.RollClass ?? "",
                                                            LessonType = b.LessonType
                                                        }).ToList();

            // This is the last write. FlushAll is called after it, once every collection has been
            // handed to the reader-writer.
            readerWriter.WriteStudentLessons(exportStudentLessons);

            // Write files
            readerWriter.FlushAll();

        }

        #endregion

    }

}
