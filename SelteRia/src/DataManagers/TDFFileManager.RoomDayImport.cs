/*
 * Imports class-student links, rooms, room unavailabilities and days from upload records into the
 * database rows owned by one TT_File, and reads back that file's rooms, room unavailabilities,
 * days and periods. Each create method queries the file's existing rows and left-joins the upload
 * records onto them by a natural key: a Guid key, or a pair of IDs resolved through class,
 * student, period or room rows passed in. It then overwrites the fields of the matched row, or
 * builds a new row tied to the file. New objects, whose ID is not yet positive, go to the context
 * in one AddRange call. Matched rows are changed in place on the objects the query returned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZenvaFen;

namespace SelteRia.DataManagers
{
    public partial class TDFFileManager : DataFileManager<Model.TDF, FileIO.ReaderWriters.TDFFileReaderWriter>
    {
        #region 7. Class Students

        /// <summary>
        /// Creates missing class/student lessons from upload data. Updates existing class/student lessons based on upload data.
        /// </summary>
        /// <param name="file"></param>
        /// <param name="importData"></param>
        /// <param name="importData2"></param>
        /// <param name="importData3"></param>
        /// <param name="db"></param>
        private void Import_CreateClassStudents(DBData.Primary.Model.TT_File file, IEnumerable<SelteRia.Model.IOMapping.StudentLesson> importData, IEnumerable<SelteRia.DBData.Primary.Model.TT_Class> importData2, IEnumerable<SelteRia.DBData.Primary.Model.TT_Student> importData3, DBData.Primary.TDSContext db)
        {
            // Only rows of this file are candidates for matching, so the same class and student
            // pair in another file is never reused.
            var databaseData = db.TT_ClassStudents.Where(a => a.TT_FileID == file.ID);

            var insertList = new List<SelteRia.DBData.Primary.Model.TT_ClassStudent>();
            var updateList = new List<SelteRia.DBData.Primary.Model.TT_ClassStudent>();

            // The two inner joins drop any upload record whose class code has no class or whose
            // student ID has no student Key. GroupJoin with SelectMany and DefaultIfEmpty is a
            // left outer join: each record is paired with every existing row for the same class
            // and student, or with null when there is none.
            foreach (var item in importData.Join(importData2, a => a.ClassCode, b => b.Code, (a, b) => new { a, b })
                .Join(importData3, a => a.a.StudentID, c => c.Student.Key, (a, c) => new { Class = a.b.ID, Student = c.ID, Type = a.a.LessonType })
                .GroupJoin(databaseData, a => new { a.Class, a.Student }, b => new { Class = b.TT_ClassID, Student = b.TT_StudentID }, (a, b) => new { a, b })
                .SelectMany(a => a.b.DefaultIfEmpty(), (a, b) => new { ExistingData = b, NewData = a.a }))
            {
                var obj = item.ExistingData;
                // A null means no stored row for this class and student, so a new one is created
                // and tied to the file.
                if (obj == null) obj = new SelteRia.DBData.Primary.Model.TT_ClassStudent() { TT_FileID = file.ID };
                obj.TT_ClassID = item.NewData.Class;
                obj.TT_StudentID = item.NewData.Student;
                obj.LessonType = item.NewData.Type;
                // LessonPriority is always overwritten with an empty string, on new and existing
                // rows alike.
                obj.LessonPriority = "";
                // A non-positive ID marks an object not yet saved. Two upload records with the
                // same class and student and no stored row produce two inserts.
                if (obj.ID <= 0) insertList.Add(obj);
                else updateList.Add(obj);
            }

            db.TT_ClassStudents.AddRange(insertList);
        }

        #endregion

        #region 8. Rooms

        private IEnumerable<SelteRia.DBData.Primary.Model.TT_Room> Import_GetRooms(DBData.Primary.Model.TT_File file, DBData.Primary.TDSContext db)
        {
            // ToArray runs the query at once, so callers get a fixed array rather than a query
            // that runs again on each enumeration.
            return db.TT_Rooms.Where(a => a.TT_FileID == file.ID).ToArray();
        }

        /// <summary>
        /// Creates missing rooms from upload data. Updates existing rooms based on upload data.
        /// </summary>
        /// <param name="file"></param>
        /// <param name="importData"></param>
        /// <param name="db"></param>
        private void Import_CreateRooms(DBData.Primary.Model.TT_File file, IEnumerable<SelteRia.Model.IOMapping.Room> importData, DBData.Primary.TDSContext db)
        {
            var databaseData = db.TT_Rooms.Where(a => a.TT_FileID == file.ID);

            var insertList = new List<SelteRia.DBData.Primary.Model.TT_Room>();
            var updateList = new List<SelteRia.DBData.Primary.Model.TT_Room>();

            var roomNumber = 1;

            // Upload records are matched to stored rooms by comparing MyGuid with Room.Key. MyGuid
            // is cast to Guid? so both key selectors have the same type.
            foreach (var item in importData.GroupJoin(databaseData, a => (Guid?)a.MyGuid, b => b.Room.Key, (a, b) => new { a, b }).SelectMany(a => a.b.DefaultIfEmpty(), (a, b) => new { ExistingData = b, NewData = a.a }))
            {
                var obj = item.ExistingData;
                // A new TT_Room gets a nested Room carrying the school, the upload Guid as Key,
                // and the same created and edited stamps as the outer row.
                if (obj == null) obj = new DBData.Primary.Model.TT_Room() { TT_FileID = file.ID, Room = new DBData.Primary.Model.Room() { SchoolID = DataContainer.SchoolID, Key = item.NewData.MyGuid, CreatedOn = DatesAndTimes.Now, CreatedBy = UserContext, EditedOn = DatesAndTimes.Now, EditedBy = UserContext }, CreatedOn = DatesAndTimes.Now, CreatedBy = UserContext, EditedOn = DatesAndTimes.Now, EditedBy = UserContext };

                // Numbers follow upload order, starting at 1, and are reassigned to existing rooms
                // too. For example, three records give Numbers 1, 2 and 3 whatever the rooms had
                // before.
                obj.Room.Number = roomNumber++;
                obj.Room.Code = item.NewData.RoomCode;
                // A null name or notes becomes an empty string. Code, Capacity and Site are copied
                // as given.
                obj.Room.Name = item.NewData.RoomName ?? "";
                obj.Room.Capacity = item.NewData.RoomSeats;
                obj.Room.Site = item.NewData.SiteNo;
                obj.Room.Notes = item.NewData.RoomNotes ?? "";

                if (obj.ID <= 0) insertList.Add(obj);
                else updateList.Add(obj);
            }

            db.TT_Rooms.AddRange(insertList);
        }

        #endregion

        #region 9. Room Unavailables

        private IEnumerable<SelteRia.DBData.Primary.Model.TT_RoomUnavailable> Import_GetRoomUnavailables(DBData.Primary.Model.TT_File file, DBData.Primary.TDSContext db)
        {
            return db.TT_RoomUnavailables.Where(a => a.TT_FileID == file.ID).ToArray();
        }

        /// <summary>
        /// Creates missing room unavailables from upload data. Updates existing room unavailables based on upload data.
        /// </summary>
        /// <param name="file"></param>
        /// <param name="importData"></param>
        /// <param name="importData2"></param>
        /// <param name="importData3"></param>
        /// <param name="db"></param>
        private void Import_CreateRoomUnavailables(DBData.Primary.Model.TT_File file, IEnumerable<SelteRia.Model.IOMapping.RoomUnavailable> importData, IEnumerable<DBData.Primary.Model.TT_Period> importData2, IEnumerable<DBData.Primary.Model.TT_Room> importData3, DBData.Primary.TDSContext db)
        {
            // Existing unavailabilities are matched on the pair of TT_RoomID and TT_PeriodID
            // within this file.
            var databaseData = db.TT_RoomUnavailables.Where(a => a.TT_FileID == file.ID);

            var insertList = new List<SelteRia.DBData.Primary.Model.TT_RoomUnavailable>();
            var updateList = new List<SelteRia.DBData.Primary.Model.TT_RoomUnavailable>();

            // Records are kept only when PeriodID matches a period Key and RoomID matches a
            // Room.Key among the rows passed in. The anonymous type then carries database IDs,
            // which the GroupJoin compares with stored rows.
            foreach (var item in importData.Join(importData2, a => a.PeriodID, b => b.Key, (a, b) => new { a, b })
                .Join(importData3, a => (Guid?)a.a.RoomID, c => c.Room.Key, (a, c) => new { TT_RoomID = c.ID, TT_PeriodID = a.b.ID, a.a.Reason })
                .GroupJoin(databaseData, a => new { a.TT_RoomID, a.TT_PeriodID }, b => new { b.TT_RoomID, b.TT_PeriodID }, (a, b) => new { a, b })
                .SelectMany(a => a.b.DefaultIfEmpty(), (a, b) => new { ExistingData = b, NewData = a.a }))
            {
                var obj = item.ExistingData;
                // When no stored row exists for this room and period, a new one is created and
                // tied to the file.
                if (obj == null) obj = new DBData.Primary.Model.TT_RoomUnavailable() { TT_FileID = file.ID };
                obj.TT_RoomID = item.NewData.TT_RoomID;
                obj.TT_PeriodID = item.NewData.TT_PeriodID;
                // Reason is copied without a null check, unlike the names in the room and day
                // imports.
                obj.Reason = item.NewData.Reason;
                if (obj.ID <= 0) insertList.Add(obj);
                else updateList.Add(obj);
            }

            db.TT_RoomUnavailables.AddRange(insertList);
        }

        #endregion

        #region 10. Days

        private IEnumerable<SelteRia.DBData.Primary.Model.TT_Day> Import_GetDays(DBData.Primary.Model.TT_File file, DBData.Primary.TDSContext db)
        {
            return db.TT_Days.Where(a => a.TT_FileID == file.ID).ToArray();
        }

        /// <summary>
        /// Creates missing days from upload data. Updates existing days based on upload data.
        /// </summary>
        /// <param name="file"></param>
        /// <param name="importData"></param>
        /// <param name="db"></param>
        private IEnumerable<SelteRia.DBData.Primary.Model.TT_Day> Import_CreateDays(DBData.Primary.Model.TT_File file, IEnumerable<SelteRia.Model.IOMapping.Day> importData, DBData.Primary.TDSContext db)
        {
            var databaseData = db.TT_Days.Where(a => a.TT_FileID == file.ID);

            var insertList = new List<SelteRia.DBData.Primary.Model.TT_Day>();
            var updateList = new List<SelteRia.DBData.Primary.Model.TT_Day>();
            var returnList = new List<SelteRia.DBData.Primary.Model.TT_Day>();

            int dayNumber = 1;

            // Days are matched by comparing the upload MyGuid with the stored Key.
            foreach (var item in importData.GroupJoin(databaseData, a => a.MyGuid, b => b.Key, (a, b) => new { a, b }).SelectMany(a => a.b.DefaultIfEmpty(), (a, b) => new { ExistingData = b, NewData = a.a }))
            {
                var obj = item.ExistingData;
                // The Guid is set as Key only on a new day; a matched day already holds the same
                // Key.
                if (obj == null) obj = new SelteRia.DBData.Primary.Model.TT_Day() { TT_FileID = file.ID, Key = item.NewData.MyGuid };
                obj.Code = item.NewData.DayCode;
                obj.Name = item.NewData.DayName ?? "";
                // Day numbers follow upload order from 1. For example, records A and B become days
                // 1 and 2, even if the stored numbers were reversed.
                obj.Number = dayNumber++;
                if (obj.ID <= 0) insertList.Add(obj);
                else updateList.Add(obj);

                // The returned list holds new and existing days alike, in upload order, including
                // the objects just added to the context.
                returnList.Add(obj);
            }

            db.TT_Days.AddRange(insertList);

            return returnList;
        }

        #endregion

        #region 11. Periods

        private IEnumerable<SelteRia.DBData.Primary.Model.TT_Period> Import_GetPeriods(DBData.Primary.Model.TT_File file, DBData.Primary.TDSContext db)
        {
            // Materialised with ToArray, like the other Get methods; the element type matches the
            // importData2 parameter of Import_CreateRoomUnavailables.
            return db.TT_Periods.Where(a => a.TT_FileID == file.ID).ToArray();
        }
        #endregion
    }
}
