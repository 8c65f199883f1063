/*
 * Looks up timetable day details by day name, code, list position or calendar date. Date lookups
 * all go through DayForDate, which shifts the date by a count of calendar-used days and then picks
 * the detail whose weekday and cycle week match. The WithSetDay variants take that count from a
 * CalendarDayEdit. Code and day-name lookups return list positions, while IndexForDate and
 * GetByIndex use each detail's Index property.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using SelteRia.Model.Daily;

namespace SelteRia.Model
{
    [DataContract]
    public class TimetableDayDetailCollection : List<TimetableDayDetail>
    {
        public TimetableDayDetail Get(string dayOfWeek)
        {
            return this.Where(p => p.Name.Equals(dayOfWeek)).FirstOrDefault();
        }

        public bool Contains(string dayOfWeek)
        {
            return this.Where(p => p.Name.Equals(dayOfWeek)).Any();
        }

        public bool Contains(DayOfWeek dayOfWeek)
        {
            return this.Contains(Enum.GetName(typeof(DayOfWeek), dayOfWeek));
        }

        /// <summary>
        /// The shift is DayOrderNo minus the edited date's own Index; e.g. DayOrderNo 5 against
        /// Index 3 moves the target date forward 2 used days.
        /// </summary>
        public int IDForDateWithSetDay(Calendar calendar, DateTime date, CalendarDayEdit dayEdit)
        {
            return IDForDate(calendar, date, dayEdit.DayOrderNo - IndexForDate(calendar, dayEdit.Date));
        }

        /// <summary>
        /// Yields 0, the int default, when no detail has the code.
        /// </summary>
        public int IDForCode(string code)
        {
            return this.Where(p => p.Code.Equals(code)).Select(p => p.ID).FirstOrDefault();
        }

        public int IDForDate(Calendar calendar, DateTime date)
        {
            return IDForDate(calendar, date, 0);
        }

        public int IDForDate(Calendar calendar, DateTime date, int modifier)
        {
            return DayForDate(calendar, date, modifier).ID;
        }

        public string CodeForDateWithSetDay(Calendar calendar, DateTime date, CalendarDayEdit dayEdit)
        {
            return CodeForDate(calendar, date, dayEdit.DayOrderNo - IndexForDate(calendar, dayEdit.Date));
        }

        public int IndexForDate(Calendar calendar, DateTime date)
        {
            return IndexForDate(calendar, date, 0);
        }

        public string CodeForDate(Calendar calendar, DateTime date)
        {
            return CodeForDate(calendar, date, 0);
        }

        /// <summary>
        /// A missing detail becomes an exception naming the calendar ID and date, instead of a
        /// null.
        /// </summary>
        public string CodeForDate(Calendar calendar, DateTime date, int modifier)
        {
            var day = DayForDate(calendar, date, modifier);
            if (day == null) throw new Exception("No day detail found for calendar: " + calendar.ID + " and date: " + date.ToString());
            return day.Code;
        }

        public int IndexForDate(Calendar calendar, DateTime date, int modifier)
        {
            var day = DayForDate(calendar, date, modifier);
            if (day == null) throw new Exception("No day detail found for calendar: " + calendar.ID + " and date: " + date.ToString());
            return day.Index;
        }

        public TimetableDayDetail DayForDateWithSetDay(Calendar calendar, DateTime date, CalendarDayEdit dayEdit)
        {
            return DayForDate(calendar, date, dayEdit.DayOrderNo - IndexForDate(calendar, dayEdit.Date));
        }

        public TimetableDayDetail DayForDate(Calendar calendar, DateTime date)
        {
            return DayForDate(calendar, date, 0);
        }

        /// <summary>
        /// Each step moves one day toward the modifier's sign and reads the calendar's
        /// Use&lt;DayName&gt; flag by reflection; only used days count down the modifier, so with
        /// Monday to Friday used, Friday plus 1 lands on Monday.
        /// </summary>
        public TimetableDayDetail DayForDate(Calendar calendar, DateTime date, int modifier)
        {
            while (modifier != 0)
            {
                date = date.AddDays(modifier < 0 ? -1 : 1);
                if ((bool)calendar.GetType().GetProperty("Use" + Enum.GetName(typeof(DayOfWeek), date.DayOfWeek)).GetValue(calendar)) modifier = modifier > 0 ? modifier - 1 : modifier + 1;
            }

            var calendarDays = (calendar.UseMonday ? 1 : 0) +
                                (calendar.UseTuesday ? 1 : 0) +
                                (calendar.UseWednesday ? 1 : 0) +
                                (calendar.UseThursday ? 1 : 0) +
                                (calendar.UseFriday ? 1 : 0) +
                                (calendar.UseSaturday ? 1 : 0) +
                                (calendar.UseSunday ? 1 : 0);
            // Weeks per cycle are the detail count over used days; e.g. 10 details and 5 days give
            // 2, so 8 days after StartDate gives floor(8/7)=1, 1 % 2 = 1, weekIndex 2. Three days
            // before StartDate gives -1 % 2 = -1, so weekIndex is 0.
            var weekIndex = (int)(Math.Floor((date - calendar.StartDate).TotalDays / 7) % Math.Floor((double)this.Count() / calendarDays)) + 1;

            return this.Where(p => p.DayOfWeek.Equals(date.DayOfWeek) && p.WeekIndex.Equals(weekIndex)).FirstOrDefault();
        }

        /// <summary>
        /// Subtracts list positions, so code1 at position 1 and code2 at position 4 give 3.
        /// </summary>
        public int CodeGap(string code1, string code2)
        {
            return IndexForCode(code2) - IndexForCode(code1);
        }

        /// <summary>
        /// First throws when no detail has the code.
        /// </summary>
        public int IndexForCode(string code)
        {
            return IndexOf(this.Where(p => p.Code.Equals(code)).First());
        }

        public TimetableDayDetail GetByCode(string code)
        {
            return this.Where(p => p.Code.Equals(code)).First();
        }

        /// <summary>
        /// Matches the Index property, not the list position.
        /// </summary>
        public TimetableDayDetail GetByIndex(int index)
        {
            return this.Where(p => p.Index.Equals(index)).First();
        }

        public int IndexForDay(string dayOfWeek)
        {
            return IndexOf(this.Where(p => p.Name.Equals(dayOfWeek)).First());
        }

        public int IndexForDay(DayOfWeek dayOfWeek)
        {
            return IndexForDay(Enum.GetName(typeof(DayOfWeek), dayOfWeek));
        }
    }
}
