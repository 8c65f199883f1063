/*
 * Reads, creates, updates and removes calendar activity timeframes. Each method opens its own
 * TDSContext and awaits a DataAccessSecurity check before it touches data. Rows are scoped to a
 * school or calendar by going from the timeframe through its activity day and activity to the
 * calendar id. Reads wrap each DO_CalendarActivityTimeframe row in a CalendarActivityTimeframe.
 * The single-calendar overloads forward to the multi-calendar ones, which check every id through
 * CheckCalendarsAccess. Writes stage all entities and audit calls in one context and commit with a
 * single SaveChangesAsync.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;
using SelteRia.Logging;
using SelteRia.Model.Daily;
using ZenvaFen;
using ZenvaFen.Security.Errors;
using static SelteRia.Logging.Log;

namespace SelteRia.Business.DailyOrganiser
{
	/// <summary>
	/// Holds only static methods and keeps no state between calls; every call opens and disposes
	/// its own context.
	/// </summary>
	public class CalendarActivityTimeframeData
	{
		public static async Task<int> GetCalendarActivityTimeframeCount(int schoolId, int requestorId)
		{
			await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);
			using (var db = new TDSContext(TDSContext.ConnectionType.Primary))
			{
				// Counts every timeframe whose calendar belongs to the school, recycled rows
				// included. The inner calendar query is part of the same expression, so the count
				// is worked out by the database.
				return db.DO_CalendarActivityTimeframes.Count(p => db.DO_Calendars.Where(c => c.SchoolID == schoolId).Select(c => c.Id).Contains(p.CalendarActivityDay.CalendarActivity.CalendarID));
			}
		}

		public static async Task<IEnumerable<CalendarActivityTimeframe>> GetCalendarActivityTimeframe_List(int schoolId, bool notRecycled, int requestorId)
		{
			await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);
			List<CalendarActivityTimeframe> result = new List<CalendarActivityTimeframe>();
			using (var db = new TDSContext())
			{
				DO_CalendarActivityTimeframe[] items;
				// When notRecycled is true only the timeframe's own RecycledOn is tested, so a
				// timeframe under a recycled day, activity or calendar is still returned.
				if (notRecycled)
				{
					items = await db.DO_CalendarActivityTimeframes.Where(p => (p.RecycledOn == null) && db.DO_Calendars.Where(c => c.SchoolID == schoolId).Select(c => c.Id).Contains(p.CalendarActivityDay.CalendarActivity.CalendarID)).ToArrayAsync();
				}
				else
				{
					items = await db.DO_CalendarActivityTimeframes.Where(p => db.DO_Calendars.Where(c => c.SchoolID == schoolId).Select(c => c.Id).Contains(p.CalendarActivityDay.CalendarActivity.CalendarID)).ToArrayAsync();
				}
				foreach (var item in items)
				{
					result.Add(new CalendarActivityTimeframe(item));
				}
			}
			return result;
		}

		public static async Task<IEnumerable<CalendarActivityTimeframe>> GetCalendarActivityTimeframe_List(int calendarId, int requestorId)
		{
			await DataAccessSecurity.CheckCalendarAccess(calendarId, requestorId);
			List<CalendarActivityTimeframe> result = new List<CalendarActivityTimeframe>();
			using (var db = new TDSContext())
			{
				// No recycled filter applies here: every timeframe under the calendar is returned.
				var items = await db.DO_CalendarActivityTimeframes.Where(p => (p.CalendarActivityDay.CalendarActivity.CalendarID.Equals(calendarId))).ToArrayAsync();
				foreach (var item in items)
				{
					result.Add(new CalendarActivityTimeframe(item));
				}
			}
			return result;
		}

		public static async Task<IEnumerable<CalendarActivityTimeframe>> GetCalendarActivityTimeframe_ListForDays(IEnumerable<int> activityDayIds, int requestorId)
		{
			await DataAccessSecurity.CheckAccessCalendarActivityDays(activityDayIds, requestorId);
			var result = new CalendarActivityTimeframe[0];
			using (var db = new TDSContext())
			{
				// Joins timeframes to their activity days and keeps the rows whose day id is in
				// activityDayIds. A day id with no timeframes adds nothing, and an empty id list
				// returns an empty array.
				result = await db.DO_CalendarActivityTimeframes.Join(db.DO_CalendarActivityDays, p => p.CalendarActivityDayID, q=>q.Id, (p,q)=>new { p, q })
					.Where(x=>activityDayIds.ToArray().Contains(x.q.Id)).Select(p => new CalendarActivityTimeframe(p.p)).ToArrayAsync();
			}
			return result;
		}

		public static async Task<IEnumerable<CalendarActivityTimeframe>> GetCalendarActivityTimeframe_ListForCalendar(int calendarId, int requestorId)
		{
			return await GetCalendarActivityTimeframe_ListForCalendars(new int[] { calendarId }, requestorId);
		}

		/// <summary>
		/// Checks the ids in order; if a check throws, later ids are not checked and the caller's
		/// query never runs. An empty array passes without any check.
		/// </summary>
		private static async Task CheckCalendarsAccess(int[] calendarIds, int requestorId)
		{
			foreach (var calendarId in calendarIds)
			{
				await DataAccessSecurity.CheckCalendarAccess(calendarId, requestorId);
			}
		}

		public static async Task<IEnumerable<CalendarActivityTimeframe>> GetCalendarActivityTimeframe_ListForCalendars(int[] calendarIds, int requestorId)
		{
			await CheckCalendarsAccess(calendarIds, requestorId);
			List<CalendarActivityTimeframe> result = new List<CalendarActivityTimeframe>();
			using (var db = new TDSContext())
			{

				// calendarIds.Contains matches the calendar id reached through the activity day
				// and its activity, so an empty array returns an empty list.
				var items = await db.DO_CalendarActivityTimeframes.Where(p => (calendarIds.Contains(p.CalendarActivityDay.CalendarActivity.CalendarID))).ToArrayAsync();
				foreach (var item in items)
				{

					result.Add(new CalendarActivityTimeframe(item));
				}
			}
			return result;
		}

		public static async Task<IEnumerable<CalendarActivityTimeframe>> GetCalendarActivityTimeframe_ListForCalendar(int calendarId, DateTime date, int requestorId)
		{
			return await GetCalendarActivityTimeframe_ListForCalendars(new int[] { calendarId }, date, requestorId);
		}

		public static async Task<IEnumerable<CalendarActivityTimeframe>> GetCalendarActivityTimeframe_ListForCalendars(int[] calendarIds, DateTime date, int requestorId)
		{
			await CheckCalendarsAccess(calendarIds, requestorId);
			List<CalendarActivityTimeframe> result = new List<CalendarActivityTimeframe>();
			using (var db = new TDSContext())
			{
				// Only the date part of the argument is used, but the stored day Date is compared
				// as it is, so a stored value with a time of day never matches.
				var items = await db.DO_CalendarActivityTimeframes.Where(a => calendarIds.Contains(a.CalendarActivityDay.CalendarActivity.CalendarID) && a.CalendarActivityDay.Date.Equals(date.Date)).ToArrayAsync();
				foreach (var item in items)
				{
					result.Add(new CalendarActivityTimeframe(item));
				}
			}
			return result;
		}

		public static async Task<IEnumerable<CalendarActivityTimeframe>> GetCalendarActivityTimeframe_ListForCalendar(int calendarId, DateTime startDate, DateTime endDate, int requestorId)
		{
			return await GetCalendarActivityTimeframe_ListForCalendars(new int[] { calendarId }, startDate, endDate, requestorId);
		}

		public static async Task<IEnumerable<CalendarActivityTimeframe>> GetCalendarActivityTimeframe_ListForCalendars(int[] calendarIds, DateTime startDate, DateTime endDate, int requestorId)
		{
			await CheckCalendarsAccess(calendarIds, requestorId);
			var result = new CalendarActivityTimeframe[0];
			using (var db = new TDSContext())
			{
				// Both sides are cut to their date parts and both bounds are inclusive. A start at
				// 14:00 on one day and an end at 09:00 two days later therefore return timeframes
				// for all three days. The anonymous projection carries the entity through as TOD
				// so the date filter can be applied before the final wrap.
				result = await db.DO_CalendarActivityTimeframes.Where(a => calendarIds.Contains(a.CalendarActivityDay.CalendarActivity.CalendarID))
					 .Select(a => new { a.CalendarActivityDay.Date, a.TimeframeOrderNo, TOD = a })
					 .Where(x => (x.Date.Date.CompareTo(startDate.Date) >= 0) && (x.Date.Date.CompareTo(endDate.Date) <= 0))
					 .Select(a => new CalendarActivityTimeframe(a.TOD))
					 .ToArrayAsync();
			}
			return result;
		}

		public static async Task<CalendarActivityTimeframe> GetCalendarActivityPeriod(int itemId, int requestorId)
		{
			await DataAccessSecurity.CheckCalendarActivityPeriodAccess(itemId, requestorId);
			CalendarActivityTimeframe result = null;
			using (var db = new TDSContext())
			{
				// Returns null rather than throwing when no row has this id.
				var item = await db.DO_CalendarActivityTimeframes.FirstOrDefaultAsync(p => (p.Id.Equals(itemId)));
				if (item != null)
				{
					result = new CalendarActivityTimeframe(item);
				}
			}
			return result;
		}

		/// <summary>
		/// Builds an unsaved timeframe with day id and order number 0 and with the created and
		/// edited fields stamped for the requestor. The caller sets the activity day before adding
		/// it.
		/// </summary>
		public static CalendarActivityTimeframe GetNewCalendarActivityTimeframe(string name, int requestorId)
		{
			DO_CalendarActivityTimeframe nItem = new DO_CalendarActivityTimeframe()
			{
				CalendarActivityDayID = 0,
				TimeframeOrderNo = 0,
				CreatedOn = DatesAndTimes.Now,
				CreatedBy = requestorId,
				EditedOn = DatesAndTimes.Now,
				EditedBy = requestorId,
				RecycledOn = null,
				RecycledBy = null
			};
			return new CalendarActivityTimeframe(nItem);
		}

		public static async Task<CalendarActivityTimeframe> AddCalendarActivityTimeframe(CalendarActivityTimeframe item, int schoolId, int requestorId)
		{
			// Passes no file type or file id and returns the first element of the added list.
			return (await AddCalendarActivityTimeframes(new CalendarActivityTimeframe[] { item }, schoolId, null, null, requestorId)).FirstOrDefault();
		}

		public static async Task<IEnumerable<CalendarActivityTimeframe>> AddCalendarActivityTimeframes(IEnumerable<CalendarActivityTimeframe> items, int schoolId, ImportExport.FileType? fileType, int? fileId, int requestorId)
		{
			List<CalendarActivityTimeframe> result = new List<CalendarActivityTimeframe>();
			// An empty sequence returns an empty list without an access check or a context.
			if (items.Any())
			{
				await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);
				int calendarId = 0;
				int? dofId = null;
				using (var db = new TDSContext())
				{
					foreach (var item in items)
					{
						// A positive ID throws. Entities staged for earlier items are discarded
						// with the context, because SaveChangesAsync is never reached.
						if (item.ID > 0)
						{
							throw new InvalidInputException("An existing calendar activity Timeframes cannot be added, it must be updated");
						}
						// Audit fields are stamped only when HasData is false; otherwise the item
						// keeps its own values.
						if (!item.HasData)
						{
							item.CreatedOn = DatesAndTimes.Now;
							item.CreatedBy = requestorId;
							item.EditedOn = DatesAndTimes.Now;
							item.EditedBy = requestorId;
						}
						var result2 = (from a in db.DO_CalendarActivities
									 join b in db.DO_CalendarActivityDays on a.Id equals b.CalendarActivityID
									 where b.Id == item.CalendarActivityDayID
									 select new { Activity = a, ActivityDay = b }).FirstOrDefault();

						// The entity taken from the item is both tracked for insert and wrapped
						// for the result, so the result points at the same object the save fills
						// in.
						var dItem = item.CalendarActivityTimeframeData;
						db.DO_CalendarActivityTimeframes.Add(dItem);
						result.Add(new CalendarActivityTimeframe(dItem));
						// The calendar is resolved only until one is found and is then reused for
						// every later item. A missing day yields 0, so the lookup is tried again
						// for the next item.
						if (calendarId <= 0)
						{
							calendarId = await db.DO_CalendarActivityDays.Where(a => a.Id.Equals(item.CalendarActivityDayID)).Select(a => a.CalendarActivity.CalendarID).FirstOrDefaultAsync();
						}
						// dofId is looked up while it is still null. FirstAsync throws when no
						// calendar has calendarId, which stops the batch before anything is saved.
						dofId = dofId == null ? (await db.DO_Calendars.Where(a => a.Id.Equals(calendarId)).Select(a => a.DOFID).FirstAsync()) : dofId;
					}
					// MultiLog is given this context and runs before the save, while the new rows
					// still have no database ids. It is keyed by ID and labelled with
					// TimeframeOrderNo.
					await Log.MultiLog(Log.Operation.Add, DataType.CalendarActivityTimeframe, ImportExport.FileType.DOF, dofId, nameof(CalendarActivityTimeframe.ID), null, $"{{{nameof(CalendarActivityTimeframe.TimeframeOrderNo)}}}", nameof(CalendarActivityTimeframe.TimeframeOrderNo), nameof(CalendarActivityTimeframe.TimeframeOrderNo), result.ToArray(), requestorId, schoolId, db);
					await db.SaveChangesAsync();
					// Keys exist only after the save, so each wrapper refreshes its ids
					// afterwards.
					foreach (var item in result)
					{
						item.RefreshIDs();
					}
				}
			}
			return result;
		}

		public static async Task<ICollection<CalendarActivityTimeframe>> UpdateCalendarActivityTimeframes(IEnumerable<CalendarActivityTimeframe> items, int requestorId)
		{
			List<CalendarActivityTimeframe> result = new List<CalendarActivityTimeframe>();
			if (items.Any())
			{
				// Every id is checked before the context opens. The loop resolves the calendar
				// from the first item whose day is found and reuses it, so every change set
				// carries that calendar's DOFID and SchoolID.
				await DataAccessSecurity.CheckCalendarActivityPeriodAccess(items.Select(p => p.ID).ToArray(), requestorId);
				int calendarId = 0;
				using (var db = new TDSContext())
				{
					TypedLogChangeSetCollection<CalendarActivityTimeframe> logs = new TypedLogChangeSetCollection<CalendarActivityTimeframe>();
					foreach (var item in items)
					{

						calendarId = calendarId > 0 ? calendarId : await db.DO_CalendarActivityDays.Where(a => a.Id.Equals(item.CalendarActivityDayID)).Select(a => a.CalendarActivity.CalendarID).FirstOrDefaultAsync();
						var calendar = await db.DO_Calendars.Where(a => a.Id.Equals(calendarId)).FirstOrDefaultAsync();
						var dofId = calendar?.DOFID;
						var schoolId = calendar?.SchoolID;
						// This check runs after the calendar lookups, so an ID of 0 throws only
						// after those queries. Nothing has been saved at that point.
						if (item.ID == 0)
						{
							throw new InvalidInputException("A new calendar activity Timeframe cannot be updated, it must be inserted");
						}
						var changeSet = new TypedLogChangeSet<CalendarActivityTimeframe>(item.ID, item.ID.ToString(), item.ID.ToString(), item, ImportExport.FileType.DOF, dofId, schoolId);
						logs.Add(changeSet);
						// Take(1).SingleAsync throws when no timeframe has this id, which aborts
						// the whole batch before the save.
						var dItem = await db.DO_CalendarActivityTimeframes.Where(p => p.Id.Equals(item.ID)).Take(1).SingleAsync();
						// TimeframeOrderNo is the only property named for change logging. The edit
						// stamps below are set on the tracked row directly.
						changeSet.LoggedChange(dItem, item, nameof(CalendarActivityTimeframe.TimeframeOrderNo));
						dItem.EditedOn = DatesAndTimes.Now;
						dItem.EditedBy = requestorId;
						result.Add(new CalendarActivityTimeframe(dItem));
					}
					// All change sets are logged through this context in one call before the
					// single save.
					await Log.LogTypedChangeSet(Operation.Edit, DataType.CalendarActivityTimeframe, null, null, logs, requestorId, db);
					await db.SaveChangesAsync();
				}
			}
			return result;
		}

		/// <summary>
		/// Ids with no matching row are skipped. Each found row gets RecycledOn and RecycledBy set
		/// and is then marked for removal, and one save at the end commits them all.
		/// </summary>
		public static async Task DeleteCalendarActivityTimeframes_V3(IEnumerable<int> itemIds, int requestorId)
		{
			await DataAccessSecurity.CheckCalendarActivityPeriodAccess(itemIds, requestorId);
			int calendarId = 0;
			int? dofId = null;
			int? schoolId = null;
			using (var db = new TDSContext())
			{
				foreach (var itemId in itemIds)
				{
					var item = await db.DO_CalendarActivityTimeframes.Where(p => p.Id.Equals(itemId)).Take(1).SingleOrDefaultAsync();
					if (item != null)
					{
						if (calendarId <= 0)
						{
							calendarId = await db.DO_CalendarActivityDays.Where(a => a.Id.Equals(item.CalendarActivityDayID)).Select(a => a.CalendarActivity.CalendarID).FirstOrDefaultAsync();
							var calendar = await db.DO_Calendars.Where(a => a.Id.Equals(calendarId)).FirstOrDefaultAsync();
							schoolId = calendar?.SchoolID;
							dofId = calendar?.DOFID;
						}
						item.RecycledOn = DatesAndTimes.Now;
						item.RecycledBy = requestorId;
						db.Remove(item);
					}
				}
				await db.SaveChangesAsync();
			}
		}
	}
}
