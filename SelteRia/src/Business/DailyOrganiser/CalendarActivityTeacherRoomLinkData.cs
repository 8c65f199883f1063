/*
 * Reads and writes the rows that tie a teacher code and a room code to one calendar activity day,
 * and moves student rows onto or off those links. Every method is static and opens its own
 * TDSContext, so the database is the only thing calls share. Reads map entity rows into
 * CalendarActivityTeacherRoomLink models. Writes save each item in turn, record a typed change log
 * through Log, and then call UpdateLinkOrdersByDay to renumber Order within each touched day.
 * Recycling sets RecycledOn, restoring clears it, a hard delete is accepted only for an already
 * recycled row, and BuildLinkData rebuilds all links of one activity from CalActLinkage entries.
 */
using static SelteRia.Business.ImportExport;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;
using SelteRia.Logging;
using SelteRia.Model.Daily;
using ZenvaFen;
using ZenvaFen.Security.Errors;
namespace SelteRia.Business.DailyOrganiser
{
	/// <summary>
	/// The class holds no state, so calls can run in any order, but the write methods rely on the
	/// renumbering pass at their end to keep Order running 1 to n within each day.
	/// </summary>
	public class CalendarActivityTeacherRoomLinkData
	{
		#region Get
		/// <summary>
		/// Counts links whose activity day belongs, through its activity, to a calendar of the
		/// given school; recycled rows are counted too, as no RecycledOn condition is applied.
		/// </summary>
		public static async Task<int> GetCalendarActivityTeacherRoomLinkCount(int schoolId, int requestorId)
		{
			int result = 0;
			using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary, false, false))
				result = await db.DO_CalendarActivityTeacherRoomLinks.Where(a => a.CalendarActivityDay.CalendarActivity.Calendar.SchoolID == schoolId).CountAsync();
			return result;
		}

		/// <summary>
		/// Uses the same school filter as the count and returns every matching link, recycled or
		/// not, as a model.
		/// </summary>
		public static async Task<IEnumerable<CalendarActivityTeacherRoomLink>> GetCalendarActivityTeacherRoomLink_List(int schoolId, int requestorId)
		{
			List<CalendarActivityTeacherRoomLink> results = new List<CalendarActivityTeacherRoomLink>();
			using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary, false, false))
			{
				var data = await db.DO_CalendarActivityTeacherRoomLinks.Where(a => a.CalendarActivityDay.CalendarActivity.Calendar.SchoolID == schoolId).ToArrayAsync();
				foreach (var item in data)
					results.Add(new CalendarActivityTeacherRoomLink(item));
			}
			return results;
		}

		/// <summary>
		/// When notRecycled is false the second condition is always true, so this returns the same
		/// rows as the overload above; when true, rows with a RecycledOn value are left out.
		/// </summary>
		public static async Task<IEnumerable<CalendarActivityTeacherRoomLink>> GetCalendarActivityTeacherRoomLink_List(int schoolId, bool notRecycled, int requestorId)
		{
			List<CalendarActivityTeacherRoomLink> results = new List<CalendarActivityTeacherRoomLink>();
			using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary, false, false))
			{
				var data = await db.DO_CalendarActivityTeacherRoomLinks.Where(a => a.CalendarActivityDay.CalendarActivity.Calendar.SchoolID == schoolId && (!notRecycled || a.RecycledOn == null)).ToArrayAsync();
				foreach (var item in data)
					results.Add(new CalendarActivityTeacherRoomLink(item));
			}
			return results;
		}

		/// <summary>
		/// Wraps the id in a one-element array so the single-calendar and multi-calendar forms
		/// share one query.
		/// </summary>
		public static async Task<IEnumerable<CalendarActivityTeacherRoomLink>> GetCalendarActivityTeacherRoomLink_ListForCalendar(int calendarId, int requestorId)
		{
			return await GetCalendarActivityTeacherRoomLink_ListForCalendars(new int[] { calendarId }, requestorId);
		}

		/// <summary>
		/// Returns the links of all listed calendars, recycled ones included; an empty array yields
		/// an empty list, since Contains then matches nothing.
		/// </summary>
		public static async Task<IEnumerable<CalendarActivityTeacherRoomLink>> GetCalendarActivityTeacherRoomLink_ListForCalendars(int[] calendarIds, int requestorId)
		{
			List<CalendarActivityTeacherRoomLink> results = new List<CalendarActivityTeacherRoomLink>();
			using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary, false, false))
			{
				// actdays -> actlinks
				var data = await db.DO_CalendarActivityTeacherRoomLinks.Include(a => a.CalendarActivityDay).Where(a => calendarIds.Contains(a.CalendarActivityDay.CalendarActivity.Calendar.Id)).ToArrayAsync();
				// Date is not a column of the link, so it is copied from the activity day that the
				// Include loads with each link. Results are sorted by day id, not by date or
				// Order.
				results.AddRange(data.Select(a => new CalendarActivityTeacherRoomLink(a) { Date = a.CalendarActivityDay.Date }).OrderBy(a => a.CalendarActivityDayID));
			}
			return results;
		}

		public static async Task<IEnumerable<CalendarActivityTeacherRoomLink>> GetCalendarActivityTeacherRoomLink_ListForCalendar(int calendarId, DateTime date, int requestorId)
		{
			return await GetCalendarActivityTeacherRoomLink_ListForCalendars(new int[] { calendarId }, date, requestorId);
		}

		/// <summary>
		/// Reuses the multi-calendar query and filters in memory, so every link of the calendars is
		/// fetched before the date is applied.
		/// </summary>
		public static async Task<IEnumerable<CalendarActivityTeacherRoomLink>> GetCalendarActivityTeacherRoomLink_ListForCalendars(int[] calendarIds, DateTime date, int requestorId)
		{
			List<CalendarActivityTeacherRoomLink> results = new List<CalendarActivityTeacherRoomLink>();
			using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary, false, false))
			{
				// actdays -> actlinks
				var data = await GetCalendarActivityTeacherRoomLink_ListForCalendars(calendarIds, requestorId);
				// Only the date part is compared, so a day stored at midnight matches a date
				// argument of the same day at 15:30. Within that day, rows follow Order.
				results.AddRange(data.Where(a => a.Date.Date == date.Date).OrderBy(a => a.Order));
			}
			return results;
		}

		public static async Task<IEnumerable<CalendarActivityTeacherRoomLink>> GetCalendarActivityTeacherRoomLink_ListForCalendar(int calendarId, DateTime startDate, DateTime endDate, int requestorId)
		{
			return await GetCalendarActivityTeacherRoomLink_ListForCalendars(new int[] { calendarId }, startDate, endDate, requestorId);
		}

		/// <summary>
		/// Fetches every link of the calendars through the multi-calendar query, then keeps a date
		/// range in memory.
		/// </summary>
		public static async Task<IEnumerable<CalendarActivityTeacherRoomLink>> GetCalendarActivityTeacherRoomLink_ListForCalendars(int[] calendarIds, DateTime startDate, DateTime endDate, int requestorId)
		{
			List<CalendarActivityTeacherRoomLink> results = new List<CalendarActivityTeacherRoomLink>();
			using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary, false, false))
			{
				// actdays -> actlinks
				var data = await GetCalendarActivityTeacherRoomLink_ListForCalendars(calendarIds, requestorId);
				// Both ends are inclusive and compared by date part only: a start at 14:00 on one
				// day and an end at 09:00 two days later keep the links on all three days. Rows
				// are sorted by day id.
				results.AddRange(data.Where(a => a.Date.Date >= startDate.Date && a.Date.Date <= endDate.Date).OrderBy(a => a.CalendarActivityDayID));
			}
			return results;
		}


		/// <summary>
		/// Runs the ownership check for the requestor before any read, and returns null when no row
		/// has the id.
		/// </summary>
		public static async Task<CalendarActivityTeacherRoomLink> GetCalendarActivityTeacherRoomLink(int itemId, int requestorId)
		{
			await DataAccessSecurity.ValidataUserOwnsDOCalendarActivityTeacherRoomLinkArchives(itemId, requestorId);

			CalendarActivityTeacherRoomLink result = null;
			using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary, false, false))
			{
				var item = await db.DO_CalendarActivityTeacherRoomLinks.Where(p => p.Id.Equals(itemId)).FirstOrDefaultAsync();

				if (item != null)
				{
					result = new CalendarActivityTeacherRoomLink(item);
				}
			}
			return result;
		}

		/// <summary>
		/// Builds an unsaved model in memory with Id 0, no day, null codes and Order 0, stamped as
		/// created and edited now by the requestor; nothing is written to the database.
		/// </summary>
		public static CalendarActivityTeacherRoomLink GetNewCalendarActivityTeacherRoomLink(string name, int requestorId)
		{

			DO_CalendarActivityTeacherRoomLink data = new DO_CalendarActivityTeacherRoomLink()
			{
				Id = 0,
				CalendarActivityDayID = 0,
				TeacherCode = null,
				RoomCode = null,
				Order = 0,
				CreatedOn = DatesAndTimes.Now,
				CreatedBy = requestorId,
				EditedOn = DatesAndTimes.Now,
				EditedBy = requestorId,
				RecycledOn = null,
				RecycledBy = null,
			};
			return new CalendarActivityTeacherRoomLink(data);
		}
		#endregion

		#region Add
		/// <summary>
		/// Forwards with no file type or file id, so the log entry falls back to the row count of
		/// the insert; returns the first result, or null when nothing was added.
		/// </summary>
		public static async Task<CalendarActivityTeacherRoomLink> AddCalendarActivityTeacherRoomLink(CalendarActivityTeacherRoomLink item, int schoolId, int requestorId)
		{
			return (await AddCalendarActivityTeacherRoomLinks(new CalendarActivityTeacherRoomLink[] { item }, schoolId, null, null, requestorId)).FirstOrDefault();
		}

		/// <summary>
		/// Null or empty input returns an empty list without opening a context. Each item is
		/// inserted and saved on its own, so a failure part way leaves the earlier items committed.
		/// </summary>
		public static async Task<IEnumerable<CalendarActivityTeacherRoomLink>> AddCalendarActivityTeacherRoomLinks(IEnumerable<CalendarActivityTeacherRoomLink> items, int schoolId, FileType? fileType, int? fileId, int requestorId)
		{

			List<CalendarActivityTeacherRoomLink> results = new List<CalendarActivityTeacherRoomLink>();
			if (!(items?.Any() ?? false))
				return results;

			using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary, false, false))
			{
				foreach (var item in items)
				{
					// New rows start with Order 0 and with empty strings in place of null codes;
					// the real Order comes from the renumbering further down.
					var data = new DO_CalendarActivityTeacherRoomLink()
					{
						Id = 0,
						CalendarActivityDayID = item.CalendarActivityDayID,
						RoomCode = item.RoomCode ?? "",
						TeacherCode = item.TeacherCode ?? "",
						Order = 0,
						CreatedOn = DatesAndTimes.Now,
						CreatedBy = requestorId,
						EditedOn = DatesAndTimes.Now,
						EditedBy = requestorId,
					};
					db.DO_CalendarActivityTeacherRoomLinks.Add(data);
					// Saving here makes the database generate data.Id, which the read-back and the
					// student links below need. SaveChangesAsync returns the number of rows
					// written, which is kept as edId for the log.
					int edId = await db.SaveChangesAsync();

					// The stored row is read back by its new Id and wrapped as the returned model,
					// so its Order is the value from before renumbering.
					results.Add(new CalendarActivityTeacherRoomLink(await db.DO_CalendarActivityTeacherRoomLinks.Where(a => a.Id.Equals(data.Id)).FirstOrDefaultAsync()));

					// Each entry of Students is a student row id; ids with no row are skipped, and
					// the others are pointed at the new link by foreign key and saved one by one.
					foreach (var student in item.Students)
					{
						var cas = await db.DO_CalendarActivityStudents.Where(a => a.Id.Equals(student)).FirstOrDefaultAsync();
						if (cas != null)
						{
							cas.CalendarActivityTeacherRoomLinkID = data.Id;
							await db.SaveChangesAsync();
						}
					}
					// Collects the day ids of all input items and of all results so far, without
					// repeats. UpdateLinkOrdersByDay then numbers each such day's links 1, 2, 3 in
					// a separate context, which only sees rows already saved above.
					int[] ids = items.Select(a => a.CalendarActivityDayID).Union(results.Select(a => a.CalendarActivityDayID)).Distinct().ToArray();
					await UpdateLinkOrdersByDay(ids);

					// update change log
					TypedLogChangeSetCollection<CalendarActivityTeacherRoomLink> logChanges = new TypedLogChangeSetCollection<CalendarActivityTeacherRoomLink>();
					TypedLogChangeSet<CalendarActivityTeacherRoomLink> logChangeTrail = new TypedLogChangeSet<CalendarActivityTeacherRoomLink>(0, null, null, null);
					// The trail gets an "Id" entry for every link in results, not only the current
					// one, so with two items the second log call carries both ids.
					foreach (var logItem in results)
						logChangeTrail.DoCheck("Id", null, logItem.ID.ToString());

					logChanges.Add(logChangeTrail);


					// With no fileId, the row count from the insert is passed instead; inserting a
					// single link saves one row, giving 1.
					int? dofId = fileId ?? edId;
					await Log.LogTypedChangeSet(Log.Operation.Edit, Log.DataType.CalendarActivityTeacherRoomLink, fileType, dofId, logChanges, requestorId, schoolId, db);
					await db.SaveChangesAsync();
				}
			}

			return results;
		}
		#endregion

		#region Add V3
		/// <summary>
		/// Follows the same steps as AddCalendarActivityTeacherRoomLinks; the only difference is
		/// that students are attached through the navigation property rather than the foreign key
		/// value.
		/// </summary>
		public static async Task<IEnumerable<CalendarActivityTeacherRoomLink>> AddCalendarActivityTeacherRoomLinks_V3(IEnumerable<CalendarActivityTeacherRoomLink> items, int schoolId, FileType? fileType, int? fileId, int requestorId)
		{

			List<CalendarActivityTeacherRoomLink> results = new List<CalendarActivityTeacherRoomLink>();
			if (!(items?.Any() ?? false))
				return results;

			using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary, false, false))
			{
				foreach (var item in items)
				{
					var data = new DO_CalendarActivityTeacherRoomLink()
					{
						Id = 0,
						CalendarActivityDayID = item.CalendarActivityDayID,
						RoomCode = item.RoomCode ?? "",
						TeacherCode = item.TeacherCode ?? "",
						Order = 0,
						CreatedOn = DatesAndTimes.Now,
						CreatedBy = requestorId,
						EditedOn = DatesAndTimes.Now,
						EditedBy = requestorId,
					};
					db.DO_CalendarActivityTeacherRoomLinks.Add(data);
					int edId = await db.SaveChangesAsync();

					results.Add(new CalendarActivityTeacherRoomLink(await db.DO_CalendarActivityTeacherRoomLinks.Where(a => a.Id.Equals(data.Id)).FirstOrDefaultAsync()));

					foreach (var student in item.Students)
					{
						var cas = await db.DO_CalendarActivityStudents.Where(a => a.Id.Equals(student)).FirstOrDefaultAsync();
						if (cas != null)
						{
							// Assigning the tracked entity lets EF Core take the foreign key from
							// data when it saves; data already holds its generated Id at this
							// point.
							cas.CalendarActivityTeacherRoomLink = data;
							await db.SaveChangesAsync();
						}
					}
					int[] ids = items.Select(a => a.CalendarActivityDayID).Union(results.Select(a => a.CalendarActivityDayID)).Distinct().ToArray();
					await UpdateLinkOrdersByDay(ids);

					// update change log
					TypedLogChangeSetCollection<CalendarActivityTeacherRoomLink> logChanges = new TypedLogChangeSetCollection<CalendarActivityTeacherRoomLink>();
					TypedLogChangeSet<CalendarActivityTeacherRoomLink> logChangeTrail = new TypedLogChangeSet<CalendarActivityTeacherRoomLink>(0, null, null, null);
					foreach (var logItem in results)
						logChangeTrail.DoCheck("Id", null, logItem.ID.ToString());

					logChanges.Add(logChangeTrail);


					int? dofId = fileId ?? edId;
					await Log.LogTypedChangeSet(Log.Operation.Edit, Log.DataType.CalendarActivityTeacherRoomLink, fileType, dofId, logChanges, requestorId, schoolId, db);
					await db.SaveChangesAsync();
				}
			}
			return results;
		}
		#endregion

		#region "Update"
		/// <summary>
		/// Forwards with no file type or file id, so the edit stamp comes from the clock and the
		/// requestor; returns null when the id has no row or nothing changed.
		/// </summary>
		public static async Task<CalendarActivityTeacherRoomLink> UpdateCalendarActivityTeacherRoomLink(CalendarActivityTeacherRoomLink item, int requestorId)
		{
			return (await UpdateCalendarActivityTeacherRoomLinks(new CalendarActivityTeacherRoomLink[] { item }, null, null, requestorId)).FirstOrDefault();
		}

		/// <summary>
		/// Null or empty input returns an empty list. Items whose ID has no row are skipped, and a
		/// found row appears in the results only when a field change was recorded.
		/// </summary>
		public static async Task<IEnumerable<CalendarActivityTeacherRoomLink>> UpdateCalendarActivityTeacherRoomLinks(IEnumerable<CalendarActivityTeacherRoomLink> items, FileType? fileType, int? fileId, int requestorId)
		{

			List<CalendarActivityTeacherRoomLink> results = new List<CalendarActivityTeacherRoomLink>();
			if (!(items?.Any() ?? false))
				return results;

			using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary, false, false))
			{
				foreach (var item in items)
				{
					int? dofId = fileId;

					var data = await db.DO_CalendarActivityTeacherRoomLinks.Where(a => a.Id.Equals(item.ID)).FirstOrDefaultAsync();

					if (data != null)
					{
						TypedLogChangeSetCollection<CalendarActivityTeacherRoomLink> logChanges = new TypedLogChangeSetCollection<CalendarActivityTeacherRoomLink>();
						TypedLogChangeSet<CalendarActivityTeacherRoomLink> logChangeTrail = new TypedLogChangeSet<CalendarActivityTeacherRoomLink>(item.ID, null, null, null);

						// Each differing field is logged with its old and new text and then copied
						// onto the row; null incoming codes are stored as empty strings.
						if (!data.CalendarActivityDayID.Equals(item.CalendarActivityDayID))
						{
							logChangeTrail.DoCheck("CalendarActivityDay", data.CalendarActivityDayID.ToString(), item.CalendarActivityDayID.ToString());
							data.CalendarActivityDayID = item.CalendarActivityDayID;
						}
						if (!data.RoomCode.Equals(item.RoomCode))
						{
							logChangeTrail.DoCheck("Room", data.RoomCode, item.RoomCode);
							data.RoomCode = item.RoomCode ?? "";
						}
						if (!data.TeacherCode.Equals(item.TeacherCode))
						{
							logChangeTrail.DoCheck("Teacher", data.TeacherCode, item.TeacherCode);
							data.TeacherCode = item.TeacherCode ?? "";
						}
						// Order is compared and written here;
						// UpdateCalendarActivityTeacherRoomLinks_V3 leaves it untouched.
						if (!data.Order.Equals(item.Order))
						{
							logChangeTrail.DoCheck("Teacher Order", data.Order.ToString(), item.Order.ToString());
							data.Order = item.Order;
						}

						// When a fileId is given, it is looked up as a DO_Calendars id and that
						// calendar's creation time and creator become the edit stamp; with no
						// fileId, or no such calendar, the current time and the requestor are
						// used.
						DO_Calendar dofCalendar = fileId == null ? null : await db.DO_Calendars.Where(a => a.Id == dofId).FirstOrDefaultAsync();
						data.EditedOn = dofCalendar == null ? DatesAndTimes.Now : DatesAndTimes.ToDate(dofCalendar.CreatedOn);
						data.EditedBy = dofCalendar == null ? requestorId : dofCalendar.CreatedBy;

						// Student reassignment and all saving run only when the field comparison
						// found a change, so an item that differs only in its student list moves
						// no students and adds no result.
						if (logChangeTrail.Count > 0)
						{

							// clear all old assignments 
							var oldStudents = db.DO_CalendarActivityStudents.Where(a => a.CalendarActivityTeacherRoomLink.Id.Equals(data.Id));
							// Students currently on this link but missing from item.Students are
							// detached and logged as removed.
							foreach (var oldStudent in oldStudents)
							{
								if (!item.Students.Contains(oldStudent.Id))
								{
									oldStudent.CalendarActivityTeacherRoomLinkID = null;
									logChangeTrail.DoCheck("Student Removed", oldStudent.Id.ToString(), "");
								}
							}
							// reset new assignments 
							foreach (var student in item.Students)
							{
								// Every listed student id that has a row is put on this link; only
								// students not already on it are logged as added.
								var newStudent = await db.DO_CalendarActivityStudents.Where(a => a.Id.Equals(student)).FirstOrDefaultAsync();
								if (newStudent != null)
								{

									if (newStudent.CalendarActivityTeacherRoomLinkID != data.Id)
										logChangeTrail.DoCheck("Student Added", "", newStudent.Id.ToString());
									newStudent.CalendarActivityTeacherRoomLinkID = data.Id;
								}
							}


							// One save covers the field edits and the student moves; its row count
							// becomes the fallback file id for the log.
							int edId = await db.SaveChangesAsync();
							results.Add(new CalendarActivityTeacherRoomLink(data));

							logChanges.Add(logChangeTrail);

							dofId = fileId ?? edId;
							// The school for the log entry is read through the day, activity and
							// calendar of the updated row.
							await Log.LogTypedChangeSet(Log.Operation.Edit, Log.DataType.CalendarActivityTeacherRoomLink, fileType, dofId, logChanges, requestorId, data.CalendarActivityDay.CalendarActivity.Calendar.SchoolID, db);
							await db.SaveChangesAsync();
						}
					}
				}

				// Renumbering runs once, after all items, over the day ids carried by the input
				// items and the results.
				int[] ids = items.Select(a => a.CalendarActivityDayID).Union(results.Select(a => a.CalendarActivityDayID)).Distinct().ToArray();
				await UpdateLinkOrdersByDay(ids);
			}
			return results;
		}
		#endregion

		#region Update V3
		/// <summary>
		/// Same flow as UpdateCalendarActivityTeacherRoomLinks, except that Order is neither
		/// compared nor written, so only day, room, teacher and students can change here.
		/// </summary>
		public static async Task<IEnumerable<CalendarActivityTeacherRoomLink>> UpdateCalendarActivityTeacherRoomLinks_V3(IEnumerable<CalendarActivityTeacherRoomLink> items, FileType? fileType, int? fileId, int requestorId)
		{

			List<CalendarActivityTeacherRoomLink> results = new List<CalendarActivityTeacherRoomLink>();
			if (!(items?.Any() ?? false))
				return results;

			using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary, false, false))
			{
				foreach (var item in items)
				{
					int? dofId = fileId;

					var data = await db.DO_CalendarActivityTeacherRoomLinks.Where(a => a.Id.Equals(item.ID)).FirstOrDefaultAsync();

					if (data != null)
					{
						TypedLogChangeSetCollection<CalendarActivityTeacherRoomLink> logChanges = new TypedLogChangeSetCollection<CalendarActivityTeacherRoomLink>();
						TypedLogChangeSet<CalendarActivityTeacherRoomLink> logChangeTrail = new TypedLogChangeSet<CalendarActivityTeacherRoomLink>(item.ID, null, null, null);

						if (!data.CalendarActivityDayID.Equals(item.CalendarActivityDayID))
						{
							logChangeTrail.DoCheck("CalendarActivityDay", data.CalendarActivityDayID.ToString(), item.CalendarActivityDayID.ToString());
							data.CalendarActivityDayID = item.CalendarActivityDayID;
						}
						if (!data.RoomCode.Equals(item.RoomCode))
						{
							logChangeTrail.DoCheck("Room", data.RoomCode, item.RoomCode);
							data.RoomCode = item.RoomCode ?? "";
						}
						if (!data.TeacherCode.Equals(item.TeacherCode))
						{
							logChangeTrail.DoCheck("Teacher", data.TeacherCode, item.TeacherCode);
							data.TeacherCode = item.TeacherCode ?? "";
						}
						DO_Calendar dofCalendar = fileId == null ? null : await db.DO_Calendars.Where(a => a.Id == dofId).FirstOrDefaultAsync();
						data.EditedOn = dofCalendar == null ? DatesAndTimes.Now : DatesAndTimes.ToDate(dofCalendar.CreatedOn);
						data.EditedBy = dofCalendar == null ? requestorId : dofCalendar.CreatedBy;

						if (logChangeTrail.Count > 0)
						{

							// clear all old assignments 
							var oldStudents = db.DO_CalendarActivityStudents.Where(a => a.CalendarActivityTeacherRoomLink.Id.Equals(data.Id));
							foreach (var oldStudent in oldStudents)
							{
								if (!item.Students.Contains(oldStudent.Id))
								{
									oldStudent.CalendarActivityTeacherRoomLinkID = null;
									logChangeTrail.DoCheck("Student Removed", oldStudent.Id.ToString(), "");
								}
							}
							// reset new assignments 
							foreach (var student in item.Students)
							{
								var newStudent = await db.DO_CalendarActivityStudents.Where(a => a.Id.Equals(student)).FirstOrDefaultAsync();
								if (newStudent != null)
								{

									if (newStudent.CalendarActivityTeacherRoomLinkID != data.Id)
										logChangeTrail.DoCheck("Student Added", "", newStudent.Id.ToString());
									newStudent.CalendarActivityTeacherRoomLinkID = data.Id;
								}
							}

							int edId = await db.SaveChangesAsync();
							results.Add(new CalendarActivityTeacherRoomLink(data));

							logChanges.Add(logChangeTrail);

							dofId = fileId ?? edId;
							await Log.LogTypedChangeSet(Log.Operation.Edit, Log.DataType.CalendarActivityTeacherRoomLink, fileType, dofId, logChanges, requestorId, data.CalendarActivityDay.CalendarActivity.Calendar.SchoolID, db);
							await db.SaveChangesAsync();
						}
					}
				}

				int[] ids = items.Select(a => a.CalendarActivityDayID).Union(results.Select(a => a.CalendarActivityDayID)).Distinct().ToArray();
				await UpdateLinkOrdersByDay(ids);
			}
			return results;
		}
		#endregion

		#region "Delete/Restore"
		public static async Task RecycleCalendarActivityTeacherRoomLink(int itemId, int requestorId)
		{
			await RecycleCalendarActivityTeacherRoomLinks(new int[] { itemId }, requestorId);
		}

		/// <summary>
		/// Every id goes through the ownership check before the context opens, so if a check
		/// throws, no row has been recycled yet.
		/// </summary>
		public static async Task RecycleCalendarActivityTeacherRoomLinks(IEnumerable<int> itemIds, int requestorId)
		{
			if (!(itemIds?.Any() ?? false))
				return;

			foreach (var checkId in itemIds)
				await DataAccessSecurity.ValidataUserOwnsDOCalendarActivityTeacherRoomLinkArchives(checkId, requestorId);
			using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary, false, false))
			{
				foreach (var itemId in itemIds)
				{
					var data = await db.DO_CalendarActivityTeacherRoomLinks.Where(a => a.Id.Equals(itemId)).FirstOrDefaultAsync();
					if (data != null)
					{
						// Rows already recycled are skipped, which keeps their original RecycledOn
						// and RecycledBy; ids with no row are skipped as well.
						if (data.RecycledOn != null)
							continue;

						data.RecycledOn = DatesAndTimes.Now;
						data.RecycledBy = requestorId;
						data.EditedOn = DatesAndTimes.Now;
						data.EditedBy = requestorId;

						await db.SaveChangesAsync();

						// update change log
						TypedLogChangeSetCollection<CalendarActivityTeacherRoomLink> logChanges = new TypedLogChangeSetCollection<CalendarActivityTeacherRoomLink>();
						// The trail is created with id 0 and gets no entries before it is logged.
						TypedLogChangeSet<CalendarActivityTeacherRoomLink> logChangeTrail = new TypedLogChangeSet<CalendarActivityTeacherRoomLink>(0, null, null, null);

						logChanges.Add(logChangeTrail);
						await Log.LogTypedChangeSet(Log.Operation.Edit, Log.DataType.CalendarActivityTeacherRoomLink, null, null, logChanges, requestorId, data.CalendarActivityDay.CalendarActivity.Calendar.SchoolID, db);
					}
				}
			}
		}
		public static async Task RestoreCalendarActivityTeacherRoomLink(int itemId, int requestorId)
		{
			await RestoreCalendarActivityTeacherRoomLinks(new int[] { itemId }, requestorId);
		}

		/// <summary>
		/// Mirrors the recycle pass: ownership checks come first, then each recycled row has
		/// RecycledOn and RecycledBy cleared and gets a new edit stamp.
		/// </summary>
		public static async Task RestoreCalendarActivityTeacherRoomLinks(IEnumerable<int> itemIds, int requestorId)
		{
			if (!(itemIds?.Any() ?? false))
				return;

			foreach (var checkId in itemIds)
				await DataAccessSecurity.ValidataUserOwnsDOCalendarActivityTeacherRoomLinkArchives(checkId, requestorId);
			using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary, false, false))
			{
				foreach (var itemId in itemIds)
				{
					var data = await db.DO_CalendarActivityTeacherRoomLinks.Where(a => a.Id.Equals(itemId)).FirstOrDefaultAsync();
					if (data != null)
					{
						// Rows that are not recycled are left unchanged.
						if (data.RecycledOn == null)
							continue;

						data.RecycledOn = null;
						data.RecycledBy = null;
						data.EditedOn = DatesAndTimes.Now;
						data.EditedBy = requestorId;

						await db.SaveChangesAsync();

						// update change log
						TypedLogChangeSetCollection<CalendarActivityTeacherRoomLink> logChanges = new TypedLogChangeSetCollection<CalendarActivityTeacherRoomLink>();
						TypedLogChangeSet<CalendarActivityTeacherRoomLink> logChangeTrail = new TypedLogChangeSet<CalendarActivityTeacherRoomLink>(0, null, null, null);

						logChanges.Add(logChangeTrail);
						await Log.LogTypedChangeSet(Log.Operation.Edit, Log.DataType.CalendarActivityTeacherRoomLink, null, null, logChanges, requestorId, data.CalendarActivityDay.CalendarActivity.Calendar.SchoolID, db);
					}
				}
			}
		}

		public static async Task DeleteCalendarActivityTeacherRoomLink(int itemId, int requestorId)
		{
			await DeleteCalendarActivityTeacherRoomLinks(new int[] { itemId }, requestorId);
		}

		/// <summary>
		/// Ownership checks run for every id first. Each delete is saved on its own, so if a later
		/// id is still live and throws, the earlier deletions stay committed.
		/// </summary>
		public static async Task DeleteCalendarActivityTeacherRoomLinks(IEnumerable<int> itemIds, int requestorId)
		{
			if (!(itemIds?.Any() ?? false))
				return;

			foreach (var checkId in itemIds)
				await DataAccessSecurity.ValidataUserOwnsDOCalendarActivityTeacherRoomLinkArchives(checkId, requestorId);
			using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary, false, false))
			{
				foreach (var itemId in itemIds)
				{
					var data = await db.DO_CalendarActivityTeacherRoomLinks.Where(a => a.Id.Equals(itemId)).FirstOrDefaultAsync();
					if (data != null)
					{
						if (data.RecycledOn == null)
							throw new InvalidInputException("Delete Failed - Item must be recycled before being deleted");

						// The school id is read while the row is still attached, before Remove.
						int schoolId = data.CalendarActivityDay.CalendarActivity.Calendar.SchoolID;
						db.DO_CalendarActivityTeacherRoomLinks.Remove(data);

						// update change log
						await Log.MultiLog(Log.Operation.Delete, Log.DataType.CalendarActivityTeacherRoomLink, null, null, "Id", null, null, null, "Id", new[] { data }, requestorId, schoolId, db);
						await db.SaveChangesAsync();
					}
				}
			}
		}
		#endregion


		#region "Delete/Restore V3"
		/// <summary>
		/// Same checks, order of steps and recycle rule as DeleteCalendarActivityTeacherRoomLinks.
		/// </summary>
		public static async Task DeleteCalendarActivityTeacherRoomLinks_V3(IEnumerable<int> itemIds, int requestorId)
		{
			if (!(itemIds?.Any() ?? false))
				return;

			foreach (var checkId in itemIds)
				await DataAccessSecurity.ValidataUserOwnsDOCalendarActivityTeacherRoomLinkArchives(checkId, requestorId);
			using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary, false, false))
			{
				foreach (var itemId in itemIds)
				{
					var data = await db.DO_CalendarActivityTeacherRoomLinks.Where(a => a.Id.Equals(itemId)).FirstOrDefaultAsync();
					if (data != null)
					{
						if (data.RecycledOn == null)
							throw new InvalidInputException("Delete Failed - Item must be recycled before being deleted");

						int schoolId = data.CalendarActivityDay.CalendarActivity.Calendar.SchoolID;
						db.DO_CalendarActivityTeacherRoomLinks.Remove(data);

						// update change log
						await Log.MultiLog(Log.Operation.Delete, Log.DataType.CalendarActivityTeacherRoomLink, null, null, "Id", null, null, null, "Id", new[] { data }, requestorId, schoolId, db);
						await db.SaveChangesAsync();
					}
				}
			}
		}
		#endregion

		#region Assistance Functions
		/// <summary>
		/// Reconciles every day of one activity with the supplied linkages, matching links by room
		/// code and teacher code together. A linkage whose DayID is 0 applies to every day; any
		/// other DayID applies only to the day with that id.
		/// </summary>
		public static async Task BuildLinkData(int activityId, IEnumerable<CalActLinkage> linkages, int requestorId)
		{
			using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary, false, false))
			{
				DO_CalendarActivityDay[] days = await db.DO_CalendarActivityDays.Where(a => a.CalendarActivityID == activityId).ToArrayAsync();
				for (int i = 0; i < days.Length; i++)
				{
					var actDay = days[i];

					// The day's stored links and student rows are loaded once and reused by every
					// linkage below.
					DO_CalendarActivityTeacherRoomLink[] existing = await db.DO_CalendarActivityTeacherRoomLinks.Where(a => a.CalendarActivityDayID == actDay.Id).ToArrayAsync();
					// students to remove access
					DO_CalendarActivityStudent[] studentLinks = await db.DO_CalendarActivityStudents.Where(a => a.CalendarActivityDayID == actDay.Id).ToArrayAsync();

					// This is a left join: each linkage is paired with every stored link of the
					// same room and teacher, or with null when there is none, and is kept only if
					// its DayID is this day or 0. With linkages (R1,T1,0) and (R2,T2,this day) on
					// a day holding only an R1/T1 link, the first reuses that link and the second
					// creates a new one.
					foreach (var entry in linkages.GroupJoin(existing, a => new { a.RoomCode, a.TeacherCode }, b => new { b.RoomCode, b.TeacherCode }, (a, b2) => new { a, b2 })
																	.SelectMany(a => a.b2.DefaultIfEmpty(), (a, b) => new { a, b })
																	.Where((a) => a.a.a.DayID == actDay.Id || a.a.a.DayID == 0)
																	.Select(a => new { CalendarActivityLink = a.a.a, ActivityLink = a.b }))
					{
						// A null match means a new link for this day, with empty strings for null
						// codes and Order left at its default.
						DO_CalendarActivityTeacherRoomLink activityLink = entry.ActivityLink ?? new DO_CalendarActivityTeacherRoomLink()
						{
							CalendarActivityDayID = actDay.Id,
							RoomCode = entry.CalendarActivityLink.RoomCode ?? "",
							TeacherCode = entry.CalendarActivityLink.TeacherCode ?? "",
							CreatedBy = requestorId,
							CreatedOn = DatesAndTimes.Now,
							EditedBy = requestorId,
							EditedOn = DatesAndTimes.Now
						};

						// Is new
						if (entry.ActivityLink == null)
						{
							db.DO_CalendarActivityTeacherRoomLinks.Add(activityLink);
						}

						// Listed students are attached through the navigation property, so a new
						// link that has no Id yet still works; an unlisted student is detached
						// only when the link already has a database Id and the student points to
						// it.
						foreach (var student in studentLinks)
						{
							if (entry.CalendarActivityLink.Students.Contains(student.Id))
							{
								student.CalendarActivityTeacherRoomLink = activityLink;
							}
							else if (activityLink.Id > 0 && student.CalendarActivityTeacherRoomLinkID == activityLink.Id)
							{
								student.CalendarActivityTeacherRoomLinkID = null;
							}
						}

					}
					// entries with no linkage a.b == null
					db.DO_CalendarActivityTeacherRoomLinks.RemoveRange(existing.GroupJoin(linkages, a => new { a.RoomCode, a.TeacherCode }, b => new { b.RoomCode, b.TeacherCode }, (a, b2) => new { a, b2 })
						.SelectMany(a => a.b2.DefaultIfEmpty(), (a, b) => new { a, b })
						.Where((a) => a.b == null)
						.Select(a => a.a.a));
				}
				// By this point, each day's stored links with no linkage of the same room and
				// teacher have been removed; that removal ignores DayID, so a link matched only by
				// a linkage for another day is kept. This single save commits the additions,
				// student moves and removals for all days.
				await db.SaveChangesAsync();
			}
		}

		/// <summary>
		/// Numbers the links of each activity 1 to n as one sequence across all its days, in the
		/// order the list was loaded: an activity whose two days hold two and three links gets 1 to
		/// 5. Each activity is saved separately.
		/// </summary>
		public static async Task UpdateLinkOrders(int[] calendarActivityId)
		{
			using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary, false, false))
			{
				foreach (var id in calendarActivityId)
				{
					var data = await db.DO_CalendarActivityTeacherRoomLinks.Where(a => a.CalendarActivityDay.CalendarActivityID.Equals(id)).ToListAsync();

					foreach (var item in data)
						item.Order = (data.IndexOf(item) + 1);

					await db.SaveChangesAsync();
				}
			}
		}

		/// <summary>
		/// Unlike UpdateLinkOrders, restarts the numbering at 1 for each day. It reads the whole
		/// link table, then filters to the listed days in memory.
		/// </summary>
		public static async Task UpdateLinkOrdersByDay(int[] calendarActivityDayId)
		{
			using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary, false, false))
			{
				var preData = await db.DO_CalendarActivityTeacherRoomLinks.ToListAsync();
				var data = preData.Where(a => calendarActivityDayId.Contains(a.CalendarActivityDayID)).ToList();
				foreach (var id in calendarActivityDayId)
				{
					// A day with three links gets 1, 2 and 3. A repeated id numbers the same day
					// again with the same result, and an empty array leaves the save with nothing
					// to write.
					var rel_data = data.Where(a => a.CalendarActivityDayID.Equals(id)).ToList();
					foreach (var item in rel_data)
						item.Order = (rel_data.IndexOf(item) + 1);
				}
				await db.SaveChangesAsync();
			}
		}
		#endregion
	}
}
