/*
 * Rebuilds the stored timetable days for one calendar. SetDOCalendarDays loads the calendar, its
 * optional term dates, the eligible archives and the calendar's day edits. It then walks each date
 * from the calendar's start to its end and, for every date it keeps, assigns an archive, cycle
 * bounds, up to nine earlier kept dates and a rotating day order. The helpers do no database work:
 * they act on this in-memory data, and SetDayOrder hands back the running order that the loop
 * carries forward. The new rows replace the stored ones only when the two sets differ.
 */
using Microsoft.EntityFrameworkCore;
using Nito.AsyncEx.Synchronous;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;

namespace SelteRia.Business.DailyOrganiser
{
    public class CalendarDaysData
    {
        public static async Task SetDOCalendarDays(int calendarId)
        {
            using TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary, false, true);
            DO_Calendar calendar =await  db.DO_Calendars.FirstOrDefaultAsync(a => a.Id == calendarId);
            if (calendar == null) throw (new Exception($"Calendar {calendarId} not found"));
            TermDates termDates = null;
            // Term ranges filter days only when both the campus and term dates IDs are set;
            // otherwise termDates stays null and no day is dropped for being out of term.
            if (calendar.CampusID.HasValue == true && calendar.TermDatesID.HasValue == true)
            {
                termDates = await db.TermDates.Include(a => a.Ranges).ThenInclude(a => a.Children).FirstOrDefaultAsync(a => a.ID == calendar.TermDatesID.Value);
            }

            // Archives are sorted newest start first, and GetArchive relies on that order.
            Archive_TD[] archives = await db.Archive_TDs.Where(a => a.ArchiveGroupID == calendar.ArchiveGroupID && a.TDF.RecycledOn == null && a.TDF.Deleted == false && a.TDF.NeedsPublish == false && (a.TDF.Status == (int)Model.Stateful.CurrentStatus.Normal || (a.TDF.Status == (int)Model.Stateful.CurrentStatus.Processing && a.TDF.PublishStatus == (int)Model.Stateful.CurrentStatus.PublishingCleanup))).OrderByDescending(a => a.StartDate).ToArrayAsync();
            DO_CalendarDay[] currentDates = await db.DO_CalendarDays.Where(a => a.CalendarID == calendarId).ToArrayAsync();

