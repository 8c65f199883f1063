/*
 * Loads meeting data from an imported timetable into the database context, matching each imported
 * row against the rows already stored for the same file. Meetings are matched by their GUID key,
 * while meeting–teacher links and meeting instances are matched on pairs of database IDs taken
 * from meeting, teacher and period entities the caller passes in. Unmatched rows become new
 * entities added to the context; matched rows are overwritten in place. No method here calls
 * SaveChanges, and the Get methods just load a file's stored rows into arrays.
 */
using System.Transactions;
using Microsoft.EntityFrameworkCore;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;
using SelteRia.FileIO.ReaderWriters;
using SelteRia.Model;
using SelteRia.Model.IOMapping;
using SelteRia.Model.Users;
using ZenvaFen;
using Newtonsoft.Json;
using System.ComponentModel.Design;
using Microsoft.AspNetCore.Http.Features;

namespace SelteRia.DataManagers
{
    public partial class TDFFileManager : DataFileManager<TDF, TDFFileReaderWriter>
    {
        #region Meetings
        private void Import_CreateMeetings(TT_File file, IEnumerable<Meeting> importData, TDSContext db)
        {
            // Deferred query; the join below enumerates it once, when the loop starts, and builds
            // its lookup from it.
            var dbDataPrev = db.TT_Meetings.Where(a => a.TT_FileID == file.ID);
            var dbAdd = new List<TT_Meeting>();
            var dbUpdate = new List<TT_Meeting>();

            // Left outer join: each imported meeting yields an item, with ExistingData null when
            // no stored row has its GUID, and one item per stored row when several share that key.
            foreach (var item in (from a in importData
                                  join b in dbDataPrev on a.MyGuid equals b.Key into data
                                  from b in data.DefaultIfEmpty()
                                  select new { NewData = a, ExistingData = b }))
            {
                // Only a new row gets the file ID and key; a matched row keeps its own.
                var dbData = item.ExistingData ?? new TT_Meeting()
                {
                    TT_FileID = file.ID,
                    Key = item.NewData.MyGuid
                };

                dbData.Code = item.NewData.Code;
                dbData.Name = item.NewData.Name ?? "";
                // The cast makes the division decimal, so an imported Load of 150 is stored as
                // 1.5.
                dbData.Load = ((decimal)item.NewData.Load / 100);

                // A new entity still has its default ID of 0, which marks it for insertion; rows
                // loaded from the context are already tracked, so their edits need no Add.
                if (dbData.ID <= 0)
                {
                    dbAdd.Add(dbData);
                }
                else
                {
                    dbUpdate.Add(dbData);
                }
            }
            db.TT_Meetings.AddRange(dbAdd);
        }

        private IEnumerable<TT_MeetingTeacher> Import_GetMeetingTeachers(TT_File file, TDSContext db)
        {
            // ToArray runs the query immediately, so callers get a fixed snapshot.
            var dbDataPrev = db.TT_MeetingTeachers.Where(a => a.TT_FileID == file.ID);

            return dbDataPrev.ToArray();
        }

        private void Import_CreateMeetingTeachers(TT_File file, IEnumerable<MeetingTeacher>? importData, IEnumerable<TT_Teacher> importData2, IEnumerable<TT_Meeting> importData3, TDSContext db)
        {
            var dbDataPrev = db.TT_MeetingTeachers.Where(a => a.TT_FileID == file.ID);
            var dbAdd = new List<TT_MeetingTeacher>();
            var dbUpdate = new List<TT_MeetingTeacher>();

            // Inner joins, so an imported link whose teacher key or meeting key has no match among
            // the passed entities is dropped without error.
            foreach (var item in (from a in (from a in importData
                                             join b in importData2 on a.TeacherID equals b.Teacher.Key
                                             select new { a, b })
                                  join c in importData3 on a.a.MeetingID equals c.Key
                                  select new
                                  {
                                      // Switches from import keys to database IDs, which is what
                                      // the stored link rows hold.
                                      a = (TT_MeetingID: c.ID, TT_TeacherID: a.b.ID)
                                  }
                                  into a
                                  join c in dbDataPrev on a.a equals (c.TT_MeetingID, c.TT_TeacherID) into data
                                  from b in data.DefaultIfEmpty()
                                  select new { a.a, ExistingData = b }))
            {
                // New links get only the file ID here; both foreign keys are set just below for
                // new and existing rows alike.
                var dbData = item.ExistingData ?? new TT_MeetingTeacher()
                {
                    TT_FileID = file.ID
                };

                dbData.TT_MeetingID = item.a.TT_MeetingID;
                dbData.TT_TeacherID = item.a.TT_TeacherID;

                if (dbData.ID <= 0)
                {
                    dbAdd.Add(dbData);
                }
                else
                {
                    dbUpdate.Add(dbData);
                }
            }
            db.TT_MeetingTeachers.AddRange(dbAdd);
        }

        private IEnumerable<TT_MeetingInstance> Import_GetMeetingInstances(TT_File file, TDSContext db)
        {
            var dbDataPrev = db.TT_MeetingInstances.Where(a => a.TT_FileID == file.ID);

            return dbDataPrev.ToArray();
        }

        private void Import_CreateMeetingInstances(TT_File file, 
            IEnumerable<MeetingAllocation>? importData, IEnumerable<TT_Period> importData2, IEnumerable<TT_Meeting> importData3, TDSContext db)
        {
            var dbDataPrev = db.TT_MeetingInstances.Where(a => a.TT_FileID == file.ID);
            var dbAdd = new List<TT_MeetingInstance>();
            var dbUpdate = new List<TT_MeetingInstance>();

            // Same two-stage join as for teachers, with periods matched by their own key; an
            // allocation whose period or meeting is unknown is skipped.
            foreach (var item in (from a in (from a in importData
                                             join b in importData2 on a.PeriodID equals b.Key
                                             select new { a, b })
                                  join c in importData3 on a.a.MeetingID equals c.Key
                                  select new
                                  {
                                      a = (TT_MeetingID: c.ID, TT_PeriodID: a.b.ID)
                                  }
                                  into a
                                  join c in dbDataPrev on a.a equals (c.TT_MeetingID, c.TT_PeriodID) into data
                                  from b in data.DefaultIfEmpty()
                                  select new { a.a, ExistingData = b }))
            {
                // The fresh GUID and audit stamps apply only to new instances; a matched instance
                // keeps its existing created and edited values.
                var dbData = item.ExistingData ?? new TT_MeetingInstance()
                {
                    TT_FileID = file.ID,
                    Key = Guid.NewGuid(),
                    CreatedOn = DatesAndTimes.Now,
                    CreatedBy = UserContext,
                    EditedOn = DatesAndTimes.Now,
                    EditedBy = UserContext
                };

                dbData.TT_MeetingID = item.a.TT_MeetingID;
                dbData.TT_PeriodID = item.a.TT_PeriodID;
                // Every import clears the room, including on instances that already existed.
                dbData.TT_RoomID = null;

                if (dbData.ID <= 0)
                {
                    dbAdd.Add(dbData);
                }
                else
                {
                    dbUpdate.Add(dbData);
                }
            }
            db.TT_MeetingInstances.AddRange(dbAdd);
        }

        private IEnumerable<TT_MeetingUnavailable> Import_GetMeetingUnavailables(TT_File file, TDSContext db)
        {
            // Loads the file's stored unavailability rows immediately, as the other Get methods
            // do.
            var dbDataPrev = db.TT_MeetingUnavailables.Where(a => a.TT_FileID == file.ID);

            return dbDataPrev.ToArray();
        }
        #endregion
    }
}
