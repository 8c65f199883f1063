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


        protected async Task ProcessImportRoomAvailabilities(
            IEnumerable<Daily_Date> importDates,
            Dictionary<Guid, int> dataReasons,
            int calendarId)
        {
            using (var db = new TDSContext(TDSContext.ConnectionType.Primary, false, false))
            {
                // The cutoff is the latest import date, cut to a whole day by the (int) cast on
                // the OLE Automation value. For example, 45123.75 becomes day 45123. Max throws if
                // importDates is empty.
                var cutoffDate = importDates.Select(a => DateTime.FromOADate((int)a.Date).Date).Max();
                // This procedure runs with the calendar and cutoff before any per-date reads, so
                // those reads see its effect. The same call opens the absence and yard duty
                // imports.
                await db.Database.ExecuteSqlRawAsync("[StoredProcedures].[DailyOrganiser.GetDO_UpcomingBulkImport] @CalendarID, @Cutoff",
                    new SqlParameter("@CalendarID", calendarId),
                    new SqlParameter("@Cutoff", cutoffDate));

                // Only roomReasons[0] is used for every write below. An empty result would throw
                // at the first index.
                var roomReasons = await dataReasons
                    .Select(a => a.Key)
                    .ToArrayAsync(UploadTypes.Rooms, db);

                foreach (var importDate in importDates)
                {
                    var currentDate = DateTime.FromOADate(importDate.Date).Date;
                    int[] currentRooms;

                    if (await DailyOrganiserDate.ExistingRoomData(currentDate, calendarId, db))
                        currentRooms = await DailyOrganiserRoomData
                            .GetDORoomIds(calendarId, currentDate.Date, roomReasons, null, db);
                    else currentRooms = new int[] { };

                    // A date with no Rooms list gets an empty target, so its availability is set
                    // to no rooms rather than left alone.
                    var targetRooms = new int[] { };
                    if (importDate.Rooms != null)
                    {
                        // Room ids of zero or less are dropped and repeats are collapsed, so each
                        // room is processed once per date.
                        targetRooms = importDate.Rooms.Select(a => a.Room)
                            .Where(a => a > 0)
                            .Distinct()
                            .ToArray();
                    }

                    // A false result aborts the whole import. Nothing from earlier dates is kept,
                    // because SaveChangesAsync only runs after the loop.
                    if (!await DailyOrganiserDate.SetDailyRoomAvailability(currentDate.Date, calendarId, targetRooms,
                            dataReasons[roomReasons[0]], UserContext, db))
                        throw new Exception("There was an error processing the bulk import file");

                    foreach (var roomId in targetRooms)
                    {
                        // Rooms that already have organiser data for this date and reason keep it
                        // and skip the notice merge.
                        if (await DailyOrganiserRoomData.DOExists(calendarId, currentDate.Date, roomId, null,
                                roomReasons, db))
                            continue;

                        // First throws if the date has no room row for the first reason.
                        var room = JsonConvert.DeserializeObject<Room>(
                            db.DO_RoomClasses.Where(a => a.CalendarID == calendarId
                                                         && a.Date == currentDate.Date
                                                         && a.Type == UploadTypes.Rooms
                                                         && a.Reason == roomReasons[0]).Select(a => a.Data).First())!;

                        // targetRooms comes from Rooms, so a match always exists. If a room is
                        // listed twice, the first entry's notice is used.
                        var newNote = importDate.Rooms!.First(a => a.Room == roomId).Notice;

                        // A null notice is replaced outright. A blank incoming notice changes
                        // nothing. Otherwise the new text is appended on a new line when the
                        // current notice is blank or does not already contain it, ignoring case.
                        // For example, "Closed" plus "closed" stays "Closed".
                        switch (room.Notice)
                        {
                            case null:
                                room.Notice = newNote;
                                break;
                            default:
                                switch (newNote!.Trim().Length == 0)
                                {
                                    case false when room.Notice!.Trim().Length == 0:
                                    case false when !room.Notice.ToLower().Contains(newNote.ToLower()):
                                        room.Notice += $"{Environment.NewLine}{newNote}";
                                        break;
                                }

                                break;
                        }


                        var existing = db.DO_RoomClasses.Where(a => a.CalendarID == calendarId
                                                                    && a.Date == currentDate.Date
                                                                    && a.Type == UploadTypes.Rooms
                                                                    && a.Reason == roomReasons[0])
                            .ToArray();

                        // The merged data goes into the first matching row. When there are
                        // duplicates, the last one is removed, so two rows collapse to one.
                        existing.First().Data = room.SerializeObject();

                        if (existing.Length > 1)
                            db.DO_RoomClasses.Remove(existing.Last());
                    }
                }

                await db.SaveChangesAsync();
            }
        }

        /// <summary>
        /// Syncs absences per date for the first absence reason only. Matching rows are updated,
        /// unmatched existing rows are removed and new codes are added. Each date is saved on its
        /// own.
        /// </summary>
        protected async Task ProcessImportTeacherAbsences(
            IEnumerable<Daily_Date> importDates,
            Dictionary<Guid, int> absenceReasonIdLookup,
            int calendarId)
        {
            using (var db = new TDSContext(TDSContext.ConnectionType.Primary, false, false))
            {
                // The cutoff is the latest whole import day. Max throws on an empty sequence.
                var cutoffDate = importDates.Select(a => DateTime.FromOADate((int)a.Date).Date).Max();
                await db.Database.ExecuteSqlRawAsync("[StoredProcedures].[DailyOrganiser.GetDO_UpcomingBulkImport] @CalendarID, @Cutoff",
                    new SqlParameter("@CalendarID", calendarId),
                    new SqlParameter("@Cutoff", cutoffDate));



                var dataReasons = absenceReasonIdLookup.Select(a => a.Key).ToArray();
                var absenceReasons = await GetDatabaseReasonsAbsences(dataReasons);

                var nonDelegateAbsenceDataReasons =
                    await GetDatabaseReasonsNonDelegateAbsences(dataReasons);

                foreach (var importDate in importDates)
                {
                    if (importDate.Absences == null)
                        continue;

                    var currentDate = DateTime.FromOADate(importDate.Date).Date;

                    var currentDOAbsences = await Absence.GetDOAbsences(calendarId, currentDate, db);
                    // Only existing rows carrying the first reason count as import-supplied.
                    // Absences with other reasons are never touched here.
                    var bulkImportSuppliedAbsences = new[] { absenceReasons[0] }.ToArray();

                    var existing = db.DO_Absences
                        .Where(a =>
                            a.CalendarID == calendarId &&
                            a.Date == currentDate.Date &&
                            bulkImportSuppliedAbsences.Contains(a.AbsenceReasonID))
                        .ToList();

                    // "NSP" lines are dropped, ignoring case and surrounding spaces. For repeated
                    // teacher codes only the last line is kept. This grouping is case-sensitive,
                    // unlike the matching below.
                    var dateAbsences = importDate.Absences
                        .Where(b => !b.TeacherCode.Trim().Equals("NSP", StringComparison.OrdinalIgnoreCase))
                        .GroupBy(g => g.TeacherCode)
                        .Select(a => a.Last())
                        .ToList();

                    // Process absences
                    if (existing.Count() != 0)
                    {
                        var unProcessed = existing.ToList();
                        foreach (var code in dateAbsences
                                     .Select(a => a.TeacherCode)
                                     .Distinct(StringComparer.OrdinalIgnoreCase)
                                     .ToArray())
                        {
                            // Existing rows are matched to import codes ignoring case.
                            var absenceRecords = existing.Where(a => a.Code.Equals(code, StringComparison.OrdinalIgnoreCase)).ToArray();
                            var importRecord = dateAbsences.Last(a => a.TeacherCode.Equals(code, StringComparison.OrdinalIgnoreCase));

                            // Remove existing absence records
                            if (importRecord.TeacherCode.Equals("NSP", StringComparison.OrdinalIgnoreCase))
                                foreach (var absence in absenceRecords)
                                    db.DO_Absences.Remove(absence);
                            else
                            {
                                foreach (var absence in absenceRecords)
                                {
                                    // Counts are in hundredths. For example, 50 becomes 0.50.
                                    absence.Count = (decimal)importRecord.Count / 100;
                                    absence.EditedBy = UserContext;
                                    absence.EditedOn = DatesAndTimes.Now;
                                    absence.Notes = importRecord.Notes;
                                    absence.AbsenceReasonID =
                                        absenceReasonIdLookup[
                                            Absence.DetermineAbsenceReasonUID(importRecord.Reason)];

                                    // For codes containing "dp", a raw count of 1 (0.01) is stored
                                    // as 0.99 instead.
                                    if (absence.Code.ToLower().Contains("dp") && importRecord.Count == 1)
                                        absence.Count = (decimal)0.99;

                                    // Matched rows leave unProcessed, so only rows absent from the
                                    // import are deleted.
                                    unProcessed.Remove(absence);
                                }

                                // The matched import line is taken out of dateAbsences, so it is
                                // not added again as a new row.
                                dateAbsences.Remove(importRecord);
                            }
                        }

                        // Existing rows whose code is no longer in the import are deleted.
                        if (unProcessed.Count != 0)
                            db.DO_Absences.RemoveRange(unProcessed);
                    }

                    // Add absences
                    if (dateAbsences.Count == 0)
                    {
                        // Deletions and updates for this date are still saved even when there is
                        // nothing to add.
                        await db.SaveChangesAsync();
                        continue;
                    }

                    foreach (var absenceData in dateAbsences)
                    {
                        var newAbsence = new DO_Absence()
                        {
                            CalendarID = calendarId,
                            CreatedOn = DatesAndTimes.Now,
                            CreatedBy = UserContext,
                            EditedOn = DatesAndTimes.Now,
                            EditedBy = UserContext,
                            Date = currentDate.Date
                        };

                        newAbsence.Code = absenceData.TeacherCode;
                        newAbsence.Count = (decimal)absenceData.Count / 100;
                        newAbsence.SourceType =
                            (int)Absence.DetermineAbsenceSourceType(absenceData.Reason);
                        newAbsence.Notes = absenceData.Notes;
                        newAbsence.Email = absenceData.Email;
                        newAbsence.Cover = absenceData.Cover;
                        newAbsence.IsLWOP = absenceData.IsLWOP;

                        newAbsence.AbsenceReasonID =
                            absenceReasonIdLookup[
                                Absence.DetermineAbsenceReasonUID(absenceData.Reason)];


                        // Same rule as for updates: a raw count of 1 on a "dp" code becomes 0.99.
                        if (absenceData.Count == 1 && newAbsence.Code.ToLower().Contains("dp"))
                            newAbsence.Count = (decimal)0.99;

                        db.DO_Absences.Add(newAbsence);

                        // The non-delegate entries below are only written when the line names a
                        // teacher. The teacher code is read as an integer id.
                        if (absenceData.Teacher == null)
                            continue;

                        var teacherId = absenceData.Teacher.Code.ToInteger();

                        if (nonDelegateAbsenceDataReasons.Count == 0) continue;

                        // Only the first non-delegate reason is used. If there are none, the
                        // absence is still added but no non-delegate data is written.
                        var nonDelegateTeacherReason = nonDelegateAbsenceDataReasons[0];

                        db.DO_NonDelegateAbsences.Add(
                            new DO_NonDelegateAbsence()
                            {
                                CalendarID = calendarId,
                                Date = currentDate.Date,
                                TeacherID = teacherId,
                                Count = absenceData.Count,
                                CreatedBy = UserContext,
                                CreatedOn = DatesAndTimes.Now,
                                EditedBy = UserContext,
                                EditedOn = DatesAndTimes.Now
                            }
                        );

                        // One teacher-data row is kept per date and reason. With several absences
                        // on a date, the last one serialised overwrites the earlier ones.
                        var newAbsenceSrc = newAbsence.SerializeObject();
                        var existingNonDelAbsence = db.DO_TeacherData
                            .FirstOrDefault(a =>
                                a.CalendarID == calendarId
                                && a.Date == currentDate.Date
                                && a.Type == UploadTypes.NonDelegateAbsences
                                && a.Reason == nonDelegateTeacherReason);

                        if (existingNonDelAbsence == null)
                            db.DO_TeacherData.Add(new DO_TeacherData()
                            {
                                CalendarID = calendarId,
                                Date = currentDate.Date,
                                CreatedBy = UserContext, CreatedOn = DatesAndTimes.Now,
                                EditedBy = UserContext, EditedOn = DatesAndTimes.Now,
                                Type = UploadTypes.NonDelegateAbsences,
                                Reason = nonDelegateTeacherReason,
                                Data = newAbsenceSrc
                            });
                        else
                            existingNonDelAbsence.Data = newAbsenceSrc;
                    }

                    await db.SaveChangesAsync();
                }
            }

        }

        /// <summary>
        /// Syncs yard duty cancellations per date under one cancellation reason. Everything is
        /// committed by the single save at the end.
        /// </summary>
        protected async Task ProcessImportYardDutyCancellations(
            IEnumerable<Daily_Date> importDates,
            IDictionary<Guid, int> cancelReasonIdLookup,
            int calendarId)
        {
            using var db = new TDSContext(TDSContext.ConnectionType.Primary);
            // The cutoff is the latest whole import day. Max throws on an empty sequence.
            var cutoffDate = importDates.Select(a => DateTime.FromOADate((int)a.Date).Date).Max();
            await db.Database.ExecuteSqlRawAsync("[StoredProcedures].[DailyOrganiser.GetDO_UpcomingBulkImport] @CalendarID, @Cutoff",
                new SqlParameter("@CalendarID", calendarId),
                new SqlParameter("@Cutoff", cutoffDate));

            foreach (var importDate in importDates)
            {
                if (importDate.YardDutyCancellations == null)
                    continue;

                // The indexer throws KeyNotFoundException if the lookup has no yard duty entry.
                var cancellationReason = cancelReasonIdLookup[ImportOptions.YardDutyCancellations];
                var currentDate = DateTime.FromOADate(importDate.Date).Date;
                var existing = db.DO_YardDutyCancellations
                    .Where(a => a.CalendarID == calendarId && a.Date == currentDate &&
                                a.CancellationReasonID == cancellationReason)
                    .ToList();

                // Block names are compared ignoring case. Blocks differing only in case count as
                // one.
                var blockNames = importDate.YardDutyCancellations
                    .Select(a => a.Block)
                    .Distinct(StringComparer.OrdinalIgnoreCase)
                    .ToArray();

                // Process cancellations
                if (existing.Count != 0)
                {
                    var unProcessed = existing.ToList();
                    foreach (var block in blockNames)
                    {
                        var cancellations = existing
                            .Where(a => a.Name.Equals(block, StringComparison.OrdinalIgnoreCase))
                            .ToArray();

                        // When a block appears more than once, the last import line supplies its
                        // name and notes.
                        var importRecord = importDate.YardDutyCancellations
                            .Last(a => a.Block.Equals(block, StringComparison.OrdinalIgnoreCase));

                        foreach (var cancellation in cancellations)
                        {
                            cancellation.Name = importRecord.Block;
                            cancellation.Notes = importRecord.Notes;
                            unProcessed.Remove(cancellation);
                        }
                        // The matched line is removed by reference, so only blocks with no
                        // existing row are added below. Earlier lines for the same block remain
                        // and are added.
                        importDate.YardDutyCancellations =
                            importDate.YardDutyCancellations.Where(a => a != importRecord).ToArray();
                    }

                    if (unProcessed.Count != 0)
                    {
                        foreach (var cancellation in unProcessed)
                        {
                            cancellation.EditedOn = DatesAndTimes.Now;
                            cancellation.EditedBy = UserContext;
                        }
                    }
                }

                // Add yard duty cancellations
                if (importDate.YardDutyCancellations.Length == 0)
                    continue;

                foreach (var cancellation in importDate.YardDutyCancellations)
                {
                    var newCancellation = new DO_YardDutyCancellation()
                    {
                        CalendarID = calendarId,
                        CreatedOn = DatesAndTimes.Now,
                        CreatedBy = UserContext,
                        EditedOn = DatesAndTimes.Now,
                        EditedBy = UserContext,
                        Date = currentDate.Date,
                        Name = cancellation.Block,
                        Notes = cancellation.Notes,
                        CancellationReasonID = cancellationReason
                    };

                    db.DO_YardDutyCancellations.Add(newCancellation);
                }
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


        private async Task ProcessTeacherReplacements(
            IEnumerable<Daily_Date> importDates,
            int calendarId,
            bool duplicates)
        {
            // The dates are materialised once, so the delete, stub and add steps all see the same
            // sequence.
            var dateList = importDates.ToList();

            // Delete existing
            using (var db = new TDSContext(TDSContext.ConnectionType.Primary, false, false))
            {
                var dates = dateList
                    .Select(a => DateTime.FromOADate((int)a.Date).Date)
                    .Distinct().ToArray();

                // Ordinary rows are stored with a null Duplicates value, not false, so the null
                // must be matched exactly.
                bool? duplicateValue = duplicates ? true : null;

                foreach (var date in dates)
                {
                    var existing = db.DO_Replacements
                        .Where(a => a.CalendarID == calendarId && a.Date == date.Date 
                                    && a.Duplicates == duplicateValue).ToList();

                    db.DO_Replacements.RemoveRange(existing);
                }

                // Deletions are committed before stubs and data are written through other calls,
                // so those calls never see the old rows.
                await db.SaveChangesAsync();
            }

            // Get replacements supplied in the import file
            var data = dateList.Where(a => a.Replacements != null
                                           && a.Replacements.Any(b => b.Duplicate == duplicates))
                .SelectMany(a => a.Replacements
                    .Where(b => b.Duplicate == duplicates)
                    .Select(p => new { p.Period, a.Date })).ToArray();



            // Generate the future DO stubs for teacher replacements based on the import file
            await DailyOrganiserDate.GenerateReplacementStubs(data.Select(a => DateTime.FromOADate(a.Date).Date),
                calendarId,
                UserContext);

            // Process each day's data
            foreach (var importDate in dateList)
            {
                // Dates with no Replacements list keep their deletion and get no new data.
                if (importDate.Replacements == null)
                    continue;

                var currentDate = DateTime.FromOADate(importDate.Date).Date;
                await TeacherReplacement.AddDailyData(importDate.TeacherReplacementAbsences(duplicates), 
                    currentDate, calendarId, duplicates, null, true);
            }

        }


        /// <summary>
        /// Hands finalisation for the calendar to the database routine.
        /// </summary>
        protected async Task FinaliseDOActivityImport(int calendarId)
        {
            using (var db = new TDSContext(TDSContext.ConnectionType.Primary))
                await db.DailyOrganiser_FinaliseDOActivityImport(calendarId);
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
        /// reports success. The full form is in DataFileManager.38.Foreign.cs.
        /// </summary>
        [Obsolete("Used to process batched downloads generated by old versions of the API")]
        protected System.Threading.Tasks.Task<bool> ReprocessArchiveLinkedOrgansiers(bool? runSync = false, int? archiveId = 0) => System.Threading.Tasks.Task.FromResult(true);

        /// <summary>
        /// Nothing to reset for the same reason; the full form is in DataFileManager.38.Foreign.cs.
        /// </summary>
        [Obsolete("Function is no longer required")]
        protected Task ResetArchiveLinkedOrganisers(int? archiveId = 0) => Task.CompletedTask;
    }
}
