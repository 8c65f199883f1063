/*
 * Queues a removal publish for an SOF file and writes an edited SOF record back to the database.
 * RemovePublishAction builds one Remove action stamped with the current time. It finds this file's
 * active publishing tasks whose executions are all complete or absent, creates a fresh task,
 * execution and action through FileManager at the first of them, and marks the rest for deletion.
 * It then saves, enqueues the action and processes the publish queue. UpdateInternal validates the
 * display name and snapshots the edited and original containers. When file data and a token are
 * present, it stores the original file data in school blob storage under a new token, then copies
 * the container onto the database row and logs the edit.
 */
#nullable enable

using System;
using System.Collections.Generic;
using Microsoft.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using System.Security.Cryptography;
using static SelteRia.Business.ImportExport;

using SelteRia.DBData.Primary;
using SelteRia.FileIO.ReaderWriters;
using SelteRia.Logging;
using SelteRia.Model.IOMapping;
using SelteRia.Model.StudentOptions;
using static SelteRia.Model.Stateful;
using ZenvaFen;

using UtilityMethods = ZenvaFen.UtilityMethods;


namespace SelteRia.DataManagers
{
	using SelteRia.Business;
	using SelteRia.Business.StudentOptions;
	using SelteRia.DBData.Primary;
	using SelteRia.DBData.Primary.Model;
	using SelteRia.FileIO.ReaderWriters;
	using SelteRia.Logging;
	using SelteRia.Model;
	using static SelteRia.Model.Stateful;
	using SelteRia.Model.StudentOptions;
	using ZenvaFen;

	using Model = SelteRia.DBData.Primary.Model;
	using Microsoft.EntityFrameworkCore;

