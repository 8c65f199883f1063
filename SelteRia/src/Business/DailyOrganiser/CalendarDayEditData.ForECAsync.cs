/*
 * Reads and changes a school's calendar day edit records for the extracurricular profile by
 * calling stored procedures. Each method opens its own connection, creates a timed TDSContext
 * inside it and disposes both when its block ends, so calls share no database state. The two write
 * paths, OpenForECAsync and AdjustCalendarDayEditAsync, load the requestor's school access first.
 * They refuse unless that access has a SchoolSub and no teacher or teacher window ids. The read
 * paths fetch day rows, run one teacher events query per row and wrap each pair in a
 * CalendarDayEdit.
 */
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;
using SelteRia.Model.Daily;
using ZenvaFen.Extensions;

namespace SelteRia.Business.DailyOrganiser {
    public partial class CalendarDayEditData {

        /// <summary>
        /// Addminst to calendar days on open
        /// </summary>
        /// <param name="schoolId"></param>
        /// <param name="requestorId"></param>
        /// <returns></returns>
        public async Task<int> OpenForECAsync(int schoolId, int requestorId) {
            // The connection handle is acquired first and the context is created inside it, so the
            // context is disposed before the connection scope closes; this method passes 15
            // seconds to CreateTimedContext where the others pass 45.
            using (await TDSContext.OpenConnectionAsync())
            using (TDSContext procedureContext = TDSContext.CreateTimedContext(TimeSpan.FromSeconds(15))) {

                // Confirm access and all that jazz
                NorlavexSchoolAccess schoolAccess = await SchoolPermissionData.GetNorlavexSchoolAccessAsync(procedureContext, requestorId, schoolId);
                // Checks run in a fixed order: missing access gives Not Found, then a missing
                // SchoolSub or any teacher link gives Not allowed, each logged against requestorId
                // before the throw.
                if (schoolAccess is null) {
                    LogFunctions.LogError("Could not find school", requestorId);
                    throw new Exception("Not Found");
                }

                // Make sure we only open through the EC profile
                if (schoolAccess.SchoolSub is null) {
                    LogFunctions.LogError("School users cannot open days through extracurricular", requestorId);
                    throw new Exception("Not Allowed");
                }
                // A requestor with even one teacher id or teacher window id is rejected, even when
                // SchoolSub is present.
                if (schoolAccess.TeacherIds.Any() || schoolAccess.TeacherWindowIds.Any()) {
                    LogFunctions.LogError("Teacher users cannot open days through extracurricular", requestorId);
                    throw new Exception("Not allowed");
                }


                // Find the unopened days in calendar
                var calendarDaysEdit = await procedureContext.ECSP_GridCommon_CalendarOpenableDays(schoolId, requestorId);


                // Find the unopened days in calendar
                var unopenedDays = await CalendarData.GetCalendarDaysByRangeAsync(schoolAccess.SchoolSub.StartDate.Value, schoolAccess.SchoolSub.EndDate.Value, procedureContext, schoolAccess.SchoolSub.CalendarId.Value) ?? new List<CalendarDay>();


                // Rows from the openable-days procedure are keyed by their date formatted as
                // yyyy-MM-dd, so any time part is ignored when matching; two rows with the same
                // date make ToDictionary throw, and a null result leaves the dictionary null.
                var openedDaysDict = calendarDaysEdit?.ToDictionary(
       c => c.Date.ToString("yyyy-MM-dd"), // Handles both DateOnly and DateTime
       c => c
   );

                // If no opened days exist, add all unopened days
                if (openedDaysDict is null) {
                    // Add all unopened days
                    foreach (CalendarDay day in unopenedDays) {
                        // With no existing rows to compare against, every day from the
                        // subscription's calendar range is sent with weekends and holidays allowed
                        // and the default SortOrder.
                        CalendarDayEditAdjust adjust = new CalendarDayEditAdjust() {
                            CalendarId = day.CalendarId,
                            Date = day.Date,
                            SchoolCode = schoolId,
                            AddWeekend = true,
                            AddHoliday = true,
                            SortOrder = default
                        };
                        // Calls are awaited one after another on the shared procedureContext,
                        // passing int.MaxValue as the fourth argument; an exception from any call
                        // ends the loop and the method.
                        await AdjustCalendarDayEditAsync(procedureContext, schoolAccess, adjust, int.MaxValue, requestorId);
                    }
                    // Returning here also skips the Max call below, which reads calendarDaysEdit
                    // and so needs it to be non-null.
                    return 1; // Return here to avoid redundant checks
                }


                // Remove calendar days that are open already
                foreach (CalendarDay day in unopenedDays) {
                    // Removing already open days from unopened days
                    if ((openedDaysDict?.ContainsKey(day.Date.ToString("yyyy-MM-dd"))).IsTrue())
                        continue;

                    // Each day not already keyed in the dictionary gets the largest SortOrder
                    // among the existing rows, recomputed on every iteration; existing orders 2, 5
                    // and 9 give every added day SortOrder 9.
                    CalendarDayEditAdjust adjust = new CalendarDayEditAdjust() {
                        CalendarId = day.CalendarId,
                        Date = day.Date,
                        SchoolCode = schoolId,
                        AddWeekend = true,
                        AddHoliday = true,
                        SortOrder = calendarDaysEdit.Max(c => c.SortOrder)
                    };
                    // Uses the same five-argument overload as the branch above, so the two
                    // branches differ only in which days are sent and their SortOrder.
                    await AdjustCalendarDayEditAsync(procedureContext, schoolAccess, adjust, int.MaxValue, requestorId);
                }

                // Returns 1 on either branch; failures show up only as exceptions.
                return 1;
            }
        }

