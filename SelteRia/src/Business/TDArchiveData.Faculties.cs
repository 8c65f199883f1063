/*
 * Reads archived timetable records for one archive from the primary database: faculties, faculty
 * groups, faculty teachers, group unavailabilities, meeting allocations and meetings. Each count,
 * list and single-record method first awaits a DataAccessSecurity check for the user, then opens
 * its own context, queries, and copies rows into model objects before the context is disposed.
 * Count and list methods for a record kind share one filter, so a count can size the pages that
 * the list returns. List methods page by skipping page * pageSize rows in a fixed order.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Extensions.Primitives;
using Newtonsoft.Json;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;
using SelteRia.Model.TDArchive;

namespace SelteRia.Business
{
	public partial class TDArchiveData
	{
		/// <summary>
		/// The count uses the same archive filter as Faculties_List, so callers can derive page
		/// counts from it. For example, 45 rows with pageSize 20 give pages 0, 1 and 2, the last
		/// holding 5 rows. The OrderBy has no effect on the number returned.
		/// </summary>
		public static async Task<int> Faculties_Count(int tdArchiveId, int userId)
		{
            // Access is checked against the archive id as a whole, not per row, before the context
            // is opened.
            await DataAccessSecurity.CheckTDArchivesAccessAsync(tdArchiveId, userId);
            int result = 0;
			// A new context is created per call on the primary connection and is disposed by the
			// using block, so no tracked entity is shared between calls.
			using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
			{
				result = db.Archive_Faculties.Where(p => p.Archive_TDID.Equals(tdArchiveId)).OrderBy(p => p.ID).Count();
			}
			return result;
		}

		/// <summary>
		/// Looks up one faculty row by its own id and checks access for that item rather than for
		/// an archive. The result stays null when no row matches.
		/// </summary>
		public static async Task<TDS_FacultiesArchive> Faculties_Single(int itemId, int userId)
		{
            await DataAccessSecurity.CheckFacultiesArchiveAccess(itemId, userId);
            TDS_FacultiesArchive result = null;
			using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
			{
				// Take(1) bounds the loop to zero or one pass; the loop assigns the single row
				// when one exists.
				foreach (var item in db.Archive_Faculties.Where(p => p.ID.Equals(itemId)).OrderBy(p => p.ID).Take(1))
				{
					result = new TDS_FacultiesArchive(item);
				}
			}
			return result;
		}

		/// <summary>
		/// The page number is zero-based. For example, page 2 with pageSize 20 skips 40 rows and
		/// returns rows 41 to 60 in ID order. Ordering by ID keeps pages stable and non-overlapping
		/// across calls.
		/// </summary>
		public static async Task<IEnumerable<TDS_FacultiesArchive>> Faculties_List(int tdArchiveId, int page, int pageSize, int userId)
		{
            await DataAccessSecurity.CheckTDArchivesAccessAsync(tdArchiveId, userId);
            List<TDS_FacultiesArchive> result = new List<TDS_FacultiesArchive>();
			using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
			{
				// The query is enumerated and mapped inside the using block, so each row is
				// converted while the context is still open; the returned list does not depend on
				// the context.
				foreach (var item in db.Archive_Faculties.Where(p => p.Archive_TDID.Equals(tdArchiveId)).OrderBy(p => p.ID).Skip(page * pageSize).Take(pageSize))
				{
					result.Add(new TDS_FacultiesArchive(item));
				}
			}
			return result;
		}

		public static async Task<IEnumerable<TDS_FacultiesArchive>> Faculties_ListForCalendar(int calendarId, DateTime date, int userId)
		{
			List<TDS_FacultiesArchive> result = new List<TDS_FacultiesArchive>();
			return result;
		}

		public static async Task<IEnumerable<TDS_FacultiesArchive>> Faculties_ListForCalendar(int calendarId, DateTime date, int page, int pageSize, int userId)
		{
			List<TDS_FacultiesArchive> result = new List<TDS_FacultiesArchive>();
			return result;
		}

		/// <summary>
		/// Counts faculty group rows for the archive with the same filter that FacultyGroups_List
		/// pages over.
		/// </summary>
		public static async Task<int> FacultyGroups_Count(int tdArchiveId, int userId)
		{
            await DataAccessSecurity.CheckTDArchivesAccessAsync(tdArchiveId, userId);
            int result = 0;
			using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
			{
				result = db.Archive_FacultyGroups.Where(p => p.Archive_TDID.Equals(tdArchiveId)).OrderBy(p => p.ID).Count();
			}
			return result;
		}

		/// <summary>
		/// Fetches one faculty group by row id, guarded by a group-specific access check, and
		/// returns null when no row matches.
		/// </summary>
		public static async Task<TDS_FacultyGroupsArchive> FacultyGroups_Single(int itemId, int userId)
		{
            await DataAccessSecurity.CheckFacultyGroupTDsArchives(itemId, userId);
            TDS_FacultyGroupsArchive result = null;
			using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
			{
				foreach (var item in db.Archive_FacultyGroups.Where(p => p.ID.Equals(itemId)).OrderBy(p => p.ID).Take(1))
				{
					result = new TDS_FacultyGroupsArchive(item);
				}
			}
			return result;
		}

		/// <summary>
		/// Pages faculty groups for an archive in ID order. For example, page 0 with pageSize 10
		/// returns the first 10 rows.
		/// </summary>
		public static async Task<IEnumerable<TDS_FacultyGroupsArchive>> FacultyGroups_List(int tdArchiveId, int page, int pageSize, int userId)
		{
            await DataAccessSecurity.CheckTDArchivesAccessAsync(tdArchiveId, userId);
            List<TDS_FacultyGroupsArchive> result = new List<TDS_FacultyGroupsArchive>();
			using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
			{
				foreach (var item in db.Archive_FacultyGroups.Where(p => p.Archive_TDID.Equals(tdArchiveId)).OrderBy(p => p.ID).Skip(page * pageSize).Take(pageSize))
				{
					result.Add(new TDS_FacultyGroupsArchive(item));
				}
			}
			return result;
		}

		public static async Task<IEnumerable<TDS_FacultyGroupsArchive>> FacultyGroups_ListForCalendar(int calendarId, DateTime date, int userId)
		{
			List<TDS_FacultyGroupsArchive> result = new List<TDS_FacultyGroupsArchive>();
			return result;
		}

		public static async Task<IEnumerable<TDS_FacultyGroupsArchive>> FacultyGroups_ListForCalendar(int calendarId, DateTime date, int page, int pageSize, int userId)
		{
			List<TDS_FacultyGroupsArchive> result = new List<TDS_FacultyGroupsArchive>();
			return result;
		}

		/// <summary>
		/// Faculty teacher rows are matched through their related Faculty's archive id, not through
		/// a column on the row itself.
		/// </summary>
		public static async Task<int> FacultyTeachers_Count(int tdArchiveId, int userId)
		{
            await DataAccessSecurity.CheckTDArchivesAccessAsync(tdArchiveId, userId);
            int result = 0;
			using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
			{
				// The composite order by FacultyID then TeacherID is the same order the list pages
				// over, though it does not change the count.
				result = db.Archive_FacultyTeachers.Where(p => p.Faculty.Archive_TDID.Equals(tdArchiveId)).OrderBy(p => p.FacultyID).ThenBy(p => p.TeacherID).Count();
			}
			return result;
		}

		/// <summary>
		/// Ordering by faculty and then teacher gives the paging a fixed sequence, so rows with the
		/// same faculty come out sorted by teacher.
		/// </summary>
		public static async Task<IEnumerable<TDS_FacultyTeachersArchive>> FacultyTeachers_List(int tdArchiveId, int page, int pageSize, int userId)
		{
            await DataAccessSecurity.CheckTDArchivesAccessAsync(tdArchiveId, userId);
            List<TDS_FacultyTeachersArchive> result = new List<TDS_FacultyTeachersArchive>();
			using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
			{
				foreach (var item in db.Archive_FacultyTeachers.Where(p => p.Faculty.Archive_TDID.Equals(tdArchiveId)).OrderBy(p => p.FacultyID).ThenBy(p => p.TeacherID).Skip(page * pageSize).Take(pageSize))
				{
					result.Add(new TDS_FacultyTeachersArchive(item));
				}
			}
			return result;
		}

		public static async Task<IEnumerable<TDS_FacultyTeachersArchive>> FacultyTeachers_ListForCalendar(int calendarId, DateTime date, int userId)
		{
			List<TDS_FacultyTeachersArchive> result = new List<TDS_FacultyTeachersArchive>();
			return result;
		}

		public static async Task<IEnumerable<TDS_FacultyTeachersArchive>> FacultyTeachers_ListForCalendar(int calendarId, DateTime date, int page, int pageSize, int userId)
		{
			List<TDS_FacultyTeachersArchive> result = new List<TDS_FacultyTeachersArchive>();
			return result;
		}

		/// <summary>
		/// Group unavailability rows are tied to the archive through their ClassGroup's archive id.
		/// </summary>
		public static async Task<int> GroupUnavailables_Count(int tdArchiveId, int userId)
		{
            await DataAccessSecurity.CheckTDArchivesAccessAsync(tdArchiveId, userId);
            int result = 0;
			using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
			{
				result = db.Archive_GroupUnavailables.Where(p => p.ClassGroup.Archive_TDID.Equals(tdArchiveId)).OrderBy(p => p.ClassGroupID).ThenBy(p => p.PeriodID).Count();
			}
			return result;
		}

		/// <summary>
		/// Pages unavailability rows ordered by class group and then period. For example, page 1
		/// with pageSize 50 returns rows 51 to 100 of that order.
		/// </summary>
		public static async Task<IEnumerable<TDS_GroupUnavailablesArchive>> GroupUnavailables_List(int tdArchiveId, int page, int pageSize, int userId)
		{
            await DataAccessSecurity.CheckTDArchivesAccessAsync(tdArchiveId, userId);
            List<TDS_GroupUnavailablesArchive> result = new List<TDS_GroupUnavailablesArchive>();
			using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
			{
				foreach (var item in db.Archive_GroupUnavailables.Where(p => p.ClassGroup.Archive_TDID.Equals(tdArchiveId)).OrderBy(p => p.ClassGroupID).ThenBy(p => p.PeriodID).Skip(page * pageSize).Take(pageSize))
				{
					result.Add(new TDS_GroupUnavailablesArchive(item));
				}
			}
			return result;
		}

		public static async Task<IEnumerable<TDS_GroupUnavailablesArchive>> GroupUnavailables_ListForCalendar(int calendarId, DateTime date, int page, int pageSize, int userId)
		{
			List<TDS_GroupUnavailablesArchive> result = new List<TDS_GroupUnavailablesArchive>();
			return result;
		}

		/// <summary>
		/// Counts meeting allocations by their own archive id, using the filter that
		/// MeetingAllocations_List pages over.
		/// </summary>
		public static async Task<int> MeetingAllocations_Count(int tdArchiveId, int userId)
		{
            await DataAccessSecurity.CheckTDArchivesAccessAsync(tdArchiveId, userId);
            int result = 0;
			using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
			{
				result = db.Archive_MeetingAllocations.Where(p => p.Archive_TDID.Equals(tdArchiveId)).OrderBy(p => p.ID).Count();
			}
			return result;
		}

		/// <summary>
		/// Fetches one meeting allocation by row id, with an access check on that item id. Returns
		/// null when no row matches.
		/// </summary>
		public static async Task<TDS_MeetingAllocationsArchive> MeetingAllocations_Single(int itemId, int userId)
		{
            await DataAccessSecurity.CheckMeetingAllocationsArchivesAccess(itemId, userId);
            TDS_MeetingAllocationsArchive result = null;
			using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
			{
				foreach (var item in db.Archive_MeetingAllocations.Where(p => p.ID.Equals(itemId)).OrderBy(p => p.ID).Take(1))
				{
					result = new TDS_MeetingAllocationsArchive(item);
				}
			}
			return result;
		}

		/// <summary>
		/// Pages meeting allocations in ID order, built into a list before the context closes.
		/// </summary>
		public static async Task<IEnumerable<TDS_MeetingAllocationsArchive>> MeetingAllocations_List(int tdArchiveId, int page, int pageSize, int userId)
		{
            await DataAccessSecurity.CheckTDArchivesAccessAsync(tdArchiveId, userId);
            List<TDS_MeetingAllocationsArchive> result = new List<TDS_MeetingAllocationsArchive>();
			using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
			{
				foreach (var item in db.Archive_MeetingAllocations.Where(p => p.Archive_TDID.Equals(tdArchiveId)).OrderBy(p => p.ID).Skip(page * pageSize).Take(pageSize))
				{
					result.Add(new TDS_MeetingAllocationsArchive(item));
				}
			}
			return result;
		}

		public static async Task<IEnumerable<TDS_MeetingAllocationsArchive>> MeetingAllocations_ListForCalendar(int calendarId, DateTime date, int userId)
		{
			List<TDS_MeetingAllocationsArchive> result = new List<TDS_MeetingAllocationsArchive>();
			return result;
		}

		public static async Task<IEnumerable<TDS_MeetingAllocationsArchive>> MeetingAllocations_ListForCalendar(int calendarId, DateTime date, int page, int pageSize, int userId)
		{
			List<TDS_MeetingAllocationsArchive> result = new List<TDS_MeetingAllocationsArchive>();
			return result;
		}

		/// <summary>
		/// Counts meetings for the archive by their archive id.
		/// </summary>
		public static async Task<int> Meetings_Count(int tdArchiveId, int userId)
		{
            await DataAccessSecurity.CheckTDArchivesAccessAsync(tdArchiveId, userId);
            int result = 0;
			using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
			{
				result = db.Archive_Meetings.Where(p => p.Archive_TDID.Equals(tdArchiveId)).OrderBy(p => p.ID).Count();
			}
			return result;
		}

		/// <summary>
		/// Fetches one meeting by row id, guarded by a meeting-specific access check. Returns null
		/// when no row has that id.
		/// </summary>
		public static async Task<TDS_MeetingsArchive> Meetings_Single(int itemId, int userId)
		{
            await DataAccessSecurity.CheckHasArchiveMeetingsAccess(itemId, userId);
            TDS_MeetingsArchive result = null;
			using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
			{
				foreach (var item in db.Archive_Meetings.Where(p => p.ID.Equals(itemId)).OrderBy(p => p.ID).Take(1))
				{
					result = new TDS_MeetingsArchive(item);
				}
			}
			return result;
		}
	}
}
