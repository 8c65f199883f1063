/*
 * Builds change codes for one day's lesson replacements. Each absence's replacement is matched
 * with its period, the timetable digest lesson, the roll class, the class, any room replacement
 * and the absence reason. Entries that share a period and a replacing teacher are then compared to
 * set the composite flags. Each entry also gets a student list and is added to the shared
 * teacherChangeDetails collection under the replacing teacher's code.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.EntityFrameworkCore;
using SelteRia.Model.Daily;
using SelteRia.Model.TDArchive;
using ZenvaFen;

namespace SelteRia.Business.DailyOrganiser
{
    public partial class TeacherChangesData
    {
        /// <summary>
        /// Fills teacherChangeDetails for the given date. The query pairs each absence with its
        /// replacements and period, then left-joins the lesson digest on period and group row. The
        /// fallbacks "Activity" and "Invalid" differ, so a replacement and a digest entry that both
        /// lack a group row never match. The roll class, class and absence reason joins are inner
        /// joins, so an entry is kept only where those records are found.
        /// </summary>
        private static void ProcessLessonReplacements(
            DateTime date,
            IEnumerable<TeacherReplacement> teacherReplacements,
            IEnumerable<TDS_RollClassesArchive> rollClasses,
            IEnumerable<TDS_ClassesArchive> classes,
            IEnumerable<TDS_RoomsArchive> rooms,
            IEnumerable<TeacherAbsence> teacherAbsences,
            IEnumerable<TeacherAbsenceReason> absenceReasons,
            BaseRoomDOData baseRoomData,
            IEnumerable<TDS_StudentsArchive> allStudents,
            IEnumerable<TDS_StudentLessonsArchive> studentLessons,
            IEnumerable<TimeframeArchive> periods,
            IEnumerable<TeacherChangeCodeDetails> allTeacherList,
            IEnumerable<TDS_TimetablesArchive> timetables,
            IEnumerable<TDS_CoursesArchive> courses,
            IEnumerable<TDS_ClassGroupsArchive> classGroups,
            BaseStudentDOData baseStudentData,
            CalendarActivityBundle calActs,
            IEnumerable<LessonDigest> digest,
            ref TeacherChangesInfoCollection teacherChangeDetails)
        {
            //get the teacher change codes for all teachers
            var taeacherChangeCodes = (from p in teacherAbsences
                join q in teacherReplacements on p.ID equals q.TeacherAbsenceID
                join u in periods on p.TimeframeOrderNo equals u.Order
                join d in digest
                    on new { TimeframeOrderNo = (int?)p.TimeframeOrderNo, GroupRowID = q?.GroupRowID ?? "Activity" }
                    equals new { d.TimeframeOrderNo, GroupRowID = d.GroupRowID ?? "Invalid" } into c2
                from c in c2.DefaultIfEmpty()
                join rs in rollClasses on c?.RollClassID equals rs.ID
                join t in classes on c?.ClassID equals t.ID
                join rm in (from x in baseRoomData.RoomAvailabilities
                        join y in baseRoomData.RoomReplacements on x.ID equals y.RoomAvailabilityID
                        select new { RoomCode = x.RoomCode, x.TimeframeOrderNo, x.Date, ReplacementRoomCode = string.IsNullOrEmpty(y.ReplacementRoomCode) ? null : y.ReplacementRoomCode, y.GroupRowID })
                    on new { p.TimeframeOrderNo, RoomCode = c?.RoomCode, q.GroupRowID }
                    equals new { rm.TimeframeOrderNo, rm.RoomCode, rm.GroupRowID } into rc2
                from rc in rc2.DefaultIfEmpty()
                join rm2 in rooms on (rc?.ReplacementRoomCode ?? c?.RoomCode) equals rm2.Code into r1
                from r in r1.DefaultIfEmpty()
                join ar in absenceReasons on p.TeacherAbsenceReasonID equals ar.ID
                join tc in allTeacherList on (q.DuplicateTeacherReplacementID.HasValue ? c.TeacherCode : p.TeacherCode) equals tc.Code into z2
                from z in z2.DefaultIfEmpty()
                select new
                {
                    // Entries are keyed by the replacing teacher, while Code.TimeframeOrderNo
                    // comes from the absence itself. The loop below compares that value, not the
                    // nullable digest period next to it.
                    TeacherCode = q.ReplacementTeacherCode,
                    TimeframeOrderNo = c?.TimeframeOrderNo,
                    Code = new TeacherChangeCodeDetails
                    {
                        AbsenceReasonCode = ar.Code,
                        AbsenceReasonName = ar.Name,
                        ClassId = t.ID,
                        ClassName = t.Name,
                        ClassCode = t.Code,
                        TimeframeOrderNo = p.TimeframeOrderNo,
                        RollClassCode = rs.Code,
                        RollClassName = rs.Name
                    }
                }).ToArray();
            //Finally, add the teacher codes for all teachers involved to the codes collection
            foreach (var item in taeacherChangeCodes)
            {
                // Entries are grouped by period order number and replacing teacher, so every
                // replacement of one teacher in the same period is treated as a clash, whatever
                // room it has. The whole array is re-scanned for each item, so cost grows with
                // the square of the entry count.
                var potentialClasses = taeacherChangeCodes.Where(z => z.Code.TimeframeOrderNo == item.Code.TimeframeOrderNo && z.TeacherCode == item.TeacherCode);
                if (potentialClasses.Count() > 1)
                {
                    // Only the group's first entry is compared with the current one. Example: one
                    // teacher covering classes A then B in period 3 gives A a list holding B and
                    // leaves A non-composite. B differs from A, so B is marked composite with an
                    // empty list.
                    var isSame = potentialClasses.First().Code.ClassCode == item.Code.ClassCode;
                    if (isSame)
                    {
                        item.Code.IsComposite = false;
                        // Every entry after the first is listed. If all entries in the group share
                        // the first's class code, each of them receives the same list of the later
                        // entries.
                        item.Code.CompositeClasses = potentialClasses.Skip(1).Select(item => new TeacherChangeCompositeDetails
                        {
                            ID = item.Code.ClassId,
                            Name = item.Code.ClassName,
                            Code = item.Code.ClassCode
                        }).ToArray();
                    }
                    else
                    {
                        item.Code.IsComposite = true;
                        item.Code.CompositeClasses = [];
                    }
                }
                else
                {
                    // A period with a single replacement for this teacher is never composite.
                    item.Code.IsComposite = false;
                    item.Code.CompositeClasses = [];
                }

                // This runs after the composite fields are set, because the student list is built
                // from CompositeClasses together with the class, date and period.
                item.Code.StudentList = GetStudentList(allStudents, studentLessons, item.Code.CompositeClasses, baseStudentData, calActs, timetables, periods, item.Code.ClassId, date, item.Code.TimeframeOrderNo);
                // Stored under the replacing teacher's code, so the absent teacher's own code is
                // not used as the key.
                teacherChangeDetails.AddTeacherPeriodCode(item.TeacherCode, item.Code);
            }
        }
    }
}
