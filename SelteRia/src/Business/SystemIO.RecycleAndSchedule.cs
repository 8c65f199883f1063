using Microsoft.EntityFrameworkCore.Metadata.Internal;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SelteRia.DataManagers;
using SelteRia.DBData;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;
using SelteRia.Logging;
using SelteRia.Model;
using SelteRia.Model.Users;
using ZenvaFen;

namespace SelteRia.Business
{
	public partial class SystemIO
	{
		/// <summary>
		/// Recycles an item or set of items
		/// </summary>
		public static async Task RecycleFileItems(IEnumerable<TDS_SystemFileDetails> items, int schoolId, int requestorId, Guid authenticationSession, Microsoft.Extensions.Logging.ILogger logger)
		{
			// Check for write access to the folder
			await DataAccessSecurity.CheckFolderAccess(items.Where(p => p.FileType == TDS_SystemFileDetails.SystemFileType.Folder).Select(p => p.FileId).ToArray(), requestorId);

			// Handle any folder in the tranch
			var folderItems = items.Where(a => a.FileType == TDS_SystemFileDetails.SystemFileType.Folder);
			if (folderItems.Any())
			{
				using (var db = new TDSContext(TDSContext.ConnectionType.Primary))
				{
					// Get the recycle folder
					var rFolder = db.Folders.First(a => a.SchoolID == schoolId && a.Recycled == true);
					
					foreach (var item in items.Where(a => a.FileType == TDS_SystemFileDetails.SystemFileType.Folder))
					{
						foreach (var folder in db.Folders.Where(a => a.ID == item.FileId))
						{
							// Only a folder not yet recycled is moved and gets an escape entry, so
							// recycling it again keeps its first source folder and the bin never
							// becomes its recorded container. ParentID must be non-null here or
							// .Value throws.
							if (folder.RecycledOn == null) {
								// Add an entry into the folder escape table
								db.RecycledFolderSourceFolders.Add(new RecycledFolderSourceFolder() { FolderID = folder.ID, ContainerFolderID = folder.ParentID!.Value });
								folder.ParentID = rFolder.ID;
							}
							// Recycler and time are set on every call, including for a folder
							// already in the bin.
							folder.RecycledBy = requestorId;
							folder.RecycledOn = DatesAndTimes.Now;

							await Log.AddLog(
								Log.Operation.Recycle,
								Log.DataType.Folder,
								folder.ID,
								folder.Name,
								null,
								"Name",
								folder,
								null,
								requestorId
							);
						}
					}
					// One save covers all folder moves, escape entries and flags; if it fails, no
					// folder change is kept, but files later in the list are not touched either.
					await db.SaveChangesAsync();
				}
			}

			// Handle any file in the tranch
			foreach (var item in items.Where(a => a.FileType != TDS_SystemFileDetails.SystemFileType.Folder))
			{
				// Files are handled after the folder save, so a failure on one file leaves the
				// folders recycled and earlier files already recycled.
				using(var manager = FileManager.GetFile(item.FileType, item.FileId, requestorId, authenticationSession, logger)) { 
					await manager.Recycle();
				}
			}
		}

		/// <summary>
		/// Restores a set of file items
		/// </summary>
		public static async Task RestoreFileItems(IEnumerable<TDS_SystemFileDetails> items, int requestorId, Guid authenticationSession, Microsoft.Extensions.Logging.ILogger logger)
		{
			// Check for write access to the folder
			await DataAccessSecurity.CheckFolderAccess(items.Where(p => p.FileType == TDS_SystemFileDetails.SystemFileType.Folder).Select(p => p.FileId).ToArray(), requestorId);

			using (var db = new TDSContext(TDSContext.ConnectionType.Primary))
			{
				// Handle any folder in tranch
				foreach (var item in items.Where(a => a.FileType == TDS_SystemFileDetails.SystemFileType.Folder))
				{
					// Matches by ID, so at most one folder; an ID with no folder is skipped
					// silently.
					foreach (var folder in db.Folders.Where(a => a.ID == item.FileId))
					{
						// Get an entry in the escape carriage
						var source = db.RecycledFolderSourceFolders.FirstOrDefault(a => a.FolderID == item.FileId);

						// If there is something in the source table
						if (source != null)
						{
							// If there is a folder with the same name in the target
							if (db.Folders.Any(a => a.Name == folder.Name && a.ParentID == source.ContainerFolderID))
								throw new Exception(string.Format("The destination folder already contains a folder with the name {0}", folder.Name));

							// Move the folder back
							folder.ParentID = source.ContainerFolderID;
							// The escape entry is removed only once the name check passes, so a
							// failed restore keeps the folder's way back to its source.
							db.RecycledFolderSourceFolders.Remove(source);
						}
						// Otherwwise it means that the user has removed the folder into the recycle bin and evidentially allready chacked for collisions at the 
						// recycle bin sevel
						folder.RecycledBy = null;
						// Runs whether or not an escape entry existed; a folder with no entry
						// keeps its current parent.
						folder.RecycledOn = null;

						await Log.AddLog(
							Log.Operation.Restore,
							Log.DataType.Folder,
							folder.ID,
							folder.Name,
							null,
							"Name",
							folder,
							null,
							requestorId
						);
					}
				}
				// The name collision check runs against saved rows, so two restored folders with
				// the same name into the same container are not caught against each other.
				await db.SaveChangesAsync();
			}

			// Handle any file in tranch
			foreach (var item in items.Where(a => a.FileType != TDS_SystemFileDetails.SystemFileType.Folder))
			{
				using (var manager = FileManager.GetFile(item.FileType, item.FileId, requestorId, authenticationSession, logger))
				{
					await manager.Restore();
				}
			}
		}

