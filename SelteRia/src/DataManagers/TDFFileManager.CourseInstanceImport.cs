using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;
using SelteRia.FileIO.ReaderWriters;
using SelteRia.Model;
using SelteRia.Model.IOMapping;
using ZenvaFen;
using Course = SelteRia.Model.IOMapping.Course;
using Meeting = SelteRia.Model.IOMapping.Meeting;
using Timetable = SelteRia.Model.IOMapping.Timetable;

namespace SelteRia.DataManagers
{
    public partial class TDFFileManager : DataFileManager<TDF, TDFFileReaderWriter>
    {
        void Import_CreateCourseRooms(TT_File file, IEnumerable<Course> importData, IEnumerable<TT_Room> importData2, IEnumerable<TT_Course> importData3, TDSContext db)
        {
            // Deferred query against the context; it runs only when the left join below is
            // enumerated, so it sees the stored rows for this file as of that moment, not rows
            // added later in this method.
            var coursesThatExist = from a in db.TT_CourseRooms where a.TT_FileID == file.ID select a;
            var tt_courseRoomsToCreate = new List<TT_CourseRoom>();
            var tt_courseRoomsToUpdate = new List<TT_CourseRoom>();

            // Left join of each imported course/room pair on the pair (TT_CourseID, TT_RoomID); a
            // pair with no stored row gets null as ExistingData. An import row whose room or
            // course has no match in importData2 or importData3 is dropped by the inner joins.
            var courseRoomLogic = from a in
                                      from a in importData
                                      join b in importData2 on a.RoomID equals b.Room!.Key
                                      join c in importData3 on (Guid?)a.CourseID equals c.Key
                                      select new { TT_CourseID = c.ID, TT_RoomID = b.ID }
                                  join b in coursesThatExist on a equals new { b.TT_CourseID, b.TT_RoomID } into b2
                                  from b in b2.DefaultIfEmpty()
                                  select new { NewData = a, ExistingData = b };

            foreach (var log in courseRoomLogic)
            {
                //If this record DOES NOT exist in the database, we provide a "placeholder" object, so that there is a new instance of the course room
                //In this way, the newly imported data can overwrite the old data

                var tt_courseRoom = log.ExistingData ?? new TT_CourseRoom { TT_FileID = file.ID };

                // Reused rows are overwritten with the imported ids, which equal the ones they
                // matched on; a new row gets its ids here.
                tt_courseRoom.TT_CourseID = log.NewData.TT_CourseID;
                tt_courseRoom.TT_RoomID = log.NewData.TT_RoomID;

                // Both fields are always reset to empty strings, so values stored on a reused row
                // are cleared by every import.
                tt_courseRoom.LessonType = "";
                tt_courseRoom.LessonPriority = "";

                // A row with ID zero or below has not been saved yet, so it is queued for insert.
                // A reused row stays tracked by the context and needs no AddRange.
                if (tt_courseRoom.ID <= 0)
                    tt_courseRoomsToCreate.Add(tt_courseRoom);
                else tt_courseRoomsToUpdate.Add(tt_courseRoom);
            }

            // Only queues the inserts; nothing is written until the caller saves the context.
            db.TT_CourseRooms.AddRange(tt_courseRoomsToCreate);
        }

        IEnumerable<TT_CourseInstance> Import_GetCourseInstances(TT_File file, TDSContext db)
        {
            return (from a in db.TT_CourseInstances where a.TT_FileID == file.ID select a).ToArray();
        }

        void Import_CreateCourseInstances(TT_File file, IEnumerable<Timetable> importData, IEnumerable<TT_Period> importData2, IEnumerable<TT_Course> importData3, IEnumerable<TT_CourseTeacher> importData4, IEnumerable<TT_CourseRoom> importData5, TDSContext db)
        {
            // Like the course room query, this runs only when enumerated in the foreach below.
            var courseInstancesThatExist = from a in db.TT_CourseInstances where a.TT_FileID == file.ID select a;
            var tt_courseInstancesToCreate = new List<TT_CourseInstance>();
            var tt_courseInstancesToUpdate = new List<TT_CourseInstance>();

            //Query to select the actual "CourseID" and "PeriodID" keys to use for each Timetable entry
            var trainingProviderKeyLogicCourseInstance =
                from a in importData
                join b in importData2 on a.PeriodID equals b.Key

                //Needed to find the Course ID to use. Complicated, because multiple records will use the same course ID and need to distinct down to one
                join c in
                    from c in importData3
                    join d in importData4 on c.ID equals d.TT_CourseID
                    join e in importData5 on c.ID equals e.TT_CourseID into h
                    from e in h.DefaultIfEmpty()
                    group new { Teacher = d, Room = e } by c into c
                    select new { CourseID = c.Key.ID, RollClassID = c.Key.TT_RollClassGroup.TT_RollClass.Key, ClassID = c.Key.TT_Class.Key, TeacherID = c.First().Teacher.TT_Teacher.Teacher.Key, RoomID = c.First().Room?.TT_Room?.Room?.Key ?? Guid.Empty }
                on new { RollClassID = a.RollClassID, ClassID = (Guid?)a.ClassID, TeacherID = a.TeacherID } equals new { c.RollClassID, c.ClassID, c.TeacherID }
                select new { TT_CourseID = c.CourseID, TT_PeriodID = b.ID };

            //Distinct select, needed to avoid trying to import the same course instance record multiple times

            foreach (var log in trainingProviderKeyLogicCourseInstance.Distinct().GroupJoin(courseInstancesThatExist, a => a, b => new { b.TT_CourseID, b.TT_PeriodID }, (a, b2) => new { NewData = a, ExistingData = b2.DefaultIfEmpty() }).SelectMany(a => a.ExistingData, (a, b) => new { a.NewData, ExistingData = b }))
            {
                //If this record DOES NOT exist in the database, we provide a "placeholder" object, so that there is a new instance of the course instance
                //In this way, the newly imported data can overwrite the old data

                var tt_courseInstance = log.ExistingData ?? new TT_CourseInstance { TT_FileID = file.ID, Key = Guid.NewGuid(), CreatedOn = DatesAndTimes.Now, CreatedBy = UserContext, EditedOn = DatesAndTimes.Now, EditedBy = UserContext };

                // Each Timetable entry is matched to a course on roll class, class and teacher. A
                // course with several teachers or rooms is grouped to one row using its first
                // teacher and first room, so a timetable entry naming another of its teachers
                // finds no course. With no room the room key is Guid.Empty.
                tt_courseInstance.TT_CourseID = log.NewData.TT_CourseID;
                tt_courseInstance.TT_PeriodID = log.NewData.TT_PeriodID;

                // Same rule as for course rooms: ID zero or below means a new row to insert, and
                // any other row is an update to a tracked entity.
                if (tt_courseInstance.ID <= 0)
                    tt_courseInstancesToCreate.Add(tt_courseInstance);
                else tt_courseInstancesToUpdate.Add(tt_courseInstance);
            }

            // Queued only; the caller must save the context for the new instances to be stored.
            db.TT_CourseInstances.AddRange(tt_courseInstancesToCreate);
        }

        IEnumerable<TT_Meeting> Import_GetMeetings(TT_File file, TDSContext db)
        {
            return (from a in db.TT_Meetings where a.TT_FileID == file.ID select a).ToArray();
        }
    }
}
