/*
 * Loads the static data an export reads for one calendar, date and requestor by awaiting a series
 * of lookups and storing each result in a shared static member. Each call replaces the previous
 * values, so the export sees only the most recent load.
 */
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using System;
using System.IO.Compression;
using System.Threading.Tasks;
using SelteRia.DBData.Primary;
using SelteRia.Model.Daily;
using SelteRia.Model.TDArchive;
using ZenvaFen;
using static SelteRia.Business.DailyOrganiser.BundleData;
using static SelteRia.Business.DailyOrganiser.TeacherDetailsData;

namespace SelteRia.Business {
    #region System Import/Export

    public partial class SystemIO {

        /// <summary>
        /// Lookups run one after another. If one throws, the members set before it hold new data
        /// and the rest keep their old values.
        /// </summary>
        public static async Task IntializeExportBaseData (int calendarId, DateTime date, int requestorId, TDSContext db) {
            // Initializing Base Data
            BaseData = await TDArchiveData.GetBaseArchiveData(calendarId, date, requestorId);
            TeacherArchiveData = await TDArchiveData.GetBaseTeacherArchiveData(calendarId, date, requestorId);
            TeacherList = await GetTeacherDetails_List(calendarId, date, requestorId, 0, 5000);
            StudentsList = await TDArchiveData.Students_ListForCalendar(calendarId, date, requestorId);
            // Argument order differs from the teacher lookup: the 0 and 5000 come before
            // requestorId here.
            Timeframes = await TDArchiveData.Timeframes_ListForCalendar(calendarId, date, 0, 5000, requestorId);
            ReasonData = await GetBaseReasonData (calendarId, date, requestorId);
            CalActivitiesForDate = await GetCalendarActivityData_ForDate (calendarId, date, requestorId);
            // Unlike the previous line, this call takes no date.
            CalActivities = await GetCalendarActivityData (calendarId, requestorId);
            // Only these last two lookups use the database context passed in.
            TodayTeacherActivitiesBaseData = await GetTodayTeacherActivitiesBaseData (calendarId, date, requestorId, db);
            TodayStudentActivitiesBaseData = await GetTodayStudentActivitiesBaseData (calendarId, date, requestorId, db);
        }
    }

    #endregion
}
