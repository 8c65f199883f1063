/*
 * Builds, for one date, a numbered list that pairs each classroom activity's teacher and timeframe
 * with the students in the rooms that teacher is linked to. Three deferred LINQ queries are
 * chained. The first gathers that day's emergency replacement teacher codes. The second gathers
 * the students assigned to non-additional rooms through teacher-room links. The final query joins
 * both onto each activity-day teacher and timeframe, removes duplicate rows and numbers what
 * remains.
 */
using System.Collections;
using SelteRia.Model;
using SelteRia.Model.Daily;
using SelteRia.Model.TDArchive;


namespace SelteRia.Business
{
    public partial class SystemIO
    {
		/// <summary>
		/// Returns a non-generic IEnumerable because each row is an anonymous type. Nothing runs
		/// until the caller enumerates the result.
		/// </summary>
		public static IEnumerable GetTodayStudentActivitiesTeacherRoomStudents(DateTime date, IEnumerable<TimeframeArchive> timeframes, BaseArchiveData baseData, CalendarActivityBundle calActData, BaseTeacherDOData teacherData, BaseRoomDOData roomDOFData, IEnumerable<TeacherDetail>? teacherList, IEnumerable<EmergencyTeacher>? emTeachList, IEnumerable<TDS_StudentsArchive>? studentList)
		{
			// The counter is captured by the final Select, so numbering happens during
			// enumeration. Enumerating the result a second time continues from the last number
			// instead of restarting at 1.
			int row = 1;

			// Keeps only absences on the requested date that point at both an activity teacher and
			// an activity timeframe. The replacement can then be matched to a single teacher slot
			// in a single period.
			var emergencyReplacements = from absence in teacherData.TeacherAbsences
										join replacement in teacherData.TeacherReplacements on absence.ID equals replacement.TeacherAbsenceID
										join replacementTeacher in teacherList on replacement.ReplacementTeacherCode equals replacementTeacher.Code into replacementTeachers
										from replacementTeacher in replacementTeachers.DefaultIfEmpty()
										join emergencyTeacher in emTeachList on replacement.ReplacementTeacherCode equals emergencyTeacher.Code into emergencyTeachers
										from emergencyTeacher in emergencyTeachers.DefaultIfEmpty()
										where absence.Date.Date == date.Date && absence.CalendarActivityTeacherID != null && absence.CalendarActivityTimeframeID != null
										select new
										{
											// These IDs stay nullable here, which is why the main
											// query casts its own IDs to int? when it builds the
											// composite join key.
											absence.CalendarActivityTeacherID,
											absence.CalendarActivityTimeframeID,
											TeacherCode = replacement.ReplacementTeacherCode
										};

			// Students appear only if they are present in studentList, because that join is an
			// inner join. Joining timeframes repeats each room-student row once per timeframe of
			// the day, and the later Distinct collapses those repeats.
			var roomStudents = from activity in calActData.CalendarActivities
							   join activityDay in calActData.CalendarActivityDays on activity.ID equals activityDay.CalendarActivityID
							   join activityRoom in calActData.CalendarActivityRooms on activityDay.ID equals activityRoom.CalendarActivityDayID
							   join activityTimeframe in calActData.CalendarActivityTimeframes on activityDay.ID equals activityTimeframe.CalendarActivityDayID
							   where activityDay.Date.Date == date.Date
							   join roomLink in calActData.CalendarActivityTeacherRoomLinks
									on new { CalendarActivityDayID = activityDay.ID, activityRoom.RoomCode }
									equals new { roomLink.CalendarActivityDayID, roomLink.RoomCode }
							   join activityStudent in calActData.CalendarActivityStudents on roomLink.ID equals activityStudent.CalendarActivityTeacherRoomLinkID
							   join student in studentList on activityStudent.StudentCode equals student.Code
							   where !activityRoom.Additional
							   select new
							   {
								   // The day ID and the teacher code together form the key the
								   // main query joins on.
								   CalendarActivityDayID = activityDay.ID,
								   roomLink.TeacherCode,
								   activityRoom.RoomCode,
								   Student = student
							   };

			// Students are matched through the scheduled teacher's code, not the replacement's. A
			// replaced teacher's room students therefore still appear, now listed under the
			// replacement's code. Rows are ordered by activity order, then by that effective
			// teacher code.
			return (from activity in calActData.CalendarActivities
					join activityDay in calActData.CalendarActivityDays on activity.ID equals activityDay.CalendarActivityID
					join activityTeacher in calActData.CalendarActivityTeachers on activityDay.ID equals activityTeacher.CalendarActivityDayID
					join activityTimeframe in calActData.CalendarActivityTimeframes on activityDay.ID equals activityTimeframe.CalendarActivityDayID
					join teacher in teacherList on activityTeacher.TeacherCode equals teacher.Code into teachers
					from teacher in teachers.DefaultIfEmpty()
					join replacement in emergencyReplacements
						on new { CalendarActivityTeacherID = (int?)activityTeacher.ID, CalendarActivityTimeframeID = (int?)activityTimeframe.ID }
						equals new { replacement.CalendarActivityTeacherID, replacement.CalendarActivityTimeframeID } into replacements
					from replacement in replacements.DefaultIfEmpty()
					join roomStudent in roomStudents
						on new { CalendarActivityDayID = activityDay.ID, activityTeacher.TeacherCode }
						equals new { roomStudent.CalendarActivityDayID, roomStudent.TeacherCode }
					where activity.ActivityType == 1 && activityDay.Date.Date == date.Date
					orderby activity.Order, replacement?.TeacherCode ?? teacher?.Code
					select new
					{
						// Missing keys become Guid.Empty before braces are added. Distinct
						// compares every property of these anonymous rows, so two rows count as
						// duplicates only when all eight values match.
						Activity_Code = activity.Code,
						Activity_Guid = AddCurlyBraces(activity.CalendarActivityData.CalendarActivityKey ?? Guid.Empty),
						Period_ForwardSlash_Yard_Duty_Session_Guid = AddCurlyBraces(activityTimeframe.Key ?? Guid.Empty),
						Teacher_Code = replacement?.TeacherCode ?? teacher?.Code,
						Teacher_Guid = AddCurlyBraces(activityTeacher.Key ?? Guid.Empty),
						Room_Code = roomStudent.RoomCode,
						Student_Code = roomStudent.Student.Code,
						Student_Guid = AddCurlyBraces(roomStudent.Student.StudentsData.StudentKey ?? Guid.Empty),

					}
				)
				.Distinct()
				.Select(activityRow => new
				{
					Row_Number = row++,
					activityRow.Activity_Code,
					activityRow.Activity_Guid,
					activityRow.Period_ForwardSlash_Yard_Duty_Session_Guid,
					activityRow.Teacher_Code,
					activityRow.Teacher_Guid,
					activityRow.Room_Code,
					activityRow.Student_Code,
					activityRow.Student_Guid

				});
		}
    }
}
