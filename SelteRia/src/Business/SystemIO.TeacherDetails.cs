/*
 * Builds the teacher detail rows for one school and calendar as a lazily evaluated query. Each
 * detail is matched to its calendar and then gets up to three phone numbers, one from each
 * GetPhoneNums call (type codes 3, 1 and 5). Rows are then filtered to the requested school and
 * calendar, limits are scaled, and duplicates are removed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;
using SelteRia.Model.Daily;

namespace SelteRia.Business
{
	public partial class SystemIO
	{
		static string AddCurlyBraces(Guid item)
		{
			return AddCurlyBraces(item.ToString());
		}
		/// <summary>
		/// A null item yields "{}" because string concatenation treats null as empty.
		/// </summary>
		static string AddCurlyBraces(string item) {
			return "{" + item + "}";
		}
		public static IQueryable GetTeacherDetails(int schoolId, int calendarId,
			IEnumerable<TeacherDetail> details, TDSContext db)
		{
			// Each GroupJoin plus SelectMany(DefaultIfEmpty) pair is a left outer join, so a
			// person with no number keeps the row with null. A person with two numbers of one type
			// yields two rows.
			var query = details
				.Join(db.DO_Calendars,
				dot => dot.CalendarID,
				cal => cal.Id,
				(dot, cal) => new { dot, cal })
				.GroupJoin(GetPhoneNums(schoolId, db, 3),
				a => a.dot.PersonID,
				mobNum => mobNum.PersonID,
				(a, num1) => new { a, num1 })
				.SelectMany(t => t.num1.DefaultIfEmpty(),
				(num1, mobNum) => new { num1, mobNum })
				.GroupJoin(GetPhoneNums(schoolId, db, 1),
				a => a.num1.a.dot.PersonID,
				number => number.PersonID,
				(a, num2) => new { a, num2 })
				.SelectMany(t => t.num2.DefaultIfEmpty(),
				(num2, number) => new { num2, number })
				.GroupJoin(GetPhoneNums(schoolId, db, 5),
				a => a.num2.a.num1.a.dot.PersonID,
				otherNum => otherNum.PersonID,
				(a, num3) => new { a, num3 })
				.SelectMany(t => t.num3.DefaultIfEmpty(),
					(num3, otherNum) => new { num3, otherNum })
						.Where(a =>
							a.num3.a.num2.a.num1.a.dot.SchoolID == schoolId &&
							a.num3.a.num2.a.num1.a.cal.Id == calendarId &&
							a.num3.a.num2.a.num1.a.dot.RecycledOn == null)
						.Select(a => new
						{
							Code = a.num3.a.num2.a.num1.a.dot.Code,
							Eligible = (a.num3.a.num2.a.num1.a.dot.Eligible),
							Priority = a.num3.a.num2.a.num1.a.dot.Priority,
							Uncounted = a.num3.a.num2.a.num1.a.dot.Uncounted * 100,
							CycleLimit = a.num3.a.num2.a.num1.a.dot.CycleLimit.HasValue ?
									((a.num3.a.num2.a.num1.a.dot.CycleLimit) * 100) : 0,
							OverallLimit = a.num3.a.num2.a.num1.a.dot.OverallLimit.HasValue ?
									((a.num3.a.num2.a.num1.a.dot.OverallLimit) * 100) : 0,
							Number = a.num3.a.number == null ? "" :
									a.num3.a.number.PhoneNumber,
							MobNum = a.num3.a.num2.a.mobNum == null ? "" :
									a.num3.a.num2.a.mobNum.PhoneNumber,
							OtherNum = a.otherNum == null ? "" :
									a.otherNum.PhoneNumber
						})
						.Distinct();

			// Nothing executes until the result is enumerated.
			return query.AsQueryable();
		}
	}
}
