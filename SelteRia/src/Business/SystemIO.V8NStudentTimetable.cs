using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace SelteRia.Business
{
    public partial class SystemIO
    {
        /// <summary>
        /// Yields one row per student lesson and matching change. Where a change is found, its
        /// timetable supplies the roll class, class, teacher and room codes; otherwise the lesson's
        /// own timetable does. Lessons whose StudentID is not in studentList are dropped by the
        /// final join. The change's student code is found by searching studentList each time, so an
        /// unknown student gives a null code, which matches only changes whose code is also null.
        /// Distinct compares anonymous rows by all property values, so identical rows collapse.
        /// </summary>
        static IEnumerable GetV8NStudClass(DateTime date,IEnumerable<Model.TDArchive.TimeframeArchive> timeframes,Model.TDArchive.BaseArchiveData baseData,Model.Daily.BaseStudentDOData studentData,IEnumerable<Model.TDArchive.TDS_StudentsArchive> studentList,IEnumerable<TimetableData> timetables)
        {
            // Lessons match a student row on the roll class code plus class code pair. Attendance
            // changes are joined to the timetable on timeframe order and new group row, then
            // left-joined back on timeframe, normal group row and student. A lesson with no change still
            // yields one row with a null change.
            return timetables.Join(baseData.StudentLessons,a=>new{RollClassCode=a.RollClass.Code,ClassCode=a.ClassCode},b=>new{RollClassCode=b.RollClassCode,ClassCode=b.ClassCode},(a,b)=>new{a,b}).GroupJoin(studentData.StudentAttendanceChanges.Join(timetables,a=> new{TimeframeOrderNo=a.TimeframeOrderNo,SearchCode=a.NewGroupRowID },b=>new{ TimeframeOrderNo=b.TimeframeOrderNo, SearchCode = b.GroupRowID },(a,b)=>new {TimeframeOrderNo=a.TimeframeOrderNo,GroupRowID=a.NormalGroupRowID,StudentCode=a.StudentCode,Timetable=b })	,a=>new { TimeframeOrderNo =a.a.TimeframeOrderNo,SearchCode=a.a.GroupRowID,StudentCode=studentList.FirstOrDefault(d=>d.ID==a.b.StudentID)?.Code},c=>new { TimeframeOrderNo= c.TimeframeOrderNo, SearchCode= c.GroupRowID,StudentCode=c.StudentCode },(a,c2)=>new {a,c2}).SelectMany(a=>a.c2.DefaultIfEmpty(),(a,c)=>new{a,c}).
                Join(studentList,a=>a.a.a.b.StudentID,d=>d.ID,(a,d)=>new {RollClassCode=a.c?.Timetable?.RollClass?.Code??a.a.a.a.RollClass.Code,ClassCode=a.c?.Timetable?.ClassCode ?? a.a.a.a.ClassCode,StudentName=$"{d.FamilyName} {d.FirstName}",StudentCode=d.Code,TeacherCode=a.c?.Timetable?.Teacher?.Code ?? a.a.a.a.Teacher.Code,StudentGroupCode=d.YearLevel + d.Code,RoomCode=a.c?.Timetable?.RoomCode ?? a.a.a.a.RoomCode}).Distinct();
        }
        /// <summary>
        /// Pairs lessons with timetables and students as the class query does, but ignores
        /// attendance changes, so each row shows the planned timetable.
        /// </summary>
        static IEnumerable GetV8NStudTT(DateTime date, IEnumerable<Model.TDArchive.TimeframeArchive> timeframes, Model.TDArchive.BaseArchiveData baseData, Model.Daily.BaseStudentDOData studentData, IEnumerable<Model.TDArchive.TDS_StudentsArchive> studentList, IEnumerable<TimetableData> timetables)
        {
            // Both joins are inner, so a lesson with no timetable row or no listed student is
            // dropped. Sorting runs before the projection: by student code, then day, then period.
            // Teacher and room come from the Timetabled members here, and a missing teacher yields
            // an empty code. Redundant carries the lesson's LessonType.
            return timetables.Join(baseData.StudentLessons, a => new { RollClassCode = a.RollClass.Code, ClassCode = a.ClassCode }, b => new { RollClassCode = b.RollClassCode, ClassCode = b.ClassCode }, (a, b) => new { a, b }).
                Join(studentList, a => a.b.StudentID, d => d.ID, (a, d) => new { a, d }).
                OrderBy(a=>a.d.Code).ThenBy(a=>a.a.a.DayNo).ThenBy(a=>a.a.a.PeriodNo).
                Select(a => new
                {
                    StudentName = $"{a.d.FamilyName} {a.d.FirstName}",
                    StudentCode = a.d.Code,
                    DayNo = a.a.a.DayNo,
                    PeriodNo = a.a.a.PeriodNo,
                    ClassCode = a.a.a.ClassCode,
                    TeacherCode = a.a.a?.TimetabledTeacher?.Code??"",
                    RoomCode = a.a.a.TimetabledRoomCode,
                    RollClassCode = a.a.a.RollClass.Code,
                    Redundant = a.a.b.LessonType
                });
        }
        /// <summary>
        /// 先生一覧を
        /// </summary>
        public static IEnumerable GetV8NTeachCF(IEnumerable<Model.Daily.TeacherDetail> teacherList)
        {
            // Name joins last and first names with one space. Both loads are scaled by ten, so a
            // load of 3 is reported as 30.
            return teacherList.Select(a => new { Code = a.Code, Name = $"{a.LastName} {a.FirstName}", PropLoad = a.ProposedLoad * 10,FinalLoad=a.FinalLoad * 10,LastName=a.LastName, FirstName=a.FirstName,MiddleName=a.MiddleName,Title=a.Title });
        }

    }
}
