/*
 * Loads the data an export needs for one calendar and date: a room query scoped to one archive,
 * and an initializer that fills shared static members with archive, teacher, student, timeframe,
 * reason and activity data. Each initializer call overwrites the values left by the previous call.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.IO.Compression;
using Microsoft.EntityFrameworkCore;
using SelteRia.DBData.Primary;
using SelteRia.Model;
using SelteRia.DBData.Primary.Model;
using SelteRia.Model.Daily;
using SelteRia.Model.TDArchive;
using static SelteRia.Business.StudentData;

namespace SelteRia.Business
{
    public partial class SystemIO
    {
        /// <summary>
        /// Returns a deferred query that does not touch the database until the caller enumerates
        /// it; its element type is anonymous.
        /// </summary>
        public static IQueryable GetRoomDetails(Int32 archiveId, TDSContext db)
        {
            // The join keeps only rooms whose parent archive has the given ID, so an unknown ID
            // yields an empty sequence.
            return from r in db.Archive_Rooms
                   join a in db.Archive_TDs on r.Archive_TDID equals a.ID
                   where a.ID.Equals(archiveId)
                   select new
                   {
                       No = r.Order,
                       Room_Name = r.Name,
                       Room_Code = r.Code,
                       Seats = r.Seats,
                       Notes = r.Notes,
                       Site_No = r.SiteNo,
                   };
        }

        #region exports

        /// <summary>
        /// Loads run one after another; if one throws, the remaining loads are skipped while
        /// members assigned before it keep their new values.
        /// </summary>
        public static async Task IntializeExportBaseData(int calendarId, DateTime date, int requestorId, TDSContext db)
        {
            BaseData = await TDArchiveData.GetBaseArchiveData(calendarId, date, requestorId);
            TeacherArchiveData = await TDArchiveData.GetBaseTeacherArchiveData(calendarId, date, requestorId);
            TeacherList = await SelteRia.Business.DailyOrganiser.TeacherDetailsData.GetTeacherDetails_List(calendarId, date, requestorId, 0, 5000);
            StudentsList = await TDArchiveData.Students_ListForCalendar(calendarId, date, requestorId);
            Timeframes = await TDArchiveData.Timeframes_ListForCalendar(calendarId, date, 0, 5000, requestorId);
            ReasonData = await SelteRia.Business.DailyOrganiser.BundleData.GetBaseReasonData(calendarId, date, requestorId);
            CalActivitiesForDate = await SelteRia.Business.DailyOrganiser.BundleData.GetCalendarActivityData_ForDate(calendarId, date, requestorId);
            CalActivities = await SelteRia.Business.DailyOrganiser.BundleData.GetCalendarActivityData(calendarId, requestorId);
            // Only these last two loads use the passed context.
            TodayTeacherActivitiesBaseData = await GetTodayTeacherActivitiesBaseData(calendarId, date, requestorId, db);
            TodayStudentActivitiesBaseData = await GetTodayStudentActivitiesBaseData(calendarId, date, requestorId, db);
        }
        #endregion

    }
}