            List<DO_CalendarDay> dates = new List<DO_CalendarDay>();
            // With no archives, dates stays empty, so any stored days are later removed and none
            // are added.
            if (archives.Any() == true)
            {

                int[] archiveIds = archives.Select(a => a.ID).ToArray();
                DO_CalendarDayEdit[] calDayEdits = await db.DO_CalendarDayEdits.Where(a => a.CalendarID == calendarId).ToArrayAsync();
                Archive_Day[] archiveDays = await db.Archive_Days.Where(a => archiveIds.Contains(a.Archive_TDID)).ToArrayAsync();

                // Type 2 edits mark closed dates, type 1 edits give sorted cycle start dates, and
                // types 3 and 4 override day orders in SetDayOrder.
                IEnumerable<DateTime> closures = calDayEdits.Where(a => a.Type == 2).Select(a => a.Date.Date);
                IEnumerable<DateTime?> cycles = calDayEdits.Where(a => a.Type == 1).Select(a => a.Date.Date).OrderBy(a => a).Select(a => new DateTime?(a.Date));
                IEnumerable<DO_CalendarDayEdit> edits = calDayEdits.Where(a => a.Type == 3);
                IEnumerable<DO_CalendarDayEdit> sets = calDayEdits.Where(a => a.Type == 4);

                DateTime current = calendar.StartDate.Date;
                int dayCount = 0;
                int dayOrder = calendar.FirstTimetableDayOrderNo;
                // Caps the walk at 5000 iterations, however far apart the start and end dates are.
                const int maxDays = 5000;
                int currentDay = 0;

                while (current <= calendar.EndDate.Date && currentDay < maxDays)
                {
                    if (CheckUseDay(current, calendar) == true)
                    {
                        int archiveID = GetArchive(current, archives);
                        // The number of days in the chosen archive is the rotation length; if it
                        // is zero, the wrap below always resets the order to 1.
                        dayCount = archiveDays.Where(a => a.Archive_TDID == archiveID).Count();
                        if (closures.Contains(current) == false && (termDates == null || InRanges(current, termDates.Ranges) == true))
                        {
                            DO_CalendarDay newDate = new DO_CalendarDay { CalendarID = calendarId, Date = current, Archive_TDID = archiveID };
                            // Called before the add, so the previous dates are the kept days
                            // before this one.
                            SetPrevious(newDate, dates);
                            SetCycleStart(newDate, cycles, calendar);
                            dayOrder = SetDayOrder(newDate, sets, edits, archiveDays, dayOrder);

                            dates.Add(newDate);

                            // Wraps the rotation: with dayCount 5 and dayOrder 5, 6 exceeds 5, so
                            // the next kept day gets order 1.
                            dayOrder = (dayOrder + 1) > dayCount ? 1 : (dayOrder + 1);
                        }
                        else if (calendar.Continuous == false)
                        {
                            // On closed or out-of-term days, a non-continuous calendar still
                            // advances the rotation, while a continuous one pauses it.
                            dayOrder = (dayOrder + 1) > dayCount ? 1 : (dayOrder + 1);
                        }
                    }
                    
                    current = current.Date.AddDays(1);
                    currentDay++;
                }
            }
            bool yl;
            // yl is false only when both sets have the same count and every row, matched by date
            // in each direction, has the same cycle bounds, day order and archive; a missing match
            // counts as a difference.
            if (currentDates.Any() == true && currentDates.Count() == dates.Count() &&
                (from a in currentDates
                 join n in dates on a.Date equals n.Date into c
                 from b in c.DefaultIfEmpty()
                 where !(b != null && a.CycleStart == b.CycleStart && a.CycleEnd == b.CycleEnd && a.DayOrderNo == b.DayOrderNo) || a.Archive_TDID != b.Archive_TDID
                 select a).Any() == false)
                yl = (from a in dates
                      join n in currentDates on a.Date equals n.Date into c
                      from b in c.DefaultIfEmpty()
                      where !(b != null && a.CycleStart == b.CycleStart && a.CycleEnd == b.CycleEnd && a.DayOrderNo == b.DayOrderNo) || a.Archive_TDID != b.Archive_TDID
                      select a).Any();
            else yl = true;
            if (yl == true)
            {
                // Replaces the whole stored set rather than patching single rows, and saves the
                // removals and additions in one call.
                db.DO_CalendarDays.RemoveRange(currentDates);
                db.DO_CalendarDays.AddRange(dates);

                try
                {
                    await db.SaveChangesAsync();
                }
                catch (DbUpdateConcurrencyException)
                {
                    // already deleted
                }
            }
        }

