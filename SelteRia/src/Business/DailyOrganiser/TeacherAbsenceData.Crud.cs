/*
 * Reads, creates, updates and deletes teacher absence rows (DO_TeacherAbsence) through a
 * TDSContext. Each row is wrapped in a TeacherAbsence object on the way out. Nearly every method
 * awaits a DataAccessSecurity check on the school, calendar or absence ids before querying;
 * GetNewTeacherAbsence is the exception. Single-item and single-id overloads wrap their argument
 * in a one-element array and forward to the plural method. List queries skip rows flagged
 * Obsolete. Writes record what changed through Log, either as typed change sets or as MultiLog
 * entries. Deletes remove the dependent DO_TeacherReplacement rows together with the absences.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Microsoft.EntityFrameworkCore;

using ZenvaFen.Security.Errors;
using ZenvaFen;

using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;
using SelteRia.Logging;
using static SelteRia.Business.ImportExport;

using SelteRia;
using SelteRia.Model.Daily;

namespace SelteRia.Business.DailyOrganiser
{
    public partial class TeacherAbsenceData
    {
        /// <summary>
        /// Counts the school's non-obsolete absences. The school is reached through each absence's
        /// Calendar.DOF navigation, and access is checked before the context is opened.
        /// </summary>
        public static async Task<int> GetTeacherAbsenceCount(int schoolId, int requestorId)
        {
            await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);
            int count = 0;
            using (TDSContext db = new TDSContext())
            {
                count = await db.DO_TeacherAbsences.Where(a => a.Calendar.DOF.SchoolID.Equals(schoolId) && !a.Obsolete).CountAsync();
            }
            return count;
        }

        public static async Task<IEnumerable<TeacherAbsence>> GetTeacherAbsence_List(int schoolId, int requestorId)
		{
			List<TeacherAbsence> teacherAbsences = new List<TeacherAbsence>();

            await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);
			using (TDSContext db = new TDSContext())
			{
                // Joins to DO_Calendars so the school can be matched through the calendar's DOF,
                // then projects back to the absence row. Only absences are materialized, and they
                // are wrapped in memory after ToArrayAsync.
                var data = await db.DO_TeacherAbsences.Join(db.DO_Calendars, p => p.CalendarID, q => q.Id, (p, q) => new { p, q }).Where(a=> a.q.DOF.SchoolID.Equals(schoolId) && !a.p.Obsolete).Select(a=>a.p).ToArrayAsync();
				teacherAbsences.AddRange(data.Select(a => new TeacherAbsence(a)));
			}
			return teacherAbsences;
		}

		/// <summary>
		/// Returns teacher absences for specified school, 
		/// notRecycled==true returns only the absences that are not recycled,
		/// notRecycled==false returns only the recycled absences
		/// </summary>
		public static async Task<IEnumerable<TeacherAbsence>> GetTeacherAbsence_List(int schoolId, bool notRecycled, int requestorId)
		{
			List<TeacherAbsence> teacherAbsences = new List<TeacherAbsence>();

            await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);
			using (TDSContext db = new TDSContext())
			{
                // RecycledOn.HasValue != notRecycled picks one side. With notRecycled = true, only
                // rows with HasValue false (never recycled) pass. With notRecycled = false, only
                // rows that have a RecycledOn value pass.
                var data = await db.DO_TeacherAbsences.Join(db.DO_Calendars, p => p.CalendarID, q => q.Id, (p, q) => new { p, q }).Where(a => a.q.DOF.SchoolID .Equals(schoolId) && a.p.RecycledOn.HasValue != notRecycled && !a.p.Obsolete).Select(a => a.p).ToArrayAsync();
				teacherAbsences.AddRange(data.Select(a => new TeacherAbsence(a)));
			}
			return teacherAbsences;
		}

		/// <summary>
		/// Returns all teacher absences for the specified calendar and date
		/// </summary>
		public static async Task<IEnumerable<TeacherAbsence>> GetTeacherAbsence_List(int calendarId, DateTime date, int schoolId, bool notRecycled, int requestorId)
		{
			await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);
			TeacherAbsence[] teacherAbsences = Array.Empty<TeacherAbsence>();
			using (var db = new TDSContext())
			{
				// The date is compared whole, including any time part. A stored 09:00 entry does
				// not match a midnight argument for the same day.
				teacherAbsences = await db.DO_TeacherAbsences
                    .Where(a => a.CalendarID.Equals(calendarId) && a.Calendar.DOF.SchoolID.Equals(schoolId) && a.RecycledOn.HasValue != notRecycled && a.Date.Equals(date) && !a.Obsolete)
                    .Select(a => new TeacherAbsence(a)).ToArrayAsync();
			}
			return teacherAbsences;
		}

		/// <summary>
		/// Returns all teacher absences for the specified calendar ids
		/// </summary>
		public static async Task<IEnumerable<TeacherAbsence>> GetTeacherAbsence_ListForCalendar(int calendarId, int requestorId)
		{
			// Forwards as a one-element array, so the calendar access check and the query are
			// shared with the multi-calendar form.
			return await GetTeacherAbsence_ListForCalendars(new int[] { calendarId }, requestorId);
		}

        public static async Task<IEnumerable<TeacherAbsence>> GetTeacherAbsence_ListForCalendars(int[] calendarIds, int requestorId)
        {
            await DataAccessSecurity.CheckCalendarAccess(calendarIds, requestorId);
            using (var db = new TDSContext(TDSContext.ConnectionType.Primary, false, true))
            {
                // The return sits inside the using block but is awaited first, so the context
                // stays open until the array is fully read.
                return await db.DO_TeacherAbsences
                    .Where(a => calendarIds.Contains(a.CalendarID) && !a.Obsolete)
                    .Select(a => new TeacherAbsence(a)).ToArrayAsync();
            }
        }

		public static async Task<IEnumerable<TeacherAbsence>> GetTeacherAbsence_ListForTeacher(int teacherId, int requestorId)
		{
			return await GetTeacherAbsence_ListForTeachers(new int[] { teacherId }, requestorId);
		}

		public static async Task<IEnumerable<TeacherAbsence>> GetTeacherAbsence_ListForCalendar(int calendarId, DateTime date, int requestorId)
		{
			return await GetTeacherAbsence_ListForCalendars(new int[] { calendarId }, date, requestorId);
		}

		public static async Task<IEnumerable<TeacherAbsence>> GetTeacherAbsence_ListForCalendars(int[] calendarIds, DateTime date, int requestorId)
		{
			await DataAccessSecurity.CheckCalendarAccess(calendarIds, requestorId);
			TeacherAbsence[] teacherAbsences = Array.Empty<TeacherAbsence>();
			using (var db = new TDSContext())
			{
				// Matches the exact Date value across every requested calendar that is not
				// obsolete.
				teacherAbsences = await db.DO_TeacherAbsences
					.Where(a => calendarIds.Contains(a.CalendarID) && a.Date == date && !a.Obsolete)
					.Select(a => new TeacherAbsence(a)).ToArrayAsync();
			}
			return teacherAbsences;
		}

		public static async Task<IEnumerable<TeacherAbsence>> GetTeacherAbsence_ListForCalendar(int calendarId, DateTime startDate, DateTime endDate, int requestorId)
		{
			return await GetTeacherAbsence_ListForCalendars(new int[] { calendarId }, startDate, endDate, requestorId);
		}

		public static async Task<IEnumerable<TeacherAbsence>> GetTeacherAbsence_ListForCalendars(int[] calendarIds, DateTime startDate, DateTime endDate, int requestorId)
		{
			await DataAccessSecurity.CheckCalendarAccess(calendarIds, requestorId);

			TeacherAbsence[] teacherAbsences = Array.Empty<TeacherAbsence>();
			using (var db = new TDSContext())
			{
				// Both bounds are inclusive. With endDate at midnight on the 3rd, a row stored at
				// 09:00 on the 3rd is later than endDate and is excluded.
				teacherAbsences = await db.DO_TeacherAbsences
					.Where(a => calendarIds.Contains(a.CalendarID) && a.Date >= startDate && a.Date <= endDate && !a.Obsolete)
					.Select(a => new TeacherAbsence(a)).ToArrayAsync();
			}
			return teacherAbsences;
		}

		/// <summary>
		/// Returns all teacher absences for the specified calendar and date
		/// </summary>
		public static async Task<IEnumerable<TeacherAbsence>> GetTeacherAbsence_ListForTeacherAsync(int schoolId, int requestorId, int calendarId, DateTime date, string teacherCode)
		{
			await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);
			TeacherAbsence[] teacherAbsences = Array.Empty<TeacherAbsence>();
			using (var db = new TDSContext())
			{
				// Only the argument's time is stripped with date.Date; the stored Date is compared
				// as is. TeacherCode must match exactly, and the calendar must belong to schoolId.
				teacherAbsences = await db.DO_TeacherAbsences
					.Where(x => x.CalendarID == calendarId && x.Calendar.DOF.SchoolID == schoolId && x.Date == date.Date && x.TeacherCode == teacherCode && !x.Obsolete)
					.Select(y => new TeacherAbsence(y)).ToArrayAsync();
			}
			return teacherAbsences;
		}

		/// <summary>
		/// Returns the identified teacher absence
		/// </summary>
		public static async Task<TeacherAbsence> GetTeacherAbsence(int itemId, int requestorId)
		{
			// Access is checked by absence id. The lookup below does not filter Obsolete, and
			// FirstOrDefaultAsync yields null when no row has that id.
			await DataAccessSecurity.CheckUserHasAccessTeacherAbsencesAsync(itemId, requestorId);

			TeacherAbsence teacherAbsence = null;
			using (TDSContext db = new TDSContext())
			{
				teacherAbsence = await db.DO_TeacherAbsences.Where(a => a.Id == itemId).Select(a => new TeacherAbsence(a)).FirstOrDefaultAsync();
			}
			return teacherAbsence;
		}

		/// <summary>
		/// Returns the default new teacher absence
		/// </summary>
		public static TeacherAbsence GetNewTeacherAbsence(string name, int requestorId)
		{
            // Builds an unsaved row with Id 0, which is what the add path accepts and the update
            // path rejects. Creation and edit stamps both use the current time and the requestor.
            var item = new DO_TeacherAbsence()
            {
                Id = 0,
                CalendarID = 0,
                Date = DatesAndTimes.Now,
                TimeframeOrderNo = 0,
                TeacherCode = null,
                TeacherAbsenceReasonID = 0,
                Counted = 0m,
                Load = 0m,
                AllDay = false,
                TimeframeIndexes = 0,
                CreatedOn = DatesAndTimes.Now,
                CreatedBy = requestorId,
                EditedOn = DatesAndTimes.Now,
                EditedBy = requestorId,
                RecycledOn = null,
                RecycledBy = null
            };
            return new TeacherAbsence(item);
		}

		/// <summary>
		/// Creates a new TeacherAbsence
		/// </summary>
		/// <param name="item">TeacherAbsence to Add</param>
		/// <returns>The added teacher absence</returns>
		public static async Task<TeacherAbsence> AddTeacherAbsence(TeacherAbsence item, int schoolId, int requestorId)
		{
			// Passes null file type and file id. Returns the first added absence, or null if
			// nothing comes back.
			return (await AddTeacherAbsences(new TeacherAbsence[] { item }, schoolId, null, null, requestorId)).FirstOrDefault();
		}

		/// <summary>
		/// Updates a TeacherAbsence
		/// </summary>
		/// <param name="item">TeacherAbsence to update</param>
		public static async Task<TeacherAbsence> UpdateTeacherAbsence(int calendarId, TeacherAbsence item, int requestorId, int schoolId)
		{
			// Passes null file type and file id. Returns the single updated absence, or null if
			// the result is empty.
			return (await UpdateTeacherAbsences(calendarId, new TeacherAbsence[] { item }, null, null, requestorId, schoolId)).FirstOrDefault();
		}

		/// <summary>
		/// Updates TeacherAbsences
		/// </summary>
		/// <param name="items">TeacherAbsences to update</param>
		public static async Task<IEnumerable<TeacherAbsence>> UpdateTeacherAbsences(int calendarId, IEnumerable<TeacherAbsence> items, FileType? fileType, int? fileId, int requestorId, int schoolId)
		{
			List<TeacherAbsence> teacherAbsences = new List<TeacherAbsence>();

			// Get all dates in set
			Dictionary<int, List<DateTime>> calendarIds = new Dictionary<int, List<DateTime>>();
			int? dofId = null;
			// An empty input returns an empty list without any access check or database work.
			if (items.Any())
			{
				await DataAccessSecurity.CheckUserHasAccessTeacherAbsencesAsync(items.Select(p => p.ID).ToArray(), requestorId);
				using (TDSContext db = new TDSContext())
				{
					// A 1200-second command timeout allows for large batches, since every item is
					// looked up inside one context.
					db.Database.SetCommandTimeout(1200);

					// Get changes, add and log them
					var logs = new TypedLogChangeSetCollection<TeacherAbsence>();
					foreach (TeacherAbsence item in items)
					{
						// The check runs per item inside the loop. An ID of 0 throws before the
						// save, so no earlier edits in the batch are committed.
						if (item.ID == 0) throw new InvalidInputException("A new teacher absence cannot be updated, it must be inserted");
						// First throws when no row has the id, which also aborts the whole batch
						// before anything is saved.
						DO_TeacherAbsence dItem = db.DO_TeacherAbsences.First(p => p.Id.Equals(item.ID));
						// The DOF id is taken from the first item's calendar and reused for every
						// later change set in the batch.
						dofId = dofId.HasValue ? dofId : dItem.Calendar.DOFID;

						var changeSet = new TypedLogChangeSet<TeacherAbsence>(item.ID, item.Date.ToString(), item.TeacherCode.ToString(), item, FileType.DOF, dofId, schoolId);
						logs.Add(changeSet);
						// Apart from EditedOn and EditedBy, these named properties are the only
						// ones this method touches. A field not listed here is never compared
						// against the stored row.
						changeSet.LoggedChange(dItem, item, "CalendarID", "CalendarID");
                        changeSet.LoggedChange(dItem, item, "Date");
						changeSet.LoggedChange(dItem, item, "TimeframeOrderNo");
						changeSet.LoggedChange(dItem, item, "TeacherCode");
						changeSet.LoggedChange(dItem, item, "TeacherAbsenceReasonID", "TeacherAbsenceReasonID");
						changeSet.LoggedChange(dItem, item, "Counted");
						changeSet.LoggedChange(dItem, item, "Load");

						dItem.EditedOn = DatesAndTimes.Now;
						dItem.EditedBy = requestorId;
						// The result is built from the tracked row after this item's changes, not
						// from the incoming item.
						teacherAbsences.Add(new TeacherAbsence(dItem));
					}

					// Log edit (has to be done before save)
					await Log.LogTypedChangeSet(Log.Operation.Edit, Log.DataType.TeacherAbsence, fileType, fileId, logs, requestorId, db);

					// One save follows the logging call, which received this same context.
					await db.SaveChangesAsync();

					// Refresh all IDs in case of new additions
					foreach (var item in teacherAbsences) item.RefreshIDs();
				}
			}
			return teacherAbsences;
		}

		/// <summary>
		/// Creates new TeacherAbsences
		/// </summary>
		/// <param name="items">TeacherAbsence to set</param>
		/// <returns>The added teacher absences</returns>
		public static async Task<IEnumerable<TeacherAbsence>> AddTeacherAbsences_V3(IEnumerable<TeacherAbsence> items, int schoolId, int requestorId)
		{
			List<TeacherAbsence> teacherAbsences = new List<TeacherAbsence>();
			if (items.Any())
			{
				// Both the school and every distinct calendar among the items must pass access
				// checks before anything is added.
				await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);
				await DataAccessSecurity.CheckCalendarAccess(items.Select(p => p.CalendarID).Distinct().ToArray(), requestorId);

				// Insert new items
				using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary, false, true))
				{
					db.Database.SetCommandTimeout(1200);


					// All added items must have ID == 0, otherwise not new, throw invalid error
					if (items.Where(a => a.ID > 0).Any()) throw new InvalidInputException("An existing teacher absence cannot be added, it must be updated");
					foreach (TeacherAbsence item in items)
					{
						// The audit stamps go onto the incoming item before TeacherAbsenceData is
						// read from it, and they override whatever the caller set.
						item.CreatedBy = requestorId;
						item.CreatedOn = DatesAndTimes.Now;
						item.EditedBy = requestorId;
						item.EditedOn = DatesAndTimes.Now;
						var data = item.TeacherAbsenceData;
						db.DO_TeacherAbsences.Add(data);

						// The wrapper is made from the same data object that was handed to the
						// context.
						teacherAbsences.Add(new TeacherAbsence(data));
					}

					// This first save assigns the database keys. The logging after it keys its
					// entries on "ID", so it must run after this point.
					await db.SaveChangesAsync();

					// Refresh all IDs in case of new additions
					foreach (var item in teacherAbsences) item.RefreshIDs();

					// Log the addition
					int[] calendarIds = items.Select(a => a.CalendarID).Distinct().ToArray();
					// Only one of the distinct calendars supplies the DOF id for the log. If none
					// is found, the DOF id passed on is null.
					DO_Calendar calendar = await db.DO_Calendars.FirstOrDefaultAsync(a => calendarIds.Contains(a.Id));
					await Log.MultiLog(Log.Operation.Add, Log.DataType.TeacherAbsence, ImportExport.FileType.DOF, calendar?.DOFID, "ID", null, "{Date}", "TeacherCode", "TimeframeOrderNo", teacherAbsences.ToArray(), requestorId, schoolId, db);

					// A second save follows MultiLog, which received this context.
					await db.SaveChangesAsync();
				}
			}

			return teacherAbsences;
		}

		public static async Task<IEnumerable<TeacherAbsence>> UpdateTeacherAbsences_V3(IEnumerable<TeacherAbsence> items, int requestorId)
		{
			List<TeacherAbsence> teacherAbsences = new List<TeacherAbsence>();
			if (items.Any())
			{
				// Access is checked on every incoming id before the context is opened.
				await DataAccessSecurity.CheckUserHasAccessTeacherAbsencesAsync(items.Select(p => p.ID).ToArray(), requestorId);

				// Update existing items
				using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary, false, true))
				{
					db.Database.SetCommandTimeout(1200);

					// Cannot update items with ID == 0, therefore throw exception
					var logs = new TypedLogChangeSetCollection<TeacherAbsence>();
					foreach (TeacherAbsence item in items)
					{
						// An ID of 0 aborts the batch. The only save comes after the loop, so
						// nothing from earlier items is committed.
						if (item.ID == 0) throw new InvalidInputException("A new teacher absence cannot be updated, it must be inserted");

						// Unlike UpdateTeacherAbsences, the change set gets null file type, DOF id
						// and school id. The DOF id is supplied to LogTypedChangeSet further down
						// instead.
						var changeSet = new TypedLogChangeSet<TeacherAbsence>(item.ID, item.Date.ToString(), item.TeacherCode.ToString(), item, null, null, null);
						logs.Add(changeSet);
						// One query runs per item; each row is fetched separately by id.
						DO_TeacherAbsence dItem = await db.DO_TeacherAbsences.FirstOrDefaultAsync(a => a.Id == item.ID);

						changeSet.LoggedChange(dItem, item, "Date");
						changeSet.LoggedChange(dItem, item, "TimeframeOrderNo");
						changeSet.LoggedChange(dItem, item, "TeacherCode");
						changeSet.LoggedChange(dItem, item, "TeacherAbsenceReasonID", "TeacherAbsenceReasonID");

						// This path also compares the calendar activity teacher and timeframe
						// links, but not CalendarID.
						changeSet.LoggedChange(dItem, item, "CalendarActivityTeacherID", "CalendarActivityTeacherID");
						changeSet.LoggedChange(dItem, item, "CalendarActivityTimeframeID", "CalendarActivityTimeframeID");

						changeSet.LoggedChange(dItem, item, "Counted");
						changeSet.LoggedChange(dItem, item, "Load");

						dItem.EditedOn = DatesAndTimes.Now;
						dItem.EditedBy = requestorId;
						teacherAbsences.Add(new TeacherAbsence(dItem));
					}
					// The DOF id comes from one calendar among the items, looked up after the
					// loop.
					int[] calendarIds = items.Select(a => a.CalendarID).Distinct().ToArray();
					DO_Calendar calendar = await db.DO_Calendars.FirstOrDefaultAsync(a => calendarIds.Contains(a.Id));
					await Log.LogTypedChangeSet(Log.Operation.Edit, Log.DataType.TeacherAbsence, ImportExport.FileType.DOF, calendar?.DOFID, logs, requestorId, db);

					await db.SaveChangesAsync();

					// Refresh all IDs in case of new additions
					foreach (var item in teacherAbsences) item.RefreshIDs();
				}
			}
			return teacherAbsences;
		}

		public static async Task DeleteTeacherAbsence(int itemId, int calendarId, int requestorId)
		{
			// Forwards with no caller context, so DeleteTeacherAbsences creates, saves and
			// disposes its own.
			await DeleteTeacherAbsences(new[] { itemId }, calendarId, requestorId);
		}

		public static async Task DeleteTeacherAbsences(IEnumerable<int> itemIds, int calendarId, int requestorId, TDSContext db = null)
		{
			// An empty id list returns before the access check.
			if (!itemIds.Any()) return;
			await DataAccessSecurity.CheckUserHasAccessTeacherAbsencesAsync(itemIds, requestorId);
			// When the caller passes db, this method adds the removals to that context but never
			// saves or disposes it; the caller must call SaveChangesAsync. Otherwise it owns the
			// context and disposes it in the finally block.
			TDSContext useDb = db ?? new TDSContext();
			try
			{
				int? dofId = null;
				var absItems = new List<TeacherAbsence>();
				var data = await useDb.DO_TeacherAbsences.Where(a => itemIds.Contains(a.Id)).ToArrayAsync();
				// Returning here still runs the finally block, so an owned context is disposed.
				if (!data.Any()) return;

				// Replacements are loaded for every absence in calendarId on the affected days,
				// not only the ones being deleted. This lets the duplicate chain below be followed
				// through replacements that point at other replacements.
				var allDates = data.Select(a => a.Date.Date).Distinct().ToArray();
				var dataReplacement = await (from a in useDb.DO_TeacherReplacements
											 join b in useDb.DO_TeacherAbsences on a.TeacherAbsenceID equals b.Id
											 where b.CalendarID == calendarId && allDates.Contains(b.Date.Date)
											 select a).ToArrayAsync();

				// Remove the replacements of each absence, together with any chain of duplicate replacements
				foreach (var item in data)
				{
					var replacements = dataReplacement.Where(a => a.TeacherAbsenceID == item.Id).ToArray();
					useDb.DO_TeacherReplacements.RemoveRange(replacements);
					var duplicates = replacements;
					// Each pass removes the replacements that name the previous set in
					// DuplicateTeacherReplacementID. For example, if R2 points to R1 and R3 points
					// to R2, pass one removes R2, pass two removes R3, and pass three finds
					// nothing and stops. Only rows in the loaded set are reached.
					do
					{
						var ids = duplicates.Select(a => (int?)a.Id).ToList();
						duplicates = dataReplacement.Where(a => ids.Contains(a.DuplicateTeacherReplacementID)).ToArray();
						useDb.DO_TeacherReplacements.RemoveRange(duplicates);
					} while (duplicates.Any());
				}
				// With an owned context, the replacement deletions are saved in their own round
				// trip, before the absence rows are removed.
				if (db == null) await useDb.SaveChangesAsync();

				absItems.AddRange(data.Select(a => new TeacherAbsence(a)));
				// The DOF id comes from the calendarId argument rather than from the deleted rows'
				// own calendars.
				dofId ??= useDb.DO_Calendars.FirstOrDefault(a => a.Id == calendarId)?.DOFID;

				useDb.DO_TeacherAbsences.RemoveRange(data);
				if (db == null) await useDb.SaveChangesAsync();

				// The log is written after the deletes and is not given the context.
				await Log.MultiLog(Log.Operation.Delete, Log.DataType.TeacherAbsence, ImportExport.FileType.DOF, dofId, "ID", "{Date}", "TeacherCode", "TeacherCode", absItems.ToArray(), requestorId);
			}
			finally
			{
				if (db == null) await useDb.DisposeAsync();
			}
		}
        
        public static async Task DeleteTeacherAbsences_V3(IEnumerable<int> itemIds, int requestorId)
        {
            // There is no empty-input shortcut here: the access check and the queries run even for
            // an empty id list.
            await DataAccessSecurity.CheckUserHasAccessTeacherAbsencesAsync(itemIds, requestorId);

            var absItems = new List<TeacherAbsence>();
            var absReplacements = new List<TeacherReplacement>();
            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary, false, true))
            {
                // Get all items (in order to log, and delete calendar references)
                var data = await db.DO_TeacherAbsences.Where(a => itemIds.Contains(a.Id)).ToArrayAsync();
                absItems.AddRange((from item in data select new TeacherAbsence(item)));

                bool done = false;
                // The loop makes up to five attempts.
                int count = 5;
                while (!done && count > 0)
                {
                    try
                    {
                        var dataReplacement = await db.DO_TeacherReplacements.Where(a => itemIds.Contains(a.TeacherAbsenceID)).ToArrayAsync();
                        absReplacements.AddRange((from item in dataReplacement select new TeacherReplacement(item)));

                        // All replacements for the absences are removed, with no duplicate-chain
                        // walk. The replacements and the absences then go out in the same save.
                        if (absReplacements.Any()) db.DO_TeacherReplacements.RemoveRange(dataReplacement);
                        db.DO_TeacherAbsences.RemoveRange(data);
                        await db.SaveChangesAsync();

                        int[] calendarIds = data.Select(a => a.CalendarID).Distinct().ToArray();
                        DO_Calendar calendar = await db.DO_Calendars.FirstOrDefaultAsync(a => calendarIds.Contains(a.Id));
                        // The replacement deletions are logged without the context; the absence
                        // deletions are logged with db and then saved.
                        if (absReplacements.Any()) await Log.MultiLog(Log.Operation.Delete, Log.DataType.TeacherReplacement, ImportExport.FileType.DOF, calendar?.DOFID, "ID", "{ReplacementTeacherCode}", "ReplacementTeacherCode", "TimeframeOrderNo", absReplacements.ToArray(), requestorId);
                        await Log.MultiLog(Log.Operation.Delete, Log.DataType.TeacherAbsence, ImportExport.FileType.DOF, calendar?.DOFID, "ID", "{Date}", "TeacherCode", "TeacherCode", absItems.ToArray(), requestorId, db);
                        await db.SaveChangesAsync();
                        done = true;
                    }
                    catch (DbUpdateConcurrencyException)
                    {
                        // count is decremented in finally after each attempt. Starting from 5, the
                        // fifth attempt runs with count 1, so a concurrency failure there is
                        // rethrown instead of retried.
                        if (count <= 1) throw;
                    }
                    finally
                    {
                        count--;
                    }
                }
            }
        }
    }
}
