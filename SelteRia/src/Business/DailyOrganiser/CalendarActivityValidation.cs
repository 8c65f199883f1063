/*
 * Detects scheduling clashes for teachers and rooms in a calendar. Each method walks the requested
 * days. For each day it picks the requested timeframes and the teachers or rooms whose
 * CalendarActivityDayID equals that day's Order. It then queries current activities in the same
 * calendar that are not awaiting a requested future change and already use that teacher or room.
 * Requested timeframe order numbers are compared with the Order values of matching existing days,
 * and each teacher or room with a match becomes one clash record, returned sorted by day number
 * and then by name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;

using SelteRia.Model.Daily;

namespace SelteRia.Business.DailyOrganiser
{
	/// <summary>
	/// All members are static, and each method opens and disposes its own TDSContext.
	/// </summary>
	public class CalendarActivityValidation
	{
		#region Scheduling

		//Get the clashes for teachers that can't be scheduled to do two things at the same time.
		public async static Task<IEnumerable<CalendarActivityTeacherClash>> CheckTeacherSchedulingClash(int calendarId, IEnumerable<CalendarActivityDay> days, IEnumerable<CalendarActivityTeacher> teachers, IEnumerable<CalendarActivityTimeframe> timeframes, int requestorId)
		{
			// Gets at most one clash per entry in dayTchrs per day, because Create is called once
			// per teacher inside the day loop.
			var result = new List<CalendarActivityTeacherClash>();

			// The context lives only for this call, and the queries below are awaited one after
			// another on this single instance.
			using (var context = new TDSContext())
			{
				foreach (var day in days)
				{
					// Gets the sorted order numbers of the timeframes requested for this day; if
					// there are none, no clash can be recorded for the day.
					var dayTimeframes = timeframes.Where(a => a.CalendarActivityDayID == day.Order).Select(a => a.TimeframeOrderNo).Order().ToArray();
					var dayTchrs = teachers.Where(a => a.CalendarActivityDayID == day.Order);

					foreach (var tchr in dayTchrs)
					{
						var tdArchiveId = tchr.TDStaffArchiveID;

						// Finds current activities that already hold this teacher on a day with
						// the same Order whose yard duty archive has type id 1.
						var existTchrs = await context.DO_CalendarActivity.AsTracking()
							.Where(a => a.RequestedFutureCalendarActivityID == null
								&& a.CalendarID == calendarId
								&& a.IsCurrent == true
								&& a.DO_CalendarActivityDay.Any(d => d.Order == day.Order &&
									d.YardDutyMinistryArchiveID.HasValue && d.YardDutyMinistryArchive.YardDutyTypeArchiveID == 1 &&
									d.DO_CalendarActivityStaff.Any(s => s.ArchiveTD_StaffArchiveID == tdArchiveId)))
							.ToArrayAsync();

						// Gets archived periods for this teacher in the same calendar; they only
						// decide whether the block below runs, because existTimeframes is built
						// from existTchrs alone.
						var existTchrTimeframes = await context.Archive_Period.AsTracking()
							.Where(a => a.TD_StaffArchiveID == tdArchiveId
								&& a.DayArchive.CalendarActivityArchive.CalendarID == calendarId
								&& a.DayArchive.CalendarActivityDay.CalendarActivity.IsCurrent == true)
							.ToArrayAsync();


						if (existTchrs.Length > 0 || existTchrTimeframes.Length > 0)
						{
							// Every collected value equals day.Order because of the Where filter.
							// For example, with day.Order 3, requested timeframes [1,3,5] and two
							// matching existing days, existTimeframes is [3,3] and the clash list
							// is [3].
							int[] existTimeframes = existTchrs.Length > 0 ? existTchrs
								.SelectMany(a => a.DO_CalendarActivityDay)
								.Where(d => d.Order == day.Order)
								.Select(a => a.Order).ToArray() : [];

							// This query is deferred, so it is evaluated once by Any and again by
							// ToArray.
							var clashes = dayTimeframes.Where(a => existTimeframes.Contains(a));

							if (clashes.Any())
								result.Add(CalendarActivityTeacherClashFactory.Create(tchr, day, clashes.ToArray()));
						}
					}
				}
			}
			// The sort is applied lazily when the caller enumerates the returned sequence.
			return result.OrderBy(a => a.DayNo).ThenBy(a => a.TeacherName);
		}

		//Get the clashes for teachers that can't be scheduled to do two things at the same time.
		public async static Task<IEnumerable<CalendarActivityTeacherClash>> CheckEmergencyTeacherSchedulingClash(int calendarId, IEnumerable<CalendarActivityDay> days, IEnumerable<CalendarActivityTeacher> teachers, IEnumerable<CalendarActivityTimeframe> timeframes, int requestorId)
		{
			// Uses the same steps and filters as CheckTeacherSchedulingClash.
			var result = new List<CalendarActivityTeacherClash>();

			using (var context = new TDSContext())
			{
				foreach (var day in days)
				{
					var dayTimeframes = timeframes.Where(a => a.CalendarActivityDayID == day.Order)
						.Select(a => a.TimeframeOrderNo)
						.Order()
						.ToArray();

					var dayTchrs = teachers.Where(a => a.CalendarActivityDayID == day.Order);

					foreach (var tchr in dayTchrs)
					{
						var tdArchiveId = tchr.TDStaffArchiveID;

						var existTchrs = await context.DO_CalendarActivity.AsTracking()
							.Where(a => a.RequestedFutureCalendarActivityID == null
								&& a.CalendarID == calendarId
								&& a.IsCurrent == true
								&& a.DO_CalendarActivityDay.Any(d => d.Order == day.Order &&
									d.YardDutyMinistryArchiveID.HasValue && d.YardDutyMinistryArchive.YardDutyTypeArchiveID == 1 &&
									d.DO_CalendarActivityStaff.Any(s => s.ArchiveTD_StaffArchiveID == tdArchiveId)))
							.ToArrayAsync();


						// When existTchrs is empty, existTimeframes is empty, so a non-empty
						// result here on its own adds no clash.
						var existTchrTimeframes = await context.Archive_Period.AsTracking()
							.Where(a => a.TD_StaffArchiveID == tdArchiveId
								&& a.DayArchive.CalendarActivityArchive.CalendarID == calendarId
								&& a.DayArchive.CalendarActivityDay.CalendarActivity.IsCurrent == true)
							.ToArrayAsync();



						if (existTchrs.Length > 0 || existTchrTimeframes.Length > 0)
						{
							// As in the regular check, only existing days with the same Order as
							// the requested day contribute values here.
							int[] existTimeframes = existTchrs.Length > 0 ? existTchrs
								.SelectMany(a => a.DO_CalendarActivityDay)
								.Where(d => d.Order == day.Order)
								.Select(a => a.Order).ToArray() : [];

							var clashes = dayTimeframes.Where(a => existTimeframes.Contains(a));
							if (clashes.Any())
								result.Add(CalendarActivityTeacherClashFactory.Create(tchr, day, clashes.ToArray()));
						}
					}
				}
			}
			return result.OrderBy(a => a.DayNo).ThenBy(a => a.TeacherName);
		}
		#endregion

		#region Room Clash Scheduling

		//Get the clashes for rooms that can't be scheduled to do two things at the same time.
		public async static Task<IEnumerable<CalendarActivityRoomClash>> CheckRoomSchedulingClash(int calendarId, IEnumerable<CalendarActivityDay> days, IEnumerable<CalendarActivityRoom> rooms, IEnumerable<CalendarActivityTimeframe> timeframes, int requestorId)
		{
			var result = new List<CalendarActivityRoomClash>();

			using (var context = new TDSContext())
			{
				foreach (var day in days)
				{
					var dayTimeframes = timeframes.Where(a => a.CalendarActivityDayID == day.Order).Select(a => a.TimeframeOrderNo).Order().ToArray();
					var dayRooms = rooms.Where(a => a.CalendarActivityDayID == day.Order);

					foreach (var room in dayRooms)
					{
						var tdArchiveId = room.TDRoomArchiveID;

						// The database filter accepts days with Order at or above the requested
						// one, but only days with the same Order are used below. The room must
						// appear in the yard duty ministry's room list, with the type id taken
						// from Data.YardDutyType.Room.
						var existRooms = await context.DO_CalendarActivity.AsTracking()
							.Where(a => a.RequestedFutureCalendarActivityID == null
								&& a.CalendarID == calendarId
								&& a.IsCurrent == true
								&& a.DO_CalendarActivityDay.Any(d => d.Order >= day.Order
									&& d.YardDutyMinistryArchiveID.HasValue
									&& d.YardDutyMinistryArchive.YardDutyTypeArchiveID == Data.YardDutyType.Room.LongToInt()
									&& d.YardDutyMinistryArchive.YardDutyMinistry_Room.Any(r => r.TD_RoomArchiveID == tdArchiveId)))
							.ToArrayAsync();

						if (existRooms.Length > 0)
						{
							var existTimeframes = existRooms
								.SelectMany(a => a.DO_CalendarActivityDay)
								.Where(a => a.Order == day.Order)
								.Select(a => a.Order).ToArray();
							var clashes = dayTimeframes.Where(a => existTimeframes.Contains(a));
							if (clashes.Any())
								result.Add(CalendarActivityRoomClashFactory.Create(room, day, clashes.ToArray()));
						}
					}
				}
			}
			// Room clashes are sorted by day number and then by room name.
			return result.OrderBy(a => a.DayNo).ThenBy(a => a.RoomName);
		}
		#endregion
	}
}
