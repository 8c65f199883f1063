/*
 * Builds, for one date, a list of notes per teacher and timeframe covering calendar activities,
 * cover replacements, lesson cancellations and absences. Several lazy queries are built from the
 * same daily and archive data and merged in reportChecks on teacher code and timeframe order. The
 * final query adds emergency-teacher replacements and maps each timeframe to its period. Nothing
 * runs until the caller enumerates the result, so the input collections should not change before
 * then.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace SelteRia.Business;

public partial class SystemIO{
	/// <summary>
	/// Returns an untyped sequence of anonymous rows (TeacherCode, period Order, Note), sorted by
	/// teacher and then by period order.
	/// </summary>
	static IEnumerable GetV8NTeachCh(
			DateTime date,
			IEnumerable<Model.TDArchive.TimeframeArchive> timeframes, 
			Model.TDArchive.BaseArchiveData baseData,
			Model.Daily.CalendarActivityBundle calActData,
			Model.Daily.BaseTeacherDOData teacherData,
			Model.Daily.BaseRoomDOData roomDOFData, 
			IEnumerable<Model.Daily.TeacherDetail> teacherList,
			IEnumerable<Model.Daily.EmergencyTeacher> emTeachList,
			IEnumerable<TimetableData> timetables){
		// Chains each activity to its days, teachers, timeframes and archived timeframes, then
		// keeps only days on the given date with an ActivityType below Assembly. Room links are
		// left-joined, so a teacher with two linked rooms yields two rows. For an Additional
		// teacher, a non-empty replacement code recorded for the same activity teacher and
		// timeframe takes the teacher's place. The note reads "Activity: A1; Room:R2." with a
		// room, or "Activity: A1." without one.
		var calendarActivities = calActData.CalendarActivities
			.Join(calActData.CalendarActivityDays, a=>a.ID, b=>b.CalendarActivityID, (a,b)=>new {a,b})
			.Join(calActData.CalendarActivityTeachers, a=>a.b.ID, c=>c.CalendarActivityDayID, (a,c)=>new {a,c})
			.Join(calActData.CalendarActivityTimeframes, a=>a.a.b.ID, d=>d.CalendarActivityDayID, (a,d)=>new {a,d})
			.Join(timeframes, a=>a.d.TimeframeOrderNo, f=>f.Order, (a,f)=>new{a, f})
			.GroupJoin(
				calActData.CalendarActivityTeacherRoomLinks.Join(calActData.CalendarActivityRooms, a=>a.RoomCode, b=>b.RoomCode, (a,b)=>new {TeacherCode=a.TeacherCode, RoomCode=b.RoomCode}), 
				a=>a.a.a.c.TeacherCode, 
				g=>g.TeacherCode, 
				(a,g2)=>new{a, g2} )
			.SelectMany(m=>m.g2.DefaultIfEmpty(), (m, g)=>new {m, g})
			.Where(a=>a.m.a.a.a.a.a.ActivityType<Daily.ActivityType.Assembly && a.m.a.a.a.a.b.Date.Date==date.Date)
			.GroupJoin(
				teacherData.TeacherAbsences.Join(teacherData.TeacherReplacements, a=>a.ID, b=> b.TeacherAbsenceID, (a,b)=>new {a, b})
					.Where(a=>a.b.ReplacementTeacherCode!=null && a.b.ReplacementTeacherCode.Length>0)
					.Select(a=>new{a.a.CalendarActivityTeacherID, a.a.CalendarActivityTimeframeID, a.b.ReplacementTeacherCode}),
				a=>new {CalendarActivityTeacherID=(int?)a.m.a.a.a.c.ID, CalendarActivityTimeframeID=(int?)a.m.a.a.d.ID }, 
				d=> new {CalendarActivityTeacherID=(int?)d.CalendarActivityTeacherID, d.CalendarActivityTimeframeID},
				(a, h2)=>new{ a, h2 })
			.SelectMany(a=>a.h2.DefaultIfEmpty(), (a, h)=>new {a,h })
			.Select(a=> new{
				TeacherCode=a.a.a.m.a.a.a.c.Additional ? (a.h==null || a.h.ReplacementTeacherCode == null ? a.a.a.m.a.a.a.c.TeacherCode : a.h.ReplacementTeacherCode) : a.a.a.m.a.a.a.c.TeacherCode,
				TimeframeOrderNo=a.a.a.m.a.f.Order,
				Note="Activity: "+a.a.a.m.a.a.a.a.a.Code + (a.a.a.g==null ? "" : "; Room:") + a.a.a.g?.RoomCode+"."
			});
		// Replacement rows whose teacher is in teacherList, matched to timetable rows on timeframe
		// order and group row. Grouping by absence and replacement teacher gives one note per
		// pair, built from the first matched row. A replacement with no matching timetable row
		// drops out here.
		var teacherAbsences = teacherData.TeacherAbsences.Join(teacherData.TeacherReplacements, a=>a.ID, b=>b.TeacherAbsenceID, (a,b)=>new {a,b})
			.Join(teacherList, a=>a.b.ReplacementTeacherCode, c=>c.Code, (a,c)=>new {a,c})
			.Join(timetables, a=>new {a.a.a.TimeframeOrderNo, a.a.b.GroupRowID}, d=>new {d.TimeframeOrderNo, d.GroupRowID}, (a,d)=>new{a,d})
			.GroupBy(m=>new {m.a.a.a, Teacher=m.a.c}, m=>new {ReplacementTeacherInfo=m.a.a.b, Timetable=m.d})
			.Select(e=>new{
				TeacherCode = e.Key.Teacher.Code ,
				TimeframeOrderNo=e.Key.a.TimeframeOrderNo,
				Note = "Replacement Class: "+ e.First().Timetable.RollClass.Code + " " + e.First().Timetable.ClassCode +
				"; Absent Teacher: " + e.First().Timetable.TimetabledTeacher.LastName + ' ' + e.First().Timetable.TimetabledTeacher.FirstName +
				"; Room: " + e.First().Timetable.RoomCode + (String.IsNullOrEmpty(e.First().ReplacementTeacherInfo.Notes) ? "." : "; Note: " + e.First().ReplacementTeacherInfo.Notes + ".")
			});
		// Same shape as the query above, but limited to emergency teachers. These rows skip
		// reportChecks and are merged only in the final union.
		var emergencyTeacherAbsence = teacherData.TeacherAbsences.Join(teacherData.TeacherReplacements, a=>a.ID, b=>b.TeacherAbsenceID, (a,b)=>new {a,b})
			.Join(emTeachList, a=>a.b.ReplacementTeacherCode, c=>c.Code, (a,c)=>new {a,c})
			.Join(timetables, a=>new {a.a.a.TimeframeOrderNo, a.a.b.GroupRowID}, d=>new {d.TimeframeOrderNo, d.GroupRowID}, (a,d)=>new{a,d})
			.GroupBy(m=>new {m.a.a.a, Teacher=m.a.c}, m=>new {ReplacementTeacherInfo=m.a.a.b, Timetable=m.d})
			.Select(e=>new{
				TeacherCode = e.Key.Teacher.Code ,
				TimeframeOrderNo=e.Key.a.TimeframeOrderNo,
				Note = "Replacement Class: "+ e.First().Timetable.RollClass.Code + " " + e.First().Timetable.ClassCode +
				"; Absent Teacher: " + e.First().Timetable.TimetabledTeacher.LastName + ' ' + e.First().Timetable.TimetabledTeacher.FirstName +
				"; Room: " + e.First().Timetable.RoomCode + (String.IsNullOrEmpty(e.First().ReplacementTeacherInfo.Notes) ? "." : "; Note: " + e.First().ReplacementTeacherInfo.Notes + ".")
			});
		// Assigns each cancelled lesson to the timetabled teacher of the matching timeframe and
		// group row.
		var teacherLessons = teacherData.LessonCancellations.Join(
			timetables, a=>new {a.TimeframeOrderNo, a.GroupRowID}, b=>new {b.TimeframeOrderNo,b.GroupRowID}, 
			(a,b)=>new {TeacherCode=b.Teacher.Code, TimeframeOrderNo=a.TimeframeOrderNo, Note=$"Had a lesson."}
		);
		// Pairs every teacher with every timeframe through a constant key, then left-joins
		// absences, activities, replacements and lessons. The Where clause keeps only pairs with
		// at least one match. An activity takes precedence: its note is prefixed by any lesson
		// note, so the result is "Had a lesson.Activity: A1.". Otherwise a replacement note is
		// used. Failing both, the note starts with "Absent", and "." plus the lesson note is
		// appended when there is one. Several timetable rows can repeat a pair; the final Distinct
		// removes the copies.
		var reportChecks = teacherList.Join(timeframes, a=>1, b=>1, (a,b)=>new{a, b})
			.GroupJoin(timetables, a=>new{ a.a.Code, TimeframeOrderNo=a.b.Order}, c=>new {c.Teacher.Code, c.TimeframeOrderNo}, (a,c2)=>new{a, c2}).SelectMany(b=>b.c2.DefaultIfEmpty(), (b,c)=>new {b,c})
			.GroupJoin(
				teacherData.TeacherAbsences, a=>new{ TeacherCode=a.b.a.a.Code, TimeframeOrderNo=a.b.a.b.Order }, d=>new { TeacherCode=d.TeacherCode, TimeframeOrderNo=d.TimeframeOrderNo}, (a, d2)=>new {a, d2}
			)
			.SelectMany(b=>b.d2.DefaultIfEmpty(), (b,d)=>new {b,d})
			.GroupJoin(
				calendarActivities, a=> new{ TeacherCode=a.b.a.b.a.a.Code, TimeframeOrderNo=a.b.a.b.a.b.Order }, e=>new{TeacherCode=e.TeacherCode, TimeframeOrderNo=e.TimeframeOrderNo }, (a,e2)=>new {a,e2}
			)
			.SelectMany(b=>b.e2.DefaultIfEmpty(), (b,e)=>new {b,e})
			.GroupJoin(
				teacherAbsences, a=> new{ TeacherCode=a.b.a.b.a.b.a.a.Code, TimeframeOrderNo=a.b.a.b.a.b.a.b.Order }, f=>new{TeacherCode=f.TeacherCode, TimeframeOrderNo=f.TimeframeOrderNo }, (a,f2)=>new {a,f2}
			)
			.SelectMany(b=>b.f2.DefaultIfEmpty(), (b,f)=>new {b,f})
			.GroupJoin(
				teacherLessons, a=> new{ TeacherCode=a.b.a.b.a.b.a.b.a.a.Code, TimeframeOrderNo=a.b.a.b.a.b.a.b.a.b.Order }, g=>new{TeacherCode=g.TeacherCode, TimeframeOrderNo=g.TimeframeOrderNo }, (a,g2)=>new {a,g2}
			)
			.SelectMany(b=>b.g2.DefaultIfEmpty(), (b,g)=>new {b,g})
			.Where(a=> (a.b.a.b.a.b.a.d != null || a.b.a.b.a.e!=null || a.b.a.f!=null) || a.g!=null).Select(a=>new{
				TeacherCode=a.b.a.b.a.b.a.b.a.b.a.a.Code,
				TimeframeOrderNo=a.b.a.b.a.b.a.b.a.b.a.b.Order, 
				Note=a.b.a.b.a.e!=null ? a.g?.Note+a.b.a.b.a.e.Note :
						(a.b.a.f!=null ? a.b.a.f.Note : "Absent" + (a.g==null ? "" : "."+a.g.Note))
			});
		// Union removes rows that are identical in both sources. Each timeframe is then mapped to
		// its period through PeriodId, so a timeframe with a null or unknown PeriodId drops out of
		// the result.
		return reportChecks.Union(emergencyTeacherAbsence)
			.Join(timeframes, a=>a.TimeframeOrderNo, b=>b.Order, (a,b)=>new {a,b} )
			.Join(baseData.Periods, a=>a.b.PeriodId, c=>(int?)c.ID, (a,c)=>new {a,c})
			.OrderBy(a=>a.a.a.TeacherCode).ThenBy(a=>a.c.Order)
			.Select(a=>new{a.a.a.TeacherCode, a.c.Order, a.a.a.Note}).Distinct();
	}
}
