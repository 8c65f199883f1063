/*
 * When calendar days get new cycle start dates, carries each teacher's latest uncounted tally
 * forward to each new cycle start, deletes the older tallies it replaced, then recalculates
 * replacement counts. Pairing initial and updated days by date gives the distinct changed cycles,
 * handled in turn; tallies are reloaded each time so rows saved for an earlier cycle feed the
 * next.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;
using SelteRia.Model.Daily;

namespace SelteRia.Business.DailyOrganiser
{
    public partial class CalendarDayEditData
    {
        public async static Task MirrorDayChanges(int calendarId, int requestorId, DO_CalendarDay[] initialDates, DO_CalendarDay[] updatedDates, TDSContext db, Action<string> logging)
        {
            var calendar = await CalendarData.GetCalendar(calendarId, requestorId);

            var uncounteds = await db.DO_TeacherUncounteds.Where(a => a.CalendarID == calendarId).ToArrayAsync();

            // The window opens at the earliest stored tally, or at the calendar's start date when
            // none exist.
            var startDate = uncounteds.OrderBy(x => x.Date).FirstOrDefault()?.Date ?? calendar.StartDate;

            // Only days whose CycleStart differs between the two arrays count; a date present in
            // just one array is dropped by the join.
            var mirror = initialDates
                .Join(updatedDates, a => a.Date, b => b.Date, (a, b) => new { a, b })
                .Where(a => a.a.CycleStart != a.b.CycleStart)
                .OrderBy(a => a.a.CycleStart)
                .Select(a => new { a.b.CycleStart, a.b.CycleEnd })
                .Distinct().ToArray();

            foreach (var date in mirror)
            {
                uncounteds = await db.DO_TeacherUncounteds.Where(a => a.CalendarID == calendarId).ToArrayAsync();

                // Ordering before grouping keeps each teacher's tallies newest first, so First()
                // below is the latest in the window.
                var groupedUncounteds = uncounteds
                    .Where(a => a.Date >= startDate && a.Date <= date.CycleStart)
                    .OrderByDescending(a => a.Date)
                    .GroupBy(a => a.TeacherID, b => b).ToArray();

                foreach (var uncounted in groupedUncounteds)
                {
                    // A teacher with a tally later than this cycle start gets no copy, yet their
                    // tallies inside the window are still removed below.
                    var hasNewer = uncounteds.Where(a => a.TeacherID == uncounted.Key && a.Date > date.CycleStart);
                    if(!hasNewer.Any())
                    {
                        var first = uncounted.First();
                        db.DO_TeacherUncounteds.Add(new DO_TeacherUncounted()
                        {
                            CalendarID = calendarId,
                            TeacherID = uncounted.Key,
                            Date = date.CycleStart.Date,
                            Uncounted = first.Uncounted,
                            CycleLimit = first.CycleLimit,
                            CreatedOn = DateTime.UtcNow,
                            CreatedBy = requestorId,
                            EditedOn = DateTime.UtcNow,
                            EditedBy = requestorId
                        });
                    }
                }
                // Existing tallies dated exactly at the cycle start fall inside the window and are
                // removed too, leaving the copy as that date's only tally.
                db.DO_TeacherUncounteds.RemoveRange(groupedUncounteds.SelectMany(a => a));
                await db.SaveChangesAsync();

                // Runs after saving so the recalculation works from the stored tallies.
                await TeacherReplacementData.SetReplacementCounts(calendarId, date.CycleStart.Date, null, db);
            }
        }
    }
}
