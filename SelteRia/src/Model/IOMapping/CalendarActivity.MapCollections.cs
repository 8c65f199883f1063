/*
 * Converts calendar activities between the IO model and database objects in both directions.
 * Saving goes through the per-activity Map, which resolves reason Guids to database ints, and
 * through the collection overload, which numbers items by position. Loading groups the flat day,
 * roll class, timeframe and teacher rows under each activity and passes them, with the archive
 * data and reason lookups, to a per-activity overload. LookupKey picks which DateTime key applies
 * to a start date.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelteRia.DBData.Primary.Model;
using ZenvaFen;

namespace SelteRia.Model.IOMapping {
    public partial class CalendarActivity {
        public static DO_CalendarActivity Map(CalendarActivity data, int calendarId, Dictionary<Guid, int> absenceReasonIdLookup, Dictionary<Guid, int> cancelReasonIdLookup, Dictionary<Guid, int> availabilityReasonIdLookup, int orderNo, int userId) {
            // Cancellation and availability reasons must exist in their lookups or the whole
            // mapping fails; an absence reason has no such check and maps to null below when it is
            // absent from its lookup.
            if (data.LessonCancelReasonID != null && !cancelReasonIdLookup.ContainsKey(data.LessonCancelReasonID.Value))
                throw new Exception("The cancellation reason " + data.LessonCancelReasonID.Value + " could not be found");
            if (data.RoomAvailabilityReasonID != null && !availabilityReasonIdLookup.ContainsKey(data.RoomAvailabilityReasonID.Value))
                throw new Exception("The availability reason " + data.RoomAvailabilityReasonID.Value + " could not be found");
            DO_CalendarActivity model = new DO_CalendarActivity() {
                CalendarID = calendarId,
                CalendarActivityKey = data.CalendarActivityID,
                Code = data.Code,
                Name = data.Name,
                ActivityType = data.ActivityType,
                LessonCancellationReasonID = data.LessonCancelReasonID is null ? null : cancelReasonIdLookup.ContainsKey(data.LessonCancelReasonID.Value) ? cancelReasonIdLookup[data.LessonCancelReasonID.Value] : null,
                TeacherAbsenceReasonID = data.AbsenceReasonID is null ? null : absenceReasonIdLookup.ContainsKey(data.AbsenceReasonID.Value) ? absenceReasonIdLookup[data.AbsenceReasonID.Value] : null,
                RoomAvailabilityReasonID = data.RoomAvailabilityReasonID is null ? null : availabilityReasonIdLookup.ContainsKey(data.RoomAvailabilityReasonID.Value) ? availabilityReasonIdLookup[data.RoomAvailabilityReasonID.Value] : null,
                TeachersAbsent = data.TeachersAbsent is bool ? Convert.ToBoolean(data.TeachersAbsent) : null,
                RoomsUnavailable = data.RoomsUnavailable is bool ? Convert.ToBoolean(data.RoomsUnavailable) : null,
                CancelLessons = data.CancelLessons is bool ? Convert.ToBoolean(data.CancelLessons) : null,
                CancelMRCGs = data.CancelMRCGs is bool ? Convert.ToBoolean(data.CancelMRCGs) : null,
                CancelComposites = data.CancelComposites is bool ? Convert.ToBoolean(data.CancelComposites) : null,
                Available = data.Available is bool ? Convert.ToBoolean(data.Available) : null,
                RoomsNeeded = data.RoomsNeeded is not null ? Convert.ToBoolean(data.RoomsNeeded) : null,
                Note = data.Note != null ? data.Note : string.Empty,
                Order = orderNo,
                CreatedBy = userId,
                EditedBy = userId,
                CreatedOn = DatesAndTimes.Now,
                EditedOn = DatesAndTimes.Now,
            };
            return model;
        }
        /// <summary>
        /// Loads activities with archive data supplied per DateTime key; the body matches the
        /// flat-sequence overload below and differs only in which archive arguments it forwards.
        /// </summary>
        public static IEnumerable<CalendarActivity> Map(IEnumerable<DO_CalendarActivity> data, IEnumerable<DO_CalendarActivityDay> days, IEnumerable<DO_CalendarActivityRollClass> rollClasses, IEnumerable<DO_CalendarActivityTimeframe> timeframes, IEnumerable<DO_CalendarActivityTeacher> teachers, Dictionary<DateTime, IEnumerable<TDArchive.TDS_DaysArchive>> archiveDaysCollections, Dictionary<DateTime, IEnumerable<TDArchive.TimeframeArchive>> archiveTimeframesCollections, Dictionary<DateTime, IEnumerable<TDArchive.TDS_PeriodsArchive>> archivePeriodsCollections, Dictionary<DateTime, IEnumerable<TDArchive.TDS_YardDutySessionsArchive>> archiveYardDutiesCollections, Dictionary<Guid, DO_TeacherAbsenceReason> absenceReasonIdLookup, Dictionary<Guid, DO_CancellationReason> cancelReasonIdLookup, Dictionary<Guid, DO_RoomAvailabilityReason> availabilityReasonIdLookup) {
            List<CalendarActivity> collection = new List<CalendarActivity>();
            foreach (DO_CalendarActivity item in data) {
                // Days and roll classes link to an activity through its database Id, while
                // timeframes and teachers link only through a day, so day Ids are collected first
                // and used as the filter. Every activity rescans each full input sequence, so the
                // work grows with the number of activities times the number of rows.
                DO_CalendarActivityDay[] itemDays = days.Where(a => a.CalendarActivityID == item.Id).ToArray();
                int[] itemDayIds = itemDays.Select(a => a.Id).ToArray();
                DO_CalendarActivityRollClass[] itemRollClasses = rollClasses.Where(a => a.CalendarActivityID == item.Id).ToArray();
                DO_CalendarActivityTimeframe[] itemTimeframes = timeframes.Where(a => itemDayIds.Contains(a.CalendarActivityDayID)).ToArray();
                DO_CalendarActivityTeacher[] itemTeachers = teachers.Where(a => itemDayIds.Contains(a.CalendarActivityDayID)).ToArray();
                // Rows with no matching activity are never picked up, and the archive data and
                // reason lookups are passed through unfiltered.
                collection.Add(Map(item, itemDays, itemRollClasses, itemTimeframes, itemTeachers, archiveDaysCollections, archiveTimeframesCollections, archivePeriodsCollections, archiveYardDutiesCollections, absenceReasonIdLookup, cancelReasonIdLookup, availabilityReasonIdLookup));
            }
            return collection;
        }
        /// <summary>
        /// Loads activities with one flat sequence per archive kind instead of DateTime-keyed
        /// collections; child rows are grouped the same way as above.
        /// </summary>
        public static IEnumerable<CalendarActivity> Map(IEnumerable<DO_CalendarActivity> data, IEnumerable<DO_CalendarActivityDay> days, IEnumerable<DO_CalendarActivityRollClass> rollClasses, IEnumerable<DO_CalendarActivityTimeframe> timeframes, IEnumerable<DO_CalendarActivityTeacher> teachers, IEnumerable<TDArchive.TDS_DaysArchive> archiveDays, IEnumerable<TDArchive.TimeframeArchive> archiveTimeframes, IEnumerable<TDArchive.TDS_PeriodsArchive> archivePeriods, IEnumerable<TDArchive.TDS_YardDutySessionsArchive> archiveYardDuties, Dictionary<Guid, DO_TeacherAbsenceReason> absenceReasonIdLookup, Dictionary<Guid, DO_CancellationReason> cancelReasonIdLookup, Dictionary<Guid, DO_RoomAvailabilityReason> availabilityReasonIdLookup) {
            List<CalendarActivity> collection = new List<CalendarActivity>();
            foreach (DO_CalendarActivity item in data) {
                DO_CalendarActivityDay[] itemDays = days.Where(a => a.CalendarActivityID == item.Id).ToArray();
                int[] itemDayIds = itemDays.Select(a => a.Id).ToArray();
                DO_CalendarActivityRollClass[] itemRollClasses = rollClasses.Where(a => a.CalendarActivityID == item.Id).ToArray();
                DO_CalendarActivityTimeframe[] itemTimeframes = timeframes.Where(a => itemDayIds.Contains(a.CalendarActivityDayID)).ToArray();
                DO_CalendarActivityTeacher[] itemTeachers = teachers.Where(a => itemDayIds.Contains(a.CalendarActivityDayID)).ToArray();
                collection.Add(Map(item, itemDays, itemRollClasses, itemTimeframes, itemTeachers, archiveDays, archiveTimeframes, archivePeriods, archiveYardDuties, absenceReasonIdLookup, cancelReasonIdLookup, availabilityReasonIdLookup));
            }
            return collection;
        }
        public static IEnumerable<DO_CalendarActivity> Map(IEnumerable<CalendarActivity> data, int calendarId, Dictionary<Guid, int> absenceReasonIdLookup, Dictionary<Guid, int> cancelReasonIdLookup, Dictionary<Guid, int> availabilityReasonIdLookup, int userId) {
            // Order numbers follow enumeration order from 1, so three activities get 1, 2 and 3.
            // An exception for an unknown reason stops the loop, and no list is returned.
            List<DO_CalendarActivity> collection = new List<DO_CalendarActivity>(); int orderNo = 1;
            foreach (CalendarActivity item in data) collection.Add(Map(item, calendarId, absenceReasonIdLookup, cancelReasonIdLookup, availabilityReasonIdLookup, orderNo++, userId));
            return collection;
        }
        /// <summary>
        /// Takes the latest key that is on or before the start date. If none is
        /// found, it falls back to the earliest key. An empty array makes Min throw. A real key
        /// equal to default(DateTime) also triggers the fallback.
        /// </summary>
        static DateTime LookupKey(DateTime[] keys, DateTime startDate) {
            // Example with keys A < B: a start date between them gives A, and one after B gives B.
            // One before A finds nothing, so DefaultIfEmpty supplies default(DateTime) and the
            // fallback below returns A.
            DateTime key = keys.Where(a => a <= startDate).DefaultIfEmpty().Max();
            if (key == default) key = keys.Min();
            return key;
        }
    }
}