		/// <summary>
		/// Deletes a set of file items
		/// </summary>
		public static async Task DeleteFileItems(IEnumerable<TDS_SystemFileDetails> items, int requestorId, Guid authenticationSession, Microsoft.Extensions.Logging.ILogger logger)
		{
			// Check for write access to all listed file items
			await DataAccessSecurity.CheckListForTDFX(items.Where(p => p.FileType.Equals(TDS_SystemFileDetails.SystemFileType.TimetableFile)).Select(p=> p.FileId).ToArray(), requestorId);
			// All four checks run before anything is deleted, so a failed check leaves every item
			// in place.
			await DataAccessSecurity.CheckSOFAccess(items.Where(p => p.FileType.Equals(TDS_SystemFileDetails.SystemFileType.StudentOptionsFile)).Select(p => p.FileId).ToArray(), requestorId);
			await DataAccessSecurity.RestrictDofAccessAsync(items.Where(p => p.FileType.Equals(TDS_SystemFileDetails.SystemFileType.DailyOrganiserFile)).Select(p => p.FileId).ToArray(), requestorId);
			await DataAccessSecurity.CheckFolderAccess(items.Where(p => p.FileType.Equals(TDS_SystemFileDetails.SystemFileType.Folder)).Select(p => p.FileId).ToArray(), requestorId);

			// Items are deleted in list order with no shared transaction; a failure partway leaves
			// earlier items deleted.
			foreach (var item in items)
			{
				if (item.FileType == TDS_SystemFileDetails.SystemFileType.Folder)
					await FolderData.DoFolderDelete(item.FileId, requestorId);
				else {
					using (var file = FileManager.GetFile(item.FileType, item.FileId, requestorId, authenticationSession, logger))
					{
						await file.Delete();
					}
				}
			}
		}

		/// <summary>
		/// Creates one task and one occurrence for the whole set, with one publish action per item,
		/// all tied to the task ID.
		/// </summary>
		public static async Task SchedulePublish(IEnumerable<TDS_SystemFileDetails> items, DateTime publishDate, int requestorId)
		{
			if(items.Any())
			{
				var schoolId = (await UserData.GetUserSchool(requestorId, requestorId)).ID;
				// The hh format gives a 12-hour clock, so names made at 01:00 and 13:00 on one day
				// read the same, e.g. 202401150100.
				var task = TasksData.GetNewTask($"Auto Publish {DatesAndTimes.Now:yyyyMMddhhmm}", schoolId, requestorId);
				task.Description = $"An automatically generated task to publish files on {publishDate:dd/MM/yyyy}";
				task = await TasksData.AddTask(task, requestorId);
				var occr = TasksData.GetNewOccurrence(task.ID, requestorId);
				occr.Date = publishDate;
				// The occurrence must be added after the task, since it needs the task's saved ID.
				occr = await TasksData.AddOccurrence(occr, requestorId);
				foreach (var item in items)
				{
					Model.ScheduledTasks.PublishAction action = TasksData.GetNewPublishAction(task.ID, requestorId);
					// A file type outside these three, such as a folder, leaves the action type at
					// whatever GetNewPublishAction set.
					switch (item.FileType)
					{
						case TDS_SystemFileDetails.SystemFileType.TimetableFile:
							action.Type = Model.ScheduledTasks.PublishAction.PublishFileType.TDF;
							break;
						case TDS_SystemFileDetails.SystemFileType.StudentOptionsFile:
							action.Type = Model.ScheduledTasks.PublishAction.PublishFileType.SOF;
							break;
						case TDS_SystemFileDetails.SystemFileType.DailyOrganiserFile:
							action.Type = Model.ScheduledTasks.PublishAction.PublishFileType.DOF;
							break;
					}
					action.FileID = item.FileId;
					await TasksData.AddPublishAction(action, requestorId);
				}
			}
		}

		/// <summary>
		/// Cancels the publish action for files.
		/// </summary>
		public static async Task CancelSchedulePublish(IEnumerable<TDS_SystemFileDetails> items, int requestorId, Guid authenticationSession, Microsoft.Extensions.Logging.ILogger logger)
		{
			if (items.Any())
			{
				foreach (var item in items.Select(p => p))
				{
					using (FileManager manager = FileManager.GetFile(item.FileType, item.FileId, requestorId, authenticationSession, logger))
					{
						// Items whose manager comes back null are skipped rather than failing the
						// whole cancel.
						if (manager != null)
						{
							await manager.RemovePublishAction();
						}
					}
				}
			}
		}
	}
}
