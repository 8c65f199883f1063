/*
 * Lazily lists the teachers assigned to teacher-type calendar activities on one day, joining
 * activities to days and days to teachers.
 */
using System;
using System.Collections;
using System.Linq;
using SelteRia.Model.Daily;
namespace SelteRia.Business
{
	public partial class SystemIO
	{
		public static IEnumerable GetTodayTeacherActivitiesTeacherDetails(DateTime date, CalendarActivityBundle calActData)
		{
			// The deferred query captures this counter, so rows are numbered in sorted order and
			// numbering is not reset on re-enumeration.
			int row = 1;
			// Only the date part is compared; null keys become Guid.Empty.
			return calActData.CalendarActivities.Join(calActData.CalendarActivityDays, a => a.ID, b => b.CalendarActivityID, (a, b) => new { a, b })
				.Join(calActData.CalendarActivityTeachers, a => a.b.ID, c => c.CalendarActivityDayID, (a, c) => new { a, c })
				.Where(a => a.a.a.ActivityType == (int)Base.Utils.CalendarActvityType.TeacherActivity && a.a.b.Date.Date == date.Date)
				.OrderBy(a => a.a.a.Order)
				.Select(a => new
				{
					R = row++,
					CourseUnit = a.a.a.Code,
					EmployeeCode = a.c.TeacherCode,
					CalendarActivityTeacherKey = AddCurlyBraces(a.c.Key ?? Guid.Empty),
					CalendarActivityKey = AddCurlyBraces(a.a.a.CalendarActivityData.CalendarActivityKey ?? Guid.Empty)
				});
		}
	}
}
