using System;
using System.Collections.Generic;
using System.Linq;
using AutoMapper;
using Microsoft.Data.SqlClient;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.SqlServer;
using Newtonsoft.Json;
using SelteRia.Business.DailyOrganiser;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;
using SelteRia.FileIO.ReaderWriters;
using SelteRia.Model;
using SelteRia.Model.IOMapping;
using ZenvaFen;
using Task=System.Threading.Tasks.Task;

namespace SelteRia.DataManagers
{
    public abstract partial class DataFileManager<T, U> : TypedFileManager<T> where T : DataFile
        where U : DataFileReaderWriter
    {
        /// <summary>
        /// Syncs load adjustments for the calendar. Rows are matched by date and teacher code:
        /// matches are updated, new pairs are added, and existing rows with no match are removed.
        /// All of it is committed in one save.
        /// </summary>
        protected async Task ProcessImportLoadAdjustments(IEnumerable<Daily_Date> importData, int calendarId)
        {
            using (var db = new TDSContext(TDSContext.ConnectionType.Primary, false, false))
            {
                // First throws if the calendar id does not exist.
                var calendar = await db.DO_Calendars.Where(a => a.Id == calendarId).FirstAsync();

                // Dates arrive as OLE Automation values. Only those inside the calendar's
                // inclusive start and end dates are imported; the rest are ignored.
                importData = importData.Where(a => DateTime.FromOADate(a.Date).Date >= calendar.StartDate.Date
                                                   && DateTime.FromOADate(a.Date).Date <= calendar.EndDate.Date);

                // Project the incoming data to the DO_LoadAdjustment format & filter out 
                // adjustments with missing teacher codes (assume these are blank lines)
                var itemList = importData
                    .Where(d => d.LoadAdjustments != null)
                    .SelectMany(a => a.LoadAdjustments
                            .Where(c => c.TeacherCode != null && c.TeacherCode.Trim().Length > 0)
                            .Select(b => new { Date = DateTime.FromOADate(a.Date), Adjustment = b }));

                // Fetch existing load adjustments for the current calendar
                var existing = db.DO_LoadAdjustments.Where(p => p.CalendarID.Equals(calendarId)).ToList();

                // Generate a left join between the incoming and existing data
                var diffQuery = from p in itemList
                    join q in existing
                        on new { p.Date.Date, p.Adjustment.TeacherCode }
                        equals new { q.Date.Date, q.TeacherCode } into q2
                    from q in q2.DefaultIfEmpty()
                    select new { Import = p, Existing = q };


                // diffQuery is deferred and re-runs on each enumeration. Because existing is a
                // materialised list, every pass yields the same tracked entities. If one date and
                // teacher appear twice in the import, the later value wins on an update, and both
                // rows are added when nothing exists yet.
                foreach (var item in diffQuery.Where(p => p.Existing != null))
                {
                    // The import holds counts in hundredths. For example, 75 becomes 0.75 and 150
                    // becomes 1.50.
                    item.Existing.Count = (decimal)item.Import.Adjustment.Count / 100;
                    item.Existing.Notes = item.Import.Adjustment.Notes;
                }

                // Add missing adjustments
                db.DO_LoadAdjustments.AddRange(diffQuery
                    .Where(p => p.Existing == null)
                    .Select(p => new DO_LoadAdjustment()
                    {
                        Count = (decimal)p.Import.Adjustment.Count / 100,
                        Date = p.Import.Date.Date,
                        Notes = p.Import.Adjustment.Notes,
                        TeacherCode = p.Import.Adjustment.TeacherCode,
                        CalendarID = calendarId,
                        CreatedOn = DatesAndTimes.Now,
                        CreatedBy = UserContext,
                        EditedOn = DatesAndTimes.Now,
                        EditedBy = UserContext
                    }));

                // Remove existing adjustments that are not in the import
                db.DO_LoadAdjustments.RemoveRange(from p in existing
                    join q in itemList
                        on new { p.Date.Date, p.TeacherCode }
                        equals new { q.Date.Date, q.Adjustment.TeacherCode } into q2
                    from q in q2.DefaultIfEmpty()
                    where q == null || !diffQuery
                        .Where(r => r.Existing != null)
                        .Select(r => r.Existing)
                        .Contains(p)
                    select p);


                // One save commits the updates, additions and removals together.
                await db.SaveChangesAsync();
            }
        }

        /// <summary>
        /// Replaces the calendar's room availabilities on the imported dates with the file's, each
        /// reason resolved through dataReasons. Rows an activity made stay (the activity stages own them). The bulk-import form on room-class JSON rows is in
        /// DataFileManager.AbsenceReplacementImport.Foreign.cs.
        /// </summary>
        protected async Task ProcessImportRoomAvailabilities(
            IEnumerable<Daily_Date> importDates,
            Dictionary<Guid, int> dataReasons,
            int calendarId)
        {
            var dates = importDates.Select(a => DateTime.FromOADate(a.Date).Date).ToArray();
            using (var db = new TDSContext(TDSContext.ConnectionType.Primary, false, false))
            {
                db.DO_RoomAvailabilities.RemoveRange(db.DO_RoomAvailabilities.Where(a => a.CalendarID == calendarId && dates.Contains(a.Date.Date) && a.CalendarActivityRoomID == null));
                foreach (var importDate in importDates.Where(a => a.RoomAvailables != null))
                {
                    foreach (var item in importDate.RoomAvailables)
                    {
                        var row = await SelteRia.Model.IOMapping.RoomAvailability.Map(item, [], [], calendarId, DateTime.FromOADate(importDate.Date).Date, UserContext);
                        row.RoomAvailabilityReasonID = dataReasons[item.RoomAvailablityReasonID];
                        db.DO_RoomAvailabilities.Add(row);
                    }
                }

                await db.SaveChangesAsync();
            }
        }

        /// <summary>
        /// Replaces the calendar's teacher absences on the imported dates with the file's, each
        /// reason resolved through absenceReasonIdLookup. Rows an activity made stay (the activity stages own them). The file holds loads and counts in
        /// hundredths and IsYardDuty as -1 for a period, 0 or 1 for a yard duty session. The form
        /// on delegate/non-delegate absence rows is in DataFileManager.AbsenceReplacementImport.Foreign.cs.
        /// </summary>
        protected async Task ProcessImportTeacherAbsences(
            IEnumerable<Daily_Date> importDates,
            Dictionary<Guid, int> absenceReasonIdLookup,
            int calendarId)
        {
            var dates = importDates.Select(a => DateTime.FromOADate(a.Date).Date).ToArray();
            using (var db = new TDSContext(TDSContext.ConnectionType.Primary, false, false))
            {
                db.DO_TeacherAbsences.RemoveRange(db.DO_TeacherAbsences.Where(a => a.CalendarID == calendarId && dates.Contains(a.Date.Date) && a.CalendarActivityTeacherID == null));
                foreach (var importDate in importDates.Where(a => a.TeacherAbsences != null))
                {
                    db.DO_TeacherAbsences.AddRange(importDate.TeacherAbsences.Select(a => new DO_TeacherAbsence()
                    {
                        CalendarID = calendarId,
                        Date = DateTime.FromOADate(importDate.Date).Date,
                        TimeframeOrderNo = a.TimeframeOrderNo,
                        TeacherCode = a.TeacherCode,
                        TeacherAbsenceReasonID = absenceReasonIdLookup[a.TeacherAbsenceReasonID],
                        Counted = (decimal)a.Counted / 100,
                        Load = (decimal)a.Load / 100,
                        IsYardDuty = a.IsYardDuty >= 0,
                        CreatedOn = DatesAndTimes.Now,
                        CreatedBy = UserContext,
                        EditedOn = DatesAndTimes.Now,
                        EditedBy = UserContext
                    }));
                }

                await db.SaveChangesAsync();
            }
        }

        /// <summary>
        /// Replaces the calendar's yard duty cancellations on the imported dates with the file's,
        /// in file order, each reason resolved through cancelReasonIdLookup. The form on named
        /// blocks is in DataFileManager.AbsenceReplacementImport.Foreign.cs.
        /// </summary>
        protected async Task ProcessImportYardDutyCancellations(
            IEnumerable<Daily_Date> importDates,
            IDictionary<Guid, int> cancelReasonIdLookup,
            int calendarId)
        {
            var dates = importDates.Select(a => DateTime.FromOADate(a.Date).Date).ToArray();
            using var db = new TDSContext(TDSContext.ConnectionType.Primary);
            db.DO_YardDutyCancellations.RemoveRange(db.DO_YardDutyCancellations.Where(a => a.CalendarID == calendarId && dates.Contains(a.Date.Date)));
            foreach (var importDate in importDates.Where(a => a.YardDutyCancellations != null))
            {
                db.DO_YardDutyCancellations.AddRange(importDate.YardDutyCancellations.Select((a, i) => new DO_YardDutyCancellation()
                {
                    CalendarID = calendarId,
                    Date = DateTime.FromOADate(importDate.Date).Date,
                    TimeframeOrderNo = a.TimeframeOrderNo,
                    TeacherCode = a.TeacherCode,
                    AreaName = a.AreaName,
                    CancellationReasonID = cancelReasonIdLookup[a.CancelReasonID],
                    Order = i + 1,
                    CreatedOn = DatesAndTimes.Now,
                    CreatedBy = UserContext,
                    EditedOn = DatesAndTimes.Now,
                    EditedBy = UserContext
                }));
            }

            await db.SaveChangesAsync();
        }



        /// <summary>
        /// Runs two passes: ordinary replacements first, then duplicates. Each pass deletes and
        /// rebuilds only its own rows.
        /// </summary>
        protected async Task ProcessImportTeacherReplacements(
            IEnumerable<Daily_Date> importDates, 
            int calendarId)
        {
            await ProcessTeacherReplacements(importDates, calendarId, false);
            await ProcessTeacherReplacements(importDates, calendarId, true);
        }


        /// <summary>
        /// Replaces the period replacements (ordinary or duplicate ones, by the flag) of the
        /// calendar's absences on the imported dates. Each replacement hangs on the absence of its
        /// reference teacher in its timeframe, and one with no such absence is skipped, as room
        /// replacements without an availability are. A duplicate links to the stored replacement
        /// its DuplicateReplacementID names in the file. Loads and counts are held in hundredths.
        /// The form on stub rows is in DataFileManager.AbsenceReplacementImport.Foreign.cs.
        /// </summary>
        private async Task ProcessTeacherReplacements(
            IEnumerable<Daily_Date> importDates,
            int calendarId,
            bool duplicates)
        {
            var dateList = importDates.ToList();
            var dates = dateList.Select(a => DateTime.FromOADate(a.Date).Date).Distinct().ToArray();
            using (var db = new TDSContext(TDSContext.ConnectionType.Primary, false, false))
            {
                var absences = await db.DO_TeacherAbsences.Where(a => a.CalendarID == calendarId && dates.Contains(a.Date.Date)).ToListAsync();
                var absenceIds = absences.Select(a => a.Id).ToArray();
                var existing = await db.DO_TeacherReplacements.Where(a => absenceIds.Contains(a.TeacherAbsenceID)).ToListAsync();
                db.DO_TeacherReplacements.RemoveRange(existing.Where(a => a.DuplicateTeacherReplacementID.HasValue == duplicates));

                foreach (var importDate in dateList.Where(a => a.PeriodReplacements != null))
                {
                    var date = DateTime.FromOADate(importDate.Date).Date;
                    DO_TeacherAbsence? AbsenceOf(PeriodReplacement item) => absences.FirstOrDefault(a => a.Date.Date == date
                        && a.TeacherCode == item.ReferenceTeacherCode && a.TimeframeOrderNo == item.TimeframeOrderNo);

                    foreach (var item in importDate.PeriodReplacements.Where(a => a.DuplicateReplacementID.HasValue == duplicates))
                    {
                        var absence = AbsenceOf(item);
                        if (absence is null)
                            continue;

                        var original = importDate.PeriodReplacements.FirstOrDefault(a => a.MyGuid == item.DuplicateReplacementID);
                        db.DO_TeacherReplacements.Add(new DO_TeacherReplacement()
                        {
                            TeacherAbsence = absence,
                            DuplicateTeacherReplacement = original is null ? null : existing.FirstOrDefault(a => a.TeacherAbsenceID == AbsenceOf(original)?.Id
                                && a.ReplacementTeacherCode == original.ReplacementTeacherCode && a.GroupRowID == original.ClassGroupRowID),
                            GroupRowID = item.ClassGroupRowID,
                            ReplacementTeacherCode = item.ReplacementTeacherCode,
                            NotRequired = item.NotRequired,
                            Load = (decimal)item.Load / 100,
                            InitialLoad = (decimal)item.Load / 100,
                            Count = (decimal)item.Count / 100,
                            InLieu = (decimal)item.InLieu / 100,
                            Notes = item.Notes,
                            CreatedOn = DatesAndTimes.Now,
                            CreatedBy = UserContext,
                            EditedOn = DatesAndTimes.Now,
                            EditedBy = UserContext
                        });
                    }
                }

                await db.SaveChangesAsync();
            }
        }


        /// <summary>
        /// Hands finalisation for the calendar to the database routine.
        /// </summary>
        protected async Task FinaliseDOActivityImport(int calendarId)
        {
            using (var db = new TDSContext(TDSContext.ConnectionType.Primary))
                await db.StoredProcedures.DailyOrganiser_FinaliseDOActivityImport(calendarId);
        }


        protected async Task BuildLessonDigest(int calendarId)
        {
            using (var db = new TDSContext(TDSContext.ConnectionType.Primary, false, false))
            {
                var archiveTdIds = await db.DO_CalendarDays.Where(a => a.CalendarID == calendarId)
                    .Select(a => a.Archive_TDID).Distinct().ToArrayAsync();

                // The timeout is 600 seconds, because each archive cache build runs as a long
                // procedure.
                db.Database.SetCommandTimeout(600);

                foreach (var archiveTdId in archiveTdIds)
                {
                    var result = await db.StoredProcedures.PTD_BuildArchiveCache(archiveTdId);
                    // A negative result aborts. Archives already built before the failure stay
                    // built.
                    if (result < 0)
                        throw new Exception("There was a problem building lesson digest data");
                }

                await db.SaveChangesAsync();
            }
        }


        protected async Task FinaliseDOImport(int calendarId)
        {
            using (var db = new TDSContext(TDSContext.ConnectionType.Primary, false, false))
            {
                var days = await db.DO_CalendarDays.Where(a =>
                    a.CalendarID == calendarId).Select(a => a.CycleStart).Distinct().ToArrayAsync();

                // Replacement counts are reset once for each distinct cycle start in the calendar.
                foreach (var day in days)
                    await TeacherReplacementData.SetReplacementCounts(calendarId, day.Date.Date, null, db);
            }
        }


        /// <summary>
        /// Archive-linked organisers (organiser build IDs on DO_CalendarDay, the CBLink lookup, the
        /// organiser builder and its change log) are not part of this schema: a calendar day links
        /// to its archive through Archive_TDID alone, so there is nothing to re-link and the run
        /// reports success. The full form is in DataFileManager.AbsenceReplacementImport.Foreign.cs.
        /// </summary>
        [Obsolete("Used to process batched downloads generated by old versions of the API")]
        protected System.Threading.Tasks.Task<bool> ReprocessArchiveLinkedOrgansiers(bool? runSync = false, int? archiveId = 0) => System.Threading.Tasks.Task.FromResult(true);

        /// <summary>
        /// Nothing to reset for the same reason; the full form is in DataFileManager.AbsenceReplacementImport.Foreign.cs.
        /// </summary>
        [Obsolete("Function is no longer required")]
        protected Task ResetArchiveLinkedOrganisers(int? archiveId = 0) => Task.CompletedTask;
    }
}
