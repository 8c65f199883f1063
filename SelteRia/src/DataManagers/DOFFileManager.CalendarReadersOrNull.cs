/*
 * Reads calendar-scoped activity data from the primary TDS database, one query per kind of row.
 * Each method opens its own context, keeps only rows tied to the requested calendar id, and fully
 * loads them into an array before the context is disposed. Any exception is caught and returned as
 * null, so callers must tell a failed read (null) apart from an empty result. Two readers fill in
 * missing Guid keys, but only the day reader saves them back to the database.
 */
using AutoMapper;
using Microsoft.EntityFrameworkCore;
using SelteRia.FileIO.ReaderWriters;
using SelteRia.Data;
using SelteRia.Model;
using SelteRia.Model.IOMapping;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;

namespace SelteRia.DataManagers
{
	public partial class DOFFileManager : DataFileManager<Model.DOF, DOFFileReaderWriter>
	{
		public async Task<IEnumerable<DO_CalendarActivityDay>> GetCalendarActivityDaysCalendarID(int calendarId)
		{
			try
			{
				// The using declaration disposes the context when the method returns. That is why
				// every query ends in ToArrayAsync rather than handing back a deferred query.
				using var context = new TDSContext(TDSContext.ConnectionType.Primary, false);

				// Day rows are matched to a calendar through their parent activity. The join pairs
				// each day with the activity whose Id equals its CalendarActivityID, keeps pairs
				// whose activity has this CalendarID, and projects back to the day row.
				var dataItems = await context.DO_CalendarActivityDays.Join(context.DO_CalendarActivities,
						p => p.CalendarActivityID,
						q => q.Id,
						(p, q) => new { p, q }
					).Where(h__TransparentIdentifier0 => h__TransparentIdentifier0.q.CalendarID.Equals(calendarId)).Select(h__TransparentIdentifier0 => h__TransparentIdentifier0.p).ToArrayAsync();

				// The loaded rows are tracked by the context, so giving keyless days a new Guid
				// here marks them as changed. Later reads then see the same key.
				foreach (var d in dataItems)
				{
					if (!d.CalendarActivityDayKey.HasValue)
						d.CalendarActivityDayKey = Guid.NewGuid();
				}

				// This writes only the keys assigned above; when every day already had a key,
				// there is nothing to save.
				await context.SaveChangesAsync();

				return dataItems;
			}
			catch
			{
				// Database or query errors give null, not an exception.
				return null;
			}
		}

		public async Task<IEnumerable<DO_CalendarActivityTimeframe>> GetCalendarActivityTimeframesCalendarID(int calendarId, bool isYardDuty)
		{
			try
			{
				DO_CalendarActivityTimeframe[] dataItems;
				using (var context = new TDSContext(TDSContext.ConnectionType.Primary, false))
				{
					// The two branches differ only in the yard-duty literal. Each returns
					// timeframes whose activity belongs to the calendar and whose IsYardDuty flag
					// equals the argument.
					if(isYardDuty == false)
						dataItems = await context.DO_CalendarActivityTimeframes.Include(p => p.CalendarActivity).Where(p => p.CalendarActivity.CalendarID == calendarId && p.CalendarActivity.IsYardDuty == false).ToArrayAsync();
					else
						dataItems = await context.DO_CalendarActivityTimeframes.Include(p => p.CalendarActivity).Where(p => p.CalendarActivity.CalendarID == calendarId && p.CalendarActivity.IsYardDuty == true).ToArrayAsync();
				}

				return dataItems;
			}
			catch
			{
				return null;
			}
		}

		public async Task<IEnumerable<DO_CalendarActivityRollClass>> GetCalendarActivityRollClassesCalendarID(int calendarId)
		{
			try
			{
				using var context = new TDSContext(TDSContext.ConnectionType.Primary, false);

				return await context.DO_CalendarActivityRollClasses.Join(context.DO_CalendarActivities,
						p => p.CalendarActivityID,
						q => q.Id,
						(p, q) => new { p, q }
					).Where(h__TransparentIdentifier0 => h__TransparentIdentifier0.q.CalendarID.Equals(calendarId)).Select(h__TransparentIdentifier0 => h__TransparentIdentifier0.p).ToArrayAsync();
			}
			catch
			{
				return null;
			}
		}

		public async Task<IEnumerable<DO_CalendarActivityStudent>> GetCalendarActivityRoomAssignmentsCalendarID(int calendarId)
		{
			try
			{
				using var context = new TDSContext(TDSContext.ConnectionType.Primary, false);

				// Only rows of activities that are not yard duty are returned, sorted by
				// StudentKey.
				return await context.DO_CalendarActivityStudents.Include(p => p.CalendarActivity).Where(p => p.CalendarActivity.CalendarID == calendarId && p.CalendarActivity.IsYardDuty == false).OrderBy(p => p.StudentKey).ToArrayAsync();
			}
			catch
			{
				return null;
			}
		}