        /// <summary>
        /// A range with children is tested only through its children, recursively. A leaf range
        /// includes both its start and end dates.
        /// </summary>
        private static bool InRanges(DateTime date, IEnumerable<TermDateRange> ranges)
        {
            foreach (TermDateRange range in ranges)
            {
                if (range.Children != null && range.Children.Count > 0)
                {
                    if (InRanges(date, range.Children) == true)
                    {
                        return true;
                    }
                }
                else if (date.Date >= range.StartDate.Date && date.Date <= range.EndDate.Date)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// True when the calendar enables this date's weekday.
        /// </summary>
        private static bool CheckUseDay(DateTime date, DO_Calendar calendar)
        {
            return date.DayOfWeek == DayOfWeek.Sunday && calendar.UseSunday == true ||
                date.DayOfWeek == DayOfWeek.Monday && calendar.UseMonday == true ||
                date.DayOfWeek == DayOfWeek.Tuesday && calendar.UseTuesday == true ||
                date.DayOfWeek == DayOfWeek.Wednesday && calendar.UseWednesday == true ||
                date.DayOfWeek == DayOfWeek.Thursday && calendar.UseThursday == true ||
                date.DayOfWeek == DayOfWeek.Friday && calendar.UseFriday == true ||
                date.DayOfWeek == DayOfWeek.Saturday && calendar.UseSaturday == true;
        }

        /// <summary>
        /// With one archive, that archive is used for every date. Otherwise, because of the
        /// descending order, this picks the archive that started most recently on or before the
        /// date. Dates before every start fall back to the oldest archive. Example: starts 1 Sep
        /// and 1 Jan; 15 Feb gives the January archive, and 1 Aug gives the September one.
        /// </summary>
        private static int GetArchive(DateTime date, IEnumerable<Archive_TD> archives)
        {
            int archiveID = 0;
            if (archives.Count() == 1)
            {
                archiveID = archives.First().ID;
            }
            else
            {
                archiveID = archives.FirstOrDefault(a => a.StartDate.Date <= date.Date)?.ID ?? archives.Last().ID;
            }
            return archiveID;
        }

        /// <summary>
        /// PreviousDate1 is the latest kept day, counting back to PreviousDate9. When fewer days
        /// are kept, the later fields stay unset.
        /// </summary>
        private static void SetPrevious(DO_CalendarDay date, List<DO_CalendarDay> pastDates)
        {
            if (pastDates.Count > 0) date.PreviousDate1 = pastDates[pastDates.Count - 1].Date;
            if (pastDates.Count > 1) date.PreviousDate2 = pastDates[pastDates.Count - 2].Date;
            if (pastDates.Count > 2) date.PreviousDate3 = pastDates[pastDates.Count - 3].Date;
            if (pastDates.Count > 3) date.PreviousDate4 = pastDates[pastDates.Count - 4].Date;
            if (pastDates.Count > 4) date.PreviousDate5 = pastDates[pastDates.Count - 5].Date;
            if (pastDates.Count > 5) date.PreviousDate6 = pastDates[pastDates.Count - 6].Date;
            if (pastDates.Count > 6) date.PreviousDate7 = pastDates[pastDates.Count - 7].Date;
            if (pastDates.Count > 7) date.PreviousDate8 = pastDates[pastDates.Count - 8].Date;
            if (pastDates.Count > 8) date.PreviousDate9 = pastDates[pastDates.Count - 9].Date;
        }

        /// <summary>
        /// Without type 1 edits, the cycle is the Monday-to-Sunday week around the date; a
        /// Wednesday 10th gives start Monday 8th and end Sunday 14th.
        /// </summary>
        private static void SetCycleStart(DO_CalendarDay date, IEnumerable<DateTime?> cycles, DO_Calendar calendar)
        {
            DateTime start;
            DateTime end;

            if (cycles.Any() == false)
            {
                start = date.Date;
                while (start.DayOfWeek != DayOfWeek.Monday)
                {
                    start = start.AddDays(-1);
                }
                end = start.AddDays(1);
                while (end.AddDays(1).DayOfWeek != DayOfWeek.Monday)
                {
                    end = end.AddDays(1);
                }
            }
            else
            {
                // Start is the latest cycle date on or before this day, or else the calendar
                // start. End is the next cycle date after that start, or else the day after the
                // calendar end.
                start = cycles.LastOrDefault(a => a.Value.Date <= date.Date) ?? calendar.StartDate.Date;
                end = cycles.FirstOrDefault(a => a.Value.Date > start.Date) ?? calendar.EndDate.Date.AddDays(1);
            }

            // Clamps both bounds, so a week cut off by the calendar start begins on the start
            // date.
            if (start.Date < calendar.StartDate.Date)
            {
                start = calendar.StartDate.Date;
            }
            if (end.Date > calendar.EndDate.Date.AddDays(1))
            {
                end = calendar.EndDate.Date.AddDays(1);
            }

            date.CycleStart = start;
            date.CycleEnd = end;
        }

        /// <summary>
        /// A type 4 edit sets this day's order and also resets the running order, so the rotation
        /// continues from it. A type 3 edit changes only this day: with running order 3 and an edit
        /// of 1, the day gets 1, 3 is returned, and the next kept day gets 4. DayCode is the code
        /// of the archive day with that order, or empty if none matches.
        /// </summary>
        private static int SetDayOrder(DO_CalendarDay date, IEnumerable<DO_CalendarDayEdit> sets, IEnumerable<DO_CalendarDayEdit> edits, IEnumerable<Archive_Day> days, int effectiveOrder)
        {
            int useDayOrder = effectiveOrder;
            DO_CalendarDayEdit set = sets.FirstOrDefault(a => a.Date.Date == date.Date.Date);
            DO_CalendarDayEdit edit = edits.FirstOrDefault(a => a.Date.Date == date.Date.Date);

            if (set != null)
            {
                useDayOrder = set.DayOrderNo;
                effectiveOrder = set.DayOrderNo;
            }
            else if (edit != null)
            {
                useDayOrder = edit.DayOrderNo;
            }

            date.DayOrderNo = useDayOrder;
            date.DayCode = days.FirstOrDefault(a => a.Archive_TDID == date.Archive_TDID && a.Order == useDayOrder)?.Code ?? "";
            return effectiveOrder;
        }
    }
}
