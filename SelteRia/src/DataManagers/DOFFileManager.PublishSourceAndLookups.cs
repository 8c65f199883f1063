/*
 * Keeps the database links between a published DOF file (identified by FileID) and its source file
 * and source folder, and builds lookups that map imported reason GUIDs to existing database rows.
 * Each link setter deletes every existing row for FileID and saves, then adds one new row and
 * saves again, so a successful call leaves exactly one link. The Find methods read those link rows
 * back into model objects. The reason lookups load rows scoped to this file's calendars and match
 * them to the import data by Code. The archive getters pass a calendar id and UserContext through
 * to TDArchiveData.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;
using SelteRia.FileIO.ReaderWriters;
using SelteRia.Model;
using SelteRia.Business;
using SelteRia.Model.IOMapping;
using SelteRia.Model.TDArchive;

namespace SelteRia.DataManagers
{
    public partial class DOFFileManager : DataFileManager<SelteRia.Model.DOF, DOFFileReaderWriter>
    {
        /// <summary>
        /// Does nothing when the folder is not published, so unpublished files keep whatever source
        /// link rows they already have.
        /// </summary>
        protected override async Task SetPublishSourceLink(int srcId)
        {
            if (!Folder.Published)
                return;
            using (TDSContext db = new TDSContext())
            {
                // The delete is saved before the add. If the second save fails, the file is left
                // with no source link at all rather than the old one.
                db.PublishedDOFSources.RemoveRange(db.PublishedDOFSources.Where(p => p.PublishedID == FileID));
                await db.SaveChangesAsync();
                db.PublishedDOFSources.Add(new PublishedDOFSource { SourceID = srcId, PublishedID = FileID });
                await db.SaveChangesAsync();
            }
        }

        public async Task SetSourceFolder(int sourceFolderId)
        {
            using (TDSContext db = new TDSContext())
            {
                // Unlike SetPublishSourceLink, this runs whether or not the folder is published.
                // It replaces any earlier folder link for FileID in the same two-save order.
                db.PublishedDOFSourceFolders.RemoveRange(db.PublishedDOFSourceFolders.Where(p => p.DOFID == FileID));
                await db.SaveChangesAsync();
                db.PublishedDOFSourceFolders.Add(new PublishedDOFSourceFolder { FolderID = sourceFolderId, DOFID = FileID });
                await db.SaveChangesAsync();
            }
        }

        /// <summary>
        /// Clears both the source-file and source-folder links for FileID in a single
        /// SaveChangesAsync, so both deletions are committed together.
        /// </summary>
        protected override async Task RemovePublishLinks()
        {
            using (var db = new TDSContext())
            {
                db.PublishedDOFSources.RemoveRange(db.PublishedDOFSources.Where(p => p.PublishedID == FileID));
                db.PublishedDOFSourceFolders.RemoveRange(db.PublishedDOFSourceFolders.Where(p => p.DOFID == FileID));
                await db.SaveChangesAsync();
            }
        }

        public override async Task<SelteRia.Model.DOF> FindPublishSource()
        {
            SelteRia.Model.DOF result = null;
            using (var db = new TDSContext())
            {
                // With no link row this yields null and the method returns null. With several
                // rows, the query has no ordering, so which source is returned is not fixed.
                var data = await db.PublishedDOFSources.Where(p => p.PublishedID == FileID).Select(p => p.Source).FirstOrDefaultAsync();
                if (data != null)
                    result = new SelteRia.Model.DOF(data);
            }
            return result;
        }

        public override async Task<NORLAVEX_Folder> FindPublishSourceFolder()
        {
            NORLAVEX_Folder result = null;
            using (var db = new TDSContext())
            {
                // Returns null when FileID has no folder link row. Otherwise it wraps the first
                // linked folder entity.
                var data = await db.PublishedDOFSourceFolders.Where(p => p.DOFID == FileID).Select(p => p.Folder).FirstOrDefaultAsync();
                if (data != null)
                    result = new NORLAVEX_Folder(data);
            }
            return result;
        }

        /// <summary>
        /// Callers must not use the student lookup through this manager, because it always throws.
        /// </summary>
        public override Dictionary<string, NORLAVEX_Student> GetStudentLookup()
        {
            throw new Exception("Unsupported method");
        }

        public override Dictionary<string, TDS_Subject> GetSubjectLookup()
        {
            throw new Exception("Unsupported method");
        }

        /// <summary>
        /// Each archive getter returns the TDArchiveData result for the calendar unchanged, grouped
        /// under DateTime keys.
        /// </summary>
        public async Task<Dictionary<DateTime, IEnumerable<TDS_DaysArchive>>> GetArchiveDays(int calendarId)
        {
            return await TDArchiveData.Days_ListForCalendar(calendarId, UserContext);
        }
        private async Task<Dictionary<DateTime, IEnumerable<TimeframeArchive>>> GetTimeframes(int calendarId)
        {
            return await TDArchiveData.Timeframes_ListForCalendar(calendarId, UserContext);
        }
        private async Task<Dictionary<DateTime, IEnumerable<TDS_PeriodsArchive>>> GetArchivePeriods(int calendarId)
        {
            return await TDArchiveData.Periods_ListForCalendar(calendarId, UserContext);
        }

        private async Task<Dictionary<DateTime, IEnumerable<TDS_TimetablesArchive>>> GetArchiveTimetables(int calendarId)
        {
            return await TDArchiveData.Timetables_ListForCalendar(calendarId, UserContext);
        }
        private async Task<Dictionary<DateTime, IEnumerable<TDS_ClassesArchive>>> GetArchiveClasses(int calendarId)
        {
            return await TDArchiveData.Classes_ListForCalendar(calendarId, UserContext);
        }
        private async Task<Dictionary<DateTime, IEnumerable<TDS_RollClassesArchive>>> GetArchiveRollClasses(int calendarId)
        {
            return await TDArchiveData.RollClasses_ListForCalendar(calendarId, UserContext);
        }
        private async Task<Dictionary<DateTime, IEnumerable<TDS_YardDutySessionsArchive>>> GetArchiveYardDutySessions(int calendarId)
        {
            return await TDArchiveData.YardDutySessions_ListForCalendar(calendarId, UserContext);
        }
        private async Task<Dictionary<DateTime, IEnumerable<TDS_YardDutyAreasArchive>>> GetArchiveYardDutyAreas(int calendarId)
        {
            return await TDArchiveData.YardDutyAreas_ListForCalendar(calendarId, UserContext);
        }
        private async Task<Dictionary<DateTime, IEnumerable<TDS_StudentsArchive>>> GetArchiveStudents(int calendarId)
        {
            return await TDArchiveData.Student_ListForCalendar(calendarId, UserContext);
        }
        private async Task<Dictionary<DateTime, IEnumerable<TDS_RoomsArchive>>> GetArchiveRooms(int calendarId)
        {
            return await TDArchiveData.Rooms_ListForCalendar(calendarId, UserContext);
        }

        public async Task<Dictionary<Guid, int>> GetAvailabilityReasonLookup(IEnumerable<RoomAvailabilityReason> importData)
        {
            Dictionary<Guid, int> availableReasonIdLookup = new Dictionary<Guid, int>();
            using (var db = new TDSContext())
            {
                // Only reasons for the current school whose calendar belongs to this file are
                // considered, so identical codes in other files' calendars are ignored.
                var existing = await db.DO_RoomAvailabilityReasons
                .Where(p => p.SchoolID.Equals(DataContainer.SchoolID) && p.Calendar.DOFID.Equals(FileID))
                .ToArrayAsync();

                // Duplicate import entries with the same GUID are collapsed to the first one
                // before the join on Code. If two existing rows share a Code, the GUID matches
                // both, and ContainsKey keeps the first in array order. For example, with rows Id
                // 5 and Id 9 both coded "X", the GUID maps to 5. Import reasons whose Code has no
                // existing row are left out of the result.
                foreach (var item in existing.Join(importData.GroupBy(a => a.RoomAvailabilityReasonID).Select(a => a.First()), p => p.Code, q => q.Code,
                    (p, q) => new { ID = p.Id, GUID = q.RoomAvailabilityReasonID }))
                    if (!availableReasonIdLookup.ContainsKey(item.GUID))
                        availableReasonIdLookup.Add(item.GUID, item.ID);
            }
            return availableReasonIdLookup;
        }

        public async Task<Dictionary<Guid, int>> GetCancellationReasonLookup(IEnumerable<CancelReason> importData)
        {
            Dictionary<Guid, int> cancelReasonIdLookup = new Dictionary<Guid, int>();
            using (var db = new TDSContext())
            {
                // Same matching as the availability lookup, with the cancellation reason GUID as
                // the key.
                var existing = await db.DO_CancellationReasons
                .Where(p => p.SchoolID.Equals(DataContainer.SchoolID) && p.Calendar.DOFID.Equals(FileID))
                .ToArrayAsync();

                foreach (var item in existing.Join(importData.GroupBy(a => a.CancellationReasonID).Select(a => a.First()), p => p.Code, q => q.Code,
                    (p, q) => new { ID = p.Id, GUID = q.CancellationReasonID }))
                    if (!cancelReasonIdLookup.ContainsKey(item.GUID))
                        cancelReasonIdLookup.Add(item.GUID, item.ID);
            }
            return cancelReasonIdLookup;
        }

        public async Task<Dictionary<Guid, int>> GetAbsenceReasonLookup(IEnumerable<TeacherAbsenceReason> importData)
        {
            Dictionary<Guid, int> absenceReasonIdLookup = new Dictionary<Guid, int>();
            using (var db = new TDSContext())
            {
                var existing = await db.DO_TeacherAbsenceReasons
                .Where(p => p.SchoolID.Equals(DataContainer.SchoolID) && p.Calendar.DOFID.Equals(FileID))
                .ToArrayAsync();

                // Same matching as the availability lookup, with the teacher absence reason GUID
                // as the key.
                foreach (var item in existing.Join(importData.GroupBy(a => a.TeacherAbsenceReasonID).Select(a => a.First()), p => p.Code, q => q.Code,
                    (p, q) => new { ID = p.Id, GUID = q.TeacherAbsenceReasonID }))
                    if (!absenceReasonIdLookup.ContainsKey(item.GUID))
                        absenceReasonIdLookup.Add(item.GUID, item.ID);
            }
            return absenceReasonIdLookup;
        }

        public async Task<Dictionary<Guid, DO_TeacherAbsenceReason>> GetAbsenceReasons(int calendarId, IEnumerable<TeacherAbsenceReason> importData)
        {
            IEnumerable<DO_TeacherAbsenceReason> temp;
            using (TDSContext db = new TDSContext())
            {
                // Filters by calendarId alone, without the school or FileID scoping that
                // GetAbsenceReasonLookup applies.
                temp = await db.DO_TeacherAbsenceReasons.Where(p => p.CalendarID == calendarId).ToArrayAsync();
            }
            // This is a left outer join, so every loaded reason appears in the result. A reason
            // with no import entry of the same Code gets a fresh random GUID key, so those keys
            // differ on every call. A reason whose Code matches several distinct import GUIDs
            // appears once under each. If two loaded reasons match the same import GUID,
            // ToDictionary throws on the duplicate key.
            return temp.GroupJoin(importData.GroupBy(a => a.TeacherAbsenceReasonID).Select(a => a.First()), p => p.Code, q => q.Code, (p, r) => new { p, r }).SelectMany(a => a.r.DefaultIfEmpty(),
                (a, q) => new { Key = q == null ? Guid.NewGuid() : q.TeacherAbsenceReasonID, a.p }).ToDictionary(a => a.Key, b => b.p);
        }


    }
}
