/*
 * Builds a CSV text report listing each student attending type-1 activities of a calendar on one
 * date, with start and end period names taken from an archive's timeframes. Activity days and
 * their activities are loaded first, then archive timeframes and archive students are grouped per
 * day and left-joined onto each activity day. One row is written per student, and each row's
 * period names come from yard duty sessions fetched through TDArchiveData and a day code from
 * GetDay.
 */
using System;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using AutoMapper;
using HtmlAgilityPack;
using Microsoft.AspNetCore.StaticFiles;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using Nito.AsyncEx;
using SelteRia.Business;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;
using SelteRia.Model;
using ZenvaFen;

namespace SelteRia.Business
{
    public partial class GeneralAccess
    {
        public async Task<string> GetAttendanceIntervalReportAsync(int calendarId, int archiveId, DateTime date, int requestorId)
        {
            // Drops the time of day, because the filter on p.Date below is an exact equality and
            // only matches rows stored at midnight of that day.
            var baseDate = new DateTime(date.Year, date.Month, date.Day);
            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary, false, false))
            {
                // ToList loads the matching days now, so the later queries that start from
                // activityDays run as in-memory LINQ rather than as database queries.
                var activityDays = (from p in db.DO_CalendarActivityDays
                                    where (from q in db.DO_CalendarActivities
                                           where q.ActivityType == 1 && q.CalendarID == calendarId
                                           select q.Id).Contains(p.CalendarActivityID) && p.Date == baseDate
                                    select p).ToList();
                // Loads only the activities that own one of the loaded days, again restricted to
                // this calendar.
                DO_CalendarActivity[] activities = (from p in db.DO_CalendarActivities
                                                    where (from q in activityDays
                                                           select q.CalendarActivityID).Contains(p.Id) && p.CalendarID == calendarId
                                                    select p).ToArray();

                StringBuilder export = new StringBuilder();
                // Header of five quoted columns; every line, including this one, ends with a bare
                // "\n".
                export.Append("\"Activity\",\"Activity Code\",\"Student Code\",\"Start Period Name\",\"End Period Name\"");
                export.Append("\n");

                // Because the query starts from an in-memory list, the joins enumerate the
                // timeframe tables in memory and match a day's timeframe order numbers to archive
                // timeframes of the given archive.
                var first = from q in activityDays
                            join r in db.DO_CalendarActivityTimeframes on q.Id equals r.CalendarActivityDayID
                            join r3 in db.Archive_Timeframes on r.TimeframeOrderNo equals r3.Order
                            where r3.Archive_TDID == archiveId
                            group r3 by q into r
                            select new
                            {
                                // The day's Id becomes the key for the left join into result.
                                r.Key.Id,
                                Timeframes = r
                            };
                // Same grouping for students, matching student codes against archive students of
                // the given archive.
                var second = from q in activityDays
                             join p in db.DO_CalendarActivityStudents on q.Id equals p.CalendarActivityDayID
                             join s in db.Archive_Students on p.StudentCode equals s.Code
                             where s.Archive_TDID == archiveId
                             group s by q into s
                             select new
                             {
                                 s.Key.Id,
                                 Students = s
                             };
                // Left joins keep days that have no matching timeframes or students, giving them
                // empty lists instead of dropping them.
                var result = from p in activities
                             join q in activityDays on p.Id equals q.CalendarActivityID
                             join r in first on q.Id equals r.Id into leftc
                             from r in leftc.DefaultIfEmpty()
                             join s in second on q.Id equals s.Id into rightc
                             from s in rightc.DefaultIfEmpty()
                             select new StudentActivity
                             {
                                 Activity = p,
                                 ActivityDay = q,
                                 Timeframes = r != null ? r.Timeframes.OrderBy(o => o.Order).ToList() : new(),
                                 Students = s != null ? s.Students.ToList() : new()
                             };


                foreach (var item in result)
                {
                    // A day with no matched students writes no rows.
                    foreach (var student in item.Students)
                    {
                        string day = null, yardSessionStart = null, yardSessionEnd = null;

                        // With no timeframes, both period columns are written as empty strings.
                        if (item.Timeframes.Count > 0)
                        {
                            if (item.Timeframes.First().YardDutySessionId != null)
                            {
                                // This lookup runs again for every student of the same day.
                                var maybeYard = await TDArchiveData.YardDutySessions_Single(item.Timeframes.First().YardDutySessionId.Value, requestorId);
                                yardSessionStart = maybeYard is null ? null : maybeYard.Name;
                            }

                            if (item.Timeframes.Last().YardDutySessionId != null)
                            {
                                var maybeYard = await TDArchiveData.YardDutySessions_Single(item.Timeframes.Last().YardDutySessionId.Value, requestorId);
                                yardSessionEnd = maybeYard is null ? null : maybeYard.Name;
                            }

                            // The day code is taken from the first timeframe only.
                            var day_ = GetDay(item.Timeframes.First().DayID);
                            day = day_ is null ? null : day_.Code;
                        }

                        // Each period column is the day code and session name joined by a space,
                        // e.g. day "D1" and session "S1" give "D1 S1"; with no day it is just
                        // "S1", and with a day but no session it is "D1 " with a trailing space.
                        export.Append($"{AddDoubleQuote(item.Activity.Name)},{AddDoubleQuote(item.Activity.Code)},{AddDoubleQuote(student.Code)},{AddDoubleQuote(day is null ? (yardSessionStart is null ? string.Empty : yardSessionStart) : day + " " + (yardSessionStart is null ? string.Empty : yardSessionStart))},{AddDoubleQuote(day is null ? (yardSessionEnd is null ? string.Empty : yardSessionEnd) : day + " " + (yardSessionEnd is null ? string.Empty : yardSessionEnd))}");
                        export.Append("\n");
                    }
                }

                // An empty result still returns the header line.
                return export.ToString();
            }
        }
    }
}
