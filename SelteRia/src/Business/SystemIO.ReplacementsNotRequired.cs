/*
 * Builds the export rows for teacher replacements that are flagged as not required. It joins
 * replacements to their absences, then looks up lesson digests, timeframe periods and days, and
 * calendar activities, and drops any slot that has a lesson cancellation. Each remaining match
 * becomes one flat anonymous row, sorted by absence date, with duplicate rows removed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Model = SelteRia.Model;

namespace SelteRia.Business
{
	public partial class SystemIO
	{
		//These are replacements that are not required
		private static IEnumerable GetTeacherPeriodReplacementsNotRequired(int calendarId, Model.TDArchive.BaseArchiveData baseData,
			IEnumerable<Model.TDArchive.TimeframeArchive> timeframes, Model.Daily.CalendarActivityBundle calActData,
			IEnumerable<Model.Daily.TeacherDetail> teachrList, Model.Daily.BaseTeacherDOData teachrData,
			IEnumerable<Model.Daily.EmergencyTeacher> emTeacher, Model.Daily.BaseRoomDOData roomDOData,
			IEnumerable<TimetableData> timetables, IEnumerable<Model.Daily.LessonDigest> digestData, string dateFormat)
		{
			// Inner join on the absence ID, so a replacement whose absence is missing is dropped;
			// of the rest, only rows that are not obsolete and are marked NotRequired are kept.
			var teacherReplacementsNotReqData = teachrData.TeacherReplacements.Join(teachrData.TeacherAbsences,
				a => a.TeacherAbsenceID, b => b.ID, (a, b) => new { a, b }).Where(a => !a.a.Obsolete && a.a.NotRequired).Select(a => new
				{ Replacememt = a.a, Absence = a.b }).ToList();

			// Digests without a teacher code could never match the teacher-code key of the digest
			// join below, so they are removed first.
			digestData = digestData.Where(x => x.TeacherCode != null).ToArray();

			// Flattens calendar activities into one row per day, timeframe and teacher; rooms are
			// a left join, so `room` is null when a day has none, and a day with two rooms yields
			// two rows.
			var padData = calActData.CalendarActivities.Join(calActData.CalendarActivityDays, a => a.ID, b => b.CalendarActivityID,
				(a, b) => new { a, b }).Join(calActData.CalendarActivityTimeframes, a => a.b.ID, c => c.CalendarActivityDayID, (a, c) => new
				{ a, c }).Join(calActData.CalendarActivityTeachers, a => a.a.b.ID, d => d.CalendarActivityDayID, (a, d) => new
				{ a, d }).GroupJoin(calActData.CalendarActivityRooms, a => a.a.a.b.ID, e => e.CalendarActivityDayID, (a, e1) => new { a, e1 })
				.SelectMany(a => a.e1.DefaultIfEmpty(), (a, e) => new
				{
					act = a.a.a.a.a, d = a.a.a.a.b, tf = a.a.a.c, tchr = a.a.d, room = e
				}).ToList();
			// Only the digest, activity and cancellation lookups change the output; inner joins to
			// timeframes with a PeriodId, periods and days drop any absence whose timeframe order
			// has no such timeframe. Null activity timeframe or teacher IDs become -1 so they
			// match no activity. Rows with a matching lesson cancellation are excluded.
			var teacherReplacements = teacherReplacementsNotReqData
				.GroupJoin(teachrList, a => a.Replacememt.ReplacementTeacherCode, c => c.Code, (a, c_gp) => new { a, c_gp })
				.SelectMany(a => a.c_gp.DefaultIfEmpty(), (a, c) => new { a, c }).GroupJoin(emTeacher,
					a => a.a.a.Replacememt.ReplacementTeacherCode, d => d.Code, (a, d_gp) => new { a, d_gp })
				.SelectMany(a => a.d_gp.DefaultIfEmpty(), (a, d) => new { a, d }).GroupJoin(teachrList,
					a => a.a.a.a.a.Absence.TeacherCode, e => e.Code, (a, e_gp) => new { a, e_gp })
				.SelectMany(a => a.e_gp.DefaultIfEmpty(), (a, e) => new { rep = a.a.a.a.a.a.Replacememt, abs = a.a.a.a.a.a.Absence, absentTeacher = e })
				.GroupJoin(digestData,
					a => new { TeacherCode = a.abs.TeacherCode, TimeframeOrderNo = (int?)a.abs.TimeframeOrderNo, Date = (DateTime?)a.abs.Date, GroupRowID = a.rep.GroupRowID },
					b => new { TeacherCode = b.TeacherCode, TimeframeOrderNo = b.TimeframeOrderNo, Date = (DateTime?)b.Date, GroupRowID = b.GroupRowID },
					(a, b2) => new { a, b2 }).SelectMany(a => a.b2.DefaultIfEmpty(), (a, b) => new { a, b })
				.Join(timeframes.Where(x => x.PeriodId.HasValue), a => a.a.a.abs.TimeframeOrderNo, q => q.Order, 
					(a, q) => new { a, q }).Join(baseData.Periods, a => a.q.PeriodId, ap => ap.ID, (a, ap) => new {a, ap})
				.Join(baseData.Days, a => a.a.q.DayID, ad => ad.ID, 
					(a, ad) => new { a, ad })
				.GroupJoin(padData, a => new { tf = a.a.a.a.a.a.abs.CalendarActivityTimeframeID ?? -1, tchr = a.a.a.a.a.a.abs.CalendarActivityTeacherID ?? -1 },
					e => new { tf = e.tf.ID, tchr = e.tchr.ID }, (a, e_gp) => new { a, e_gp }).SelectMany(a => a.e_gp.DefaultIfEmpty(), (a, e) => new { a, e })
				.GroupJoin(teachrData.LessonCancellations, a => new { a.a.a.a.a.a.a.a.rep.GroupRowID, a.a.a.a.a.a.a.a.abs.TimeframeOrderNo, a.a.a.a.a.a.a.a.abs.Date },
					f => new { f.GroupRowID, f.TimeframeOrderNo, f.Date }, (a, f2) => new { a, f2 }).SelectMany(a => a.f2.DefaultIfEmpty(), (a, f) => new
					{
						a, f
					}).Where(a => a.f == null).Select(a => new
					{
						rep = a.a.a.a.a.a.a.a.a.a.rep,
						abs = a.a.a.a.a.a.a.a.a.a.abs,
						digest = a.a.a.a.a.a.a.a.b,
						period = a.a.a.a.a.a.ap,
						day = a.a.a.a.a.ad,
						act = a.a.a.e,
						date = a.a.a.a.a.a.a.a.a.a.abs.Date
					});

			// Dates are sorted before projection, and the later Distinct keeps that order for
			// first occurrences.
			return teacherReplacements.OrderBy(a => a.date).Select(a => {
				int c = 100;
				string date = a.date.ToString(dateFormat);
				int dayOrder = a.day.Order;
				string dayCode = a.day.Code;
				int periodOrder = a.period.Order;
				string periodCode = a.period.Code;
				string originCode = a.digest?.RollClassCode ?? "";
				// The class falls back to the activity code only for activities whose type is not
				// 1.
				string classCode = a.digest?.ClassCode ?? (a.act != null && a.act.act.ActivityType != 1 ? a.act.act.Code : "");
				string replacementCode = a.act != null && a.act.act.ActivityType == 1 && (a.act.tchr.Additional || (a.act.room?.Additional ?? false)) ? "" : a.abs.TeacherCode;
				// Fractional loads are scaled to whole-number form, e.g. Load 0.5 gives 50.
				decimal gl_Load = a.rep.Load * 100;
				// An edited replacement uses CountEdit, falling back to Count when CountEdit is
				// null; the result is null only if the chosen value is null.
				decimal? gl_Load_V2 = (a.rep.Editted ? a.rep.CountEdit ?? a.rep.Count : a.rep.Count) * c;
				decimal gl_Load_InLieu = a.rep.InLieu * 100;
				string notes = a.rep.Notes;
				string boardDuty = a.act != null && a.act.act.ActivityType == 1 && (a.act.tchr.Additional || (a.act.room?.Additional ?? false)) ? a.act.act.Code : "";
				// Exported as text flags rather than a bool.
				string isClone = a.rep.DuplicateTeacherReplacementID != null ? "TRUE" : "FALSE";
				string roomCode = a.digest?.RoomCode ?? "";

				// The trailing index comments mark column positions. Distinct compares every
				// property value, so rows repeated by the one-to-many joins collapse into one.
				return new
				{
					gl_Date = date, //0
					xfld_Day = dayOrder,
					dayCode = dayCode, //2
					xfld_Period = periodOrder,
					periodCode = periodCode, //4
					TDfld_OriginClassSessionCode = originCode,
					TDfld_ClassSessionCode = classCode, //6
					gl_ReplacementTeacherCode = replacementCode,
					mm_Load = gl_Load, //8
					gl_LoadSingles = gl_Load_V2,
					gl_InLieu = gl_Load_InLieu, //10
					gl_OverrideNotes = notes,
					TDfld_BoardDutyCode = boardDuty, //12
					clone = isClone,
					roomCode = roomCode //14
				};
			}).Distinct().AsQueryable(); 
		}
	}
}