        /// <summary>
        /// Load all the calendar days for an ec schools
        /// </summary>
        /// <param name="schoolId"></param>
        /// <param name="requestorId"></param>
        /// <returns></returns>
        public async Task<IEnumerable<CalendarDayEdit>> GetCalendarDayEditsForECAsync(int schoolId, int requestorId) {
            List<CalendarDayEdit> calendarDayEdits = new List<CalendarDayEdit>();
            using (await TDSContext.OpenConnectionAsync())
            using (TDSContext procedureContext = TDSContext.CreateTimedContext(TimeSpan.FromSeconds(45))) {
                var row = await procedureContext.ECSP_GridCommon_CalendarOpenableDays(schoolId, requestorId);
                foreach (DO_CalendarDayEdit day in row) {
                    // schoolId goes in as the not-saved school code and -1 as the not-saved
                    // teacher id; the row's CalendarId is cast to int for the parameter.
                    TeacherEventsInDayParameters parameters = new TeacherEventsInDayParameters() {
                        varCalendarId = (int)day.CalendarId,
                        varDate = day.Date.ToDate(),
                        varNotSavedSchoolCode = schoolId,
                        varNotSavedTeacherId = -1
                    };
                    // Each events query is awaited before the next starts, because the same
                    // context serves every row; the number of rows sets the number of round trips.
                    DO_TeacherEventsInDay[] totalEvents = await procedureContext.ECSP_GridCommon_TeacherEventsInDayAsync(parameters);
                    calendarDayEdits.Add(new CalendarDayEdit(day, totalEvents));
                }
            }
            // Returned after both usings close: one CalendarDayEdit per row in procedure order, or
            // an empty list when the procedure gives no rows.
            return calendarDayEdits;
        }


        /// <summary>
        /// Get a single calendar day edit
        /// </summary>
        /// <param name="calendarId"></param>
        /// <param name="date"></param>
        /// <param name="type"></param>
        /// <param name="requestorId"></param>
        /// <returns></returns>
        public async Task<CalendarDayEdit> GetCalendarDayEditAsync(int calendarId, DateTime date, int type, int requestorId) {
            using (await TDSContext.OpenConnectionAsync())
            using (TDSContext procedureContext = TDSContext.CreateTimedContext(TimeSpan.FromSeconds(45))) {
                // The CUD procedure is called with Action = 1 and the given event type, and both
                // calls here pass -1 for school code and teacher id, where the other readers pass
                // the caller's schoolId.
                var row = await procedureContext.ECSP_GridCommon_CalendarDayEditCUDAsync(new CalendarDayEditCUDParameters() {
                    Action = 1,
                    varCalendarId = calendarId,
                    varDate = date,
                    varEventType = type,
                    varSchoolCode = -1,
                    varTeacherId = -1
                });
                DO_TeacherEventsInDay[] totalEvents = await procedureContext.ECSP_GridCommon_TeacherEventsInDayAsync(new TeacherEventsInDayParameters() {
                    varCalendarId = calendarId,
                    varDate = date,
                    varNotSavedSchoolCode = -1,
                    varNotSavedTeacherId = -1
                });
                // Only the first returned row is used; with no rows, null goes into the
                // CalendarDayEdit constructor along with that date's events.
                return new CalendarDayEdit(row.FirstOrDefault(), totalEvents);
            }
        }

