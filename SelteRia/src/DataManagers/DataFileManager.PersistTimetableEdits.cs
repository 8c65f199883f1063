/*
 * Replaces every stored timetable edit of one archive with a set rebuilt from imported teacher,
 * room and class-name edits. The three import lists are deduplicated first. Then, inside one
 * database context, the period, class group, course, room, class and teacher-code lookups for the
 * archive are loaded into memory. A first pass records an uncoded entry for each non-blank import,
 * placed by the course rows in existingCourses. A second pass left-joins the archive's courses to
 * the imports and writes the teacher, room or class code onto entries keyed by each course's own
 * class group and row. Two local functions share the foundCourses cache and the timetableEdits
 * list, and that list is saved at the end in place of the old rows.
 */
using HtmlAgilityPack;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using System.Net.Mime;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;
using SelteRia.FileIO.ReaderWriters;
using SelteRia.Model;
using SelteRia.Model.IOMapping;
using SelteRia.Model.TDArchive;
using ZenvaFen.Settings;
using Settings = ZenvaFen.Settings.Settings;

namespace SelteRia.DataManagers;

public abstract partial class DataFileManager<T, U> : TypedFileManager<T>
    where T : DataFile
    where U : DataFileReaderWriter
{

    /// <summary>
    /// Expects each import's PeriodID and ClassGroupID to be keys of this archive's periods and
    /// class groups, and each CourseID to appear in existingCourses. A missing one throws from a
    /// dictionary indexer or from First, and then nothing is saved.
    /// </summary>
    protected async Task PersistEditsAsync(
    List<TeacherTimetableEdit> importTeacherTimetableEdits,
    List<RoomTimetableEdit> importRoomTimetableEdits,
    List<ClassNameTimetableEdit> importClassNameTimetableEdits,
    int tdArchiveId,
    List<TDS_CoursesArchive> existingCourses)
    {
        // The setting overrides the default and must parse as a Guid, or Guid.Parse throws.
        // Imports carrying one of these blank ids are skipped in the first pass.
        Guid blankTeacher = Guid.Parse(Settings.GetSetting("BlankTeacherGuid", "A2889094-9ED9-42F9-B0E9-AA048271FDCA"));
        Guid blankRoom = Guid.Parse(Settings.GetSetting("BlankRoomGuid", "EA7A067C-D26F-4ADB-AAAB-C9C68D8E97C5"));
        Guid blankClass = Guid.Parse(Settings.GetSetting("BlankClassGuid", "D4E5119D-AE77-4165-81C0-3E5B891DC33C"));
        // Duplicates share period, teacher, course and class group. GroupBy keeps source order
        // within each group, so Last keeps the final occurrence: two identical teacher edits at
        // list positions 0 and 4 reduce to the one at position 4.
        List<TeacherTimetableEdit> deduplicatedTeacherTimetableEdits = importTeacherTimetableEdits
                                                                        .GroupBy(a => new
                                                                        {
                                                                            a.PeriodID,
                                                                            a.TeacherID,
                                                                            a.CourseID,
                                                                            a.ClassGroupID
                                                                        })
                                                                       .Select(b => b.Last())
                                                                       .ToList();
        // Same last-wins rule as the teacher list, keyed on room id; the class-name list below is
        // keyed on class name id.
        List<RoomTimetableEdit> deduplicatedRoomTimetableEdits = importRoomTimetableEdits
                                                                    .GroupBy(a => new
                                                                    {
                                                                        a.PeriodID,
                                                                        a.RoomID,
                                                                        a.CourseID,
                                                                        a.ClassGroupID
                                                                    })
                                                                   .Select(b => b.Last())
                                                                   .ToList();
        List<ClassNameTimetableEdit> deduplicatedClassNameTimetableEdits = importClassNameTimetableEdits
                                                                    .GroupBy(a => new
                                                                    {
                                                                        a.PeriodID,
                                                                        a.ClassNameID,
                                                                        a.CourseID,
                                                                        a.ClassGroupID
                                                                    })
                                                                   .Select(b => b.Last())
                                                                   .ToList();

        // Built in memory and written only at the end; ProcessAttachment searches this list, not
        // the database, to merge calls that target the same entry.
        List<Archive_TimetableEdit> timetableEdits = [];

        using (TDSContext dbContext = new(TDSContext.ConnectionType.Primary))
        {
            //Prevent timeouts no matter what
            dbContext.Database.SetCommandTimeout(300);

            // Only rows that have a key enter these lookups, and ToDictionary throws if two rows
            // of the archive share a key.
            Dictionary<Guid, int> periodIdLookup = dbContext.Archive_Periods.Where(p => p.Archive_TDID == tdArchiveId && p.PeriodKey != null).ToDictionary(p => p.PeriodKey!.Value, q => q.ID);
            Dictionary<Guid, int> classGroupIdLookup = dbContext.Archive_ClassGroups.Where(p => p.Archive_TDID == tdArchiveId && p.ClassGroupKey != null).ToDictionary(p => p.ClassGroupKey!.Value, q => q.ID);
            var allCourses = dbContext.Archive_Courses.Where(x => x.Archive_TDID == tdArchiveId).Select(p => p).ToList();
            var existingTimetableEdits = dbContext.Archive_TimetableEdits.Where(p => p.Archive_TDID == tdArchiveId).ToList();
            var allRooms = dbContext.Archive_Rooms.Where(x => x.Archive_TDID == tdArchiveId).Select(p => p).ToList();
            var allClasses = dbContext.Archive_Classes.Where(x => x.Archive_TDID == tdArchiveId).Select(p => p).ToList();
            // Maps each archived teacher's TeacherKey to the Code of the Teachers row with the
            // same TeacherID; the second pass uses it to turn a teacher id into a code.
            var allTeacherNames = dbContext.Archive_Teachers.Join(dbContext.Teachers,
                a => a.TeacherID,
                b => b.TeacherID,
                (a, b) => new { a, b })
            .Where(x => x.a.Archive_TDID == tdArchiveId)
            .Select(x => new { x.a, x.b }).ToDictionary(x => x.a.TeacherKey, y => y.b.Code);

            Dictionary<Guid, TDS_CoursesArchive> foundCourses = [];

            // The row of the archived course a course key points at, each key looked up once.
            int GetCourseRow(Guid courseId)
            {
                if (!foundCourses.TryGetValue(courseId, out var course))
                {
                    // First throws when no course in existingCourses has this key, which stops the
                    // method before anything is saved.
                    course = existingCourses.First(c => c.Key == courseId);
                    foundCourses[courseId] = course;
                }
                return course.Row;
            }

            // One edit row per period, class group, course row and kind (T, R or C); a call with a
            // code names the teacher, room or class on that row.
            void ProcessAttachment(Guid periodKey, int classGroupId, int row, string type, string? code)
            {
                // The indexer throws KeyNotFoundException for a period key that is not in this
                // archive.
                int periodId = periodIdLookup[periodKey];
                // This is a linear search, so the cost of each call grows with the number of
                // entries already built.
                var edit = timetableEdits.FirstOrDefault(e => e.PeriodID == periodId && e.ClassGroupID == classGroupId && e.Row == row && e.Type == type);
                if (edit == null)
                {
                    edit = new Archive_TimetableEdit { Archive_TDID = tdArchiveId, PeriodID = periodId, ClassGroupID = classGroupId, Row = row, Type = type };
                    timetableEdits.Add(edit);
                }
                // A null code leaves any earlier code in place, so first-pass placeholders never
                // erase codes and a coded call fills the entry it matches. For example, a call for
                // period 7, group 3, row 2, "T" with no code creates an uncoded entry, and a later
                // call with the same four values and code "X1" sets the code on that same entry.
                if (code != null) edit.Code = code;
            }
            // First pass: one uncoded entry per non-blank teacher edit, placed by the class group
            // id mapped from the edit's key and the row of its course in existingCourses; the room
            // and class loops below do the same.
            foreach (var a in deduplicatedTeacherTimetableEdits.Where(p => p.TeacherID != blankTeacher))
            {
                ProcessAttachment(a.PeriodID,
                    classGroupIdLookup[a.ClassGroupID],
                    GetCourseRow(a.CourseID),
                    "T",
                    null);
            }

            foreach (var a in deduplicatedRoomTimetableEdits.Where(p => p.RoomID != blankRoom))
            {
                ProcessAttachment(a.PeriodID,
                    classGroupIdLookup[a.ClassGroupID],
                    GetCourseRow(a.CourseID),
                    "R",
                    null);
            }

            foreach (var a in deduplicatedClassNameTimetableEdits.Where(p => p.ClassNameID != blankClass))
            {
                ProcessAttachment(a.PeriodID,
                    classGroupIdLookup[a.ClassGroupID],
                    GetCourseRow(a.CourseID),
                    "C",
                    null);
            }

            // Left-joins every archived course to the edits on course key only. Each edit is first
            // inner-joined to its teacher code, room row or class row, so edits whose id has no
            // match drop out. A course with 2 matched teacher edits and 3 matched room edits
            // yields 6 rows, each teacher edit repeated 3 times. A course with no matched edits
            // yields one row with all three edits null.
            var lookup = (from Course in allCourses
                          join TeacherEdit in (from a in deduplicatedTeacherTimetableEdits
                                               join b in allTeacherNames on a.TeacherID equals b.Key
                                               select new { TeacherEdit = a, TeacherDetail = b })
                              on Course.Key equals TeacherEdit.TeacherEdit.CourseID into TeacherEdits
                          from TeacherEdit in TeacherEdits.DefaultIfEmpty()
                          join RoomEdit in (from a in deduplicatedRoomTimetableEdits
                                            join b in allRooms on a.RoomID equals b.RoomKey
                                            select new { RoomEdit = a, RoomDetail = b })
                              on Course.Key equals RoomEdit.RoomEdit.CourseID into RoomEdits
                          from RoomEdit in RoomEdits.DefaultIfEmpty()
                          join ClassNameEdit in (from a in deduplicatedClassNameTimetableEdits
                                                 join b in allClasses on a.ClassNameID equals b.ClassKey
                                                 select new { ClassNameEdit = a, ClassNameDetail = b })
                              on Course.Key equals ClassNameEdit.ClassNameEdit.CourseID into ClassNameEdits
                          from ClassNameEdit in ClassNameEdits.DefaultIfEmpty()
                          select new 
                          { 
                              Course = Course, 
                              TeacherEdit = TeacherEdit, 
                              RoomEdit = RoomEdit, 
                              ClassNameEdit = ClassNameEdit 
                          }).ToList();

            // Second pass. Repeats from the cross product collapse in ProcessAttachment, so the 6
            // rows above give at most 2 teacher entries. Entries are keyed by the course's own
            // class group (0 when it is null) and its row. The code lands on a first-pass
            // placeholder only when that group and row match the placeholder's.
            foreach (var a in lookup.Where(a => a.TeacherEdit != null))
            {
                ProcessAttachment(a.TeacherEdit!.TeacherEdit.PeriodID,
                    a.Course.ClassGroupID.GetValueOrDefault(),
                    a.Course.Row,
                    "T",
                    a.TeacherEdit.TeacherDetail.Value);
            }

            foreach (var a in lookup.Where(a => a.RoomEdit != null))
            {
                ProcessAttachment(a.RoomEdit!.RoomEdit.PeriodID,
                    a.Course.ClassGroupID.GetValueOrDefault(),
                    a.Course.Row,
                    "R",
                    a.RoomEdit.RoomDetail.Code);
            }

            foreach (var a in lookup.Where(a => a.ClassNameEdit != null))
            {
                ProcessAttachment(a.ClassNameEdit!.ClassNameEdit.PeriodID,
                    a.Course.ClassGroupID.GetValueOrDefault(),
                    a.Course.Row,
                    "C",
                    a.ClassNameEdit.ClassNameDetail.Code);
            }

            // Adding the rebuilt entries and removing every edit loaded earlier for this archive
            // go through one SaveChangesAsync. The stored edits are therefore replaced together,
            // and neither change is reached if a lookup failed before this point.
            dbContext.Archive_TimetableEdits.AddRange(timetableEdits);
            dbContext.Archive_TimetableEdits.RemoveRange(existingTimetableEdits.Select(p => p));
            await dbContext.SaveChangesAsync();
        }
    }
}
