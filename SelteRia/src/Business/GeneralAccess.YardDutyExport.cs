/*
 * Produces the yard duty section of an export as text: a marker line, a CSV table of yard duties
 * that pass from absent teachers to their replacements, then two HTML line breaks. GetNYDActivity
 * wraps the CSV built by GetNYarddty. GetNYarddty blocks on the day lookup and then reads only the
 * class's static data sets for teachers, emergency teachers, timeframes, absences, replacements
 * and yard duty sessions, duties and areas, so those must be loaded before either method runs.
 */
using ITfoxtec.Identity.Saml2.Schemas;
using Nito.AsyncEx.Synchronous;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Net.NetworkInformation;
using System.Text;
using System.Threading.Tasks;
using ZenvaFen;


namespace SelteRia.Business
{
    public partial class GeneralAccess
    {
        /// <summary>
        /// Builds one CSV row per yard duty an absent teacher had in a timeframe of the day that
        /// now falls to the replacement teacher. Only the timeframes of the calendar's day on the
        /// date are used; archiveId is not read, and the rows come from the class's loaded data
        /// sets.
        /// </summary>
        private static string GetNYarddty(int calenderID, DateTime date, int archiveId, int requestorId)
        {
            StringBuilder sb = new StringBuilder();
            // Blocks the calling thread until the async day lookup finishes; any exception it
            // raises surfaces here.
            int dayID = TDArchiveData.GetDayID(calenderID, date, requestorId).WaitAndUnwrapException();
            var teachList = new Dictionary<int, CodeDetails>();
            var emergencyTeachList = new Dictionary<int, CodeDetails>();
            foreach (var teacherDetail in TeacherList)
            {
                // Dictionary.Add throws on a repeated key, so two teachers sharing an
                // ArchiveTeacherID stop the export.
                teachList.Add(teacherDetail.ArchiveTeacherID, new CodeDetails
                {
                    ID = teacherDetail.TeacherID,
                    Code = teacherDetail.Code,
                    FirstName = teacherDetail.FirstName,
                    LastName = teacherDetail.LastName,
                    Order = teacherDetail.Order
                });
            }

            foreach (var emergencyTeacher in EmergencyTeacherList)
            {
                // Keyed by TeacherID; a repeated TeacherID also throws here.
                emergencyTeachList.Add(emergencyTeacher.TeacherID, new CodeDetails
                {
                    ID = emergencyTeacher.TeacherID,
                    Code = emergencyTeacher.Code,
                    FirstName = emergencyTeacher.FirstName,
                    LastName = emergencyTeacher.LastName,
                    Order = emergencyTeacher.Order
                }); ;
            }

            // Union compares key/value pairs, so an archive ID that equals an emergency teacher ID
            // with a different entry repeats a key; the merged list is keyed by position. Either
            // source can then resolve a replacement code.
            emergencyTeachList = emergencyTeachList.Union(teachList).Select((p, i) => new { p.Value, i }).ToDictionary(x => x.i, x => x.Value);

            // The group join with DefaultIfEmpty followed by the null filter keeps only timeframes
            // that matched a yard duty, so it acts as an inner join. A timeframe with no
            // YardDutySessionId looks up session 0. Only yard duties whose teacher is in
            // EmergencyTeachers take part, matched to the absent teacher by code.
            var results = (from tf in Timeframes.Where(x => x.DayID == dayID)
                           join teacherAbsence in TeacherData.TeacherAbsences on tf.Order equals teacherAbsence.TimeframeOrderNo
                           join teacherReplacement in TeacherData.TeacherReplacements on teacherAbsence.ID equals teacherReplacement.TeacherAbsenceID
                           join tct in emergencyTeachList on teacherReplacement.ReplacementTeacherCode equals tct.Value.Code
                           join emergencyTeacher in EmergencyTeacherData.EmergencyTeachers on teacherAbsence.TeacherCode equals emergencyTeacher.Code
                           join teacherYardDuty in (from ydys in BaseData.YardDutySessions
                                                    join yd in TeacherArchiveData.TeacherYardDuties on ydys.ID equals yd.YardDutySessionID
                                                    join yda in BaseData.YardDutyAreas on yd.YardDutyAreaID equals yda.ID
                                                    join et in EmergencyTeacherData.EmergencyTeachers on yd.TeacherID equals et.TeacherID
                                                    select new { SessionID = ydys.ID, SessionName = ydys.Name, TeacherCode = et.Code, Area = yda.Name, Precedes = ydys.Precedes, YardDutyNo = yd.Order })
                               on new { SessionID = tf.YardDutySessionId.GetValueOrDefault(), TeacherCode = emergencyTeacher.Code } equals new { teacherYardDuty.SessionID, teacherYardDuty.TeacherCode } into yds1
                           from yds in yds1.DefaultIfEmpty()
                           where yds != null
                           select new
                           {
                               // If one code appears in both merged teacher sources, this join
                               // yields two identical rows, and Distinct, which compares anonymous
                               // objects by every property, keeps one.
                               NewTeacherCode = tct.Value.Code,
                               OldTeacherCode = emergencyTeacher.Code,
                               PeriodNo = tf.Period.Code,
                               Precedes = yds.Precedes,
                               SessionName = yds.SessionName,
                               AreaName = yds.Area,
                               YardDutyNo = yds.YardDutyNo,
                               PeriodName = tf.Period.Name
                           }).Distinct().ToList();

            // Header column order must match the field order appended for each row below.
            sb.Append("\"Teacher Code New\",\"Teacher Code\",\"Period No\",\"Precedes(A/B)\", \"Session Name\",\"Yard Duty Area Name\", \"Yard Duty No\",\"Period Name\"");
            // Rows end with a bare line feed, not CR LF.
            sb.Append("\n");

            foreach (var result in results)
            {
                // Precedes and YardDutyNo are turned into text with ToString before they are
                // quoted; the other fields are already strings.
                sb.Append(AddDoubleQuote(result.NewTeacherCode) + "," + AddDoubleQuote(result.OldTeacherCode) + "," + AddDoubleQuote(result.PeriodNo) + "," + AddDoubleQuote(result.Precedes.ToString()) + "," + AddDoubleQuote(result.SessionName) + "," + AddDoubleQuote(result.AreaName) + "," +
                    AddDoubleQuote(result.YardDutyNo.ToString()) + "," + AddDoubleQuote(result.PeriodName));
                sb.Append("\n");
            }

            // With no matches, the result is just the header line.
            return sb.ToString();
        }

        /// <summary>
        /// Returns a completed task; all work, including the blocking day lookup, runs
        /// synchronously on the caller.
        /// </summary>
        private static async Task<string> GetNYDActivity(int calendarId, DateTime date, int archiveId, int requestorId)
        {
            StringBuilder sb = new StringBuilder();
            // The marker line sets this section apart from the other sections of the combined
            // output.
            sb.Append("--@Yard Duty Activity@--");
            sb.Append("\n");
            sb.Append(GetNYarddty(calendarId, date, archiveId, requestorId));
            // The HTML breaks are appended after the CSV's last line feed, so they follow the
            // final row.
            sb.Append("<br><br>");
            return sb.ToString();
        }

    }


}
