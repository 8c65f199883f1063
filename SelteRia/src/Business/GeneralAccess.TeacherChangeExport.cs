/*
 * Builds CSV text listing one calendar day's teacher changes: absent periods, replacement duties
 * and partial calendar activities. It reads shared state (Timeframes, CalActivities, TeacherList,
 * EmergencyTeacherList, TeacherData, ReasonData) and awaits TDArchiveData for the day and
 * TeacherReplacements for that date's replacement rows. Regular and emergency teachers are merged
 * into one list, and the day's partial activities are joined to their timeframes and teachers.
 * Each teacher is then visited in Order sequence. Rows are appended under three conditions that
 * each first check the shared data for that teacher's code.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using AutoMapper;
using Microsoft.EntityFrameworkCore;
using SelteRia.Configuration;
using SelteRia.Model;
using SelteRia.Model.Daily;
using SelteRia.Model.TDArchive;
using ZenvaFen;

namespace SelteRia.Business
{
    public partial class GeneralAccess
    {
        /// <summary>
        /// Returns a header line followed by zero or more rows; every row has three fields each
        /// passed through AddDoubleQuote, and every line ends with "\n".
        /// </summary>
        private static async Task<string> GetNTeachCh(int calendarId, DateTime date, int archiveId, int requestorId)
        {
            StringBuilder result = new StringBuilder();
            // Drops the time of day so activity days can be matched by equality, e.g. 14:30 on a
            // date becomes 00:00 of that same date.
            DateTime baseDate = new DateTime(date.Year, date.Month, date.Day);
            string dayCode = await TDArchiveData.GetDayCode(calendarId, date, requestorId);
            // The day ID limits Timeframes to this day; every period code written below comes from
            // these timeframes.
            int dayID = await TDArchiveData.GetDayID(calendarId, date, requestorId);
            Dictionary<int, CodeDetails> teachersList = new Dictionary<int, CodeDetails>();
            Dictionary<int, CodeDetails> allTeachersList = new Dictionary<int, CodeDetails>();
            var timeframes = Timeframes.Where(x => x.DayID == dayID).Select(s => s).ToList();
            // Keeps only activity days that belong to Partial-type activities and whose Date
            // equals baseDate exactly.
            var activityDays = CalActivities.CalendarActivityDays.Where(p => CalActivities.CalendarActivities.Where(q => q.ActivityType.Equals((int)CalendarActivityType.Partial)).Select(q => q.ID).Contains(p.CalendarActivityID)).Where(x => x.Date == baseDate).ToList();
            var activities = CalActivities.CalendarActivities.Where(p => activityDays.Select(q => q.CalendarActivityID).Contains(p.ID)).ToArray();
            // Dictionary.Add throws ArgumentException if two regular teachers share an
            // ArchiveTeacherID.
            foreach (TeacherDetail teacher in TeacherList)
            {
                teachersList.Add(teacher.ArchiveTeacherID, new CodeDetails()
                {
                    ID = teacher.TeacherID,
                    Code = teacher.Code,
                    FirstName = teacher.FirstName,
                    LastName = teacher.LastName,
                    Order = teacher.Order
                });
            }
            // Add throws as well if two emergency teachers share a TeacherID.
            foreach (EmergencyTeacher teacher in EmergencyTeacherList)
            {
                allTeachersList.Add(teacher.TeacherID, new CodeDetails()
                {
                    ID = teacher.TeacherID,
                    Code = teacher.Code,
                    FirstName = teacher.FirstName,
                    LastName = teacher.LastName,
                    Order = teacher.Order
                });
            }
            // Union compares whole key/value pairs, so a key shared by an emergency and a regular
            // teacher survives twice unless the values are equal; the merged list is keyed by position.
            // The two dictionaries use different keys: emergency teachers by TeacherID, regular
            // teachers by ArchiveTeacherID.
            allTeachersList = allTeachersList.Union(teachersList).Select((p, i) => new { p.Value, i }).ToDictionary(x => x.i, x => x.Value);
            // Replacement rows for the requested date; they supply the period, class, room and
            // absent-teacher values for replacement notes.
            var teacherReplacementsList = await TeacherReplacements(calendarId, date, requestorId);
            // The left joins keep an activity that has no matched timeframes or teachers and give
            // it empty arrays. Teachers are matched by code against TeacherList only, so emergency
            // teachers never receive activity rows. Timeframes are matched by order number against
            // this day's timeframes only.
            var activitiesList = (from p in activities
                                  join q in activityDays on p.ID equals q.CalendarActivityID
                                  join r in (from d in activityDays
                                             join c in CalActivities.CalendarActivityTimeframes on d.ID equals c.CalendarActivityDayID
                                             join f in timeframes on c.TimeframeOrderNo equals f.Order
                                             group f by d into g
                                             select new { CalendarActivityDayID = g.Key.ID, Timeframes = g }) on q.ID equals r.CalendarActivityDayID into r_join
                                  from r in r_join.DefaultIfEmpty()
                                  join s in (from d in activityDays
                                             join c in CalActivities.CalendarActivityTeachers on d.ID equals c.CalendarActivityDayID
                                             join e in TeacherList on c.TeacherCode equals e.Code
                                             group e by d into g
                                             select new { CalendarActivityDayID = g.Key.ID, Teachers = g }) on q.ID equals s.CalendarActivityDayID into s_join
                                  from s in s_join.DefaultIfEmpty()
                                  join t in ReasonData.AbsenceReasons on p.TeacherAbsenceReasonID equals (int?)t.ID into t_join
                                  from t in t_join.DefaultIfEmpty()
                                  select new
                                  {
                                      Activity = p,
                                      Timeframes = r != null ? r.Timeframes.ToArray() : new TimeframeArchive[] { },
                                      Teachers = s != null ? s.Teachers.ToArray() : new TeacherDetail[] { }
                                  }).ToList();
            // Header row with three quoted column names; the file always contains at least this
            // line.
            result.Append("\"Teacher Code\",\"Period No\",\"Note\"");
            result.Append("\n");
            // OrderBy is stable, so teachers with equal Order keep their merged sequence. A
            // teacher present in both source lists is visited twice and gets duplicate rows.
            foreach (var item in allTeachersList.Values.OrderBy(p => p.Order))
            {
                List<TeacherAbsenceReason> absences = new List<TeacherAbsenceReason>();
                List<TeacherReplacement> replacements = new List<TeacherReplacement>();
                List<CalendarActivityTeacher> teacherActivites = new List<CalendarActivityTeacher>();
                // Absence reasons joined to every absence in TeacherData with this code; the list
                // only gates the absence block, so its contents are not written.
                absences.AddRange((from p in (from p in TeacherData.TeacherAbsences
                                              join q in ReasonData.AbsenceReasons on p.TeacherAbsenceReasonID equals q.ID
                                              select new { p, q })
                                   where p.p.TeacherCode.Equals(item.Code)
                                   select p.q).ToList());
                // Scans all calendar activities, not just this day's partial ones; an activity
                // whose TeacherAbsenceReasonID is null finds no reason and adds nothing.
                absences.AddRange((from p in (from p in CalActivities.CalendarActivities
                                              join q in CalActivities.CalendarActivityDays on p.ID equals q.CalendarActivityID
                                              join r in CalActivities.CalendarActivityTeachers on q.ID equals r.CalendarActivityDayID
                                              join s in ReasonData.AbsenceReasons on p.TeacherAbsenceReasonID equals (int?)s.ID
                                              select new { p, q, r, s })
                                   where p.r.TeacherCode.Equals(item.Code)
                                   select p.s).ToList());
                // Also only a gate; the rows themselves come from teacherReplacementsList.
                replacements.AddRange((from p in TeacherData.TeacherReplacements
                                       where p.ReplacementTeacherCode.Equals(item.Code)
                                       select p).ToList());
                // Any activity assignment for this code on any day opens the activity block; the
                // rows written there still come from today's activitiesList.
                teacherActivites.AddRange((from p in (from p in CalActivities.CalendarActivities
                                                      join q in CalActivities.CalendarActivityDays on p.ID equals q.CalendarActivityID
                                                      join r in CalActivities.CalendarActivityTeachers on q.ID equals r.CalendarActivityDayID
                                                      select new { p, q, r })
                                           where p.r.TeacherCode.Equals(item.Code)
                                           select p.r).ToList());
                // The absence gate can pass through an activity on another day, yet rows are
                // written only for periods that match this day's timeframes.
                if (absences.Any())
                {
                    // Union yields the sorted absence timeframes first, then appends activity
                    // timeframes it has not already seen. Periods 3 and 5 from absences plus
                    // period 2 from an activity therefore come out as 3, 5, 2, not in full order.
                    // Duplicates are removed by the type's equality.
                    List<TimeframeArchive> absencesTimeframes = (from p in TeacherData.TeacherAbsences
                                                                 join q in timeframes on p.TimeframeOrderNo equals q.Order
                                                                 where p.TeacherCode.Equals(item.Code)
                                                                 select new { p, q }).OrderBy(p => p.q.Order).Select(p => p.q)
                                                                .Union((from p in CalActivities.CalendarActivities
                                                                        join q in activityDays on p.ID equals q.CalendarActivityID
                                                                        join r in CalActivities.CalendarActivityTeachers on q.ID equals r.CalendarActivityDayID
                                                                        join s in CalActivities.CalendarActivityTimeframes on q.ID equals s.CalendarActivityDayID
                                                                        join t in timeframes on s.TimeframeOrderNo equals t.Order
                                                                        where r.TeacherCode.Equals(item.Code)
                                                                        select new { r, t }).OrderBy(p => p.t.Order).Select(p => p.t))
                                                                .Distinct().ToList();

                    foreach (TimeframeArchive atf in absencesTimeframes)
                    {
                        // Timeframes with no Period have no code to export and are skipped.
                        if (atf.Period != null)
                        {
                            result.Append(AddDoubleQuote(item.Code) + "," + AddDoubleQuote(atf.Period.Code) + "," + AddDoubleQuote("Absent"));
                            result.Append("\n");
                        }
                    }
                }
                // The gate checks TeacherData, but the rows below are drawn from the awaited
                // replacement list, so the two sources can disagree.
                if (replacements.Any())
                {
                    // Rows without a period code are left out because the Period No column would
                    // be empty.
                    foreach (var repTeacher in (from w in teacherReplacementsList
                                                where w.ReplacementTeacherCode == item.Code && !string.IsNullOrEmpty(w.PeriodCode)
                                                select w).ToList())
                    {
                        // For class 7A, room R1 and absent teacher ABC the note reads "Replacement
                        // Class:7A; Room:R1; Absent Teacher:ABC".
                        string note = "Replacement Class:" + repTeacher.ClassCode +
                            "; Room:" + repTeacher.RoomCode +
                            "; Absent Teacher:" + repTeacher.OldTeacherCode;
                        result.Append(AddDoubleQuote(item.Code) + "," + AddDoubleQuote(repTeacher.PeriodCode) + "," + AddDoubleQuote(note));
                        result.Append("\n");
                    }
                }
                if (teacherActivites.Count > 0)
                {
                    foreach (var act in activitiesList)
                    {
                        // Any() writes each matching activity once, even if the teacher code
                        // appears in its teacher group more than once.
                        if (act.Teachers.Any(w => w.Code == item.Code))
                        {
                            // One row per timeframe of the activity that has a Period, each noted
                            // with the activity code.
                            foreach (var tf in (from w in act.Timeframes
                                                where w.Period != null
                                                select w).ToList())
                            {
                                string note = "Activity:" + act.Activity.Code;
                                result.Append(AddDoubleQuote(item.Code) + "," + AddDoubleQuote(tf.Period.Code) + "," + AddDoubleQuote(note));
                                result.Append("\n");
                            }
                        }
                    }
                }
            }
            // When no teacher qualifies for any block, only the header line is returned.
            return result.ToString();
        }
    }
}
