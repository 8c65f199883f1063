/*
 * Builds the student roster for one class at one timeframe on one date by combining several
 * sources. Students with lessons in the class or any of its composite classes are combined with
 * students moved into the class by attendance changes. Students moved out of it, or taken by a
 * calendar activity at that time, are then removed. Each query stays lazy until the final ToList,
 * so all joins run once, inside that call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using Microsoft.EntityFrameworkCore;
using SelteRia.Model.Daily;
using SelteRia.Model.TDArchive;

namespace SelteRia.Business.DailyOrganiser
{
    public partial class TeacherChangesData
    {





        /// <summary>
        /// Returns students ordered by Student.Order and flagged as composite when they came in
        /// through a composite class rather than classId itself.
        /// </summary>
        static IEnumerable<TeacherChangeStudentDetails> GetStudentList(
                IEnumerable<TDS_StudentsArchive> allStudents,
                IEnumerable<TDS_StudentLessonsArchive> studentLessons,
                IEnumerable<TeacherChangeCompositeDetails> composites,
                BaseStudentDOData baseStudentData,
                CalendarActivityBundle calActs,
                IEnumerable<TDS_TimetablesArchive> timetables,
                IEnumerable<TimeframeArchive> timeframes,
                int classId,
                DateTime date,
                int timeframeOrderNo)
        {
            // Composite class IDs come first and classId is appended, so the lesson query below
            // matches the class and all its composites alike.
            var ClassIDs = new List<int>(composites.Select(a => a.ID)) { classId };


            //Get Normal Students
            var normalStudentsRule1 = from a in allStudents
                                      join b in studentLessons.Where(a => a.ClassID != null)
                                      on a.ID equals b.StudentID
                                      where ClassIDs.Contains((int)b.ClassID)
                                      select new { Student = a, ClassId = b.ClassID };



            //Get Attendance Changes
            var normalStudentsRule2 = from a in baseStudentData.StudentAttendanceChanges
                                      join b in timetables on a.NewGroupRowID equals b.GroupRowID
                                      join c in timeframes.Where(x => x.YardDutySession == null) on new { p = (int?)b.PeriodID, m = a.TimeframeOrderNo }
                                      equals new { p = c.PeriodId, m = c.Order }

                                      join d in allStudents on a.StudentCode equals d.Code
                                      where b.ClassID.Equals(classId) && a.TimeframeOrderNo == timeframeOrderNo
                                      select new { Student = d, ClassId = b.ClassID };

            // Like the previous query but keyed on NormalGroupRowID, so it finds students whose
            // usual group belongs to this class and who were moved elsewhere at this timeframe.
            var normalStudentsRule3 = from a in baseStudentData.StudentAttendanceChanges
                                      join b in timetables on a.NormalGroupRowID equals b.GroupRowID
                                      join c in timeframes.Where(x => x.YardDutySession == null) on new { p = (int?)b.PeriodID, m = a.TimeframeOrderNo }
                                      equals new { p = c.PeriodId, m = c.Order }

                                      join d in allStudents on a.StudentCode equals d.Code
                                      where b.ClassID.Equals(classId) && a.TimeframeOrderNo == timeframeOrderNo
                                      select new { Student = d, ClassId = b.ClassID };

            //Get Calendar Activities
            var CalendarActivityGroups2 =
                                        from a in calActs.CalendarActivities
                                        join b in calActs.CalendarActivityDays on a.ID equals b.CalendarActivityID
                                        join c in calActs.CalendarActivityTimeframes on b.ID equals c.CalendarActivityDayID
                                        join d in calActs.CalendarActivityStudents on b.ID equals d.CalendarActivityDayID
                                        join e in allStudents on d.StudentCode equals e.Code
                                        where b.Date == date && c.TimeframeOrderNo == timeframeOrderNo
                                        select new { Student = e, ClassId = (int?)classId };


            // Union and Except compare the anonymous pairs by Student and ClassId together. Rule 3
            // and calendar entries always carry classId, so they only remove pairs tagged with
            // classId. For example, with classId 5 and composite 7, a student whose lesson is in
            // class 7 keeps a pair tagged 7 even after being moved away or put into an activity.
            // IsComposite is then true for that pair because 7 differs from 5.
            var allNormalStudents = normalStudentsRule1.Union(normalStudentsRule2)
                .Except(normalStudentsRule3)
                .Except(CalendarActivityGroups2)
                .OrderBy(p => p.Student.Order)
                .Select(p => new TeacherChangeStudentDetails
                {
                    ID = p.Student.ID,
                    Code = p.Student.Code,
                    FirstName = p.Student.FirstName,
                    MiddleName = p.Student.MiddleName,
                    FamilyName = p.Student.FamilyName,
                    PreferredName = p.Student.PreferredName,
                    IsComposite = !p.ClassId.Equals(classId),
                    BOSCode = p.Student.BOSCode,
                    Gender = p.Student.Gender,
                    RollClass = p.Student.RollClass,
                    YearLevel = p.Student.YearLevel,
                    House = p.Student.House,
                    HomeGroup = p.Student.HomeGroup,
                    WCSet = p.Student.WCSet,
                    Sparefield1 = p.Student.Sparefield1,
                    Sparefield2 = p.Student.Sparefield2,
                    Sparefield3 = p.Student.Sparefield3
                })
                .Distinct().ToList();


            // The result is already materialised, so enumerating it again does not rerun the
            // joins.
            return allNormalStudents;
        }
    }




}
