/*
 * Builds a list of the day's activities held in additional rooms that have a replacement room
 * assigned for that date. One LINQ query links each activity's days, rooms and timeframes,
 * attaches the matching room replacement, period and yard-duty session, then sorts and projects
 * anonymous rows. The result is untyped and evaluated lazily.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using SelteRia.Model.Daily;
using SelteRia.Model.TDArchive;

namespace SelteRia.Business
{
    public partial class SystemIO
    {
		/// <summary>
		/// Only activities of type 1, whose room is marked Additional and whose day falls on the
		/// date's calendar day, are kept; time of day is ignored for both the activity day and the
		/// room availability.
		/// </summary>
		public static IEnumerable GetTodayStudentActivitiesAdditionalRooms(
			DateTime date,
			IEnumerable<TimeframeArchive>					timeframes,
			BaseArchiveData									baseData,
			CalendarActivityBundle							calActData,
			BaseRoomDOData									roomDOFData
		)
		{
			// The projection captures this counter, so ids are handed out while the result is
			// enumerated, in sorted order starting at 1.
			int row = 1;
			// The replacement side keeps only rows where the replacement code matches a known
			// room. The int? casts let the anonymous join keys match the nullable IDs. Rows sort
			// by period order, with yard duty placed before (-1) or after (1) its period and plain
			// periods at 0, then by activity order. Missing keys become Guid.Empty before
			// AddCurlyBraces.
			return calActData.CalendarActivities
				.Join(
					calActData.CalendarActivityDays, 
					a => a.ID, 
					b => b.CalendarActivityID, 
					(a, b) => new
					{
						a, b
					}
				)
				.Join(
					calActData.CalendarActivityRooms, 
					a => a.b.ID, 
					c => c.CalendarActivityDayID, 
					(a, c) => new
					{
						a, c
					}
				)
				.Join(
					calActData.CalendarActivityTimeframes, 
					a => a.a.b.ID, 
					d => d.CalendarActivityDayID,
					(a, d) => new
					{
						a, d
					}
				)
				.Join(
					timeframes, 
					a => a.d.TimeframeOrderNo, 
					e => e.Order,
					(a, e) => new
					{
						a, e
					}
				)
				.GroupJoin(
					roomDOFData.RoomAvailabilities.Join(
						roomDOFData.RoomReplacements, 
						a => a.ID,
						b => b.RoomAvailabilityID,
						(a, b) => new
						{
							a, b
						}
					).GroupJoin(
						baseData.Rooms, 
						a => a.b.ReplacementRoomCode, 
						c => c.Code, 
						(a, c2) => new
						{
							a, c2
						}
					).SelectMany(
						a => a.c2.DefaultIfEmpty(), 
						(a, c) => new
						{
							a, c
						}
					).Where(
						a => a.a.a.a.Date.Date == date.Date && a.a.a.a.CalendarActivityRoomID != null && a.a.a.a.CalendarActivityTimeframeID != null
					)
					.Select(
						a => new
						{
							a.a.a.a.CalendarActivityRoomID, a.a.a.a.CalendarActivityTimeframeID, RoomCode = a.c?.Code
						}
					),
					a => new
					{
						CalendarActivityRoomID = (int?)a.a.a.c.ID, CalendarActivityTimeframeID = (int?)a.a.d.ID
					},
					f => new
					{
						f.CalendarActivityRoomID, f.CalendarActivityTimeframeID
					},
					(a, f2) => new
					{
						a, f2
					}
				)
				.SelectMany(
					a => a.f2.DefaultIfEmpty(),
					(a, f) => new
					{
						a, f
					}
				)
				.GroupJoin(
					baseData.Periods,
					a => a.a.a.e.PeriodId,
					g => g.ID,
					(a, g2) => new
					{
						a, g2
					}
				)
				.SelectMany(
					a => a.g2.DefaultIfEmpty(),
					(a, g) => new
					{
						a, g
					}
				)
				.GroupJoin(
					baseData.YardDutySessions.Join(
						baseData.Periods, 
						a => a.PeriodID, 
						b => b.ID, 
						(a, b) => new
						{
							YardDuty = a, Period = b
						}
					), 
					a => a.a.a.a.a.e.YardDutySessionId, 
					h => h.YardDuty.ID, 
					(a, h2) => new
					{
						a, h2
					}
				)
				.SelectMany(
					a => a.h2.DefaultIfEmpty(),
					(a, h) => new
					{
						a, h
					}
				)
				.Where(
					a => a.a.a.a.a.a.a.a.a.a.a.ActivityType == 1 && 
						a.a.a.a.a.a.a.a.a.c.Additional && a.a.a.a.a.f?.RoomCode != null && 
						a.a.a.a.a.a.a.a.a.a.b.Date.Date == date.Date
				)
				.OrderBy(
					a => a.h != null ? a.h.Period.Order : a.a.a.g?.Order
				)
				.ThenBy(
					a => a.h != null ? a.h.YardDuty.Precedes ? -1 : 1 : 0
				)
				.ThenBy(
					a => a.a.a.a.a.a.a.a.a.a.a.Order
				)
				.Select(
					a => new
					{
						id = row++,
						activity = a.a.a.a.a.a.a.a.a.a.a.Code,
						rm = a.a.a.a.a.f.RoomCode,
						period = a.h != null ? (a.h.YardDuty.Precedes ? "Before " : "After ") + 
							a.h.Period.Code + " (0)" : a.a.a.g?.Code,
						TF_ID = AddCurlyBraces(a.a.a.a.a.a.a.a.d.Key ?? Guid.Empty),
						CalAct_ID = AddCurlyBraces(a.a.a.a.a.a.a.a.a.c.Key ?? Guid.Empty),
						Act_ID = AddCurlyBraces(a.a.a.a.a.a.a.a.a.a.a.CalendarActivityData.CalendarActivityKey ?? Guid.Empty)
					}
				);
		}
	}
}
