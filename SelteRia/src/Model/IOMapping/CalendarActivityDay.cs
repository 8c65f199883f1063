/*
 * Converts calendar activity days between database rows and the IO model, carrying the date as an
 * OLE Automation double and the parent activity as a Guid. Loading needs an int-to-Guid lookup of
 * activity Ids. Saving resolves the Guid against database activities that already carry Ids, so
 * activities are mapped before their days. Day order numbers restart whenever the activity type
 * changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelteRia.DBData.Primary.Model;
using ZenvaFen;

namespace SelteRia.Model.IOMapping {
    public class CalendarActivityDay {
        // Housekeeping
        public int Id { get; set; }

        //UI Pass Through
        public Guid? CalendarActivityDayID { get; set; }
        public Guid? CalendarActivityID { get; set; }
        public double? Date { get; set; }
        public string? DayCode { get; set; }
        public int? AddTeachers { get; set; }
        public int? AddRooms { get; set; }

        public static CalendarActivityDay Map(DO_CalendarActivityDay data, Guid calendarActivityGuid) {
            return new CalendarActivityDay() {
                Id = data.Id,
                CalendarActivityDayID = data.CalendarActivityDayKey != null ? data.CalendarActivityDayKey : Guid.NewGuid(),
                CalendarActivityID = calendarActivityGuid,
                Date = data.Date.ToOADate(),
                DayCode = data.TimetableDayCode,
                AddTeachers = data.AddTeachers,
                AddRooms = data.AddRooms
            };
        }
        public static DO_CalendarActivityDay Map(CalendarActivityDay data, IEnumerable<DO_CalendarActivity> activities, int orderNo, int userId) {
            return new DO_CalendarActivityDay() {
                CalendarActivityID = activities.Where(p => p.CalendarActivityKey.Equals(data.CalendarActivityID)).Select(p => p.Id).FirstOrDefault()!,
                Date = data.Date != null ? DateTime.FromOADate(Convert.ToDouble(data.Date)) : DatesAndTimes.Now,
                AddTeachers = data.AddTeachers is null ? 0 : (int)data.AddTeachers,
                AddRooms = data.AddRooms is null ? 0 : (int)data.AddRooms,
                CalendarActivityDayKey = data.CalendarActivityDayID,
                TimetableDayCode = data.DayCode != null ? data.DayCode : string.Empty,
                Order = orderNo,
                CreatedBy = userId,
                CreatedOn = DatesAndTimes.Now,
                EditedBy = userId,
                EditedOn = DatesAndTimes.Now,
            };
        }
        public static IEnumerable<CalendarActivityDay> Map(IEnumerable<DO_CalendarActivityDay> data, Dictionary<int, Guid> calendarActivityIdLookup) {
            List<CalendarActivityDay> collection = new List<CalendarActivityDay>();
            // The indexer throws KeyNotFoundException when a day's activity Id is missing from the
            // lookup.
            foreach (var item in data) collection.Add(Map(item, calendarActivityIdLookup[item.CalendarActivityID]));
            return collection;
        }
        public static IEnumerable<DO_CalendarActivityDay> Map(IEnumerable<CalendarActivityDay> data, IEnumerable<DO_CalendarActivity> activities, int userId) {
            List<DO_CalendarActivityDay> collection = new List<DO_CalendarActivityDay>(); int orderNo = 1;
            int? activityType = null;
            foreach (var item in data) {
                var activity = activities.Where(p => p.CalendarActivityKey.Equals(item.CalendarActivityID)).FirstOrDefault();
                // Days whose activity Guid matches no activity are dropped without error.
                if (activity is null) continue;
                var activityTypeInner = activity.ActivityType;
                // The counter resets when the activity type differs from the previous kept day's
                // type, not once per type overall, so days of types A, A, B, A get orders 1, 2, 1,
                // 1.
                if (activityType is null || activityType.Value != activityTypeInner) { orderNo = 1; }
                activityType = activityTypeInner;
                collection.Add(Map(item, activities, orderNo++, userId));
            }
            return collection;
        }
    }
}
