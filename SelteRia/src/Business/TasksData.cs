/*
 * Reads and writes scheduled tasks and their child records (publish, alert, report, email and
 * status actions, occurrences and executions) through Entity Framework, wrapping each entity in
 * its model class before returning it. Most public methods first await a DataAccessSecurity check
 * for the requestor, then open their own TDSContext on the primary connection and dispose it
 * before returning. Add methods refuse records that already have an ID, stamp audit fields, save
 * and then log. Update methods refuse unsaved records, record changed fields in a LogChangeSet and
 * rebuild the result from the saved row. Changes to occurrences and executions call
 * CalculateNextExecution, which replaces a task's pending executions with the next one worked out
 * from its first occurrence.
 */
using System;
using System.Collections.Generic;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;
using System.Web;
using Microsoft.EntityFrameworkCore;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;
using ZenvaFen;
using SelteRia.SortingAndFiltering;
using ZenvaFen.TimeZones;
using System.Xml.Serialization;
using System.Data.SqlClient;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using SelteRia.Logging;
using System.Net.NetworkInformation;
using static SelteRia.Business.ImportExport;

namespace SelteRia.Business
{
	public partial class TasksData
	{
		private static readonly object _lockTask = new object();
		private static readonly object _lockOccurrence = new object();
		private static readonly object _lockExecution = new object();

		#region TTSTask

		/// <summary>
		/// Counts a school's tasks after the caller's filter. Rows are kept when
		/// RecycledOn.HasValue differs from notRecycled, so notRecycled true counts rows with no
		/// RecycledOn and false counts only recycled rows. The count runs in the database.
		/// </summary>
		public static async Task<int> GetTaskCount(int schoolId, bool notRecycled, TaskFilter filterExpression, int requestorId)
		{
			// The access check is awaited before the context is opened, so no query runs until it
			// has completed.
			await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);

