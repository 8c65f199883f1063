/*
 * Reads and writes the rows that place a student code on a calendar activity day or on a
 * teacher-room link beneath one. Public reads filter by school, calendar, activity day or link and
 * wrap each database row in a CalendarActivityStudent. Most methods call a DataAccessSecurity
 * check before they query, and each opens its own TDSContext on the primary connection. Add and
 * update resolve the owning calendar so the log can name its DOF. They log, save, and then
 * renumber Order for each activity day they touched. Recycle and restore only set or clear the
 * recycle stamps, and delete removes the rows.
 */
using static SelteRia.Business.ImportExport;
using Microsoft.EntityFrameworkCore;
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
	/// Stateless collection of static methods; every call opens and disposes its own context, so no
	/// tracked entities are shared between calls.
	/// </summary>
	public class CalendarActivityStudentData
	{
		/// <summary>
		/// Counts every student row in the school, recycled ones included, because the filter tests
		/// nothing but the school.
		/// </summary>
		public static async Task<int> GetCalendarActivityStudentCount(int schoolId, int requestorId)
		{
			// Awaited before the context is created, so the query only runs once the check has
			// returned.
			await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);

			using (var db = new TDSContext(TDSContext.ConnectionType.Primary))
			{
				// The school is reached through day, activity and calendar, so a row is counted
				// only through the calendar its activity day belongs to.
				return await db.DO_CalendarActivityStudents.CountAsync(p => p.CalendarActivityDay.CalendarActivity.Calendar.SchoolID.Equals(schoolId));
			}
		}

		/// <summary>
		/// Returns every student row in the school, recycled or not; the overload below can leave
		/// recycled rows out.
		/// </summary>
		public static async Task<IEnumerable<CalendarActivityStudent>> GetCalendarActivityStudent_List(int schoolId, int requestorId)
		{
			await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);

			List<CalendarActivityStudent> result = new List<CalendarActivityStudent>();
			using (var db = new TDSContext(TDSContext.ConnectionType.Primary))
			{
				// ToArrayAsync loads the whole set before the context is disposed, and each row is
				// then wrapped one by one.
				foreach (DO_CalendarActivityStudent data in await db.DO_CalendarActivityStudents.Where(p => p.CalendarActivityDay.CalendarActivity.Calendar.SchoolID.Equals(schoolId)).ToArrayAsync())
				{
					result.Add(new CalendarActivityStudent(data));
				}
			}
			return result;
		}

		/// <summary>
		/// With notRecycled true, only rows whose RecycledOn is empty are returned; with false, the
		/// second clause is always true and recycled rows come back as well.
		/// </summary>
		public static async Task<IEnumerable<CalendarActivityStudent>> GetCalendarActivityStudent_List(int schoolId, bool notRecycled, int requestorId)
		{
			await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);

			List<CalendarActivityStudent> result = new List<CalendarActivityStudent>();
			using (var db = new TDSContext(TDSContext.ConnectionType.Primary))
			{
				// Example: a row recycled at some time has RecycledOn set, so it passes only when
				// notRecycled is false.
				foreach (DO_CalendarActivityStudent data in await db.DO_CalendarActivityStudents.Where(p => p.CalendarActivityDay.CalendarActivity.Calendar.SchoolID.Equals(schoolId) && (!p.RecycledOn.HasValue || !notRecycled)).ToArrayAsync())
				{
					result.Add(new CalendarActivityStudent(data));
				}
			}
			return result;
		}

		/// <summary>
		/// Looks up rows by activity day id directly, without any school filter; access is checked
		/// against the day ids themselves.
		/// </summary>
		public static async Task<IEnumerable<CalendarActivityStudent>> GetCalendarActivityStudent_ListForActivityDays(IEnumerable<int> activityDayIds, int requestorId)
		{
			await DataAccessSecurity.CheckAccessCalendarActivityDays(activityDayIds, requestorId);

			List<CalendarActivityStudent> result = new List<CalendarActivityStudent>();
			using (var db = new TDSContext(TDSContext.ConnectionType.Primary))
			{
				// An empty id list matches no row and yields an empty result.
				foreach (DO_CalendarActivityStudent data in await db.DO_CalendarActivityStudents.Where(p => activityDayIds.Contains(p.CalendarActivityDayID)).ToArrayAsync())
				{
					result.Add(new CalendarActivityStudent(data));
				}
			}
			return result;
		}
		
		/// <summary>
		/// Returns the distinct student codes on one teacher-room link, in the order in which each
		/// code first appears in the query result.
		/// </summary>
		public static async Task<IEnumerable<string>> Student_ListForActivityLink(int teacherRoomLinkID, int requestorId)
		{
			// The single link id is wrapped in an array because the ownership check takes a set of
			// ids.
			await DataAccessSecurity.ValidataUserOwnsDOCalendarActivityTeacherRoomLinkArchives(new[] { teacherRoomLinkID }, requestorId);

			List<string> result = new List<string>();
			List<string> temp = new List<string>();
			using (var db = new TDSContext(TDSContext.ConnectionType.Primary))
			{
				// Only rows that carry a link id equal to teacherRoomLinkID are read, and only
				// their StudentCode column is projected.
				foreach (string data in await db.DO_CalendarActivityStudents.Where(p => p.CalendarActivityTeacherRoomLinkID.HasValue && p.CalendarActivityTeacherRoomLinkID.Value.Equals(teacherRoomLinkID)).Select(p => p.StudentCode).ToArrayAsync())
				{
					// temp keeps every code read so far, duplicates included, and the inner loop
					// copies each one that result lacks. Example: codes A, B, A give temp A,B,A
					// and result A,B.
					temp.Add(data);

					foreach (string student in temp)
					{
						if (!result.Contains(student))
						{
							result.Add(student);
						}
					}								
				}
			}
			return result;
		}

		/// <summary>
		/// Single-calendar wrapper; the access check and the query happen in the array overload.
		/// </summary>
		public static async Task<IEnumerable<CalendarActivityStudent>> GetCalendarActivityStudent_ListForCalendar(int calendarId, int requestorId)
		{
			return await GetCalendarActivityStudent_ListForCalendars(new[] { calendarId }, requestorId);
		}

		/// <summary>
		/// Returns the students on every day of every activity in the given calendars, recycled
		/// rows included.
		/// </summary>
		public static async Task<IEnumerable<CalendarActivityStudent>> GetCalendarActivityStudent_ListForCalendars(int[] calendarIds, int requestorId)
		{
			await DataAccessSecurity.CheckCalendarAccess(calendarIds, requestorId);

			List<CalendarActivityStudent> result = new List<CalendarActivityStudent>();
			using (var db = new TDSContext(TDSContext.ConnectionType.Primary))
			{
				// Contains over the id array becomes an IN filter on the activity's CalendarID.
				foreach (DO_CalendarActivityStudent data in await db.DO_CalendarActivityStudents.Where(p => calendarIds.Contains(p.CalendarActivityDay.CalendarActivity.CalendarID)).ToArrayAsync())
				{
					result.Add(new CalendarActivityStudent(data));
				}
			}
			return result;
		}

		/// <summary>
		/// Single-calendar wrapper for the one-day query below.
		/// </summary>
		public static async Task<IEnumerable<CalendarActivityStudent>> GetCalendarActivityStudent_ListForCalendar(int calendarId, System.DateTime date, int requestorId)
		{
			return await GetCalendarActivityStudent_ListForCalendars(new[] { calendarId }, date, requestorId); 
		}

		/// <summary>
		/// Returns students only for activity days that fall on the calendar day of date, ignoring
		/// its time of day.
		/// </summary>
		public static async Task<IEnumerable<CalendarActivityStudent>> GetCalendarActivityStudent_ListForCalendars(int[] calendarIds, System.DateTime date, int requestorId)
		{
			await DataAccessSecurity.CheckCalendarAccess(calendarIds, requestorId);

			List<CalendarActivityStudent> result = new List<CalendarActivityStudent>();

			using (var db = new TDSContext(TDSContext.ConnectionType.Primary))
			{
				// The window is half-open, from date.Date to the next midnight. Example: a date at
				// 14:30 matches days from 00:00 of that day up to, but not including, 00:00 of the
				// next.
				foreach (DO_CalendarActivityStudent data in await db.DO_CalendarActivityStudents.Where(p => calendarIds.Contains(p.CalendarActivityDay.CalendarActivity.CalendarID) && p.CalendarActivityDay.Date >= date.Date && p.CalendarActivityDay.Date < date.Date.AddDays(1)).ToArrayAsync())
				{
					result.Add(new CalendarActivityStudent(data));
				}
			}
			return result;
		}

		//V3
		
		public static async Task<IEnumerable<CalendarActivityStudent>> GetCalendarActivityStudent_ListForCalendar(int calendarId, System.DateTime startDate, System.DateTime endDate, int requestorId)
		{
			return await GetCalendarActivityStudent_ListForCalendars(new[] { calendarId }, startDate, endDate, requestorId);
		}

		/// <summary>
		/// Returns students on activity days from the start of startDate through the whole of
		/// endDate.
		/// </summary>
		public static async Task<IEnumerable<CalendarActivityStudent>> GetCalendarActivityStudent_ListForCalendars(int[] calendarIds, System.DateTime startDate, System.DateTime endDate, int requestorId)
		{
			await DataAccessSecurity.CheckCalendarAccess(calendarIds, requestorId);

			List<CalendarActivityStudent> result = new List<CalendarActivityStudent>();

			using (var db = new TDSContext(TDSContext.ConnectionType.Primary))
			{
				// Both bounds drop their time, and the upper bound moves to the next midnight, so
				// endDate is included. Example: Monday 09:00 to Wednesday 15:00 covers Monday
				// 00:00 up to Thursday 00:00. If endDate falls before startDate, no row can match.
				foreach (DO_CalendarActivityStudent data in await db.DO_CalendarActivityStudents.Where(p => calendarIds.Contains(p.CalendarActivityDay.CalendarActivity.CalendarID) && p.CalendarActivityDay.Date >= startDate.Date && p.CalendarActivityDay.Date < endDate.Date.AddDays(1)).ToArrayAsync())
				{
					result.Add(new CalendarActivityStudent(data));
				}
			}
			return result;
		}

		/// <summary>
		/// Returns the single row with this id, or null if none exists once access has been
		/// checked.
		/// </summary>
		public static async Task<CalendarActivityStudent?> GetCalendarActivityStudent(int itemId, int requestorId)
		{
			await DataAccessSecurity.ValidateAccessCalendarActivityStudentIdsAsync(itemId, requestorId);

			CalendarActivityStudent? result = null;
			using (var db = new TDSContext(TDSContext.ConnectionType.Primary))
			{
				// FirstOrDefaultAsync yields null when the id is missing, and the null check keeps
				// the wrapper from being built on it.
				DO_CalendarActivityStudent? data = await db.DO_CalendarActivityStudents.Where(p => p.Id.Equals(itemId)).FirstOrDefaultAsync();
				if (data != null)
				{
					result = new CalendarActivityStudent(data);
				}
			}
			return result;
		}

		/// <summary>
		/// Builds an unsaved, blank student wrapper stamped as created and edited now by the
		/// requestor; nothing is written to the database here.
		/// </summary>
		public static CalendarActivityStudent GetNewCalendarActivityStudent(string name, int requestorId)
		{
			// Day and link ids start at 0 and StudentCode at null, so the caller must fill them in
			// before passing the wrapper to an add.
			return new CalendarActivityStudent(new DO_CalendarActivityStudent() { CalendarActivityDayID = 0, CalendarActivityTeacherRoomLinkID = 0, StudentCode = null, CreatedOn = DatesAndTimes.Now, CreatedBy = requestorId, EditedOn = DatesAndTimes.Now, EditedBy = requestorId, RecycledOn = null, RecycledBy = null });
		}

		/// <summary>
		/// Checks the activity days and teacher-room links the items name, which adds and updates put the students on.
		/// </summary>
		private static async Task CheckDaysAndLinks(IEnumerable<CalendarActivityStudent> items, int requestorId)
		{
			// Items without a day id are left out, and the same goes for link ids on the next
			// line. An item with neither is therefore not checked here at all.
			await DataAccessSecurity.CheckAccessCalendarActivityDays(items.Where(a => a.CalendarActivityDayID.HasValue).Select(a => a.CalendarActivityDayID!.Value).ToArray(), requestorId);
			await DataAccessSecurity.ValidataUserOwnsDOCalendarActivityTeacherRoomLinkArchives(items.Where(a => a.CalendarActivityTeacherRoomLinkID.HasValue).Select(a => a.CalendarActivityTeacherRoomLinkID!.Value).ToArray(), requestorId);
		}

		/// <summary>
		/// Single-item wrapper that passes no file type or id and returns the one wrapper created,
		/// or null if nothing was added.
		/// </summary>
		public static async Task<CalendarActivityStudent?> AddCalendarActivityStudent(CalendarActivityStudent item, int schoolId, int requestorId)
		{
			return (await AddCalendarActivityStudents(new[] { item }, schoolId, null, null, requestorId)).FirstOrDefault();
		}

		/// <summary>
		/// Inserts new student rows: it checks access, stamps, stages and logs the rows, saves them
		/// in one SaveChangesAsync, then renumbers Order on the affected days.
		/// </summary>
		public static async Task<IEnumerable<CalendarActivityStudent>> AddCalendarActivityStudents(IEnumerable<CalendarActivityStudent> items, int schoolId, FileType? fileType, int? fileId, int requestorId)
		{
			List<CalendarActivityStudent> result = new List<CalendarActivityStudent>();
			// An empty input skips every check and all database work and returns an empty list.
			if (items.Any())
			{
				#region Check

				// The school check and the day and link checks all finish before any row is
				// staged.
				await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);
				await CheckDaysAndLinks(items, requestorId);

				#endregion

				// calendarId and dofId are resolved once, from the first item that yields them,
				// and then reused for the whole batch and for the single log call.
				int? dofId = null;
				int calendarId = 0;
				using (var db = new TDSContext(TDSContext.ConnectionType.Primary))
				{
					foreach (CalendarActivityStudent item in items)
					{
						// Throwing here leaves earlier items staged but unsaved, since the context
						// is disposed without SaveChangesAsync.
						if (item.ID > 0)
						{
							throw new InvalidInputException("An existing calendar activity student cannot be added, it must be updated");
						}
						
						// Audit stamps are filled in only when the item reports no data; otherwise
						// the values already on it are kept.
						if (!item.HasData)
						{
							item.CreatedOn = DatesAndTimes.Now;
							item.CreatedBy = requestorId;
							item.EditedOn = DatesAndTimes.Now;
							item.EditedBy = requestorId;
						}
						// The entity behind the item is staged, and a new wrapper around that same
						// entity goes into the result, so its key can be read after the save.
						DO_CalendarActivityStudent data = item.CalendarActivityStudentData;
						db.DO_CalendarActivityStudents.Add(data);
						result.Add(new CalendarActivityStudent(data));
						// The calendar is found through the item's activity day; when the day id
						// is null or unknown the lookup returns 0 and the link is tried next.
						if (calendarId <= 0)
						{
							calendarId = await db.DO_CalendarActivityDays.Where(a => a.Id.Equals(item.CalendarActivityDayID)).Select(a => a.CalendarActivity.CalendarID).FirstOrDefaultAsync();
						}
						if (calendarId <= 0)
						{
							calendarId = await db.DO_CalendarActivityTeacherRoomLinks.Where(a => a.Id.Equals(item.CalendarActivityTeacherRoomLinkID)).Select(a => a.CalendarActivityDay.CalendarActivity.CalendarID).FirstOrDefaultAsync();
						}
						if (!dofId.HasValue)
						{
							// FirstAsync throws when no calendar has the resolved id, for example
							// when both the day and link lookups gave 0.
							dofId = await db.DO_Calendars.Where(a => a.Id.Equals(calendarId)).Select(a => a.DOFID).FirstAsync();
						}
					}
					// One Add log entry covers the whole batch under FileType.DOF and the
					// calendar's DOFID. It is given the open context and runs before the save.
					await Log.MultiLog(Log.Operation.Add, Log.DataType.CalendarActivityStudent, FileType.DOF, dofId, "ID", null, "{StudentCode}", "StudentCode", "StudentCode", result.ToArray(), requestorId, schoolId, db);

					// The single save commits every staged row together.
					await db.SaveChangesAsync();

					foreach (CalendarActivityStudent item in result)
					{
						// Refresh runs only after the save, so it sees the entities as the save
						// left them.
						item.RefreshIDs();
					}
					// Renumbering runs after the save so the new rows are among those ordered;
					// only items with a day id name a day, and each day is renumbered once.
					await UpdateStudentOrdersByDay(items.Where(a => a.CalendarActivityDayID.HasValue).Select(a => a.CalendarActivityDayID.Value).Distinct().ToArray());
				}
			}
			return result;
		}

		/// <summary>
		/// v3.0
		/// </summary>
		public static async Task<IEnumerable<CalendarActivityStudent>> AddCalendarActivityStudents_V3(IEnumerable<CalendarActivityStudent> items, int schoolId, FileType? fileType, int? fileId, int requestorId)
		{
			// Performs the same steps as AddCalendarActivityStudents: check, stamp, stage, log,
			// save, refresh, then renumber the days.
			List<CalendarActivityStudent> result = new List<CalendarActivityStudent>();
			if (items.Any())
			{
				#region Check

				await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);
				await CheckDaysAndLinks(items, requestorId);

				#endregion

				int? dofId = null;
				int calendarId = 0;
				using (var db = new TDSContext(TDSContext.ConnectionType.Primary))
				{
					foreach (CalendarActivityStudent item in items)
					{
						if (item.ID > 0)
						{
							throw new InvalidInputException("An existing calendar activity student cannot be added, it must be updated");
						}
						
						if (!item.HasData)
						{
							item.CreatedOn = DatesAndTimes.Now;
							item.CreatedBy = requestorId;
							item.EditedOn = DatesAndTimes.Now;
							item.EditedBy = requestorId;
						}
						DO_CalendarActivityStudent data = item.CalendarActivityStudentData;
						db.DO_CalendarActivityStudents.Add(data);
						result.Add(new CalendarActivityStudent(data));
						if (calendarId <= 0)
						{
							calendarId = await db.DO_CalendarActivityDays.Where(a => a.Id.Equals(item.CalendarActivityDayID)).Select(a => a.CalendarActivity.CalendarID).FirstOrDefaultAsync();
						}
						if (calendarId <= 0)
						{
							calendarId = await db.DO_CalendarActivityTeacherRoomLinks.Where(a => a.Id.Equals(item.CalendarActivityTeacherRoomLinkID)).Select(a => a.CalendarActivityDay.CalendarActivity.CalendarID).FirstOrDefaultAsync();
						}
						if (!dofId.HasValue)
						{
							dofId = await db.DO_Calendars.Where(a => a.Id.Equals(calendarId)).Select(a => a.DOFID).FirstAsync();
						}
					}
					await Log.MultiLog(Log.Operation.Add, Log.DataType.CalendarActivityStudent, FileType.DOF, dofId, "ID", null, "{StudentCode}", "StudentCode", "StudentCode", result.ToArray(), requestorId, schoolId, db);

					await db.SaveChangesAsync();

					foreach (CalendarActivityStudent item in result)
					{
						item.RefreshIDs();
					}
					// The null-forgiving operator is safe here because the preceding Where keeps
					// only items whose day id has a value.
					await UpdateStudentOrdersByDay(items.Where(a => a.CalendarActivityDayID.HasValue).Select(a => a.CalendarActivityDayID!.Value).Distinct().ToArray());
				}
			}
			return result;
		}

		/// <summary>
		/// Single-item wrapper; with no file type or id, the edit log is written with null for
		/// both.
		/// </summary>
		public static async Task<CalendarActivityStudent?> UpdateCalendarActivityStudent(CalendarActivityStudent item, int requestorId)
		{
			return (await UpdateCalendarActivityStudents(new[] { item }, null, null, requestorId)).FirstOrDefault();
		}

		/// <summary>
		/// Applies edits to existing rows: it records a change set per item, stamps the edit, logs
		/// all change sets, saves once, then renumbers the days named by the items.
		/// </summary>
		public static async Task<IEnumerable<CalendarActivityStudent>> UpdateCalendarActivityStudents(IEnumerable<CalendarActivityStudent> items, FileType? fileType, int? fileId, int requestorId)
		{
			List<CalendarActivityStudent> result = new List<CalendarActivityStudent>();
			if (items.Any())
			{
				#region Check

				// Access is validated for every item id before any row is loaded.
				await DataAccessSecurity.ValidateAccessCalendarActivityStudentIdsAsync(items.Select(p => p.ID).ToArray(), requestorId);
				await CheckDaysAndLinks(items, requestorId);

				#endregion

				int calendarId = 0;
				using (var db = new TDSContext(TDSContext.ConnectionType.Primary))
				{
					// Collects one change set per item, all passed to a single log call after the
					// loop.
					TypedLogChangeSetCollection<CalendarActivityStudent> logs = new TypedLogChangeSetCollection<CalendarActivityStudent>();
					foreach (CalendarActivityStudent item in items)
					{
						// As in add, the calendar id comes from the first item that resolves one,
						// so every change set in the batch carries that calendar's DOF and school.
						if (calendarId <= 0)
						{
							calendarId = await db.DO_CalendarActivityDays.Where(a => a.Id.Equals(item.CalendarActivityDayID)).Select(a => a.CalendarActivity.CalendarID).FirstOrDefaultAsync();
						}
						if (calendarId <= 0)
						{
							calendarId = await db.DO_CalendarActivityTeacherRoomLinks.Where(a => a.Id.Equals(item.CalendarActivityTeacherRoomLinkID)).Select(a => a.CalendarActivityDay.CalendarActivity.CalendarID).FirstOrDefaultAsync();
						}
						// Re-queried for each item even though calendarId is fixed after the
						// first; a missing calendar leaves dofId and schoolId null instead of
						// throwing.
						DO_Calendar? calendar = await db.DO_Calendars.Where(a => a.Id.Equals(calendarId)).FirstOrDefaultAsync();
						int? dofId = calendar?.DOFID;
						int? schoolId = calendar?.SchoolID;
						// Only an id of exactly 0 is rejected, and the throw happens before any
						// change set for this item is added.
						if (item.ID == 0)
						{
							throw new InvalidInputException("A new calendar activity student cannot be updated, it must be inserted");
						}
						// The item id serves as the key and, as a string, as both label arguments.
						TypedLogChangeSet<CalendarActivityStudent> changeSet = new TypedLogChangeSet<CalendarActivityStudent>(item.ID, item.ID.ToString(), item.ID.ToString(), item, FileType.DOF, dofId, schoolId);
						logs.Add(changeSet);
						// Take(1).Single() throws when no row has this id, which stops the whole
						// batch before the save.
						DO_CalendarActivityStudent dItem = db.DO_CalendarActivityStudents.Where(p => p.Id.Equals(item.ID)).Take(1).Single();
						// Apart from EditedOn and EditedBy below, dItem is touched in this method
						// only by these four calls, so a field has to be listed here for an update
						// to reach it.
						changeSet.LoggedChange(dItem, item, "CalendarActivityDayID", "CalendarActivityDayID");
						changeSet.LoggedChange(dItem, item, "CalendarActivityTeacherRoomLinkID", "CalendarActivityTeacherRoomLinkID");
						changeSet.LoggedChange(dItem, item, "StudentCode");
						changeSet.LoggedChange(dItem, item, "Order");

						// The edit stamps are set on the tracked row, so they are saved even when
						// no listed field differs.
						dItem.EditedOn = DatesAndTimes.Now;
						dItem.EditedBy = requestorId;

						result.Add(new CalendarActivityStudent(dItem));
					}
					// The log receives the caller's fileType and fileId, while each change set
					// carries FileType.DOF and the calendar's DOF.
					await Log.LogTypedChangeSet(Log.Operation.Edit, Log.DataType.CalendarActivityStudent, fileType, fileId, logs, requestorId, db);
					await db.SaveChangesAsync();
					foreach (CalendarActivityStudent item in result)
					{
						item.RefreshIDs();
					}
					// Days come from the incoming items' day ids, so after a move only the day
					// named in the update is renumbered here.
					await UpdateStudentOrdersByDay(items.Where(a => a.CalendarActivityDayID.HasValue).Select(a => a.CalendarActivityDayID.Value).Distinct().ToArray());
				}
			}
			return result;
		}
		
		/// <summary>
		/// v3.0 method
		/// </summary>
		public static async Task<IEnumerable<CalendarActivityStudent>> UpdateCalendarActivityStudents_V3(IEnumerable<CalendarActivityStudent> items, FileType? fileType, int? fileId, int requestorId)
		{
			// Performs the same steps as UpdateCalendarActivityStudents: checks, change sets, edit
			// stamps, one save, refresh, renumber.
			List<CalendarActivityStudent> result = new List<CalendarActivityStudent>();
			if (items.Any())
			{
				#region Check

				await DataAccessSecurity.ValidateAccessCalendarActivityStudentIdsAsync(items.Select(p => p.ID).ToArray(), requestorId);
				await CheckDaysAndLinks(items, requestorId);

				#endregion

				int calendarId = 0;
				using (var db = new TDSContext(TDSContext.ConnectionType.Primary))
				{
					TypedLogChangeSetCollection<CalendarActivityStudent> logs = new TypedLogChangeSetCollection<CalendarActivityStudent>();
					foreach (CalendarActivityStudent item in items)
					{
						if (calendarId <= 0)
						{
							calendarId = await db.DO_CalendarActivityDays.Where(a => a.Id.Equals(item.CalendarActivityDayID)).Select(a => a.CalendarActivity.CalendarID).FirstOrDefaultAsync();
						}
						if (calendarId <= 0)
						{
							calendarId = await db.DO_CalendarActivityTeacherRoomLinks.Where(a => a.Id.Equals(item.CalendarActivityTeacherRoomLinkID)).Select(a => a.CalendarActivityDay.CalendarActivity.CalendarID).FirstOrDefaultAsync();
						}
						DO_Calendar? calendar = await db.DO_Calendars.Where(a => a.Id.Equals(calendarId)).FirstOrDefaultAsync();
						int? dofId = calendar?.DOFID;
						int? schoolId = calendar?.SchoolID;
						if (item.ID == 0)
						{
							throw new InvalidInputException("A new calendar activity student cannot be updated, it must be inserted");
						}
						TypedLogChangeSet<CalendarActivityStudent> changeSet = new TypedLogChangeSet<CalendarActivityStudent>(item.ID, item.ID.ToString(), item.ID.ToString(), item, FileType.DOF, dofId, schoolId);
						logs.Add(changeSet);
						DO_CalendarActivityStudent dItem = db.DO_CalendarActivityStudents.Where(p => p.Id.Equals(item.ID)).Take(1).Single();
						changeSet.LoggedChange(dItem, item, "CalendarActivityDayID", "CalendarActivityDayID");
						changeSet.LoggedChange(dItem, item, "CalendarActivityTeacherRoomLinkID", "CalendarActivityTeacherRoomLinkID");
						changeSet.LoggedChange(dItem, item, "StudentCode");
						changeSet.LoggedChange(dItem, item, "Order");

						dItem.EditedOn = DatesAndTimes.Now;
						dItem.EditedBy = requestorId;

						result.Add(new CalendarActivityStudent(dItem));
					}
					await Log.LogTypedChangeSet(Log.Operation.Edit, Log.DataType.CalendarActivityStudent, fileType, fileId, logs, requestorId, db);
					await db.SaveChangesAsync();
					foreach (CalendarActivityStudent item in result)
					{
						item.RefreshIDs();
					}
					await UpdateStudentOrdersByDay(items.Where(a => a.CalendarActivityDayID.HasValue).Select(a => a.CalendarActivityDayID!.Value).Distinct().ToArray());
				}
			}
			return result;
		}

		/// <summary>
		/// Single-id wrapper for the batch recycle.
		/// </summary>
		public static async Task RecycleCalendarActivityStudent(int itemId, int requestorId)
		{
			await RecycleCalendarActivityStudents(new[] { itemId }, requestorId);
		}

		/// <summary>
		/// Soft-deletes rows by stamping RecycledOn and RecycledBy, logging each one, and saving
		/// once; the rows stay in the table.
		/// </summary>
		public static async Task RecycleCalendarActivityStudents(IEnumerable<int> itemIds, int requestorId)
		{
			#region Check

			// Access is validated before the empty check, so an empty list still passes through
			// the security call.
			await DataAccessSecurity.ValidateAccessCalendarActivityStudentIdsAsync(itemIds, requestorId);

			#endregion

			// Ids that match no row are skipped silently, because the loop only visits rows that
			// the query returns.
			if (itemIds.Any())
			{
				int calendarId = 0;
				using (var db = new TDSContext(TDSContext.ConnectionType.Primary))
				{
					foreach (DO_CalendarActivityStudent item in await db.DO_CalendarActivityStudents.Where(p => itemIds.Contains(p.Id)).ToArrayAsync())
					{
						// Read filters with notRecycled true leave out any row that has RecycledOn
						// set.
						item.RecycledOn = DatesAndTimes.Now;
						item.RecycledBy = requestorId;

						if (calendarId <= 0)
						{
							calendarId = await db.DO_CalendarActivityDays.Where(a => a.Id.Equals(item.CalendarActivityDayID)).Select(a => a.CalendarActivity.CalendarID).FirstOrDefaultAsync();
						}
						if (calendarId <= 0)
						{
							calendarId = await db.DO_CalendarActivityTeacherRoomLinks.Where(a => a.Id.Equals(item.CalendarActivityTeacherRoomLinkID)).Select(a => a.CalendarActivityDay.CalendarActivity.CalendarID).FirstOrDefaultAsync();
						}
						// Unlike add, a calendar that is not found leaves dofId and schoolId null
						// instead of throwing.
						DO_Calendar? calendar = await db.DO_Calendars.Where(a => a.Id.Equals(calendarId)).FirstOrDefaultAsync();
						int? dofId = calendar?.DOFID;
						int? schoolId = calendar?.SchoolID;
						// Each row gets its own Recycle log entry, unlike add, which logs the
						// whole batch in one call.
						await Log.MultiLog(Log.Operation.Recycle, Log.DataType.CalendarActivityStudent, FileType.DOF, dofId, "ID", null, "{StudentCode}", "StudentCode", "StudentCode", new[] { new CalendarActivityStudent(item) }, requestorId, schoolId, db);
					}
					// Order is not renumbered after a recycle, so the remaining rows keep their
					// numbers.
					await db.SaveChangesAsync();
				}
			}
		}

		/// <summary>
		/// Single-id wrapper for the batch restore.
		/// </summary>
		public static async Task RestoreCalendarActivityStudent(int itemId, int requestorId)
		{
			await RestoreCalendarActivityStudents(new[] { itemId }, requestorId);
		}

		/// <summary>
		/// Reverses a recycle by clearing both stamps, logging a Restore entry per row, and saving
		/// once.
		/// </summary>
		public static async Task RestoreCalendarActivityStudents(IEnumerable<int> itemIds, int requestorId)
		{
			#region Check

			await DataAccessSecurity.ValidateAccessCalendarActivityStudentIdsAsync(itemIds, requestorId);

			#endregion

			if (itemIds.Any())
			{
				int calendarId = 0;
				using (var db = new TDSContext(TDSContext.ConnectionType.Primary))
				{
					foreach (DO_CalendarActivityStudent item in await db.DO_CalendarActivityStudents.Where(p => itemIds.Contains(p.Id)).ToArrayAsync())
					{
						// Clearing RecycledOn makes the row visible again to reads that exclude
						// recycled rows.
						item.RecycledOn = null;
						item.RecycledBy = null;

						if (calendarId <= 0)
						{
							calendarId = await db.DO_CalendarActivityDays.Where(a => a.Id.Equals(item.CalendarActivityDayID)).Select(a => a.CalendarActivity.CalendarID).FirstOrDefaultAsync();
						}
						if (calendarId <= 0)
						{
							calendarId = await db.DO_CalendarActivityTeacherRoomLinks.Where(a => a.Id.Equals(item.CalendarActivityTeacherRoomLinkID)).Select(a => a.CalendarActivityDay.CalendarActivity.CalendarID).FirstOrDefaultAsync();
						}
						DO_Calendar? calendar = await db.DO_Calendars.Where(a => a.Id.Equals(calendarId)).FirstOrDefaultAsync();
						int? dofId = calendar?.DOFID;
						int? schoolId = calendar?.SchoolID;
						await Log.MultiLog(Log.Operation.Restore, Log.DataType.CalendarActivityStudent, FileType.DOF, dofId, "ID", null, "{StudentCode}", "StudentCode", "StudentCode", new[] { new CalendarActivityStudent(item) }, requestorId, schoolId, db);
					}
					await db.SaveChangesAsync();
				}
			}
		}

		public static async Task DeleteCalendarActivityStudent(int itemId, int requestorId)
		{
			await DeleteCalendarActivityStudents(new[] { itemId }, requestorId);
		}

		/// <summary>
		/// Checks access and then hands over to DeleteCalendarActivityStudents_V3, which runs the
		/// same access check before it removes rows.
		/// </summary>
		public static async Task DeleteCalendarActivityStudents(IEnumerable<int> itemIds, int requestorId)
		{
			#region Check

			await DataAccessSecurity.ValidateAccessCalendarActivityStudentIdsAsync(itemIds, requestorId);

			#endregion

			// The removal, the logging and the save all happen in the method called here.
			await DeleteCalendarActivityStudents_V3(itemIds, requestorId);
		}
		
		/// <summary>
		/// v3.0 method
		/// </summary>
		public static async Task DeleteCalendarActivityStudents_V3(IEnumerable<int> itemIds, int requestorId)
		{
			#region Check

			await DataAccessSecurity.ValidateAccessCalendarActivityStudentIdsAsync(itemIds, requestorId);

			#endregion

			// An empty id list leaves the database untouched.
			if (itemIds.Any())
			{
				int calendarId = 0;
				using (var db = new TDSContext(TDSContext.ConnectionType.Primary))
				{
					foreach (DO_CalendarActivityStudent item in await db.DO_CalendarActivityStudents.Where(p => itemIds.Contains(p.Id)).ToArrayAsync())
					{
						if (calendarId <= 0)
						{
							calendarId = await db.DO_CalendarActivityDays.Where(a => a.Id.Equals(item.CalendarActivityDayID)).Select(a => a.CalendarActivity.CalendarID).FirstOrDefaultAsync();
						}
						if (calendarId <= 0)
						{
							calendarId = await db.DO_CalendarActivityTeacherRoomLinks.Where(a => a.Id.Equals(item.CalendarActivityTeacherRoomLinkID)).Select(a => a.CalendarActivityDay.CalendarActivity.CalendarID).FirstOrDefaultAsync();
						}
						DO_Calendar? calendar = await db.DO_Calendars.Where(a => a.Id.Equals(calendarId)).FirstOrDefaultAsync();
						int? dofId = calendar?.DOFID;
						int? schoolId = calendar?.SchoolID;
						// The log entry is written before Remove, while the wrapper can still be
						// built from the loaded row.
						await Log.MultiLog(Log.Operation.Delete, Log.DataType.CalendarActivityStudent, FileType.DOF, dofId, "ID", null, "{StudentCode}", "StudentCode", "StudentCode", new[] { new CalendarActivityStudent(item) }, requestorId, schoolId, db);
						// This is a hard delete; the row is gone after the save, and no
						// renumbering of the day follows.
						db.DO_CalendarActivityStudents.Remove(item);
					}
					await db.SaveChangesAsync();
				}
			}
		}
		
		/// <summary>
		/// method for consolidating student links
		/// </summary>
		/// <param name="oldIds">the overwritten ids</param>
		public static async Task ConsolidateStudentLinks(IEnumerable<int> oldIds, int newId, int requestorId)
		{
			#region Check

			// Both the links being replaced and the link they are replaced with must pass the
			// ownership check.
			await DataAccessSecurity.ValidataUserOwnsDOCalendarActivityTeacherRoomLinkArchives(oldIds, requestorId);
			await DataAccessSecurity.ValidataUserOwnsDOCalendarActivityTeacherRoomLinkArchives(newId, requestorId);
			#endregion

			using (var db = new TDSContext(TDSContext.ConnectionType.Primary))
			{
				// Selects every student row that points at any of the old links; an empty oldIds
				// matches nothing.
				foreach (DO_CalendarActivityStudent link in await db.DO_CalendarActivityStudents.Where(a => a.CalendarActivityTeacherRoomLinkID.HasValue && oldIds.ToArray().Contains(a.CalendarActivityTeacherRoomLinkID.Value)).ToArrayAsync())
				{
					// Only the link id changes; the day id, Order and stamps stay as they were,
					// and no log entry is written.
					link.CalendarActivityTeacherRoomLinkID = newId;
				}
				await db.SaveChangesAsync();
			}
		}

		/// <summary>
		/// Renumbers Order to 1..n across all days of each given activity. No access check is made
		/// here.
		/// </summary>
		public static async Task UpdateStudentOrders(int[] calendarActivityId)
		{
			using (var db = new TDSContext(TDSContext.ConnectionType.Primary))
			{
				foreach (int id in calendarActivityId)
				{
					// The query has no OrderBy, so the numbering follows whatever order the
					// database returns the rows in.
					List<DO_CalendarActivityStudent> data = await db.DO_CalendarActivityStudents.Where(a => a.CalendarActivityDay.CalendarActivityID.Equals(id)).ToListAsync();
					foreach (DO_CalendarActivityStudent item in data)
					{
						// Example: three rows become 1, 2, 3 in list order. IndexOf makes this
						// scan the list once for each row.
						item.Order = data.IndexOf(item) + 1;
					}
					// Each activity's new numbers are saved before the next activity is loaded.
					await db.SaveChangesAsync();
				}
			}
		}
		/// <summary>
		/// Renumbers Order to 1..n within each given activity day, keeping the existing relative
		/// order; add and update call it after their save.
		/// </summary>
		public static async Task UpdateStudentOrdersByDay(int[] calendarActivityDayId)
		{
			using (var db = new TDSContext(TDSContext.ConnectionType.Primary))
			{

				foreach (int id in calendarActivityDayId)
				{
					// Sorting by the current Order closes gaps while keeping the sequence.
					// Example: orders 2, 5, 9 become 1, 2, 3.
					List<DO_CalendarActivityStudent> data = await db.DO_CalendarActivityStudents.Where(a => a.CalendarActivityDay.Id.Equals(id)).OrderBy(q => q.Order).ToListAsync();
					foreach (DO_CalendarActivityStudent item in data)
					{
						// Rows that share an Order value keep whatever relative order the query
						// returned, and then each receives its own number.
						item.Order = data.IndexOf(item) + 1;
					}
					// Saving per day means a failure on a later day leaves the days already done
					// saved.
					await db.SaveChangesAsync();
				}
			}
		}

	}
}
