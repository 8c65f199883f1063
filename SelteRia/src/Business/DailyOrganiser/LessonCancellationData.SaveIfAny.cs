/*
 * Records lesson cancellations for a calendar and clears the teacher and room replacements tied to
 * the cancelled lesson groups, reporting which teachers were affected. One batch query per kind
 * loads replacements and archived lessons for all the items' dates, and each deduplicated item is
 * then matched in memory by date and GroupRowID. Adds and removals are only queued on useDb;
 * nothing here calls SaveChanges. The returned map goes from date to teacher codes, covering both
 * the replacement teachers who lost a slot and the lessons' own teachers.
 */
using static SelteRia.Business.ImportExport;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;
using SelteRia.Logging;

namespace SelteRia.Business.DailyOrganiser
{
    public partial class LessonCancellationData
    {
        /// <summary>
        /// Replacements and lessons are filtered by the calendarId argument, not by each item's own
        /// CalendarID.
        /// </summary>
        public static async Task<Dictionary<DateTime, List<string>>> SaveIfAny(int schoolId, int dofId, int calendarId, DO_LessonCancellation[] items, TDSContext useDb)
        {
            var TeacherDetailsBefore = new Dictionary<DateTime, List<string>>();

            // Empty input queues nothing, logs nothing and returns an empty map.
            if (!items.Any()) return TeacherDetailsBefore;

            var allDates = items.Select(a => a.Date.Date).Distinct().ToArray();
            // Items sharing calendar, date, timeframe and group row collapse to the first one, so
            // two cancellations of timeframe 3, group 7 on one day add a single row.
            var distinctItems = items.GroupBy(a => new { a.CalendarID, a.Date, a.TimeframeOrderNo, a.GroupRowID }).Select(b => b.First()).ToArray();
            var teacherReplacements = await useDb.DO_TeacherAbsences.Join(useDb.DO_TeacherReplacements, a => a.Id, b => b.TeacherAbsenceID, (a, b) => new { a, b }).Where(a => a.a.CalendarID == calendarId && allDates.Contains(a.a.Date.Date)).Select(a => new { Absence = a.a, Replacement = a.b }).ToArrayAsync();
            var roomReplacements = await useDb.DO_RoomAvailabilities.Join(useDb.DO_RoomReplacements, a => a.Id, b => b.RoomAvailabilityID, (a, b) => new { a, b }).Where(a => a.a.CalendarID == calendarId && allDates.Contains(a.a.Date.Date)).Select(a => new { Availability = a.a, Replacement = a.b }).ToArrayAsync();
            // Archived lessons are reached through each calendar day's Archive_TDID and DayCode;
            // the int? cast lets the key match the nullable column in the digest.
            var lessonsOnDates = await useDb.DO_CalendarDays.Join(useDb.Archive_LessonDigests, a => new { Archive_TDID = (int?)a.Archive_TDID, a.DayCode }, b => new { b.Archive_TDID, b.DayCode }, (a, b) => new { a, b }).Where(c => c.a.CalendarID == calendarId && allDates.Contains(c.a.Date.Date)).Select(g => new { Date = g.a.Date.Date, Lesson = g.b }).ToArrayAsync();

            foreach (var item in distinctItems)
            {
                useDb.DO_LessonCancellations.Add(item);
                var teacherMatches = teacherReplacements.Where(a => a.Absence.Date.Date == item.Date.Date && a.Replacement.GroupRowID == item.GroupRowID);
                var replacementIds = teacherMatches.Select(a => (int?)a.Replacement.Id).ToArray();
                // Replacements pointing at a removed one through DuplicateTeacherReplacementID are
                // fetched and removed along with it.
                var duplicates = await useDb.DO_TeacherReplacements.Where(a => replacementIds.Contains(a.DuplicateTeacherReplacementID)).ToArrayAsync();
                useDb.DO_TeacherReplacements.RemoveRange(duplicates);
                useDb.DO_TeacherReplacements.RemoveRange(teacherMatches.Select(a => a.Replacement));

                // Replacement teacher codes are grouped by the absence's Date as stored and merged
                // into the map without repeats; empty codes are skipped.
                foreach (var taken in teacherMatches.Where(a => !string.IsNullOrEmpty(a.Replacement.ReplacementTeacherCode)).Select(a => new { a.Absence.Date, a.Replacement.ReplacementTeacherCode }).GroupBy(a => a.Date, a => a.ReplacementTeacherCode, (date, codes) => new { Date = date, Codes = codes.Distinct() }).ToDictionary(a => a.Date, b => b.Codes))
                {
                    if (!TeacherDetailsBefore.ContainsKey(taken.Key)) TeacherDetailsBefore.Add(taken.Key, new List<string>());
                    foreach (var t in taken.Value)
                    {
                        if (!TeacherDetailsBefore[taken.Key].Contains(t)) TeacherDetailsBefore[taken.Key].Add(t);
                    }
                }

                // Room replacements are matched on the availability's GroupRowID, not on the
                // replacement's.
                var roomMatches = roomReplacements.Where(a => a.Availability.Date.Date == item.Date.Date && a.Availability.GroupRowID == item.GroupRowID);
                useDb.DO_RoomReplacements.RemoveRange(roomMatches.Select(a => a.Replacement));

                //WE CAN'T DELETE THESE TOO SIMPLY, AS THE USER MIGHT HAVE CONFIRMED ANOTHER REPLACEMENT FOR THEM. INSTEAD WE SHOW A WARNING TO USERS, TELLING THEM SOME MIGHT HAVE TO BE DELETED
                foreach (var onTime in lessonsOnDates.Where(a => a.Date == item.Date.Date && a.Lesson.GroupRowID == item.GroupRowID))
                {
                    // Keys here use only the date part, so an item at 10:30 is filed under
                    // midnight of its day.
                    if (!TeacherDetailsBefore.ContainsKey(item.Date.Date)) TeacherDetailsBefore.Add(item.Date.Date, new List<string>());
                    if (!TeacherDetailsBefore[item.Date.Date].Contains(onTime.Lesson.TeacherCode)) TeacherDetailsBefore[item.Date.Date].Add(onTime.Lesson.TeacherCode);
                }
            }

            // All original items are logged, repeats included, as additions against the DOF given
            // by dofId.
            await Log.MultiLog(Log.Operation.Add, Log.DataType.LessonCancellation, FileType.DOF, dofId, "Id", null, "{Date} {TimeframeOrderNo}", "GroupRowID", "TimeframeOrderNo",
                items.Select(a => (object)a).ToArray(), 1, schoolId, useDb);

            return TeacherDetailsBefore;
        }
    }
}