	public partial class SOFFileManager :
		DataFileManager<
			SelteRia.Model.SOF,
			SelteRia.FileIO.ReaderWriters.SOFFileReaderWriter
		>
	{
		// Moved unchanged from SOFFileManager.cs: RemovePublishAction on a Tasks_Execution publish
		// queue (Tasks_PublishAction columns, PublishActionType, queuedTasks, Process_PublishTypes) and
		// UpdateInternal on a Validation/DBCopy/CheckAndLog framework this product lacks.
		/// <summary>
		/// This queues a Remove publish action. It reuses the first matching active publishing task
		/// that has no unfinished executions and deletes the others. If none match, newTask stays
		/// null and the TaskID assignment throws.
		/// </summary>
		public override async Task RemovePublishAction()
		{
			// The Tuple pairs one timestamp with the action. Item1 is passed as the creation time
			// to all three FileManager calls below and travels with the action into queuedTasks,
			// so task, execution and action share one moment.
			var action = new Tuple<DateTime, Model.Tasks_PublishAction>(DateTime.Now, new Tasks_PublishAction
			{
				SOFXID = this.FileID,
				Description = "Remove Publish for SOF " + this.FileID,
				DestinationFolderID = this.Folder.ID,
				Forced = false,
				SchoolID = this.DataContainer.SchoolID,
				FileID = this.FileID,
				FileName = this.DataContainer.Name,
				Action = PublishActionType.Remove,
				ProcessType = Tasks_Execution.Process.SOSetup,
				CreatedOn = DateTime.Now,
				CreatedBy = UserContext,
				EditedOn = DateTime.Now,
				EditedBy = UserContext
			});

			// This context covers the query, the removals and the later SaveChangesAsync; tasks
			// removed in the loop are only deleted when that save runs.
			using var db = new TDSContext(TDSContext.ConnectionType.Primary);
			// A task qualifies when it belongs to this file, is active, has Publishing type and
			// has no execution in any state other than Complete; a task with no executions
			// qualifies too.
			var existing = await db.Tasks_Tasks
				.Include(a => a.Executions)
				.ThenInclude(p => p.Actions)
				.Where(p =>
					p.FileID == this.FileID &&
					p.Active == true &&
					(
						p.Executions == null ||
						!p.Executions.Any() ||
						!p.Executions.Any(q => q.Status != Tasks_Execution.ProcessState.Complete)
					) &&
					p.Type == TaskType.Publishing
				)
				.ToArrayAsync();

			var last = existing
				.SelectMany(a => a.Executions)
				.SelectMany(a => a.Actions)
				.ToArray();
			Tasks_Task newTask = null;
			// Example: with three qualifying tasks A, B and C, reaching A creates the new task,
			// execution and action, while B and C are removed from the context; with none, the
			// loop body never runs.
			foreach (var dataItem in existing)
			{
				if (newTask == null)
				{
					// The new task, execution and action are created through FileManager rather
					// than added to db.
					newTask = await FileManager.Tasks_NewTask(action.Item1, this.DataContainer.SourceFolderID, this.FileID, TaskType.Publishing, UserContext);
					var newExecution = await FileManager.Tasks_NewExecution(action.Item1, this.DataContainer.SourceFolderID, newTask, action.Item2, UserContext);
					await FileManager.Tasks_NewExecutionAction(action.Item1, action.Item2, UserContext);
				}
				else
				{

					db.Tasks_Tasks.Remove(dataItem);
				}
			}

			// Links the queued action to the new task before it is enqueued.
			action.Item2.TaskID = newTask.ID;
			await db.SaveChangesAsync();

			// The action is enqueued before Process_PublishTypes runs, so processing finds it in
			// queuedTasks.
			queuedTasks.Enqueue(action);
			await Process_PublishTypes();
		}

		protected override async Task<SOF> UpdateInternal()
		{
			// check required fields are correctly specced
			var validation = new Validation("SOF File", this.DataContainer);
			// Catch records a failure on the validation object instead of throwing; all recorded
			// failures are then joined, one per line, into a single exception.
			validation.Test("Display Name", DataTypes.String, false, 255).Catch();
			if (validation.HasExceptions) throw new Exception(validation.Exceptions.Join<string>(Environment.NewLine));

			// container holds the edited state and unChanged the state when loaded; both are later
			// handed to the change log for comparison.
			var container = this.DataContainer.DBCopy();
			var unChanged = this.OriginalDataContainer.DBCopy();

			using (var db = new TDSContext(TDSContext.ConnectionType.Primary, false))
			{
				var sof = await db.SOFXes.Where(p => p.ID.Equals(container.ID)).FirstOrDefaultAsync();

				// Blob replacement runs only when the edited container has file data and this
				// manager already holds a storage token.
				if (container.FileData != null && StorageToken != null)
				{
					foreach (var fileVersion in await db.SOFXes
						         .Where(p => p.StorageToken == sof.StorageToken && sof.ID == container.ID)
						         .Select(p => p.Version)
						         .ToArrayAsync())
					{
						await ZenvaFen.Azure.StorageManagement.DeleteSchoolPermenantBlob(
							container.SchoolID,
							container.StorageToken.ToString(),
							await Business.AzureStorage.GetConnString(container.SchoolID));
					}

					// A fresh GUID becomes the manager's token, and the container copies lose both
					// token and file data, so the file bytes live in blob storage rather than in
					// the database row.
					StorageToken = Guid.NewGuid();
					container.StorageToken = null;
					container.FileData = null;
					DataContainer.StorageToken = null;
					DataContainer.FileData = null;

					await ZenvaFen.Azure.StorageManagement.SetSchoolPermenantBlob(
						container.SchoolID,
						StorageToken.ToString(),
						unChanged.FileData,
						await Business.AzureStorage.GetConnString(container.SchoolID));
				}

				// The edited values are copied onto the row fetched above, and FileData is cleared
				// again so the row saved below carries no file bytes.
				sof = container.DBCopy(sof);
				sof.FileData = null;

				await db.SaveChangesAsync();
				// The log gets fresh copies of the edited and original state so it can record what
				// changed.
				await Log.CheckAndLog(
					Log.Operation.Edit,
					Log.DataType.SOF,
					sof.ID,
					UserContext,
					container.DBCopy(),
					unChanged.DBCopy());
			}

			// Returns the manager's own container, whose token and file data were cleared above
			// when a blob was written, not the database row.
			return this.DataContainer;
		}
	}
}
