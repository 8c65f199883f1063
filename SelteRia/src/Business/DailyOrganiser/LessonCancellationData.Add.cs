/*
 * Records new lesson cancellations and, in the caller's context, removes the teacher and room
 * replacements that the cancelled lessons made obsolete. Add keeps one item per calendar, date,
 * timeframe and group row. For each kept item it stages the insert and the replacement removals,
 * and it gathers per-date teacher codes whose replacement counts must be recomputed. All staged
 * changes are logged and committed in a single SaveChangesAsync call. Only then does
 * UpdateInitialLoad read the surviving replacements through its own primary context, after which
 * the counts are recalculated.
 */
using static SelteRia.Business.ImportExport;
using Microsoft.Data.SqlClient;
using Microsoft.EntityFrameworkCore;
using Microsoft.IdentityModel.Tokens;
using System.Net.NetworkInformation;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;
using SelteRia.Model.Daily;
using SelteRia.Logging;
using ZenvaFen;
using static ZenvaFen.DatesAndTimes;
using ZenvaFen.Extensions;
using ZenvaFen.Security.Errors;

namespace SelteRia.Business.DailyOrganiser;

public partial class LessonCancellationData
{
    /// <summary>
    /// Returns only the items that were actually added. The calendarId argument, not each item's
    /// CalendarID, is the calendar used later for the count recalculation.
    /// </summary>
    public static async Task<IEnumerable<LessonCancellation>> Add(IEnumerable<LessonCancellation> items, int requestorId, int schoolId, TDSContext useDb, int calendarId, bool skipStats = false)
    {
        List<LessonCancellation> newItems = new();
        List<int> affectedDOFs = new();
        int? dofId = null;

        // Empty input returns at once, with nothing logged or saved.
        if (!items.Any()) return newItems;

        // If there is more than one lesson in items (a DOF expansion), we don't need to fetch
        // replacements for every lesson, all we need is the set of every modified teacher (and DOF)
        IEnumerable<LessonCancellation> distinctItems = items
            .GroupBy(a => new { a.CalendarID, a.Date, a.TimeframeOrderNo, a.GroupRowID })
            .Select(b => b.First());
        Dictionary<DateTime, List<string>> affectedTeacherReplacements = new();

        foreach (LessonCancellation item in distinctItems)
        {
            // If this throws partway through, the earlier items stay staged in useDb because this
            // method never reaches its save.
            if (item.ID > 0) throw new InvalidInputException("An existing lesson cancellation cannot be added, it must be updated");

            if (!item.HasData)
            {
                item.CreatedOn = DatesAndTimes.Now;
                item.CreatedBy = requestorId;
                item.EditedOn = DatesAndTimes.Now;
                item.EditedBy = requestorId;

                // The DOF id is queried once, from the first item without data. If every item has
                // data, it stays null for the log call.
                if (dofId == null)
                {
                    dofId = await useDb.DO_Calendars.Where(a => a.Id == item.CalendarID).Select(a => a.DOFID).FirstOrDefaultAsync();
                }
            }

            DO_LessonCancellation dbData = item.LessonCancellationData;
            useDb.DO_LessonCancellations.Add(dbData);
            newItems.Add(item);

            var arr = await (from a in useDb.DO_TeacherAbsences
                             join b in useDb.DO_TeacherReplacements on a.Id equals b.TeacherAbsenceID
                             where a.CalendarID == item.CalendarID
                               && a.Date.Date == item.Date.Date
                               && a.TimeframeOrderNo == item.TimeframeOrderNo
                               && b.GroupRowID == item.GroupRowID
                             select new { Absence = a, Replacement = b }).ToArrayAsync();

            // The cast to int? lets Contains be compared against the nullable
            // DuplicateTeacherReplacementID.
            int?[] replacementIds = arr.Select(a => (int?)a.Replacement.Id).ToArray();
            // Collects absence IDs, not DOF IDs. UpdateInitialLoad later uses them to find the
            // replacements left for those absences.
            affectedDOFs.AddRange(arr.Select(a => a.Absence.Id).ToArray());
            // Replacements that point at one of the matched replacements through
            // DuplicateTeacherReplacementID are removed together with it.
            var rr1 = await useDb.DO_TeacherReplacements.Where(a => replacementIds.Contains(a.DuplicateTeacherReplacementID)).ToArrayAsync();
            useDb.DO_TeacherReplacements.RemoveRange(rr1);
            
            // Remove replacements for affected teacher absences
            useDb.DO_TeacherReplacements.RemoveRange(arr.Select(a => a.Replacement));

            // Groups the non-empty replacement teacher codes by absence date. For example, codes
            // AB, AB and CD on one date become that date mapped to AB and CD.
            var dates = arr
                .Where(a => !string.IsNullOrEmpty(a.Replacement.ReplacementTeacherCode))
                .Select(a => new
                {
                    a.Absence.Date,
                    a.Replacement.ReplacementTeacherCode
                })
                .GroupBy(
                    a => a.Date,
                    a => a.ReplacementTeacherCode,
                    (date, codes) => new { Date = date, Codes = codes.Distinct() }
                )
                .ToDictionary(
                    a => a.Date,
                    b => b.Codes
                );

            foreach (KeyValuePair<DateTime, IEnumerable<string>> kvp in dates)
            {
                // Merges into the accumulator across items without duplicating a date or a teacher
                // code.
                if (!affectedTeacherReplacements.ContainsKey(kvp.Key)) affectedTeacherReplacements.Add(kvp.Key, new List<string>());

                foreach (string teacher in kvp.Value)
                {
                    if (!affectedTeacherReplacements[kvp.Key].Contains(teacher)) affectedTeacherReplacements[kvp.Key].Add(teacher);
                }
            }

            // Remove room replacements for affected teacher absences
            var rr = await (from a in useDb.DO_RoomAvailabilities
                            join b in useDb.DO_RoomReplacements on a.Id equals b.RoomAvailabilityID
                            where a.CalendarID == item.CalendarID
                                && a.Date.Date == item.Date.Date
                                && a.TimeframeOrderNo == item.TimeframeOrderNo
                                && b.GroupRowID == item.GroupRowID
                            select b).ToArrayAsync();
            useDb.DO_RoomReplacements.RemoveRange(rr);

            // With skipStats set, the codes gathered above are never used and the lesson-digest
            // lookup is skipped.
            if (!skipStats)
            {
                // Add date and teacher code to affected list for room statistics, too
                var lessonDigests = await (from a in useDb.DO_CalendarDays
                                join b in useDb.Archive_LessonDigests on new { Archive_TDID = (int?)a.Archive_TDID, a.DayCode } equals new { b.Archive_TDID, b.DayCode }
                                where a.CalendarID == item.CalendarID
                                    && a.Date.Date == item.Date.Date
                                    && b.TimeframeOrderNo == item.TimeframeOrderNo
                                    && b.GroupRowID == item.GroupRowID
                                select new { b }).ToArrayAsync();

                foreach (var l in lessonDigests.ToArray())
                {
                    if (!affectedTeacherReplacements.ContainsKey(item.Date.Date)) affectedTeacherReplacements.Add(item.Date.Date, new List<string>());
                    if (!affectedTeacherReplacements[item.Date.Date].Contains(l.b.TeacherCode)) affectedTeacherReplacements[item.Date.Date].Add(l.b.TeacherCode);
                }
            }
        }

        await Log.MultiLog(Log.Operation.Add, Log.DataType.LessonCancellation, FileType.DOF, dofId, "ID", null, "{Date} {TimeframeOrderNo}", "ID", "TimeframeOrderNo", newItems.ToArray(), requestorId, schoolId, useDb);
        // Commits the cancellations and every staged removal together.
        await useDb.SaveChangesAsync();

        // Runs after the save because it reads through a new context, which only sees committed
        // data, so removed replacements are excluded.
        await UpdateInitialLoad(affectedDOFs, requestorId);

        if (!skipStats)
        {
            foreach (KeyValuePair<DateTime, List<string>> kvp in affectedTeacherReplacements)
            {
                foreach (string teacher in kvp.Value)
                {
                    // Recounts once per distinct date and teacher pair.
                    await TeacherReplacementData.SetReplacementCounts(calendarId, kvp.Key, teacher, useDb);
                }
            }
        }

        // Runs only after the save, once the new rows exist in the database.
        foreach (LessonCancellation item in newItems) item.RefreshIDs();

        return newItems;
    }

    /// <summary>
    /// The replacements still standing for the given absences take their load as their initial
    /// load, through the replacements' own initial-load update (logged against the DOF).
    /// </summary>
    private static async Task UpdateInitialLoad(IEnumerable<int> absenceIds, int requestorId)
    {
        TeacherReplacement[] items;
        // Uses a separate primary connection instead of the caller's context. An empty absence
        // list matches no rows and passes an empty array on.
        using (var db = new TDSContext(TDSContext.ConnectionType.Primary))
            items = (await db.DO_TeacherReplacements.Where(a => absenceIds.Contains(a.TeacherAbsenceID)).ToArrayAsync())
                .Select(a => new TeacherReplacement(a)).ToArray();
        // Copies each replacement's current load into its initial load before the batch update.
        foreach (var item in items) item.InitialLoad = item.Load;
        await TeacherReplacementData.UpdateTeacherReplacementsInitialLoad(items, FileType.DOF, null, requestorId);
    }
}