        /// <summary>
        /// Adjust calendar day edit records
        /// </summary>
        /// <param name="schoolId"></param>
        /// <param name="adjust"></param>
        /// <param name="requestorId"></param>
        /// <returns></returns>
        /// <exception cref="Exception"></exception>
        public async Task<IEnumerable<CalendarDayEdit>> AdjustCalendarDayEditAsync(int schoolId, CalendarDayEditAdjust adjust, int requestorId) {
            using (await TDSContext.OpenConnectionAsync())
            using (TDSContext procedureContext = TDSContext.CreateTimedContext(TimeSpan.FromSeconds(45))) {

                // Confirm access and all that jazz
                NorlavexSchoolAccess schoolAccess = await SchoolPermissionData.GetNorlavexSchoolAccessAsync(procedureContext, requestorId, schoolId);
                if (schoolAccess is null) {
                    LogFunctions.LogError("Could not find school", requestorId);
                    throw new Exception("Not Found");
                }

                // Make sure we only open through the EC profile
                if (schoolAccess.SchoolSub is null) {
                    LogFunctions.LogError("School users cannot open days through extracurricular", requestorId);
                    throw new Exception("Not Allowed");
                }
                if (schoolAccess.TeacherIds.Any() || schoolAccess.TeacherWindowIds.Any()) {
                    LogFunctions.LogError("Teacher users cannot open days through extracurricular", requestorId);
                    throw new Exception("Not allowed");
                }
                // The schoolId argument and adjust.CalendarId must both match the access record;
                // unlike the checks above, these throw without logging.
                if (schoolId != schoolAccess.SchoolId) {
                    throw new Exception("School mismatch");
                }
                // Make sure the calendar and school match
                if (adjust.CalendarId != schoolAccess.SchoolSub.CalendarId) {
                    throw new Exception("Calendar mismatch");
                }
                // PackageId must hold a value, since .Value throws on an empty nullable. Only
                // AddedDays is checked: when it is null or empty the method throws Not Found and
                // the second procedure never runs.
                var (AddedDays, RemovedDays) = await procedureContext.ECSP_CalendarDay_AdjustCalendarDayEditVirtualAsync(adjust, schoolAccess.SchoolSub.PackageId.Value);
                if (AddedDays is null || AddedDays.Count() == 0) {
                    throw new Exception("Not Found");
                }
                DO_CalendarDayEdit[] calendarDayEdits;
                    // Runs only after the virtual adjustment added at least one day; it gets the
                    // same adjust with the checked schoolId and returns the rows the result list
                    // is built from.
                    calendarDayEdits = await procedureContext.ECSP_CalendarDay_AdjustCalendarDayEditReturnAll(adjust, schoolId);
                    List<CalendarDayEdit> calendarDayEditList = new List<CalendarDayEdit>();

                    foreach (DO_CalendarDayEdit calendarDayEdit in calendarDayEdits) {
                        // The events query takes adjust.SchoolCode as the not-saved school code,
                        // while the procedure above took schoolId; the method does not check that
                        // the two are equal.
                        TeacherEventsInDayParameters parameters = new() {
                            varCalendarId = adjust.CalendarId,
                            varDate = calendarDayEdit.Date.ToDate(),
                            varNotSavedSchoolCode = adjust.SchoolCode,
                            varNotSavedTeacherId = -1
                        };
                        DO_TeacherEventsInDay[] totalEvents = await procedureContext.ECSP_GridCommon_TeacherEventsInDayAsync(parameters);
                        calendarDayEditList.Add(new CalendarDayEdit(calendarDayEdit, totalEvents));
                    }
                    // Holds one CalendarDayEdit per returned row, each paired with the events
                    // array fetched for its date.
                    return calendarDayEditList;

            }
        }

        /// <summary>
        /// Load all the calendar days for an ec schools
        /// </summary>
        /// <param name="startDate"></param>
        /// <param name="endDate"></param>
        /// <param name="schoolId"></param>
        /// <param name="requestorId"></param>
        /// <param name="notRecycled"></param>
        /// <returns></returns>
        public async Task<IEnumerable<CalendarDayEdit>> GetCalendarDayEditsForECAsync(DateOnly startDate, DateOnly endDate, int schoolId, int requestorId, bool notRecycled) {
            List<CalendarDayEdit> calendarDayEdits = new List<CalendarDayEdit>();
            using (await TDSContext.OpenConnectionAsync())
            using (TDSContext procedureContext = TDSContext.CreateTimedContext(TimeSpan.FromSeconds(45))) {
                // Both DateOnly bounds are converted with ToDate, and notRecycled is forwarded as
                // varDaysNotRecycled. The range rows then go through the same sequential per-day
                // events lookup as the two-argument overload.
                DO_CalendarDayEdit[] row = await procedureContext.ECSP_GridCommon_CalendarDayEditForRangeAsync(new CalendarDayEditRangeParameters() {
                    varUserId = requestorId,
                    varSDate = startDate.ToDate(),
                    varEDate = endDate.ToDate(),
                    varDaysNotRecycled = notRecycled,
                    varSchoolCode = schoolId
                });
                foreach (DO_CalendarDayEdit day in row) {
                    TeacherEventsInDayParameters parameters = new TeacherEventsInDayParameters() {
                        varCalendarId = (int)day.CalendarId,
                        varDate = day.Date.ToDate(),
                        varNotSavedSchoolCode = schoolId,
                        varNotSavedTeacherId = -1
                    };
                    DO_TeacherEventsInDay[] totalEvents = await procedureContext.ECSP_GridCommon_TeacherEventsInDayAsync(parameters);
                    calendarDayEdits.Add(new CalendarDayEdit(day, totalEvents));
                }
            }
            // Empty when no rows fall in the range; otherwise it holds one CalendarDayEdit per row
            // in the order the procedure returned them.
            return calendarDayEdits;
        }
    }
}
