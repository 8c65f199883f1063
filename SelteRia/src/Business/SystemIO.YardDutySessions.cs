/*
 * Builds data for the yard-duty print list: a numbered set of yard-duty session rows, and a small
 * CSV giving the day's date and timetable day. GetYardDutySessionDetails joins teacher yard duties
 * through areas, sessions, timeframes, periods and days, removes duplicate rows and numbers what
 * is left. GetTodayDateAndDay looks up the day code for a calendar date and its order within one
 * archive. The two methods share no state.
 */
using System.Collections;
using System.Data;
using System.Text;
using SelteRia.Model.TDArchive;
using CE= Newtonsoft.Json.JsonConvert;
using System.Data.SqlClient;
using System.Security.Cryptography;
using SelteRia.DBData.Primary.Model;
using SelteRia.DBData.Primary;
using Microsoft.EntityFrameworkCore;
using Org.BouncyCastle.Ocsp;
using System.Text.Json;
using HtmlAgilityPack;
using System.Linq;

namespace SelteRia.Business
{
    public partial class SystemIO
    {
        #region Print_Yard_Duties_List

        //Get Yard Duty Session Details
        public static IEnumerable GetYardDutySessionDetails(DateTime date, string dayCode, IEnumerable<TimeframeArchive> timeframes, BaseArchiveData baseData, BaseTeacherArchiveData baseTcData)
        {
            // The Select lambda captures this counter, so SrNo is given out as rows are
            // enumerated, starting at 1 on the first pass.
            int row = 1;
            // Inner joins drop any duty whose area, session, timeframe, period or day has no
            // match. A session reached through several duties or timeframes produces identical
            // rows, which Distinct collapses before numbering.
            IEnumerable resData = (from yardDuties in baseTcData.TeacherYardDuties
                         join yardDutyAreas in baseData.YardDutyAreas on yardDuties.YardDutyAreaID equals yardDutyAreas.ID
                         join yardDutySessions in baseData.YardDutySessions on yardDuties.YardDutySessionID equals yardDutySessions.ID
                         join timeframe in timeframes on yardDutySessions.ID equals timeframe.YardDutySessionId
                         join period in baseData.Periods on yardDutySessions.PeriodID equals period.ID
                         join day in baseData.Days on period.DayID equals day.ID
                         orderby yardDutySessions.Order, yardDutyAreas.Order
                         select new
                         {
                             // Yard_Duty_Code reads, for example, "Before P1 (0)" when the session
                             // precedes period code P1. A missing period or session key is printed
                             // as Guid.Empty.
                             Day_Code = day.Code,
                             Day_No = day.Order,
                             Period_No = period.Order,
                             Yard_Duty_Precedes_Period = yardDutySessions.Precedes ? "TRUE" : "FALSE",
                             Yard_Duty_Session_No = yardDutySessions.SessionNo,
                             Yard_Duty_Code = (yardDutySessions.Precedes ? "Before " : "After ") + period.Code + " (0)",
                             Yard_Duty_Session_Name = yardDutySessions.Name,
                             Yard_Duty_Session_Code = yardDutySessions.Code,
                             Period_Guid = AddCurlyBraces(period.PeriodKey ?? Guid.Empty),
                             Yard_Duty_Session_Guid = AddCurlyBraces(yardDutySessions.SessionKey ?? Guid.Empty),
                         })
               .Distinct()
               .Select(a => new
               {
                   SrNo = row++,
                   Day_Code = a.Day_Code,
                   Day_No = a.Day_No,
                   Period_No = a.Period_No,
                   Yard_Duty_Precedes_Period = a.Yard_Duty_Precedes_Period,
                   Yard_Duty_Session_No = a.Yard_Duty_Session_No,
                   Yard_Duty_Code = a.Yard_Duty_Code,
                   Yard_Duty_Session_Name = a.Yard_Duty_Session_Name,
                   Yard_Duty_Session_Code = a.Yard_Duty_Session_Code,
                   Period_Guid = a.Period_Guid,
                   Yard_Duty_Session_Guid = a.Yard_Duty_Session_Guid
               });

            // The query is deferred, so the joins run only when the caller enumerates the result.
            return resData;   
        }

        /// <summary>
        /// Returns CSV text made of a header line and one data row.
        /// </summary>
        public static async Task<String> GetTodayDateAndDay(int calendarId,int requestorId, DateTime date, int tdArchiveId,string dateFormat, TDSContext db)
        {
            StringBuilder result = new StringBuilder();
            // Header fields are quoted but data fields are not, and the header line ends with a
            // space.
            result.Append("\"No\",\"Date\",\"Timetable Day\" ");
            result.Append("\r\n");
            // Drops the time of day so the day-code lookup uses the date alone.
            DateTime baseDate = new DateTime(date.Year, date.Month, date.Day);

            string dayCode = await TDArchiveData.GetDayCode(calendarId, baseDate, requestorId);
            // FirstOrDefault yields null when the archive has no day with this code, and the
            // No field is then left empty.
            int? dayOrder = db.Archive_Days.Where(x => x.Archive_TDID == tdArchiveId && x.Code == dayCode).FirstOrDefault()?.Order;

            // With order 3 and day code MonA this gives "3,<formatted date>,MonA".
            result.Append(dayOrder.ToString() + ","+baseDate.ToString(dateFormat) + "," + dayCode);

            // The data row has no line ending after it.
            return result.ToString();
        }
    }
        #endregion
}
