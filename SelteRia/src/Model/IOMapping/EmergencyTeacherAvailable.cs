using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SelteRia.Business;
using SelteRia.DBData.Primary.Model;
using SelteRia.Model.IOMapping;
using SelteRia.Model.TDArchive;
using SelteRia.Model.Users;
using ZenvaFen;

namespace SelteRia.Model.IOMapping
{
    /// <summary>
    /// This is the enmergency teacher available io class
    /// </summary>
    public class EmergencyTeacherAvailable
    {
        /// <summary>
        /// The emergency teacher availability ID
        /// </summary>
        public Guid EmergencyTeacherAvailabilityID { get; set; }
        /// <summary>
        /// The date value
        /// </summary>
        public DateTime Date { get; set; }
        /// <summary>
        /// This is the emergency teacher ID value
        /// </summary>
        public Guid EmergencyTeacherID { get; set; }
        /// <summary>
        /// The teacher code value
        /// </summary>
        public string TeacherCode { get; set; }
        /// <summary>
        /// The timeframe order number value
        /// </summary>
        public int? TimeframeOrderNo { get; set; }
        /// <summary>
        /// The day number value
        /// </summary>
        public int DayNo { get; set; }
        /// <summary>
        /// The period code value
        /// </summary>
        public string PeriodCode { get; set; }
        /// <summary>
        /// The period number value
        /// </summary>
        public int PeriodNo { get; set; }
        /// <summary>
        /// The is available value
        /// </summary>
        public bool Available { get; set; }
        /// <summary>
        /// The archive timetable reference value
        /// </summary>
        public string ArchiveTimetableReference { get; set; }
        /// <summary>
        /// The archive error type value
        /// </summary>
        public int ArchiveErrorType { get; set; }
        /// <summary>
        /// This will map to an io model based on data
        /// </summary>
        /// <param name="date">The date value</param>
        /// <param name="data">The data object</param>
        /// <param name="dayLookup">The days lookup</param>
        /// <param name="timeframeLookup">The timeframes lookup</param>
        /// <param name="periodLookup">The period lookup</param>
        /// <param name="yardDutyLookup">The yard duty lookup</param>
        /// <param name="emergencyTeacherLookup">The emergency teacher lookup</param>
        /// <param name="teacherLookup">The teachers lookup</param>
        /// <returns>The io model</returns>
        public static EmergencyTeacherAvailable Map(DateTime date, DO_EmergencyTeacherAvailability data, IEnumerable<TDS_DaysArchive> dayLookup, IEnumerable<TimeframeArchive> timeframeLookup, IEnumerable<TDS_PeriodsArchive> periodLookup, IEnumerable<TDS_YardDutySessionsArchive> yardDutyLookup, IEnumerable<DO_EmergencyTeacher> emergencyTeacherLookup, IEnumerable<DBData.Primary.Model.Teacher> teacherLookup)
        {
            // The period is found through the timeframe whose Order equals TimeframeOrderNo; with
            // no match, or a null TimeframeOrderNo, period is null and the day, period code and
            // period number fall back to their defaults.
            TDS_PeriodsArchive period = timeframeLookup
                .Join(periodLookup, a => a.PeriodId, b => b.ID, (a, b) => new { a, b })
                .Where(a => a.a.Order == data.TimeframeOrderNo)
                .Select(a => a.b).FirstOrDefault();
            // When period is null the comparison is against null, so day is null and DayNo falls
            // back to 1.
            TDS_DaysArchive day = dayLookup.Where(a => a.ID == period?.DayID).FirstOrDefault();
            // A fresh availability ID is generated on every export, so the same record gets a
            // different ID each time.
            return new EmergencyTeacherAvailable()
            {
                EmergencyTeacherAvailabilityID = Guid.NewGuid(),
                Date = date,
                EmergencyTeacherID = emergencyTeacherLookup.Where(a => a.Id == data.EmergencyTeacherID).Select(a => a.EmergencyTeacherKey).FirstOrDefault() ?? Guid.Empty,
                TeacherCode = emergencyTeacherLookup.Where(a => a.Id == data.EmergencyTeacherID).Join(teacherLookup, a => a.TeacherID, b => b.TeacherID, (a, b) => new { a, b })
                    .Where(a => a.a.Id == data.EmergencyTeacherID)
                    .Select(a => a.b.Code).FirstOrDefault() ?? "",
                DayNo = day != null ? dayLookup.ToList().IndexOf(day) + 1 : 1,
                PeriodCode = period?.Code ?? "",
                PeriodNo = period != null ? periodLookup.OrderBy(a => a.DayOrder).ThenBy(a => a.Order).ToList().IndexOf(period) + 1 : 0,
                Available = data.IsAvailable,
                ArchiveTimetableReference = "",
                ArchiveErrorType = 0,
                TimeframeOrderNo = data.TimeframeOrderNo
            };
        }
        /// <summary>
        /// This will map to a list of io models based on data
        /// </summary>
        /// <param name="date">The date value</param>
        /// <param name="data">The data object list</param>
        /// <param name="dayLookup">The days lookup</param>
        /// <param name="timeframeLookup">The timeframes lookup</param>
        /// <param name="periodLookup">The period lookup</param>
        /// <param name="yardDutyLookup">The yard duty lookup</param>
        /// <param name="emergencyTeacherLookup">The emergency teacher lookup</param>
        /// <param name="teacherLookup">The teachers lookup</param>
        /// <returns>The list of io models</returns>
        public static IEnumerable<EmergencyTeacherAvailable> Map(DateTime date, IEnumerable<DO_EmergencyTeacherAvailability> data, IEnumerable<TDS_DaysArchive> dayLookup, IEnumerable<TimeframeArchive> timeframeLookup, IEnumerable<TDS_PeriodsArchive> periodLookup, IEnumerable<TDS_YardDutySessionsArchive> yardDutyLookup, IEnumerable<DO_EmergencyTeacher> emergencyTeacherLookup, IEnumerable<DBData.Primary.Model.Teacher> teacherLookup)
        {
            // yardDutyLookup is passed through but not read by the single-item Map.
            List<EmergencyTeacherAvailable> result = new List<EmergencyTeacherAvailable>();
            foreach (DO_EmergencyTeacherAvailability item in data)
            {
                result.Add(Map(date, item, dayLookup, timeframeLookup, periodLookup, yardDutyLookup, emergencyTeacherLookup, teacherLookup));
            }
            return result;
        }
        /// <summary>
        /// This will map the data to a data model
        /// </summary>
        /// <param name="date">The date value</param>
        /// <param name="data">The data object</param>
        /// <param name="emTeacherIdLookup">The emergency teacher ID lookup</param>
        /// <param name="calendarId">The calendar ID</param>
        /// <param name="userId">The user ID</param>
        /// <returns>The data model</returns>
        public static async Task<DO_EmergencyTeacherAvailability?> Map(DateTime date, EmergencyTeacherAvailable data, Dictionary<Guid, int> emTeacherIdLookup, int calendarId, int userId)
        {
            // Records whose teacher ID is not in the lookup map to null and are skipped by the
            // list overloads.
            if (emTeacherIdLookup.ContainsKey(data.EmergencyTeacherID))
            {
                return new DO_EmergencyTeacherAvailability()
                {
                    CalendarID = calendarId,
                    Date = date,
                    TimeframeOrderNo = data.TimeframeOrderNo.HasValue ? data.TimeframeOrderNo.Value
                        : await TDArchiveData.Timeframes_TranslateDayPeriodCodes(calendarId, date, await TDArchiveData.GetDayCode(calendarId, date, userId), data.PeriodCode, 0, false),
                    EmergencyTeacherID = emTeacherIdLookup[data.EmergencyTeacherID],
                    IsAvailable = data.Available,
                    CreatedBy = userId,
                    CreatedOn = DatesAndTimes.Now,
                    EditedBy = userId,
                    EditedOn = DatesAndTimes.Now,
                };
            }
            return null;
        }
        /// <summary>
        /// This will map the data to a list of data models
        /// </summary>
        /// <param name="date">The date value</param>
        /// <param name="data">The data list</param>
        /// <param name="emTeacherIdLookup">The emergency teacher id lookup</param>
        /// <param name="calendarId">The calendar Id</param>
        /// <param name="userId">The user id</param>
        /// <returns>The list of data models</returns>
        public static async Task<IEnumerable<DO_EmergencyTeacherAvailability?>> Map(DateTime date, IEnumerable<EmergencyTeacherAvailable> data, Dictionary<Guid, int> emTeacherIdLookup, int calendarId, int userId)
        {
            // The null results are filtered out here, so the returned list never contains null
            // despite the nullable element type.
            List<DO_EmergencyTeacherAvailability> result = new List<DO_EmergencyTeacherAvailability>();
            foreach (EmergencyTeacherAvailable item in data)
            {
                DO_EmergencyTeacherAvailability? nData = await Map(date, item, emTeacherIdLookup, calendarId, userId);
                if (nData != null)
                {
                    result.Add(nData);
                }
            }
            return result;
        }

