/*
 * Turns one joined teacher-absence row into a replacement record and matches such records against
 * each other. BuildChangeDetails peels the nested join pairs back to the absence/replacement pair.
 * It then returns the replacement teacher code, the lesson's original teacher ID and a filled
 * TeacherChangeCodeDetails. TimeframeMatcher holds one of those results in its item field so that
 * other results can be compared with it through MatchesReference.
 */
using JetBrains.Annotations;
using Microsoft.Data.SqlClient;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using SelteRia.Model.Daily;
using SelteRia.Model.TDArchive;

namespace SelteRia.Business.DailyOrganiser
{
	public partial class TeacherChangesData
	{
		private sealed partial class ChangeSelectors
		{
			/// <summary>
			/// Shared instance; the class keeps no state, so one object serves every caller.
			/// </summary>
			public static readonly ChangeSelectors Instance = new ChangeSelectors();

			public ChangeSelectors()
			{
			}

			internal ChangeCodeCompositePair<string, int?, TeacherChangeCodeDetails> BuildChangeDetails(
				AbsenceReasonSequenceExtendedPair<AbsenceReasonSequencePair<RoomSlotSequenceTripletPair<RoomSlotSequenceExtendedPair<RoomSlotSequenceItemPair<RoomSlotSequencePair<RollClassesClassesPair<PairRollClassesPair<CourseRoomMatch<EditTeacherRooms<PairTimeframePair<JoinedPair<TeacherAbsence, TeacherReplacement>, TimeframeArchive>, IEnumerable<LessonDigest>>, LessonDigest>, TDS_RollClassesArchive>, TDS_ClassesArchive>, IEnumerable<DatedRecord<string, int, DateTime, string, string>>>, DatedRecord<string, int, DateTime, string, string>>, IEnumerable<TDS_RoomsArchive>>, TDS_RoomsArchive>, TeacherAbsenceReason>, IEnumerable<TeacherChangeCodeDetails>> source,
				TeacherChangeCodeDetails absentTeacher)
			{
				// Each Inner() call removes one layer of the nested join, outermost first. The
				// last call reaches the innermost pair of TeacherAbsence and TeacherReplacement,
				// so the earlier variables hold the class, room, roll class and lesson layers
				// picked from below.
				var reasonPair = source.Inner();
				var roomPair = reasonPair.Inner();
				var roomsPair = roomPair.Inner();
				var itemPair = roomsPair.Inner();
				var slotPair = itemPair.Inner();
				var classPair = slotPair.Inner();
				var rollClassPair = classPair.Inner();
				var lessonPair = rollClassPair.Inner();
				var lessonsPair = lessonPair.Inner();
				var timeframePair = lessonsPair.Inner();
				var absencePair = timeframePair.Inner();

				TeacherAbsence absence = absencePair.Absence;
				TeacherReplacement replacement = absencePair.Replacement;
				TimeframeArchive timeframe = timeframePair.Timeframe;

				string replacementCode = replacement.ReplacementTeacherCode;
				// A row with no joined lesson gives a null original teacher, which
				// MatchesReference never treats as a match.
				int? originalTeacher = lessonPair.Lesson?.TeacherID;

				// A yard duty session takes priority over the period for the period name and code.
				// A missing room, roll class or absent teacher becomes empty strings, but
				// AbsentTeacherCode stays null. Loads and count are formatted to two decimals, so
				// 1.5 becomes "1.50".
				TeacherChangeCodeDetails details = new TeacherChangeCodeDetails
				{
					Set = 2,
					Type = (int)TeacherChangeCodeDetails.CodeType.LESSONREPLACEMENT,
					PeriodName = timeframe.YardDutySession != null ? timeframe.YardDutySession.Name : timeframe.Period.Name,
					PeriodCode = timeframe.YardDutySession != null ? timeframe.YardDutySession.Code : timeframe.Period.Code,
					ClassName = classPair.Class.Name,
					ClassCode = classPair.Class.Code,
					ClassId = classPair.Class.ID,
					RoomCode = roomPair.Room?.Code ?? "",
					RoomName = roomPair.Room?.Name ?? "",
					AbsentTeacherFirstName = absentTeacher?.FirstName ?? "",
					AbsentTeacherLastName = absentTeacher?.LastName ?? "",
					AbsentTeacherMiddleName = absentTeacher?.MiddleName ?? "",
					AbsentTeacherCode = absentTeacher?.Code,
					RollClassCode = rollClassPair.RollClass?.Code ?? "",
					RollClassName = rollClassPair.RollClass?.Name ?? "",
					AbsenceReasonCode = reasonPair.AbsenceReason.Code,
					AbsenceReasonName = reasonPair.AbsenceReason.Name,
					TeacherLoad = string.Format("{0:0.00}", absence.Load),
					Count = string.Format("{0:0.00}", replacement.Count),
					Load = string.Format("{0:0.00}", timeframe.Load),
					Note = replacement.Notes,
					StudentList = Array.Empty<TeacherChangeStudentDetails>(),
					TimeframeOrderNo = absence.TimeframeOrderNo
				};

				return new ChangeCodeCompositePair<string, int?, TeacherChangeCodeDetails>(replacementCode, originalTeacher, details);
			}

			internal ActivityIdPair<int?, int?> SelectActivityIds(
				ActivityBinding<CalendarActivityTeacherRoomLink, CalendarActivityRoom, CalendarActivityTeacherRoomLink, CalendarActivityTimeframe, CalendarActivityTeacher, CalendarActivityStudent[]> binding)
			{
				// A null binding gives a pair of two nulls.
				int? teacherId = binding?.ActivityTeacher.ID;
				int? timeframeId = binding?.ActivityTimeframe.ID;
				return new ActivityIdPair<int?, int?>(teacherId, timeframeId);
			}
		}

		private sealed class TimeframeMatcher
		{
			/// <summary>
			/// The reference record; it must be set before MatchesReference is called.
			/// </summary>
			public ChangeCodeCompositePair<string, int?, TeacherChangeCodeDetails> item;

			public TimeframeMatcher()
			{
			}

			/// <summary>
			/// Two records match when they share a TimeframeOrderNo and the same original teacher
			/// ID above zero. For example, if both have order 3 and teacher 17, they match. If the
			/// candidate's teacher is null or 0, there is no match, even when item holds the same
			/// value.
			/// </summary>
			internal bool MatchesReference(ChangeCodeCompositePair<string, int?, TeacherChangeCodeDetails> candidate)
			{
				return candidate.Code.TimeframeOrderNo == item.Code.TimeframeOrderNo
					&& candidate.OriginalTeacher.HasValue
					&& candidate.OriginalTeacher.Value > 0
					&& candidate.OriginalTeacher == item.OriginalTeacher;
			}
		}
	}
}