		public async Task<IEnumerable<DO_CalendarActivityRoom>> GetCalendarActivityRoomCalendarID(int calendarId)
		{
			try
			{
				using var context = new TDSContext(TDSContext.ConnectionType.Primary, false);

				return await context.DO_CalendarActivityRooms.Join(context.DO_CalendarActivities,
						p => p.CalendarActivityID,
						q => q.Id,
						(p, q) => new { p, q }
					).Where(h__TransparentIdentifier0 => h__TransparentIdentifier0.q.CalendarID.Equals(calendarId)).Select(h__TransparentIdentifier0 => h__TransparentIdentifier0.p).ToArrayAsync();
			}
			catch
			{
				return null;
			}
		}

		public async Task<IEnumerable<DO_CalendarActivityTeacherRoomLink>> GetCalendarActivityTeacherMappingsCalendarID(int calendarId)
		{
			try
			{
				using var context = new TDSContext(TDSContext.ConnectionType.Primary, false);

				var dataItems = await context.DO_CalendarActivityTeacherRoomLinks.Include(p => p.CalendarActivity).Where(p => p.CalendarActivity.CalendarID == calendarId).ToArrayAsync();

				// Unlike the day reader, nothing saves these keys. A link that has no key in the
				// database gets a different Guid on each call.
				foreach (var d in dataItems)
				{
					if (!d.ActivityPlanningTeacherKey.HasValue)
						d.ActivityPlanningTeacherKey = Guid.NewGuid();
				}

				return dataItems;
			}
			catch
			{
				return null;
			}
		}

		public async Task<IEnumerable<DO_CalendarActivityTeacher>> GetCalendarActivityTeachersCalendarID(int calendarId)
		{
			try
			{
				using var context = new TDSContext(TDSContext.ConnectionType.Primary, false);

				// As with students, yard-duty activities are excluded and the result is sorted by
				// TeacherKey.
				return await context.DO_CalendarActivityTeachers.Include(p => p.CalendarActivity).Where(p => p.CalendarActivity.CalendarID == calendarId && p.CalendarActivity.IsYardDuty == false).OrderBy(p => p.TeacherKey).ToArrayAsync();
			}
			catch
			{
				return null;
			}
		}

		public async Task<IEnumerable<DO_EmergencyTeacherAvailability>> GetEmergencyTeacherAvailabilitiesByCalendarIdAsync(int calendarId, bool isYardDuty)
		{
			try
			{
				using var context = new TDSContext(TDSContext.ConnectionType.Primary, false);

				var reportingCalendar = await context.DO_Calendars.Where(p => p.Id == calendarId).FirstOrDefaultAsync();

				// The filter uses the availability row's own CalendarID and IsYardDuty columns.
				// All three teacher navigations are loaded eagerly, each with its
				// CalendarAssessments, so they stay readable after the context is disposed.
				return await context.DO_EmergencyTeacherAvailabilities.Where(p => p.CalendarID == calendarId && p.IsYardDuty == isYardDuty).Include(p => p.ABPsyTeacher).ThenInclude(p => p.CalendarAssessments).Include(p => p.IA1Teacher).ThenInclude(p => p.CalendarAssessments).Include(p => p.IA2Teacher).ThenInclude(p => p.CalendarAssessments).ToArrayAsync();
			}
			catch
			{
				return null;
			}
		}

		public async Task<IEnumerable<TDS_Teacher>> GetTeacherAssignmentReviewByCalendarId(int calendarId)
		{
			try
			{
				using var context = new TDSContext(TDSContext.ConnectionType.Primary, false);

				// FromSqlInterpolated sends calendarId as a parameter to the stored procedure. The
				// TeacherDataSet rows are then converted to TDS_Teacher through the shared
				// AutoMapper instance.
				return Mapping.Mapper.Map<TeacherDataSet[], TDS_Teacher[]>(await context.Set<TeacherDataSet>().FromSqlInterpolated($"spGetTeacherAssignmentReview {calendarId}").ToArrayAsync());
			}
			catch
			{
				return null;
			}
		}

		public async Task<IEnumerable<RoomEdit>> GetRoomEditsByCalendarId(int calendarId)
		{
			try
			{
				using var context = new TDSContext(TDSContext.ConnectionType.Primary, false);

				// Rows come back as RoomEdit entities with no mapping step.
				return await context.Set<RoomEdit>().FromSqlInterpolated($"spGetRoomAssignments {calendarId}").ToArrayAsync();
			}
			catch
			{
				return null;
			}
		}
	}
}