        /// <summary>
        /// This will map the data to a data model
        /// </summary>
        /// <param name="date">The date value</param>
        /// <param name="data">The data object</param>
        /// <param name="emTeacherIdLookup">The emergency teacher ID lookup</param>
        /// <param name="calendarId">The calendar ID</param>
        /// <param name="userId">The user ID</param>
        /// <returns>The data model</returns>
        public static async Task<DO_EmergencyTeacherAvailability?> Map(DateTime date, EmergencyTeacherYardDutyAvailable data, Dictionary<Guid, int> emTeacherIdLookup, int calendarId, int userId)
        {
            // When no timeframe order is supplied, it is resolved from the day code for the date
            // and the session code, after stripping "After " and " (0)". A missing SessionNo
            // defaults to 1 and a missing Precedes to true. A null YardDutySessionCode throws on
            // Replace.
            if (emTeacherIdLookup.ContainsKey(data.EmergencyTeacherID))
            {
                return new DO_EmergencyTeacherAvailability()
                {
                    CalendarID = calendarId,
                    Date = date,
                    TimeframeOrderNo = data.TimeframeOrderNo.HasValue ? data.TimeframeOrderNo.Value
                        : await TDArchiveData.Timeframes_TranslateDayPeriodCodes(calendarId, date, await TDArchiveData.GetDayCode(calendarId, date, userId), data.YardDutySessionCode.Replace("After ", "").Replace(" (0)", ""), data.SessionNo.GetValueOrDefault(1), data.Precedes.GetValueOrDefault(true)),
                    EmergencyTeacherID = emTeacherIdLookup[data.EmergencyTeacherID],
                    IsAvailable = data.Available,
                    CreatedBy = userId,
                    CreatedOn = DatesAndTimes.Now,
                    EditedBy = userId,
                    EditedOn = DatesAndTimes.Now,
                };
            }
            return null;
        }
        /// <summary>
        /// This will map the data to a list of data models
        /// </summary>
        /// <param name="date">The date value</param>
        /// <param name="data">The data list</param>
        /// <param name="emTeacherIdLookup">The emergency teacher id lookup</param>
        /// <param name="calendarId">The calendar Id</param>
        /// <param name="userId">The user id</param>
        /// <returns>The list of data models</returns>
        public static async Task<IEnumerable<DO_EmergencyTeacherAvailability>> Map(DateTime date, IEnumerable<EmergencyTeacherYardDutyAvailable> data, Dictionary<Guid, int> emTeacherIdLookup, int calendarId, int userId)
        {
            // Items that fail the teacher lookup are dropped, so the result can be shorter than
            // the input.
            List<DO_EmergencyTeacherAvailability> result = new List<DO_EmergencyTeacherAvailability>();
            foreach (EmergencyTeacherYardDutyAvailable item in data)
            {
                DO_EmergencyTeacherAvailability? nData = await Map(date, item, emTeacherIdLookup, calendarId, userId);
                if (nData != null)
                {
                    result.Add(nData);
                }
            }
            return result;
        }
    }
}