			int result = 0;
			using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary, contextLogging: false))
			{
				// GenerateFilteredQuery takes the school and recycle query and adds the filter's
				// conditions on top of it; Distinct is applied to that filtered result and
				// CountAsync runs it as a single count query.
				result = await filterExpression.GenerateFilteredQuery(db.Tasks_Tasks
					.Where(p => p.SchoolID.Equals(schoolId) && p.RecycledOn.HasValue != notRecycled))
					.Distinct()
					.CountAsync();
			}

			return result;
		}

		/// <summary>
		/// Returns one page of a school's tasks. The query is built as base restriction, then
		/// filter, then sort, then Skip and Take, so paging applies to the filtered and sorted
		/// rows. pageIndex is zero-based: pageIndex 2 with pageSize 25 skips 50 rows and returns
		/// rows 51 to 75. A page beyond the last row gives an empty list.
		/// </summary>
		public static async Task<IEnumerable<Model.ScheduledTasks.Task>> GetTaskListPaged(int schoolId, bool notRecycled, int pageIndex, int pageSize, TaskSort sortExpression, TaskFilter filterExpression, int requestorId)
		{
			await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);

			List<Model.ScheduledTasks.Task> taskList = new List<Model.ScheduledTasks.Task>();

			using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary, contextLogging: false))
			{
				// Distinct is applied here, before the filter and sort expressions are composed
				// onto the query.
				IQueryable<Tasks_Task> query = db.Tasks_Tasks
					.Where(p => p.SchoolID.Equals(schoolId) && p.RecycledOn.HasValue != notRecycled)
					.Distinct();

				// The filtered query is passed into GenerateSortedQuery, so the sort is applied to
				// the filtered rows before the page is cut.
				foreach (Tasks_Task task in await sortExpression
					.GenerateSortedQuery(filterExpression.GenerateFilteredQuery(query))
					.Skip(pageIndex * pageSize)
					.Take(pageSize)
					.ToArrayAsync())
					taskList.Add(new Model.ScheduledTasks.Task(task));
			}

			return taskList;
		}

		/// <summary>
		/// Returns every task of the school whether or not it is recycled; the overload with
		/// notRecycled adds that restriction.
		/// </summary>
		public static async Task<IEnumerable<Model.ScheduledTasks.Task>> GetTaskList(int schoolId, int requestorId)
		{
			await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);

			List<Model.ScheduledTasks.Task> result = new List<Model.ScheduledTasks.Task>();
			using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary, contextLogging: false))
			{
				foreach (Tasks_Task task in await db.Tasks_Tasks
					.Where(p => p.SchoolID.Equals(schoolId))
					.ToArrayAsync())
					result.Add(new Model.ScheduledTasks.Task(task));
			}

			return result;
		}

		/// <summary>
		/// Same as the two-argument overload but keeps only rows whose recycle state matches
		/// notRecycled, read the same way as in GetTaskCount.
		/// </summary>
		public static async Task<IEnumerable<Model.ScheduledTasks.Task>> GetTaskList(int schoolId, bool notRecycled, int requestorId)
		{
			await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);

			List<Model.ScheduledTasks.Task> result = new List<Model.ScheduledTasks.Task>();
			using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary, contextLogging: false))
			{
				foreach (Tasks_Task task in await db.Tasks_Tasks
					.Where(p => p.SchoolID.Equals(schoolId) && p.RecycledOn.HasValue != notRecycled)
					.ToArrayAsync())
					result.Add(new Model.ScheduledTasks.Task(task));
			}

			return result;
		}

		/// <summary>
		/// WebPreferences links are checked against their file; for every other link type the
		/// tasks read are checked against the requestor's schools.
		/// </summary>
		public static async Task<IEnumerable<Model.ScheduledTasks.Task>> GetTaskListForLink(Model.ScheduledTasks.Task.LinkTypes linkType, int linkId, int requestorId)
		{
			// Only WebPreferences links are checked before the read; every other link type falls
			// to the default branch and is checked after the read instead.
			switch (linkType)
			{
				case Model.ScheduledTasks.Task.LinkTypes.WebPreferences: await DataAccessSecurity.CheckWPFileAccess(linkId, requestorId); break;
				default: break;
			}

			List<Model.ScheduledTasks.Task> result = new List<Model.ScheduledTasks.Task>();
			using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary, contextLogging: false))
			{
				// Tasks are matched by link type, stored as an int, and link ID; there is no
				// school or recycle restriction.
				foreach (Tasks_Task task in await db.Tasks_Tasks
					.Where(a => a.LinkType == (int)linkType && a.LinkID == linkId)
					.ToArrayAsync())
					result.Add(new Model.ScheduledTasks.Task(task));
			}

			// For other link types the check is on the IDs actually read, so it covers exactly the
			// tasks about to be returned, and the list is handed back only after that check has
			// completed.
			if (linkType != Model.ScheduledTasks.Task.LinkTypes.WebPreferences)
				await DataAccessSecurity.CheckHasAccessToTasks(result.Select(a => a.ID).ToArray(), requestorId);

			return result;
		}

		/// <summary>
		/// Paged form of GetTaskListForLink with the same check order. Filter, sort and zero-based
		/// paging compose as in GetTaskListPaged, and for non-WebPreferences links only the IDs on
		/// the returned page are checked.
		/// </summary>
		public static async Task<IEnumerable<Model.ScheduledTasks.Task>> GetTaskListPagedForLink(Model.ScheduledTasks.Task.LinkTypes linkType, int linkId, bool notRecycled, int pageIndex, int pageSize, TaskSort sortExpression, TaskFilter filterExpression, int requestorId)
		{
			switch (linkType)
			{
				case Model.ScheduledTasks.Task.LinkTypes.WebPreferences: await DataAccessSecurity.CheckWPFileAccess(linkId, requestorId); break;
				default: break;
			}

			List<Model.ScheduledTasks.Task> taskList = new List<Model.ScheduledTasks.Task>();

			using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary, contextLogging: false))
			{
				IQueryable<Tasks_Task> query = db.Tasks_Tasks
					.Where(a => a.LinkType == (int)linkType && a.LinkID == linkId)
					.Distinct();

				foreach (Tasks_Task item in await sortExpression
					.GenerateSortedQuery(filterExpression.GenerateFilteredQuery(query))
					.Skip(pageIndex * pageSize)
					.Take(pageSize)
					.ToArrayAsync())
					taskList.Add(new Model.ScheduledTasks.Task(item));
			}

			if (linkType != Model.ScheduledTasks.Task.LinkTypes.WebPreferences)
				await DataAccessSecurity.CheckHasAccessToTasks(taskList.Select(a => a.ID).ToArray(), requestorId);

			return taskList;
		}

		/// <summary>
		/// Reads every row of Tasks_Tasks with no school, link or recycle restriction; Select(p
		/// =&gt; p) is an identity projection.
		/// </summary>
		public static async Task<IEnumerable<Model.ScheduledTasks.Task>> GetAllTasks(int requestorId)
		{
			List<Model.ScheduledTasks.Task> result = new List<Model.ScheduledTasks.Task>();
			using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary, contextLogging: false))
			{
				foreach (Tasks_Task task in await db.Tasks_Tasks
					.Select(p => p)
					.ToArrayAsync())
					result.Add(new Model.ScheduledTasks.Task(task));
			}

			return result;
		}

		/// <summary>
		/// Reads every task row in the table, recycled or not, and wraps each one.
		/// </summary>
		public static async Task<IEnumerable<Model.ScheduledTasks.Task>> GetAllActiveTasks(int requestorId)
		{
			List<Model.ScheduledTasks.Task> result = new List<Model.ScheduledTasks.Task>();
			using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary, contextLogging: false))
			{
				foreach (Tasks_Task task in await db.Tasks_Tasks
					.ToArrayAsync())
					result.Add(new Model.ScheduledTasks.Task(task));
			}

			return result;
		}

		/// <summary>
		/// Tasks with the given link type across all schools, in any recycle state.
		/// </summary>
		public static async Task<IEnumerable<Model.ScheduledTasks.Task>> GetAllActiveTasksForLinkType(Model.ScheduledTasks.Task.LinkTypes linkType)
		{
			List<Model.ScheduledTasks.Task> result = new List<Model.ScheduledTasks.Task>();
			using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary, contextLogging: false))
			{
				foreach (Tasks_Task task in await db.Tasks_Tasks
					.Where(p => p.LinkType.Equals((int)linkType))
					.ToArrayAsync())
					result.Add(new Model.ScheduledTasks.Task(task));
			}

			return result;
		}

		/// <summary>
		/// Loads one task by ID in the requested recycle state. FirstAsync throws
		/// InvalidOperationException when no row matches, so a missing or wrongly recycled task
		/// gives an exception rather than null; CalculateNextExecution calls this with notRecycled
		/// true.
		/// </summary>
		public static async Task<Model.ScheduledTasks.Task> GetTask(int taskId, bool notRecycled, int requestorId)
		{
			await DataAccessSecurity.CheckHasAccessToTasks(taskId, requestorId);

			using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary, contextLogging: false))
			{
				return new Model.ScheduledTasks.Task(await db.Tasks_Tasks
					.Select(p => p)
					.Where(p => p.ID.Equals(taskId) && p.RecycledOn.HasValue != notRecycled)
					.FirstAsync());
			}
		}

		/// <summary>
		/// Looks a task up by name within a school. If several rows match, FirstAsync returns one
		/// of them with no ordering given; if none match it throws InvalidOperationException.
		/// </summary>
		public static async Task<Model.ScheduledTasks.Task> GetTask(int schoolId, string name, bool notRecycled, int requestorId)
		{
			await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);

			using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary, contextLogging: false))
			{
				return new Model.ScheduledTasks.Task(await db.Tasks_Tasks
					.Select(p => p)
					.Where(p => p.SchoolID.Equals(schoolId) && p.Name.Equals(name) && p.RecycledOn.HasValue != notRecycled)
					.FirstAsync());
			}
		}

		/// <summary>
		/// Builds an unsaved task model for the school with the requestor as creator and editor,
		/// both timestamps from DatesAndTimes.Now and no recycle data; nothing is written until it
		/// is passed to AddTask.
		/// </summary>
		public static Model.ScheduledTasks.Task GetNewTask(string name, int schoolId, int requestorId)
		{
			return new Model.ScheduledTasks.Task(new Tasks_Task()
			{
				SchoolID = schoolId
				,
				Name = name
				,
				Description = string.Empty
				,
				CreatedOn = DatesAndTimes.Now
				,
				CreatedBy = requestorId
				,
				EditedOn = DatesAndTimes.Now
				,
				EditedBy = requestorId
				,
				RecycledOn = null
				,
				RecycledBy = null
			});
		}

		/// <summary>
		/// The AddTask overloads funnel into the four-argument form; this one passes no
		/// import/export file context for the log entry.
		/// </summary>
		public static async Task<Model.ScheduledTasks.Task> AddTask(string name, int schoolId, int requestorId)
		{
			return await AddTask(name, schoolId, null, null, requestorId);
		}

		/// <summary>
		/// Builds a new task with GetNewTask and inserts it, passing the file type and ID through
		/// to the log entry.
		/// </summary>
		public static async Task<Model.ScheduledTasks.Task> AddTask(string name, int schoolId, ImportExport.FileType? fileType, int? fileId, int requestorId)
		{
			return await AddTask(GetNewTask(name, schoolId, requestorId), fileType, fileId, requestorId);
		}

		public static async Task<Model.ScheduledTasks.Task> AddTask(Model.ScheduledTasks.Task task, int requestorId)
		{
			return await AddTask(task, null, null, requestorId);
		}

		/// <summary>
		/// Inserts a task. A positive ID is refused as an existing record; zero or negative passes.
		/// When HasData is false the four audit fields are restamped with now and the requestor.
		/// The row is saved, RefreshIDs is called, and only then is the Add log written, because
		/// the log uses task.ID as its key. The same instance passed in is returned.
		/// </summary>
		public static async Task<Model.ScheduledTasks.Task> AddTask(Model.ScheduledTasks.Task task, ImportExport.FileType? fileType, int? fileId, int requestorId)
		{
			if (task.ID > 0)
				throw new Exception("An existing task cannot be added, it must be updated");

			await DataAccessSecurity.CheckSchoolAccess(task.SchoolID, requestorId);

			if (!task.HasData)
			{
				task.CreatedOn = DatesAndTimes.Now;
				task.CreatedBy = requestorId;
				task.EditedOn = DatesAndTimes.Now;
				task.EditedBy = requestorId;
			}

			using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary, contextLogging: false))
			{
				// TaskData is the entity behind the model; it is added to this context and written
				// by SaveChangesAsync, after which RefreshIDs updates the model from it.
				db.Tasks_Tasks.Add(task.TaskData);
				await db.SaveChangesAsync();

				task.RefreshIDs();
			}

			long logId = await Log.AddLog(Log.Operation.Add, Log.DataType.Task, fileType, fileId, task.ID, task.ID.ToString(), task.ID.ToString(), "ID", null, task.ID.ToString(), requestorId);

			return task;
		}

		public static async Task<Model.ScheduledTasks.Task> UpdateTask(Model.ScheduledTasks.Task task, int requestorId)
		{
			return await UpdateTask(task, null, null, requestorId);
		}

		/// <summary>
		/// Updates a task. ID 0 is refused as not yet inserted, and access is checked on the task
		/// ID itself rather than on its school. The row is loaded with Single, which throws
		/// InvalidOperationException if the ID does not exist. Only the fields named to
		/// LoggedChange go into the change set; EditedOn and EditedBy are stamped directly. The
		/// returned model is rebuilt from the saved row, and the change set is logged after the
		/// context is disposed.
		/// </summary>
		public static async Task<Model.ScheduledTasks.Task> UpdateTask(Model.ScheduledTasks.Task task, ImportExport.FileType? fileType, int? fileId, int requestorId)
		{
			if(task.ID == 0)
				throw new Exception("A new TTSTask cannot be updated, it must be inserted");

			await DataAccessSecurity.CheckHasAccessToTasks(task.ID, requestorId);

			LogChangeSet taskSet = new LogChangeSet();
			using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary, contextLogging: false))
			{
				Tasks_Task dbtask = db.Tasks_Tasks
					.Where(p => p.ID.Equals(task.ID))
					.Take(1)
					.Single();

				taskSet.LoggedChange(dbtask, task, "SchoolID");
				// LinkType is passed as its int value, the form the entity stores, as the queries
				// comparing a.LinkType with (int)linkType show.
				taskSet.LoggedChange(dbtask, "LinkType", (int)task.LinkType);
				taskSet.LoggedChange(dbtask, task, "LinkID");
				taskSet.LoggedChange(dbtask, task, "Name");
				taskSet.LoggedChange(dbtask, task, "Description");

				dbtask.EditedOn = DatesAndTimes.Now;
				dbtask.EditedBy = requestorId;

				await db.SaveChangesAsync();

				// task now refers to a model of the saved row, so the log call and the return
				// value use the database state, not the caller's object.
				task = new Model.ScheduledTasks.Task(dbtask);
			}

			await Log.LogChangeSet(Log.Operation.Edit, Log.DataType.Task, fileType, fileId, task.ID, task.ID.ToString(), task.ID.ToString(), taskSet, requestorId);

			return task;
		}

		public static async Task RecycleTask(int taskId, int requestorId)
		{
			await TasksData.RecycleTasks(new int[] { taskId }, requestorId);
		}

		/// <summary>
		/// Recycles tasks by ID in batches of 2000. count starts at the number of IDs and drops by
		/// 2000 per pass: 4500 IDs give passes of 2000, 2000 and 500 as count goes 4500, 2500, 500
		/// and then -1500, which ends the loop. An empty list skips the loop. IDs with no matching
		/// row add nothing to the log list. Every batch's changes are written by the single
		/// SaveChangesAsync after the loop.
		/// </summary>
		public static async Task RecycleTasks(IEnumerable<int> taskIds, int requestorId)
		{
			await DataAccessSecurity.CheckHasAccessToTasks(taskIds, requestorId);

			int page = 0;
			int count = taskIds.Count();
			List<Model.ScheduledTasks.Task> tasks = new List<Model.ScheduledTasks.Task>();
			using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary, contextLogging: false))
			{
				// SetCommandTimeout takes seconds, so each command may run for up to 10 minutes.
				db.Database.SetCommandTimeout(600);
				while (count > 0)
				{
					// ToArray fixes the batch so the Contains below is sent as a fixed list of
					// values; page * 2000 is where the batch starts in taskIds.
					IEnumerable<int> tempIds = taskIds.Skip(page * 2000).Take(2000).ToArray();
					foreach (Tasks_Task task in db.Tasks_Tasks
						.Where(p => tempIds.Contains(p.ID)))
					{
						// The model is built before RecycledOn and RecycledBy are set on the
						// tracked entity; the collected models feed the MultiLog call.
						tasks.Add(new Model.ScheduledTasks.Task(task));
						task.RecycledOn = DatesAndTimes.Now;
						task.RecycledBy = requestorId;
					}

					count -= 2000;
					page++;
				}

				// Entities changed in every batch are still tracked by this one context, so this
				// single save writes them all.
				await db.SaveChangesAsync();
			}

			// One Recycle log call covers every task collected across all batches.
			await Log.MultiLog(Log.Operation.Recycle, Log.DataType.Task
				, "ID", "ID", "ID", "ID", tasks.ToArray(), requestorId);
		}

		/// <summary>
		/// Recycles every task in the school. Rows already recycled are included and get a new
		/// RecycledOn and RecycledBy. The single school filter needs no batching.
		/// </summary>
		public static async Task RecycleTasks(int schoolId, int requestorId)
		{
			await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);
			List<Model.ScheduledTasks.Task> tasks = new List<Model.ScheduledTasks.Task>();
			using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary, contextLogging: false))
			{
				foreach (Tasks_Task task in db.Tasks_Tasks
					.Where(p => p.SchoolID.Equals(schoolId)))
				{
					tasks.Add(new Model.ScheduledTasks.Task(task));
					task.RecycledOn = DatesAndTimes.Now;
					task.RecycledBy = requestorId;
				}

				await db.SaveChangesAsync();
			}

			await Log.MultiLog(Log.Operation.Recycle, Log.DataType.Task
				, "ID", "ID", "ID", "ID", tasks.ToArray(), requestorId);
		}

		public static async Task RestoreTask(int taskId, int requestorId)
		{
			await TasksData.RestoreTasks(new int[] { taskId }, requestorId);
		}

		/// <summary>
		/// Reverse of RecycleTasks with the same 2000-ID batching: RecycledOn and RecycledBy are
		/// cleared on each matched row and saved once at the end.
		/// </summary>
		public static async Task RestoreTasks(IEnumerable<int> taskIds, int requestorId)
		{
			await DataAccessSecurity.CheckHasAccessToTasks(taskIds, requestorId);

			int page = 0;
			int count = taskIds.Count();
			List<Model.ScheduledTasks.Task> tasks = new List<Model.ScheduledTasks.Task>();
			using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary, contextLogging: false))
			{
				db.Database.SetCommandTimeout(600);
				while (count > 0)
				{
					IEnumerable<int> tempIds = taskIds.Skip(page * 2000).Take(2000).ToArray();
					foreach (Tasks_Task task in db.Tasks_Tasks
						.Where(p => tempIds.Contains(p.ID)))
					{
						tasks.Add(new Model.ScheduledTasks.Task(task));
						task.RecycledOn = null;
						task.RecycledBy = null;
					}

					count -= 2000;
					page++;
				}

				await db.SaveChangesAsync();
			}

			await Log.MultiLog(Log.Operation.Restore, Log.DataType.Task
				, "ID", "ID", "ID", "ID", tasks.ToArray(), requestorId);
		}

		public static async Task DeleteTask(int taskId, int requestorId)
		{
			await TasksData.DeleteTasks(new int[] { taskId }, requestorId);
		}

		/// <summary>
		/// Permanently deletes tasks together with their dependent rows. For each batch of up to
		/// 2000 IDs, the batch's executions, alert, email, publish, report and status actions and
		/// occurrences are marked for removal, then the tasks themselves. Everything is deleted by
		/// the one SaveChangesAsync after the loop, and the models for the Delete log are collected
		/// before removal.
		/// </summary>
		public static async Task DeleteTasks(IEnumerable<int> taskIds, int requestorId)
		{
			await DataAccessSecurity.CheckHasAccessToTasks(taskIds, requestorId);

			int page = 0;
			int count = taskIds.Count();
			List<Model.ScheduledTasks.Task> tasks = new List<Model.ScheduledTasks.Task>();
			using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary, contextLogging: false))
			{
				db.Database.SetCommandTimeout(600);
				while (count > 0)
				{
					IEnumerable<int> tempIds = taskIds.Skip(page * 2000).Take(2000).ToArray();
					// temp holds a query, not a list: the foreach and each RemoveRange call below
					// enumerate it again, and each enumeration runs it against the database.
					IEnumerable <Tasks_Task> temp = db.Tasks_Tasks
						.Where(p => tempIds.Contains(p.ID));
					foreach (Tasks_Task task in temp)
					{
						tasks.Add(new Model.ScheduledTasks.Task(task));
					}

					// Because temp is typed IEnumerable<Tasks_Task>, these SelectMany calls bind
					// to the in-memory LINQ method and walk each task's navigation collection
					// rather than being translated into SQL.
					db.Tasks_Executions.RemoveRange(temp.SelectMany(a => a.Tasks_Executions));
					db.Tasks_AlertActions.RemoveRange(temp.SelectMany(a => a.Tasks_AlertActions));
					db.Tasks_EmailActions.RemoveRange(temp.SelectMany(a => a.Tasks_EmailActions));
					db.Tasks_PublishActions.RemoveRange(temp.SelectMany(a => a.Tasks_PublishActions));
					db.Tasks_ReportActions.RemoveRange(temp.SelectMany(a => a.Tasks_ReportActions));
					db.Tasks_StatusActions.RemoveRange(temp.SelectMany(a => a.Tasks_StatusActions));
					db.Tasks_Occurrences.RemoveRange(temp.SelectMany(a => a.Tasks_Occurrences));
					db.Tasks_Tasks.RemoveRange(temp);

					count -= 2000;
					page++;
				}

				await db.SaveChangesAsync();
			}

			await Log.MultiLog(Log.Operation.Delete, Log.DataType.Task
				, "ID", "ID", "ID", "ID", tasks.ToArray(), requestorId);
		}

		#endregion

		#region PublishAction

		/// <summary>
		/// Publish actions of one task whether recycled or not; the query is enumerated inside the
		/// context and the result copied to an array.
		/// </summary>
		public static async Task<IEnumerable<Model.ScheduledTasks.PublishAction>> GetTaskPublishActionList(int taskId, int requestorId)
		{
			await DataAccessSecurity.CheckHasAccessToTasks(taskId, requestorId);

			List<Model.ScheduledTasks.PublishAction> result = new List<Model.ScheduledTasks.PublishAction>();
			using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary, contextLogging: false))
			{
				foreach (Tasks_PublishAction task in db.Tasks_PublishActions
					.Where(p => p.TaskID.Equals(taskId)))
				{
					result.Add(new Model.ScheduledTasks.PublishAction(task));
				}
			}

			return result.ToArray();
		}

		/// <summary>
		/// As the overload above, keeping only rows whose recycle state matches notRecycled.
		/// </summary>
		public static async Task<IEnumerable<Model.ScheduledTasks.PublishAction>> GetTaskPublishActionList(int taskId, bool notRecycled, int requestorId)
		{
			await DataAccessSecurity.CheckHasAccessToTasks(taskId, requestorId);

			List<Model.ScheduledTasks.PublishAction> result = new List<Model.ScheduledTasks.PublishAction>();
			using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary, contextLogging: false))
			{
				foreach (Tasks_PublishAction task in db.Tasks_PublishActions
					.Where(p => p.TaskID.Equals(taskId) && p.RecycledOn.HasValue != notRecycled))
				{
					result.Add(new Model.ScheduledTasks.PublishAction(task));
				}
			}

			return result.ToArray();
		}

		/// <summary>
		/// Publish actions of every task in the school, reached through the Task navigation
		/// property so the school filter runs in the database.
		/// </summary>
		public static async Task<IEnumerable<Model.ScheduledTasks.PublishAction>> GetPublishActionList(int schoolId, int requestorId)
		{
			await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);

			List<Model.ScheduledTasks.PublishAction> result = new List<Model.ScheduledTasks.PublishAction>();
			using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary, contextLogging: false))
			{
				foreach (Tasks_PublishAction task in db.Tasks_PublishActions
					.Where(p => p.Task.SchoolID.Equals(schoolId)))
				{
					result.Add(new Model.ScheduledTasks.PublishAction(task));
				}
			}

			return result.ToArray();
		}

		/// <summary>
		/// School-wide list with the recycle restriction added.
		/// </summary>
		public static async Task<IEnumerable<Model.ScheduledTasks.PublishAction>> GetPublishActionList(int schoolId, bool notRecycled, int requestorId)
		{
			await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);

			List<Model.ScheduledTasks.PublishAction> result = new List<Model.ScheduledTasks.PublishAction>();
			using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary, contextLogging: false))
			{
				foreach (Tasks_PublishAction task in db.Tasks_PublishActions
					.Where(p => p.Task.SchoolID.Equals(schoolId) && p.RecycledOn.HasValue != notRecycled))
				{
					result.Add(new Model.ScheduledTasks.PublishAction(task));
				}
			}

			return result.ToArray();
		}

		/// <summary>
		/// Builds an unsaved publish action for the task with Type and FileID both 0 and the
		/// requestor as creator and editor; the caller sets real values before AddPublishAction.
		/// </summary>
		public static Model.ScheduledTasks.PublishAction GetNewPublishAction(int taskId, int requestorId)
		{
			return new Model.ScheduledTasks.PublishAction(new Tasks_PublishAction()
			{
				TaskID = taskId
				,
				Type = 0
				,
				FileID = 0
				,
				CreatedOn = DatesAndTimes.Now
				,
				CreatedBy = requestorId
				,
				EditedOn = DatesAndTimes.Now
				,
				EditedBy = requestorId
				,
				RecycledOn = null
				,
				RecycledBy = null
			});
		}

		/// <summary>
		/// The AddPublishAction overloads funnel into the four-argument form, the shorter ones
		/// passing no file context.
		/// </summary>
		public static async Task<Model.ScheduledTasks.PublishAction> AddPublishAction(int taskId, int requestorId)
		{
			return await AddPublishAction(taskId, null, null, requestorId);
		}

		public static async Task<Model.ScheduledTasks.PublishAction> AddPublishAction(int taskId, ImportExport.FileType? fileType, int? fileId, int requestorId)
		{
			return await AddPublishAction(GetNewPublishAction(taskId, requestorId), fileType, fileId, requestorId);
		}

		public static async Task<Model.ScheduledTasks.PublishAction> AddPublishAction(Model.ScheduledTasks.PublishAction action, int requestorId)
		{
			return await AddPublishAction(action, null, null, requestorId);
		}

		/// <summary>
		/// The access check is on the action's task, since the new action has no ID yet; the update
		/// path checks the action ID.
		/// </summary>
		public static async Task<Model.ScheduledTasks.PublishAction> AddPublishAction(Model.ScheduledTasks.PublishAction action, ImportExport.FileType? fileType, int? fileId, int requestorId)
		{
			// A positive ID marks an existing action, which must go through UpdatePublishAction.
			if (action.ID > 0)
				throw new Exception("An existing publish action cannot be added, it must be updated");

			await DataAccessSecurity.CheckHasAccessToTasks(action.TaskID, requestorId);

			// Audit fields are stamped only when HasData is false; otherwise the values already on
			// the action are kept.
			if (!action.HasData)
			{
				action.CreatedOn = DatesAndTimes.Now;
				action.CreatedBy = requestorId;
				action.EditedOn = DatesAndTimes.Now;
				action.EditedBy = requestorId;
			}

			using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary, contextLogging: false))
			{
				db.Tasks_PublishActions.Add(action.ActionData);
				await db.SaveChangesAsync();

				// RefreshIDs runs after the save so that action.ID, used as the log key below, is
				// read after the insert.
				action.RefreshIDs();
			}

			long logId = await Log.AddLog(Log.Operation.Add, Log.DataType.Task, fileType, fileId, action.ID, action.ID.ToString(), action.ID.ToString(), "ID", null, action.ID.ToString(), requestorId);

			return action;
		}

		public static async Task<Model.ScheduledTasks.PublishAction> UpdatePublishAction(Model.ScheduledTasks.PublishAction action, int requestorId)
		{
			return await UpdatePublishAction(action, null, null, requestorId);
		}

		/// <summary>
		/// Updates a publish action. ID 0 is refused; access is checked on the action ID through
		/// RequestorCanAccessPublishActions_Throw. TaskID, Type and FileID are the fields named to
		/// LoggedChange, the row is loaded with Single (throws if missing), and the returned model
		/// is rebuilt from the saved row.
		/// </summary>
		public static async Task<Model.ScheduledTasks.PublishAction> UpdatePublishAction(Model.ScheduledTasks.PublishAction action, ImportExport.FileType? fileType, int? fileId, int requestorId)
		{
			if(action.ID == 0)
				throw new Exception("A new publish action cannot be updated, it must be inserted");

			await DataAccessSecurity.RequestorCanAccessPublishActions_Throw(action.ID, requestorId);

			LogChangeSet taskSet = new LogChangeSet();
			using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary, contextLogging: false))
			{
				Tasks_PublishAction dbtask = db.Tasks_PublishActions
					.Where(p => p.ID.Equals(action.ID))
					.Take(1)
					.Single();

				taskSet.LoggedChange(dbtask, action, "TaskID");
				taskSet.LoggedChange(dbtask, action, "Type");
				taskSet.LoggedChange(dbtask, action, "FileID");

				dbtask.EditedOn = DatesAndTimes.Now;
				dbtask.EditedBy = requestorId;

				await db.SaveChangesAsync();

				action = new Model.ScheduledTasks.PublishAction(dbtask);
			}

			await Log.LogChangeSet(Log.Operation.Edit, Log.DataType.PublishAction, fileType, fileId, action.ID, action.ID.ToString(), action.ID.ToString(), taskSet, requestorId);

			return action;
		}

		public static async Task RecyclePublishAction(int actionId, int requestorId)
		{
			await TasksData.RecyclePublishActions(new int[] { actionId }, requestorId);
		}

		/// <summary>
		/// Same batching as RecycleTasks, 2000 IDs per pass with one save at the end; models for
		/// the log are built with the two-argument constructor, passing String.Empty.
		/// </summary>
		public static async Task RecyclePublishActions(IEnumerable<int> actionIds, int requestorId)
		{
			await DataAccessSecurity.RequestorCanAccessPublishActions_Throw(actionIds, requestorId);
			int page = 0;
			int count = actionIds.Count();
			List<Model.ScheduledTasks.PublishAction> tasks = new List<Model.ScheduledTasks.PublishAction>();
			using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary, contextLogging: false))
			{
				db.Database.SetCommandTimeout(600);
				while (count > 0)
				{
					IEnumerable<int> tempIds = actionIds.Skip(page * 2000).Take(2000).ToArray();
					foreach (Tasks_PublishAction task in db.Tasks_PublishActions
						.Where(p => tempIds.Contains(p.ID)))
					{
						tasks.Add(new Model.ScheduledTasks.PublishAction(task, String.Empty));
						task.RecycledOn = DatesAndTimes.Now;
						task.RecycledBy = requestorId;
					}

					count -= 2000;
					page++;
				}

				await db.SaveChangesAsync();
			}

			await Log.MultiLog(Log.Operation.Recycle, Log.DataType.PublishAction
				, "ID", "ID", "ID", "ID", tasks.ToArray(), requestorId);
		}

		public static async Task RestorePublishAction(int actionId, int requestorId)
		{
			await TasksData.RestorePublishActions(new int[] { actionId }, requestorId);
		}

		/// <summary>
		/// Clears RecycledOn and RecycledBy on the listed publish actions using the same batching
		/// and single save.
		/// </summary>
		public static async Task RestorePublishActions(IEnumerable<int> actionIds, int requestorId)
		{
			await DataAccessSecurity.RequestorCanAccessPublishActions_Throw(actionIds, requestorId);

			int page = 0;
			int count = actionIds.Count();
			List<Model.ScheduledTasks.PublishAction> tasks = new List<Model.ScheduledTasks.PublishAction>();
			using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary, contextLogging: false))
			{
				db.Database.SetCommandTimeout(600);
				while (count > 0)
				{
					IEnumerable<int> tempIds = actionIds.Skip(page * 2000).Take(2000).ToArray();
					foreach (Tasks_PublishAction task in db.Tasks_PublishActions
						.Where(p => tempIds.Contains(p.ID)))
					{
						tasks.Add(new Model.ScheduledTasks.PublishAction(task, String.Empty));
						task.RecycledOn = null;
						task.RecycledBy = null;
					}

					count -= 2000;
					page++;
				}

				await db.SaveChangesAsync();
			}

			await Log.MultiLog(Log.Operation.Restore, Log.DataType.PublishAction
				, "ID", "ID", "ID", "ID", tasks.ToArray(), requestorId);
		}

		public static async Task DeletePublishAction(int actionId, int requestorId)
		{
			await TasksData.DeletePublishActions(new int[] { actionId }, requestorId);
		}

		/// <summary>
		/// Deletes publish actions by ID in 2000-ID batches; only the action rows are removed, and
		/// all batches are deleted by the one save after the loop.
		/// </summary>
		public static async Task DeletePublishActions(IEnumerable<int> actionIds, int requestorId)
		{
			await DataAccessSecurity.RequestorCanAccessPublishActions_Throw(actionIds, requestorId);

			int page = 0;
			int count = actionIds.Count();
			List<Model.ScheduledTasks.PublishAction> tasks = new List<Model.ScheduledTasks.PublishAction>();
			using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary, contextLogging: false))
			{
				db.Database.SetCommandTimeout(600);
				while (count > 0)
				{
					IEnumerable<int> tempIds = actionIds.Skip(page * 2000).Take(2000).ToArray();
					IEnumerable < Tasks_PublishAction > temp = db.Tasks_PublishActions
						.Where(p => tempIds.Contains(p.ID));
					foreach (Tasks_PublishAction task in temp)
					{
						tasks.Add(new Model.ScheduledTasks.PublishAction(task, String.Empty));
					}

					db.Tasks_PublishActions.RemoveRange(temp);

					count -= 2000;
					page++;
				}

				await db.SaveChangesAsync();
			}

			await Log.MultiLog(Log.Operation.Delete, Log.DataType.PublishAction
				, "ID", "ID", "ID", "ID", tasks.ToArray(), requestorId);
		}
		#endregion

		#region Occurrence

		/// <summary>
		/// Occurrences of one task in any recycle state, mapped to models in the query through
		/// Occurrence.Projection. CalculateNextExecution uses this overload and takes the first
		/// element returned.
		/// </summary>
		public static async Task<IEnumerable<Model.ScheduledTasks.Occurrence>> GetOccurrenceList(int taskId, int requestorId)
		{
			await DataAccessSecurity.CheckHasAccessToTasks(taskId, requestorId);

			using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary, contextLogging: false))
			{
				return (await db.Tasks_Occurrences
					.Where(p => p.TaskID == taskId)
					.Select(Model.ScheduledTasks.Occurrence.Projection)
					.ToArrayAsync());
			}
		}

		/// <summary>
		/// Occurrences of one task restricted by recycle state, mapped in the query the same way.
		/// </summary>
		public static async Task<IEnumerable<Model.ScheduledTasks.Occurrence>> GetOccurrenceList(int taskId, bool notRecycled, int requestorId)
		{
			await DataAccessSecurity.CheckHasAccessToTasks(taskId, requestorId);

			using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary, contextLogging: false))
			{
				return (await db.Tasks_Occurrences
					.Where(p => p.TaskID == taskId && p.RecycledOn.HasValue != notRecycled)
					.Select(Model.ScheduledTasks.Occurrence.Projection)
					.ToArrayAsync());
			}
		}

		/// <summary>
		/// The taskId parameter is matched against the occurrence's own ID, not its TaskID, and
		/// access is checked on that occurrence.
		/// </summary>
		public static async Task<Model.ScheduledTasks.Occurrence> GetOccurrence(int taskId, bool notRecycled, int requestorId)
		{
			// Access is checked on the occurrence ID, the same value the query matches.
			await DataAccessSecurity.UserHasAccessToOccurrences(taskId, requestorId);

			using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary, contextLogging: false))
			{
				// FirstAsync throws InvalidOperationException if no occurrence has this ID in the
				// requested recycle state.
				return new Model.ScheduledTasks.Occurrence(await db.Tasks_Occurrences
					.Where(p => p.ID.Equals(taskId) && p.RecycledOn.HasValue != notRecycled)
					.FirstAsync());
			}
		}

		/// <summary>
		/// Builds an unsaved occurrence whose Date is now and whose TimeZone is the standard name
		/// of the server's local time zone; Days, Repeat, EndDate and EndNumber keep their
		/// defaults.
		/// </summary>
		public static Model.ScheduledTasks.Occurrence GetNewOccurrence(int taskId, int requestorId)
		{
			return new Model.ScheduledTasks.Occurrence(new Tasks_Occurrence()
			{
				TaskID = taskId
				,
				Date = DatesAndTimes.Now
				,
				TimeZone = TimeZoneInfo.Local.StandardName
				,
				CreatedOn = DatesAndTimes.Now
				,
				CreatedBy = requestorId
				,
				EditedOn = DatesAndTimes.Now
				,
				EditedBy = requestorId
				,
				RecycledOn = null
				,
				RecycledBy = null
			});
		}

		/// <summary>
		/// The AddOccurrence overloads funnel into the four-argument form, the shorter ones passing
		/// no file context.
		/// </summary>
		public static async Task<Model.ScheduledTasks.Occurrence> AddOccurrence(int taskId, int requestorId)
		{
			return await AddOccurrence(taskId, null, null, requestorId);
		}

		public static async Task<Model.ScheduledTasks.Occurrence> AddOccurrence(int taskId, ImportExport.FileType? fileType, int? fileId, int requestorId)
		{
			return await AddOccurrence(GetNewOccurrence(taskId, requestorId), fileType, fileId, requestorId);
		}

		public static async Task<Model.ScheduledTasks.Occurrence> AddOccurrence(Model.ScheduledTasks.Occurrence occurrence, int requestorId)
		{
			return await AddOccurrence(occurrence, null, null, requestorId);
		}

		/// <summary>
		/// Inserts an occurrence. Access is checked on the parent task, Date and EndDate are stored
		/// in UTC, and after the log entry CalculateNextExecution reruns for the task. That
		/// recalculation reads occurrences from the database, so it has to follow the save.
		/// </summary>
		public static async Task<Model.ScheduledTasks.Occurrence> AddOccurrence(Model.ScheduledTasks.Occurrence occurrence, ImportExport.FileType? fileType, int? fileId, int requestorId)
		{
			if (occurrence.ID > 0)
				throw new Exception("An existing task occurrence cannot be added, it must be updated");

			await DataAccessSecurity.CheckHasAccessToTasks(occurrence.TaskID, requestorId);

			if (!occurrence.HasData)
			{
				occurrence.CreatedOn = DatesAndTimes.Now;
				occurrence.CreatedBy = requestorId;
				occurrence.EditedOn = DatesAndTimes.Now;
				occurrence.EditedBy = requestorId;
			}

			using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary, contextLogging: false))
			{
				Tasks_Occurrence data = occurrence.OccurrenceData;
				// ToUniversalTime leaves a Utc-kind value unchanged and shifts a Local or
				// Unspecified one by the server's offset, so the stored Date depends on the Kind
				// the caller set.
				data.Date = data.Date.ToUniversalTime();
				// A null EndDate stays null; a set one is converted the same way as Date.
				data.EndDate = data.EndDate.HasValue ? data.EndDate.Value.ToUniversalTime() : null;
				db.Tasks_Occurrences.Add(data);
				await db.SaveChangesAsync();

				occurrence.RefreshIDs();
			}

			// The log uses occurrence.ID, which is only read after SaveChangesAsync and
			// RefreshIDs.
			long logId = await Log.AddLog(Log.Operation.Add, Log.DataType.Task, fileType, fileId, occurrence.ID, occurrence.ID.ToString(), occurrence.ID.ToString(), "ID", null, occurrence.ID.ToString(), requestorId);
			// A new occurrence can change the schedule, so the task's pending execution is
			// recalculated.
			await CalculateNextExecution(occurrence.TaskID, requestorId);

			return occurrence;
		}

		public static async Task<Model.ScheduledTasks.Occurrence> UpdateOccurrence(Model.ScheduledTasks.Occurrence occurrence, int requestorId)
		{
			return await UpdateOccurrence(occurrence, null, null, requestorId);
		}

		/// <summary>
		/// Updates an occurrence. ID 0 is refused; access is checked on the occurrence ID. Date and
		/// EndDate are converted to UTC before being given to LoggedChange, matching how
		/// AddOccurrence stores them. After the change set is logged the task's next execution is
		/// recalculated from the saved occurrence's TaskID.
		/// </summary>
		public static async Task<Model.ScheduledTasks.Occurrence> UpdateOccurrence(Model.ScheduledTasks.Occurrence occurrence, ImportExport.FileType? fileType, int? fileId, int requestorId)
		{
			if (occurrence.ID == 0)
				throw new Exception("A new TTSTask occurrence cannot be updated, it must be inserted");

			await DataAccessSecurity.UserHasAccessToOccurrences(occurrence.ID, requestorId);

			// occData is taken from the incoming model before occurrence is reassigned to the
			// saved row below.
			Tasks_Occurrence occData = occurrence.OccurrenceData;
			LogChangeSet taskSet = new LogChangeSet();
			using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary, contextLogging: false))
			{
				Tasks_Occurrence dbtask = db.Tasks_Occurrences
					.Where(p => p.ID.Equals(occurrence.ID))
					.Take(1)
					.Single();

				taskSet.LoggedChange(dbtask, "Date", occData.Date.ToUniversalTime());
				taskSet.LoggedChange(dbtask, occData, "Days");
				taskSet.LoggedChange(dbtask, occData, "Repeat");
				taskSet.LoggedChange(dbtask, "EndDate", occData.EndDate.HasValue ? occData.EndDate.Value.ToUniversalTime() : (DateTime?)null);
				taskSet.LoggedChange(dbtask, occData, "EndNumber");
				taskSet.LoggedChange(dbtask, occData, "TimeZone");

				dbtask.EditedOn = DatesAndTimes.Now;
				dbtask.EditedBy = requestorId;

				await db.SaveChangesAsync();

				// occurrence is replaced by a model of the saved row, so the TaskID used for
				// recalculation comes from the database.
				occurrence = new Model.ScheduledTasks.Occurrence(dbtask);
			}

			await Log.LogChangeSet(Log.Operation.Edit, Log.DataType.Occurrence, fileType, fileId, occurrence.ID, occurrence.ID.ToString(), occurrence.ID.ToString(), taskSet, requestorId);
			await CalculateNextExecution(occurrence.TaskID, requestorId);

			return occurrence;
		}

		public static async Task RecycleOccurrence(int actionId, int requestorId)
		{
			await TasksData.RecycleOccurrences(new int[] { actionId }, requestorId);
		}

		/// <summary>
		/// Recycles occurrences in 2000-ID batches with one save at the end, as RecycleTasks does.
		/// </summary>
		public static async Task RecycleOccurrences(IEnumerable<int> actionIds, int requestorId)
		{
			await DataAccessSecurity.UserHasAccessToOccurrences(actionIds, requestorId);
			int page = 0;
			int count = actionIds.Count();
			List<Model.ScheduledTasks.Occurrence> tasks = new List<Model.ScheduledTasks.Occurrence>();
			using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary, contextLogging: false))
			{
				db.Database.SetCommandTimeout(600);
				while (count > 0)
				{
					IEnumerable<int> tempIds = actionIds.Skip(page * 2000).Take(2000).ToArray();
					foreach (Tasks_Occurrence task in db.Tasks_Occurrences
						.Where(p => tempIds.Contains(p.ID)))
					{
						tasks.Add(new Model.ScheduledTasks.Occurrence(task));
						task.RecycledOn = DatesAndTimes.Now;
						task.RecycledBy = requestorId;
					}

					count -= 2000;
					page++;
				}

				await db.SaveChangesAsync();
			}

			await Log.MultiLog(Log.Operation.Recycle, Log.DataType.Occurrence
				, "ID", "ID", "ID", "ID", tasks.ToArray(), requestorId);
		}

		public static async Task RestoreOccurrence(int actionId, int requestorId)
		{
			await TasksData.RestoreOccurrences(new int[] { actionId }, requestorId);
		}

		/// <summary>
		/// Clears RecycledOn and RecycledBy on the listed occurrences with the same batching and
		/// single save.
		/// </summary>
		public static async Task RestoreOccurrences(IEnumerable<int> actionIds, int requestorId)
		{
			await DataAccessSecurity.UserHasAccessToOccurrences(actionIds, requestorId);

			int page = 0;
			int count = actionIds.Count();
			List<Model.ScheduledTasks.Occurrence> tasks = new List<Model.ScheduledTasks.Occurrence>();
			using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary, contextLogging: false))
			{
				db.Database.SetCommandTimeout(600);
				while (count > 0)
				{
					IEnumerable<int> tempIds = actionIds.Skip(page * 2000).Take(2000).ToArray();
					foreach (Tasks_Occurrence task in db.Tasks_Occurrences
						.Where(p => tempIds.Contains(p.ID)))
					{
						tasks.Add(new Model.ScheduledTasks.Occurrence(task));
						task.RecycledOn = null;
						task.RecycledBy = null;
					}

					count -= 2000;
					page++;
				}

				await db.SaveChangesAsync();
			}

			await Log.MultiLog(Log.Operation.Restore, Log.DataType.Occurrence
				, "ID", "ID", "ID", "ID", tasks.ToArray(), requestorId);
		}

		public static async Task DeleteOccurrence(int actionId, int requestorId)
		{
			await TasksData.DeleteOccurrences(new int[] { actionId }, requestorId);
		}

		/// <summary>
		/// Deletes occurrence rows by ID in 2000-ID batches, all removed by the one save after the
		/// loop.
		/// </summary>
		public static async Task DeleteOccurrences(IEnumerable<int> actionIds, int requestorId)
		{
			await DataAccessSecurity.UserHasAccessToOccurrences(actionIds, requestorId);

			int page = 0;
			int count = actionIds.Count();
			List<Model.ScheduledTasks.Occurrence> tasks = new List<Model.ScheduledTasks.Occurrence>();
			using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary, contextLogging: false))
			{
				db.Database.SetCommandTimeout(600);
				while (count > 0)
				{
					IEnumerable<int> tempIds = actionIds.Skip(page * 2000).Take(2000).ToArray();
					IEnumerable<Tasks_Occurrence> temp = db.Tasks_Occurrences
						.Where(p => tempIds.Contains(p.ID));
					foreach (Tasks_Occurrence task in temp)
					{
						tasks.Add(new Model.ScheduledTasks.Occurrence(task));
					}

					db.Tasks_Occurrences.RemoveRange(temp);

					count -= 2000;
					page++;
				}

				await db.SaveChangesAsync();
			}

			await Log.MultiLog(Log.Operation.Delete, Log.DataType.Occurrence
				, "ID", "ID", "ID", "ID", tasks.ToArray(), requestorId);
		}

		#endregion

		#region Execution

		/// <summary>
		/// Replaces a task's pending execution using its first occurrence. It loads the task
		/// (throwing if it is missing or recycled), its occurrences and its non-recycled
		/// executions, deletes every incomplete execution, and then inserts at most one new
		/// incomplete execution for the next date. A task with no occurrences is left unchanged,
		/// its pending executions included. A date is only looked for while completed executions
		/// number fewer than EndNumber and now is before EndDate, when these are set.
		/// </summary>
		public static async Task CalculateNextExecution(int taskId, int requestorId)
		{
			Model.ScheduledTasks.Task task = await GetTask(taskId, true, requestorId);
			IEnumerable<Model.ScheduledTasks.Occurrence> occs = await GetOccurrenceList(taskId, requestorId);
			Model.TDS_School school = await SchoolData.GetSchool(task.SchoolID, requestorId);

			if (occs.Any())
			{
				// Only the first occurrence returned is used; the query sets no order.
				Model.ScheduledTasks.Occurrence occ = occs.First();

				// excs is read once, before the deletions, and not reloaded; the later steps
				// filter on Complete, so the deleted incomplete rows do not change exCount.
				IEnumerable<Model.ScheduledTasks.Execution> excs = await GetExecutionListForTask(taskId, true, requestorId);
				List<int> deleteIds = new List<int>();
				foreach (Model.ScheduledTasks.Execution exc in excs)
				{
					if (!exc.Complete)
					{
						deleteIds.Add(exc.ID);
					}
				}

				// If deleteIds is empty, DeleteExecutions runs its access check and saves nothing.
				await DeleteExecutions(deleteIds.ToArray(), requestorId);

				// lastExecution starts as the occurrence's Date and moves to the latest completed
				// execution's Date when there is one.
				DateTime lastExecution = occ.Date;
				IEnumerable<Model.ScheduledTasks.Execution> query = excs.Where(p => p.Complete == true);
				int exCount = query.Count();

				bool reschedule = false;
				if (exCount > 0)
				{
					lastExecution = query.Max(p => p.Date);
					// reschedule becomes true when an execution at that latest date has Error set.
					reschedule = excs.Where(p => p.Date.Equals(lastExecution) && p.Error == true).Any();
				}
				DateTime currentDate = DatesAndTimes.Now;
				// Example: EndNumber 3 with three completed executions fails the first test, so no
				// new execution is added; an EndDate already reached fails the second.
				if ((!occ.EndNumber.HasValue || exCount < occ.EndNumber) && (!occ.EndDate.HasValue || currentDate.CompareWith(occ.EndDate.Value) == TimeZoneManagement.ComparisonResult.Date1_LessThan_Date2))
				{
					DateTime? nextDate = null;

					// While the occurrence's start is still in the future, that start is the next
					// date whatever the repeat settings.
					if (currentDate.CompareWith(occ.Date) == TimeZoneManagement.ComparisonResult.Date1_LessThan_Date2)
					{
						nextDate = occ.Date;
					}
					else if (reschedule)
					{
						// After a failed latest run the task is retried five minutes from now
						// rather than on its schedule.
						nextDate = currentDate.AddMinutes(5);
					}
					else if (occ.Repeat != Model.ScheduledTasks.Occurrence.RepeatType.None)
					{
						// workDate keeps the last execution's day and the occurrence's hour and
						// minute, with seconds zero and Kind Utc, and steps forward with
						// IncrementDate while it is before now and before EndDate. Example: daily
						// at 09:30, last run Monday 09:30, now Wednesday 10:00 gives Tuesday
						// 09:30, Wednesday 09:30, then Thursday 09:30.
						DateTime workDate = DateTime.SpecifyKind(new DateTime(lastExecution.Year, lastExecution.Month, lastExecution.Day, occ.Date.Hour, occ.Date.Minute, 0, 0), DateTimeKind.Utc);
						while (workDate.CompareWith(currentDate) == TimeZoneManagement.ComparisonResult.Date1_LessThan_Date2 && (!occ.EndDate.HasValue || workDate.CompareWith(occ.EndDate.Value) == TimeZoneManagement.ComparisonResult.Date1_LessThan_Date2)) workDate = IncrementDate(workDate, occ);
						// The stepped date is taken only if it is strictly after now and not after
						// EndDate; otherwise nextDate stays null and nothing is added. With Repeat
						// None no branch sets a date once the start has passed.
						if (workDate.CompareWith(currentDate) == TimeZoneManagement.ComparisonResult.Date1_GreaterThan_Date2 && (!occ.EndDate.HasValue || workDate.CompareWith(occ.EndDate.Value) != TimeZoneManagement.ComparisonResult.Date1_GreaterThan_Date2))
						{
							nextDate = workDate;
						}
					}

					if (nextDate.HasValue)
					{
						// When the five newest completed executions all have Error set, no new
						// execution is added, so the task is not rescheduled.
						if (!await IsFaultyTask(taskId))
						{
							Model.ScheduledTasks.Execution exc = GetNewExecution(taskId, requestorId);
							// GetNewExecution stamps the date as now, so it is overwritten here; a
							// Utc-kind workDate passes ToUniversalTime unchanged.
							exc.Date = nextDate.Value.ToUniversalTime();
							await AddExecution(exc, requestorId);
						}
					}
				}
			}
		}

		/// <summary>
		/// Returns the date one schedule step after date. With no Days mask it adds a day, a week,
		/// a month or a year according to Repeat; any other Repeat value leaves the result null and
		/// throws. AddMonths clamps the day, so day 31 followed by a 30-day month gives day 30.
		/// With a Days mask it steps day by day until a day in the mask is reached.
		/// </summary>
		private static DateTime IncrementDate(DateTime date, Model.ScheduledTasks.Occurrence occ)
		{
			DateTime? nextDate = null;
			if(!occ.Days.HasValue)
			{
				switch (occ.Repeat)
				{
					case Model.ScheduledTasks.Occurrence.RepeatType.Daily:
						nextDate = date.AddDays(1);
						break;
					case Model.ScheduledTasks.Occurrence.RepeatType.Weekly:
						nextDate = date.AddDays(7);
						break;
					case Model.ScheduledTasks.Occurrence.RepeatType.Monthly:
						nextDate = date.AddMonths(1);
						break;
					case Model.ScheduledTasks.Occurrence.RepeatType.Yearly:
						nextDate = date.AddYears(1);
						break;
				}
			}
			else
			{
				DateTime tempDate = date;
				int count = 0;
				int? day;
				do
				{
					// Stepping starts on the following day, so the same weekday as date is only
					// reached again after seven steps.
					tempDate = tempDate.AddDays(1);
					count++;
					// A mask with no weekday bits would loop forever, so more than seven steps
					// throws instead.
					if (count > 7)
						throw new Exception("An error occurred while getting next date in sequence, a next date based on the days of the week model passed 7 days before getting next date, possible corrupt data");
					// Each weekday has one bit, 1 shifted by DayOfWeek: Sunday 1, Monday 2,
					// Tuesday 4 up to Saturday 64. Example: Days 10 (Monday and Wednesday) from a
					// Monday: Tuesday gives 4 & 10 = 0, Wednesday gives 8 & 10 = 8, so Wednesday
					// is returned.
					int dayC = (int)Math.Pow(2, (int)tempDate.DayOfWeek);
					day = occ.Days == null ? null : ((dayC) & (int)occ.Days);
				}
				while (day == 0);
				nextDate = tempDate;
			}

			if(!nextDate.HasValue)
				throw new Exception("An error occurred while getting next date in sequence, the date generated was null");

			return nextDate.Value;
		}

		/// <summary>
		/// Earliest incomplete execution of one task, recycled or not, mapped through
		/// Execution.Projection; FirstAsync throws InvalidOperationException when the task has
		/// none.
		/// </summary>
		public static async Task<Model.ScheduledTasks.Execution> GetNextExecution(int taskId)
		{
			using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary, contextLogging: false))
			{
				return (await db.Tasks_Executions
					.Where(p => p.TaskID == taskId && p.Complete == false)
					.OrderBy(p => p.Date).Take(1)
					.Select(Model.ScheduledTasks.Execution.Projection)
					.FirstAsync());
			}
		}

		/// <summary>
		/// A task counts as faulty only when at least five completed executions exist and the five
		/// newest all have Error set; fewer than five always gives false.
		/// </summary>
		public static async Task<bool> IsFaultyTask(int taskId)
		{
			List<Model.ScheduledTasks.Execution> executions = await GetLastExecutions(taskId, 5);
			if (executions.Count() < 5)
				return false;

			if (executions.All(ex => ex.Error.Equals(true)))
				return true;

			return false;
		}

		/// <summary>
		/// Returns up to count completed executions of the task, newest first, or an empty list
		/// when it has none.
		/// </summary>
		public static async Task<List<Model.ScheduledTasks.Execution>> GetLastExecutions(int taskId, int count)
		{
			List<Model.ScheduledTasks.Execution> result = new List<Model.ScheduledTasks.Execution>();
			using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary, contextLogging: false))
			{
				IQueryable<Tasks_Execution> any = db.Tasks_Executions
					.Where(p => p.TaskID.Equals(taskId) && p.Complete.Equals(true));
				// The AnyAsync test means a task with no completed executions returns the empty
				// list without running the ordered query.
				if (await any.AnyAsync())
				{
					IQueryable<Tasks_Execution> query = db.Tasks_Executions
						.Where(p => p.TaskID.Equals(taskId) && p.Complete.Equals(true))
						.OrderByDescending(p => p.Date)
						.Take(count);

					List<Tasks_Execution> executions = await query.ToListAsync();
					foreach (Tasks_Execution ex in executions)
						result.Add(new Model.ScheduledTasks.Execution(ex));
				}
			}

			return result;
		}

		/// <summary>
		/// Finds the earliest incomplete execution across all tasks, with no access check; returns
		/// null when no incomplete execution exists.
		/// </summary>
		public static async Task<Model.ScheduledTasks.Execution> GetNextExecution()
		{
			Model.ScheduledTasks.Execution result = null;
			using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary, contextLogging: false))
			{
				if (db.Tasks_Executions.Any(p => p.Complete.Equals(false)))
				{
					// The minimum is taken over incomplete executions that are not recycled.
					DateTime min = await db.Tasks_Executions
						.Where(p => !p.RecycledOn.HasValue && p.Complete.Equals(false))
						.Select(p => p.Date)
						.MinAsync();

					// Several incomplete executions can share the minimum date; FirstAsync returns
					// one of them.
					result = new Model.ScheduledTasks.Execution(await db.Tasks_Executions
						.Where(p => p.Complete.Equals(false) && p.Date.Equals(min))
						.FirstAsync());
				}
			}

			return result;
		}

		/// <summary>
		/// Executions of every task in the school in any recycle state, filtered in the database
		/// through the Task navigation property.
		/// </summary>
		public static async Task<IEnumerable<Model.ScheduledTasks.Execution>> GetExecutionList(int schoolId, int requestorId)
		{
			await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);

			List<Model.ScheduledTasks.Execution> result = new List<Model.ScheduledTasks.Execution>();
			using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary, contextLogging: false))
			{
				foreach (Tasks_Execution task in db.Tasks_Executions
					.Where(p => p.Task.SchoolID.Equals(schoolId)))
				{
					result.Add(new Model.ScheduledTasks.Execution(task));
				}
			}

			return result.ToArray();
		}

		/// <summary>
		/// School-wide execution list restricted by recycle state.
		/// </summary>
		public static async Task<IEnumerable<Model.ScheduledTasks.Execution>> GetExecutionList(int schoolId, bool notRecycled, int requestorId)
		{
			await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);

			List<Model.ScheduledTasks.Execution> result = new List<Model.ScheduledTasks.Execution>();
			using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary, contextLogging: false))
			{
				foreach (Tasks_Execution task in db.Tasks_Executions
					.Where(p => p.Task.SchoolID.Equals(schoolId) && p.RecycledOn.HasValue != notRecycled))
				{
					result.Add(new Model.ScheduledTasks.Execution(task));
				}
			}

			return result.ToArray();
		}

		/// <summary>
		/// Executions of one task restricted by recycle state, mapped in the query through
		/// Execution.Projection; CalculateNextExecution calls it with notRecycled true.
		/// </summary>
		public static async Task<IEnumerable<Model.ScheduledTasks.Execution>> GetExecutionListForTask(int taskId, bool notRecycled, int requestorId)
		{
			await DataAccessSecurity.CheckHasAccessToTasks(taskId, requestorId);

			List<Model.ScheduledTasks.Execution> result = new List<Model.ScheduledTasks.Execution>();
			using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary, contextLogging: false))
			{
				return (await db.Tasks_Executions
					.Where(a => a.TaskID == taskId && a.RecycledOn.HasValue != notRecycled)
					.Select(Model.ScheduledTasks.Execution.Projection)
					.ToArrayAsync());
			}
		}

		/// <summary>
		/// taskId here is compared with the execution's own ID, and access is checked on that
		/// execution.
		/// </summary>
		public static async Task<Model.ScheduledTasks.Execution> GetExecution(int taskId, bool notRecycled, int requestorId)
		{
			await DataAccessSecurity.CheckRequestorHasAccessToExecution(taskId, requestorId);

			using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary, contextLogging: false))
			{
				return new Model.ScheduledTasks.Execution(await db.Tasks_Executions
					.Where(p => p.ID.Equals(taskId) && p.RecycledOn.HasValue != notRecycled)
					.FirstAsync());
			}
		}

		/// <summary>
		/// Builds an unsaved execution dated now, incomplete and without error;
		/// CalculateNextExecution overwrites the Date before inserting it.
		/// </summary>
		public static Model.ScheduledTasks.Execution GetNewExecution(int taskId, int requestorId)
		{
			return new Model.ScheduledTasks.Execution(new Tasks_Execution()
			{
				TaskID = taskId
				,
				Date = DatesAndTimes.Now
				,
				Complete = false
				,
				Error = false
				,
				CreatedOn = DatesAndTimes.Now
				,
				CreatedBy = requestorId
				,
				EditedOn = DatesAndTimes.Now
				,
				EditedBy = requestorId
				,
				RecycledOn = null
				,
				RecycledBy = null
			});
		}

		/// <summary>
		/// The AddExecution overloads funnel into the four-argument form, the shorter ones passing
		/// no file context.
		/// </summary>
		public static async Task<Model.ScheduledTasks.Execution> AddExecution(int taskId, int requestorId)
		{
			return await AddExecution(taskId, null, null, requestorId);
		}

		public static async Task<Model.ScheduledTasks.Execution> AddExecution(int taskId, ImportExport.FileType? fileType, int? fileId, int requestorId)
		{
			return await AddExecution(GetNewExecution(taskId, requestorId), fileType, fileId, requestorId);
		}

		public static async Task<Model.ScheduledTasks.Execution> AddExecution(Model.ScheduledTasks.Execution action, int requestorId)
		{
			return await AddExecution(action, null, null, requestorId);
		}

		/// <summary>
		/// Inserts an execution after checking access to its parent task. Audit fields are stamped
		/// when HasData is false. After the save the parent task's SchoolID is read with Single,
		/// which throws if the task row does not exist. No log entry is written and the next
		/// execution is not recalculated here.
		/// </summary>
		public static async Task<Model.ScheduledTasks.Execution> AddExecution(Model.ScheduledTasks.Execution action, ImportExport.FileType? fileType, int? fileId, int requestorId)
		{
			if (action.ID > 0)
				throw new Exception("An existing publish action cannot be added, it must be updated");

			await DataAccessSecurity.CheckHasAccessToTasks(action.TaskID, requestorId);
			int schoolId = 0;
			if (!action.HasData)
			{
				action.CreatedOn = DatesAndTimes.Now;
				action.CreatedBy = requestorId;
				action.EditedOn = DatesAndTimes.Now;
				action.EditedBy = requestorId;
			}

			using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary, contextLogging: false))
			{
				db.Tasks_Executions.Add(action.ExecutionData);
				await db.SaveChangesAsync();

				action.RefreshIDs();
				schoolId = db.Tasks_Tasks.Where(p => p.ID.Equals(action.TaskID)).Select(p => p.SchoolID).Single();
			}

			return action;
		}

		public static async Task<Model.ScheduledTasks.Execution> UpdateExecution(Model.ScheduledTasks.Execution exec, int requestorId)
		{
			return await UpdateExecution(exec, null, null, requestorId);
		}

		/// <summary>
		/// Updates an execution, then recalculates the task's schedule. ID 0 is refused; access is
		/// checked on the execution ID. TaskID, Date, Complete and Error go through LoggedChange.
		/// The recalculation deletes every incomplete execution of the task, this one included if
		/// it is still incomplete, and may insert the next one, so marking an execution Complete is
		/// what schedules the following run.
		/// </summary>
		public static async Task<Model.ScheduledTasks.Execution> UpdateExecution(Model.ScheduledTasks.Execution exec, ImportExport.FileType? fileType, int? fileId, int requestorId)
		{
			if (exec.ID == 0)
				throw new Exception("A new TTSTask execution cannot be updated, it must be inserted");

			await DataAccessSecurity.CheckRequestorHasAccessToExecution(exec.ID, requestorId);

			LogChangeSet taskSet = new LogChangeSet();
			using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary, contextLogging: false))
			{
				Tasks_Execution dbtask = db.Tasks_Executions
					.Where(p => p.ID.Equals(exec.ID))
					.Take(1)
					.Single();

				taskSet.LoggedChange(dbtask, exec, "TaskID");
				taskSet.LoggedChange(dbtask, exec, "Date");
				taskSet.LoggedChange(dbtask, exec, "Complete");
				taskSet.LoggedChange(dbtask, exec, "Error");

				dbtask.EditedOn = DatesAndTimes.Now;
				dbtask.EditedBy = requestorId;

				await db.SaveChangesAsync();

				exec = new Model.ScheduledTasks.Execution(dbtask);
			}

			// Runs after the context is disposed and uses the TaskID read back from the saved row.
			await CalculateNextExecution(exec.TaskID, requestorId);

			return exec;
		}

		public static async Task RecycleExecution(int actionId, int requestorId)
		{
			await TasksData.RecycleExecutions(new int[] { actionId }, requestorId);
		}

		/// <summary>
		/// Recycles executions in 2000-ID batches with one save at the end, as RecycleTasks does.
		/// </summary>
		public static async Task RecycleExecutions(IEnumerable<int> actionIds, int requestorId)
		{
			await DataAccessSecurity.CheckRequestorHasAccessToExecution(actionIds, requestorId);
			int page = 0;
			int count = actionIds.Count();
			List<Model.ScheduledTasks.Execution> tasks = new List<Model.ScheduledTasks.Execution>();
			using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary, contextLogging: false))
			{
				db.Database.SetCommandTimeout(600);
				while (count > 0)
				{
					IEnumerable<int> tempIds = actionIds.Skip(page * 2000).Take(2000).ToArray();
					foreach (Tasks_Execution task in db.Tasks_Executions
						.Where(p => tempIds.Contains(p.ID)))
					{
						tasks.Add(new Model.ScheduledTasks.Execution(task));
						task.RecycledOn = DatesAndTimes.Now;
						task.RecycledBy = requestorId;
					}

					count -= 2000;
					page++;
				}

				await db.SaveChangesAsync();
			}
		}

		public static async Task RestoreExecution(int actionId, int requestorId)
		{
			await TasksData.RestoreExecutions(new int[] { actionId }, requestorId);
		}

		/// <summary>
		/// Clears RecycledOn and RecycledBy on the listed executions with the same batching and
		/// single save.
		/// </summary>
		public static async Task RestoreExecutions(IEnumerable<int> actionIds, int requestorId)
		{
			await DataAccessSecurity.CheckRequestorHasAccessToExecution(actionIds, requestorId);

			int page = 0;
			int count = actionIds.Count();
			List<Model.ScheduledTasks.Execution> tasks = new List<Model.ScheduledTasks.Execution>();
			using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary, contextLogging: false))
			{
				db.Database.SetCommandTimeout(600);
				while (count > 0)
				{
					IEnumerable<int> tempIds = actionIds.Skip(page * 2000).Take(2000).ToArray();
					foreach (Tasks_Execution task in db.Tasks_Executions
						.Where(p => tempIds.Contains(p.ID)))
					{
						tasks.Add(new Model.ScheduledTasks.Execution(task));
						task.RecycledOn = null;
						task.RecycledBy = null;
					}

					count -= 2000;
					page++;
				}

				await db.SaveChangesAsync();
			}
		}

		public static async Task DeleteExecution(int actionId, int requestorId)
		{
			await TasksData.DeleteExecutions(new int[] { actionId }, requestorId);
		}

		/// <summary>
		/// Deletes execution rows by ID in 2000-ID batches, removed by the one save after the loop;
		/// CalculateNextExecution uses it to drop a task's pending executions.
		/// </summary>
		public static async Task DeleteExecutions(IEnumerable<int> actionIds, int requestorId)
		{
			await DataAccessSecurity.CheckRequestorHasAccessToExecution(actionIds, requestorId);

			int page = 0;
			int count = actionIds.Count();
			List<Model.ScheduledTasks.Execution> tasks = new List<Model.ScheduledTasks.Execution>();
			using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary, contextLogging: false))
			{
				db.Database.SetCommandTimeout(600);
				while (count > 0)
				{
					IEnumerable<int> tempIds = actionIds.Skip(page * 2000).Take(2000).ToArray();
					IEnumerable<Tasks_Execution> temp = db.Tasks_Executions
						.Where(p => tempIds.Contains(p.ID));
					foreach (Tasks_Execution task in temp)
					{
						tasks.Add(new Model.ScheduledTasks.Execution(task));
					}

					db.Tasks_Executions.RemoveRange(temp);

					count -= 2000;
					page++;
				}

				await db.SaveChangesAsync();
			}
		}

		#endregion

		#region AlertAction

		/// <summary>
		/// Alert actions of one task restricted by recycle state; the rows are read with
		/// ToArrayAsync before being wrapped.
		/// </summary>
		public static async Task<IEnumerable<Model.ScheduledTasks.AlertAction>> GetAlertActionList(int taskId, bool notRecycled, int requestorId)
		{
			await DataAccessSecurity.CheckHasAccessToTasks(taskId, requestorId);
			List<Model.ScheduledTasks.AlertAction> result = new List<Model.ScheduledTasks.AlertAction>();
			using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary, contextLogging: false))
			{
				foreach (Tasks_AlertAction task in await db.Tasks_AlertActions
					.Where(p => p.TaskID.Equals(taskId) && p.RecycledOn.HasValue != notRecycled)
					.ToArrayAsync())
				{
					result.Add(new Model.ScheduledTasks.AlertAction(task));
				}
			}

			return result.ToArray();
		}

		/// <summary>
		/// Loads one alert action after checking access to it; FirstAsync throws
		/// InvalidOperationException if the ID is not found.
		/// </summary>
		public static async Task<Model.ScheduledTasks.AlertAction> GetAlertAction(int actionId, int requestorId)
		{
			await DataAccessSecurity.CheckAccessAlertActions(actionId, requestorId);

			using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary, contextLogging: false))
			{
				return new Model.ScheduledTasks.AlertAction(await db.Tasks_AlertActions
					.Where(p => p.ID.Equals(actionId))
					.FirstAsync());
			}
		}

		/// <summary>
		/// Builds an unsaved alert action for the task and query with Type 1 and empty Message and
		/// Email.
		/// </summary>
		public static Model.ScheduledTasks.AlertAction GetNewAlertAction(int taskId, int queryId, int requestorId)
		{
			return new Model.ScheduledTasks.AlertAction(new Tasks_AlertAction()
			{
				TaskID = taskId
				,
				Type = 1
				,
				QueryID = queryId
				,
				Message = String.Empty
				,
				Email = String.Empty
				,
				CreatedOn = DatesAndTimes.Now
				,
				CreatedBy = requestorId
				,
				EditedOn = DatesAndTimes.Now
				,
				EditedBy = requestorId
				,
				RecycledOn = null
				,
				RecycledBy = null
			});
		}

		/// <summary>
		/// Inserts an alert action after checking access to its parent task; a positive ID is
		/// refused. The log call uses the overload without file type and file ID, and runs after
		/// RefreshIDs so action.ID is read after the insert.
		/// </summary>
		public static async Task<Model.ScheduledTasks.AlertAction> AddAlertAction(Model.ScheduledTasks.AlertAction action, int requestorId)
		{
			if (action.ID > 0)
				throw new Exception("An existing alert action cannot be added, it must be updated");

			await DataAccessSecurity.CheckHasAccessToTasks(action.TaskID, requestorId);

			if (!action.HasData)
			{
				action.CreatedOn = DatesAndTimes.Now;
				action.CreatedBy = requestorId;
				action.EditedOn = DatesAndTimes.Now;
				action.EditedBy = requestorId;
			}

			using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary, contextLogging: false))
			{
				db.Tasks_AlertActions.Add(action.ActionData);
				await db.SaveChangesAsync();

				action.RefreshIDs();
			}

			long logId = await Log.AddLog(Log.Operation.Add, Log.DataType.AlertAction, action.ID, action.ID.ToString(), action.ID.ToString(), "ID", null, action.ID.ToString(), requestorId);

			return action;
		}

		/// <summary>
		/// Updates an alert action. ID 0 is refused; access is checked on the action ID. TaskID,
		/// Type, QueryID, Message and Email go through LoggedChange, the row is loaded with Single
		/// (throws if missing) and the result is rebuilt from the saved row.
		/// </summary>
		public static async Task<Model.ScheduledTasks.AlertAction> UpdateAlertAction(Model.ScheduledTasks.AlertAction action, int requestorId)
		{
			if (action.ID == 0)
				throw new Exception("A new Alert action cannot be updated, it must be inserted");

			await DataAccessSecurity.CheckAccessAlertActions(action.ID, requestorId);

			LogChangeSet taskSet = new LogChangeSet();
			using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary, contextLogging: false))
			{
				Tasks_AlertAction dbtask = db.Tasks_AlertActions
					.Where(p => p.ID.Equals(action.ID))
					.Take(1)
					.Single();

				taskSet.LoggedChange(dbtask, action, "TaskID");
				taskSet.LoggedChange(dbtask, action, "Type");
				taskSet.LoggedChange(dbtask, action, "QueryID");
				taskSet.LoggedChange(dbtask, action, "Message");
				taskSet.LoggedChange(dbtask, action, "Email");

				dbtask.EditedOn = DatesAndTimes.Now;
				dbtask.EditedBy = requestorId;

				await db.SaveChangesAsync();

				action = new Model.ScheduledTasks.AlertAction(dbtask);
			}

			await Log.LogChangeSet(Log.Operation.Edit, Log.DataType.AlertAction, action.ID, action.ID.ToString(), action.ID.ToString(), taskSet, requestorId);

			return action;
		}

		public static async Task RecycleAlertAction(int actionId, int requestorId)
		{
			await TasksData.RecycleAlertActions(new int[] { actionId }, requestorId);
		}

		/// <summary>
		/// Recycles alert actions in 2000-ID batches with one save at the end, building each log
		/// model with the two-argument constructor.
		/// </summary>
		public static async Task RecycleAlertActions(IEnumerable<int> actionIds, int requestorId)
		{
			await DataAccessSecurity.CheckAccessAlertActions(actionIds, requestorId);

			int page = 0;
			int count = actionIds.Count();
			List<Model.ScheduledTasks.AlertAction> tasks = new List<Model.ScheduledTasks.AlertAction>();
			using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary, contextLogging: false))
			{
				db.Database.SetCommandTimeout(600);
				while (count > 0)
				{
					IEnumerable<int> tempIds = actionIds.Skip(page * 2000).Take(2000).ToArray();
					foreach (Tasks_AlertAction task in db.Tasks_AlertActions
						.Where(p => tempIds.Contains(p.ID)))
					{
						tasks.Add(new Model.ScheduledTasks.AlertAction(task, String.Empty));
						task.RecycledOn = DatesAndTimes.Now;
						task.RecycledBy = requestorId;
					}

					count -= 2000;
					page++;
				}

				await db.SaveChangesAsync();
			}

			await Log.MultiLog(Log.Operation.Recycle, Log.DataType.AlertAction
				, "ID", "ID", "ID", "ID", tasks.ToArray(), requestorId);
		}

		/// <summary>
		/// Deletes alert actions in 2000-ID batches. Each row is passed to Remove inside the loop
		/// that reads it, and all removals are written by the one save after the loop.
		/// </summary>
		public static async Task DeleteAlertActions(IEnumerable<int> actionIds, int requestorId)
		{
			await DataAccessSecurity.CheckAccessAlertActions(actionIds, requestorId);

			int page = 0;
			int count = actionIds.Count();
			List<Model.ScheduledTasks.AlertAction> tasks = new List<Model.ScheduledTasks.AlertAction>();
			using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary, contextLogging: false))
			{
				db.Database.SetCommandTimeout(600);
				while (count > 0)
				{
					int[] tempIds = actionIds.Skip(page * 2000).Take(2000).ToArray();
					foreach (Tasks_AlertAction task in db.Tasks_AlertActions
						.Where(p => tempIds.Contains(p.ID)))
					{
						tasks.Add(new Model.ScheduledTasks.AlertAction(task, String.Empty));
						db.Tasks_AlertActions.Remove(task);
					}

					count -= 2000;
					page++;
				}

				await db.SaveChangesAsync();
			}

			await Log.MultiLog(Log.Operation.Recycle, Log.DataType.AlertAction
				, "ID", "ID", "ID", "ID", tasks.ToArray(), requestorId);
		}
		#endregion

		#region Query

		/// <summary>
		/// Gathers a task's report, email and status actions into one list of Action models, in
		/// that order, with no recycle filter.
		/// </summary>
		public static async Task<IEnumerable<Model.ScheduledTasks.Action>> GetActions(int taskId, int requestorId)
		{
			await DataAccessSecurity.CheckHasAccessToTasks(taskId, requestorId);

			List<Model.ScheduledTasks.Action> result = new List<Model.ScheduledTasks.Action>();
			using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary, contextLogging: false))
			{
				foreach (Tasks_ReportAction item in db.Tasks_ReportActions.Where(a => a.TaskID.Equals(taskId)))
				{
					result.Add(new Model.ScheduledTasks.Action(item));
				}

				foreach (Tasks_EmailAction item in db.Tasks_EmailActions.Where(a => a.TaskID.Equals(taskId)))
				{
					result.Add(new Model.ScheduledTasks.Action(item));
				}

				foreach (Tasks_StatusAction item in db.Tasks_StatusActions.Where(a => a.TaskID.Equals(taskId)))
				{
					result.Add(new Model.ScheduledTasks.Action(item));
				}
			}

			return result;
		}

		/// <summary>
		/// Makes the task's report, email and status actions match the submitted list. For each
		/// type, existing rows whose ID is submitted are updated, submitted items with ID 0 are
		/// inserted, and rows of the task whose ID is not submitted are removed; one save writes
		/// all three types. Items of any other Type are ignored, and an empty list removes every
		/// action of the task.
		/// </summary>
		public static async Task ApplyActions(int taskId, IEnumerable<Model.ScheduledTasks.Action> actions, int requestorId)
		{
			await DataAccessSecurity.CheckHasAccessToTasks(taskId, requestorId);

			IEnumerable<Model.ScheduledTasks.Action> updatedReportActions = actions.Where(a => a.Type == "Report");
			IEnumerable<Model.ScheduledTasks.Action> updatedEmailsActions = actions.Where(a => a.Type == "Email");
			IEnumerable<Model.ScheduledTasks.Action> updatedStatusActions = actions.Where(a => a.Type == "Status");

			using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary, contextLogging: false))
			{
				Tasks_ReportAction[] existingReportActions = await db.Tasks_ReportActions.Where(a => a.TaskID.Equals(taskId)).ToArrayAsync();
				// Only positive IDs are kept; these are the report rows that survive the removal
				// below.
				int[] reportActionsIds = updatedReportActions.Where(a => a.ID > 0).Select(a => a.ID).ToArray();
				// The join pairs each stored row with the submitted item of the same ID. A
				// submitted ID that is not one of this task's rows finds no partner, so it is
				// neither updated nor inserted.
				foreach (var item in existingReportActions.Join(updatedReportActions, a => a.ID, b => b.ID, (a, b) => new { Exitsing = a, Updated = b }))
				{
					// For report actions the submitted TemplateID is stored in the ReportType
					// column.
					item.Exitsing.ReportType = item.Updated.TemplateID;
					item.Exitsing.Recipient = item.Updated.Recipient;
					item.Exitsing.Filter = item.Updated.Filter;
					item.Exitsing.EditedBy = requestorId;
					item.Exitsing.EditedOn = DatesAndTimes.Now;
				}
				foreach (Model.ScheduledTasks.Action item in updatedReportActions.Where(a => a.ID == 0))
				{
					db.Tasks_ReportActions.Add(new Tasks_ReportAction()
					{
						TaskID = taskId
						,
						Recipient = item.Recipient
						,
						Filter = item.Filter
						,
						ReportType = item.TemplateID
						,
						CreatedBy = requestorId
						,
						CreatedOn = DatesAndTimes.Now
						,
						EditedBy = requestorId
						,
						EditedOn = DatesAndTimes.Now
					});
				}
				// The removal query runs here, before the save, so rows added above are not in the
				// database yet and cannot be removed. Example: stored IDs 5, 6 and 7 with items
				// for 5 and a new one leaves 5 updated, the new row inserted and 6 and 7 deleted.
				db.Tasks_ReportActions.RemoveRange(db.Tasks_ReportActions.Where(a => a.TaskID.Equals(taskId) && !reportActionsIds.Contains(a.ID)));

				// Email actions follow the same update, insert and remove steps, copying
				// TemplateID and Filter.
				Tasks_EmailAction[] existingEmailActions = await db.Tasks_EmailActions.Where(a => a.TaskID.Equals(taskId)).ToArrayAsync();
				int[] emailActionsIds = updatedEmailsActions.Where(a => a.ID > 0).Select(a => a.ID).ToArray();
				foreach (var item in existingEmailActions.Join(updatedEmailsActions, a => a.ID, b => b.ID, (a, b) => new { Exitsing = a, Updated = b }))
				{
					item.Exitsing.TemplateID = item.Updated.TemplateID;
					item.Exitsing.Filter = item.Updated.Filter;
					item.Exitsing.EditedBy = requestorId;
					item.Exitsing.EditedOn = DatesAndTimes.Now;
				}
				foreach (Model.ScheduledTasks.Action item in updatedEmailsActions.Where(a => a.ID == 0))
				{
					db.Tasks_EmailActions.Add(new Tasks_EmailAction()
					{
						TaskID = taskId
						,
						TemplateID = item.TemplateID
						,
						Filter = item.Filter
						,
						CreatedBy = requestorId
						,
						CreatedOn = DatesAndTimes.Now
						,
						EditedBy = requestorId
						,
						EditedOn = DatesAndTimes.Now
					});
				}
				db.Tasks_EmailActions.RemoveRange(db.Tasks_EmailActions.Where(a => a.TaskID.Equals(taskId) && !emailActionsIds.Contains(a.ID)));

				// Status actions follow the same steps, copying only Status.
				Tasks_StatusAction[] existingStatusActions = await db.Tasks_StatusActions.Where(a => a.TaskID.Equals(taskId)).ToArrayAsync();
				int[] statusActionsIds = updatedStatusActions.Where(a => a.ID > 0).Select(a => a.ID).ToArray();
				foreach (var item in existingStatusActions.Join(updatedStatusActions, a => a.ID, b => b.ID, (a, b) => new { Exitsing = a, Updated = b }))
				{
					item.Exitsing.Status = item.Updated.Status;
					item.Exitsing.EditedBy = requestorId;
					item.Exitsing.EditedOn = DatesAndTimes.Now;
				}
				foreach (Model.ScheduledTasks.Action item in updatedStatusActions.Where(a => a.ID == 0))
				{
					db.Tasks_StatusActions.Add(new Tasks_StatusAction()
					{
						TaskID = taskId
						,
						Status = item.Status
						,
						CreatedBy = requestorId
						,
						CreatedOn = DatesAndTimes.Now
						,
						EditedBy = requestorId
						,
						EditedOn = DatesAndTimes.Now
					});
				}
				db.Tasks_StatusActions.RemoveRange(db.Tasks_StatusActions.Where(a => a.TaskID.Equals(taskId) && !statusActionsIds.Contains(a.ID)));

				// One save writes updates, inserts and removals for all three action types.
				await db.SaveChangesAsync();
			}
		}

		#endregion

		#region Publishables

		/// <summary>
		/// Maps each listed TDF file ID to the date of a pending execution of a task that publishes
		/// it. Only incomplete executions dated at or after the current time count. Each file ID
		/// may appear only once among the results, since Dictionary.Add throws ArgumentException on
		/// a repeated key.
		/// </summary>
		public static async Task<Dictionary<int, DateTime>> GetTDFPublishDates(IEnumerable<int> tdfIds)
		{
			Dictionary<int, DateTime> results = new Dictionary<int, DateTime>();
			using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
			{
				// DateTime.Now is the server's local time, captured once and sent to the query as
				// a parameter.
				DateTime now = DateTime.Now;
				// SelectMany pairs each pending execution with its task's publish actions of the
				// TDF type whose FileID is listed, keeping the file ID and the execution date.
				foreach (var temp in await db.Tasks_Executions
					.Where(a => a.Complete == false && now <= a.Date)
					.SelectMany(a => a.Task.Tasks_PublishActions.Where(p => p.Type == (int)Model.ScheduledTasks.PublishAction.PublishFileType.TDF && tdfIds.Contains(p.FileID)), (a, p) => new { p.FileID, a.Date })
					.ToArrayAsync())
				{
					results.Add(temp.FileID, temp.Date);
				}
			}

			return results;
		}

		/// <summary>
		/// Same lookup as GetTDFPublishDates for publish actions of the SOF type.
		/// </summary>
		public static async Task<Dictionary<int, DateTime>> GetSOFPublishDates(IEnumerable<int> sofIds)
		{
			Dictionary<int, DateTime> results = new Dictionary<int, DateTime>();
			using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
			{
				DateTime now = DateTime.Now;
				foreach (var temp in await db.Tasks_Executions
					.Where(a => a.Complete == false && now <= a.Date)
					.SelectMany(a => a.Task.Tasks_PublishActions.Where(p => p.Type == (int)Model.ScheduledTasks.PublishAction.PublishFileType.SOF && sofIds.Contains(p.FileID)), (a, p) => new { p.FileID, a.Date })
					.ToArrayAsync())
				{
					results.Add(temp.FileID, temp.Date);
				}
			}

			return results;
		}

		/// <summary>
		/// Same lookup as GetTDFPublishDates for publish actions of the DOF type.
		/// </summary>
		public static async Task<Dictionary<int, DateTime>> GetDOFPublishDates(IEnumerable<int> dofIds)
		{
			Dictionary<int, DateTime> results = new Dictionary<int, DateTime>();
			using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
			{
				DateTime now = DateTime.Now;
				foreach (var temp in await db.Tasks_Executions
					.Where(a => a.Complete == false && now <= a.Date)
					.SelectMany(a => a.Task.Tasks_PublishActions.Where(p => p.Type == (int)Model.ScheduledTasks.PublishAction.PublishFileType.DOF && dofIds.Contains(p.FileID)), (a, p) => new { p.FileID, a.Date })
					.ToArrayAsync())
				{
					results.Add(temp.FileID, temp.Date);
				}
			}

			return results;
		}

		#endregion
	}

}
