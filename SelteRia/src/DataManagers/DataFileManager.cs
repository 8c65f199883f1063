/*
 * Manages one stored data file for the abstract generic manager: it loads the file, adds or
 * overwrites it in a folder, tracks its status, and runs a guarded publish. Each constructor
 * blocks until the file is loaded. Reader/writers and file adapters are built from the
 * DataContainer bytes, which are loaded on demand when missing. Add works in a fixed order: it
 * checks access and file limits, looks the file up by name, then creates it or overwrites it
 * before flagging it for publish. PublishInternal takes a database lock, runs as the user who
 * asked for the publish, records an Error status on failure, and always unlocks.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Nito.AsyncEx.Synchronous;
using SelteRia.Business;
using static SelteRia.Business.ImportExport;
using SelteRia.FileIO;
using SelteRia.FileIO.ReaderWriters;
using SelteRia.Logging;
using SelteRia.Model;
using static SelteRia.Model.Stateful;

namespace SelteRia.DataManagers
{
	public abstract partial class DataFileManager<T, U> : TypedFileManager<T> where T : DataFile
		where U : DataFileReaderWriter
	{
		/// <summary>
		/// Assigned by the id and name constructors only after the chained constructor's SetFile()
		/// has finished, but before their own SetFile overload runs.
		/// </summary>
		public bool WithData { get; set; }
		/// <summary>
		/// Set only in the first constructor; FilePublishValid uses it to pick the abort message,
		/// and PublishInternal casts it to int as part of the lock key.
		/// </summary>
		public FileType FileType { get; private set; }

		/// <summary>
		/// A true result makes FilePublishValid throw for SOF, TDF and DOF files.
		/// </summary>
		protected abstract Task<bool> GetFileRecycledOrDeleted();
		protected abstract Task<bool> DoesFolderHaveMatchingFile(int folderId);
		/// <summary>
		/// The three overloads take the same arguments as the three constructors, except the
		/// FileType, which each subclass supplies itself.
		/// </summary>
		protected abstract DataFileManager<T, U> NewManager(int userContext, Guid? authenticationSession, Microsoft.Extensions.Logging.ILogger logger);
		protected abstract DataFileManager<T, U> NewManager(int fileId, bool withData, int userContext, Guid? authenticationSession, Microsoft.Extensions.Logging.ILogger logger);
		protected abstract DataFileManager<T, U> NewManager(string fileName, int folderId, bool withData, int userContext, Guid? authenticationSession, Microsoft.Extensions.Logging.ILogger logger);

		/// <summary>
		/// Get the folder that deleted objects of this type should be recycled to
		/// </summary>
		protected abstract Task<int> GetRecycleSourceFolder();

		/// <summary>
		/// Add the folder that this type is recycled from to the object
		/// </summary>
		protected abstract Task AddRecycleSourceFolder();

		/// <summary>
		/// Remove the recycle source folder reference from the object
		/// </summary>
		protected abstract Task RemoveRecycleSourceFolder();

		public abstract Task<T> AddBlank(int schoolId, int folderId, string fileName, string displayName);

		/// <summary>
		/// WaitAndUnwrapException blocks the constructor until SetFile completes and rethrows the
		/// task's own exception rather than an AggregateException. The other two constructors chain
		/// here, so SetFile() always runs before their more specific SetFile overload.
		/// </summary>
		public DataFileManager(FileType fileType, int userContext, Guid? authenticationSession, Microsoft.Extensions.Logging.ILogger logger, string connectionName = null) : base(userContext, authenticationSession, logger, connectionName)
		{
			FileType = fileType;
			SetFile().WaitAndUnwrapException();
		}
		public DataFileManager(int fileId, FileType fileType, bool withData, int userContext, Guid? authenticationSession, Microsoft.Extensions.Logging.ILogger logger, string connectionName = null) : this(fileType, userContext, authenticationSession, logger, connectionName)
		{
			WithData = withData;
			SetFile(fileId).WaitAndUnwrapException();
		}
		public DataFileManager(string fileName, int folderId, FileType fileType, bool withData, int userContext, Guid? authenticationSession, Microsoft.Extensions.Logging.ILogger logger, string connectionName = null) : this(fileType, userContext, authenticationSession, logger, connectionName)
		{
			WithData = withData;
			SetFile(fileName, folderId).WaitAndUnwrapException();
		}

		/// <summary>
		/// Gets a reader / writer for the current file type
		/// </summary>
		public async Task<U> GetReaderWriter()
		{
			// The file bytes are loaded lazily: a container loaded without data is reloaded with
			// data before any reader/writer is built from it.
			if (DataContainer == null || DataContainer.FileData == null)
				await ReloadWithData();

			return await GetReaderWriterInternal();
		}

		protected abstract Task<U> GetReaderWriterInternal();
		protected abstract override Task<bool> FileLockStatus();

		protected abstract Task<bool> PrePublishInternal(U readerWriter);
		protected abstract Task PublishInternal(U readerWriter);

		#region Post Publish Handling
		/// <summary>
		/// Hook for subclasses; the default does nothing.
		/// </summary>
		protected virtual Task PostPublishInternal()
		{
			return Task.CompletedTask;
		}
		#endregion

		#region Recycle / Restore Handling 
		/// <summary>
		/// Hooks around recycling and restoring; each default returns a completed task, so
		/// subclasses override only the stages they need.
		/// </summary>
		protected virtual Task PreRecycleInternal()
		{
			return Task.CompletedTask;
		}
		protected virtual Task PostRecycleInternal()
		{
			return Task.CompletedTask;
		}
		protected virtual Task FinaliseRecycleInternal()
		{
			return Task.CompletedTask;
		}
		protected virtual Task PostRecycleInternalFailed()
		{
			return Task.CompletedTask;
		}

		protected virtual Task PreRestoreInternal()
		{
			return Task.CompletedTask;
		}
		protected virtual Task PostRestoreInternal()
		{
			return Task.CompletedTask;
		}
		protected virtual Task FinaliseRestoreInternal()
		{
			return Task.CompletedTask;
		}
		protected virtual Task PostRestoreInternalFailed()
		{
			return Task.CompletedTask;
		}
		#endregion

		/// <summary>
		/// The file name is the stripped display name plus an extension for MaskVersion when set,
		/// else for the stored Version. For example, with no mask and Version V10, the V10
		/// extension for the given isPublished flag is appended.
		/// </summary>
		public string CompileName(bool isPublished)
		{
			return GetStrippedName(DataContainer.DisplayName) + GetFileExtension(MaskVersion.HasValue ? MaskVersion.Value : DataContainer.Version, isPublished);
		}

		protected async Task<IFileAdapter> GetFileAdapter()
		{
			return await GetFileAdapter(DataContainer.FileData);
		}
		protected async Task<IFileAdapter> GetFileAdapter(byte[] data)
		{
			// When a mask version differs from the stored version, the supplied bytes are replaced
			// by that version's template, so the adapter opens a file of the masked format.
			if (MaskVersion.HasValue && MaskVersion.Value != DataContainer.Version)
				data = GetVersionTemplate(MaskVersion.Value);

			// The bytes are written to storage at FilePath/FileToken first, because each adapter
			// below is given only that location to read from.
			await FileAdapter.WriteDataStream(DataContainer.SchoolID, FilePath, FileToken, data);

			// The masked version, when present, also chooses the adapter: V8 uses MDB, V9 uses
			// XML, V10 uses JSON, and any other version throws.
			switch (MaskVersion.HasValue ? MaskVersion.Value : DataContainer.Version)
			{
				case TDS_SystemFileDetails.FileVersion.V8:
					return new MDBFileAdapter(DataContainer.SchoolID, FilePath, FileToken, _logger);
				case TDS_SystemFileDetails.FileVersion.V9:
					return new XMLFileAdapter(DataContainer.SchoolID, FilePath, FileToken, _logger);
				case TDS_SystemFileDetails.FileVersion.V10:
					return new JSONFileAdapter(DataContainer.SchoolID, FilePath, FileToken, _logger);
				default:
					throw new Exception(string.Format("Unrecognised file version {0}", DataContainer.Version));
			}
		}

		protected internal async Task<byte[]> GetFileData()
		{
			byte[] data;
			// Reads the whole stored stream in one call; it relies on the stream reporting its
			// Length. Both the reader and the stream are disposed before the bytes are returned.
			using (var stream = await FileAdapter.ReadDataStream(DataContainer.SchoolID, FilePath, FileToken))
			{
				using (var binReader = new System.IO.BinaryReader(stream))
				{
					var totalBytes = stream.Length;
					data = binReader.ReadBytes((int)totalBytes);
				}
			}

			return data;
		}

		#region Publish
		#region Overridable Functions

		protected abstract Task<byte[]> Export(U readerWriter);
		protected abstract byte[] GetVersionTemplate(TDS_SystemFileDetails.FileVersion version);

		/// <summary>
		/// Defaults to false; subclasses override it to report true.
		/// </summary>
		protected virtual bool ShouldRunSync()
		{
			return false;
		}
		#endregion
		/// <summary>
		/// Clears the stage tracking and the publish flag together, then persists them in one
		/// Update.
		/// </summary>
		public async Task SetPublished()
		{
			DataContainer.Status = CurrentStatus.Normal;
			DataContainer.PublishStatus = null;
			DataContainer.NeedsPublish = false;
			await Update();
		}

		/// <summary>
		/// Update the current publish status, and store a flag for the publish status (as any error in setting these could cause a null publish status when needing to reset the this field)
		/// </summary>
		/// <param name="status">The status to set the file to</param>
		public async Task SetFileStatus(CurrentStatus status, string appendMessage = "...")
		{
			// The message is built before PublishStatus is overwritten, so an Error message names
			// the stage that was running. For Normal, GetStatusMessage returns null and the
			// concatenation yields just "...". For PublishingRoom, the message is "Publishing room
			// data...", PublishStatus becomes PublishingRoom, and Status becomes Processing.
			var message = GetStatusMessage(status) + appendMessage;
			DataContainer.PublishStatus = GetPublishStatus(status);

			await SetFileStatusInternal(GetNewStatus(status), message);
		}
		/// <summary>
		/// Collapses every publishing stage to Processing; only Error and Normal pass through
		/// unchanged.
		/// </summary>
		public CurrentStatus GetNewStatus(CurrentStatus status)
		{
			switch (status)
			{
				case CurrentStatus.Error:
					return CurrentStatus.Error;
				case CurrentStatus.Normal:
					return CurrentStatus.Normal;
				default:
					return CurrentStatus.Processing;
			}
		}
		/// <summary>
		/// For Error, the last recorded stage is kept (or Unknown if none was recorded), so the
		/// error message can still name it. Every other status is stored as the new stage.
		/// </summary>
		public CurrentStatus GetPublishStatus(CurrentStatus status)
		{
			switch (status)
			{
				case CurrentStatus.Error:
					return DataContainer.PublishStatus ?? CurrentStatus.Unknown;
				default:
					return status;
			}
		}
		/// <summary>
		/// For Error, this recurses once on the stored PublishStatus and lowercases the result. A
		/// missing stage, or a stage with no message (Normal or any unlisted value returns null),
		/// becomes "unknown".
		/// </summary>
		public string GetStatusMessage(CurrentStatus status)
		{
			switch (status)
			{
				case CurrentStatus.Error:
					return "Error publishing " + (DataContainer.PublishStatus.HasValue ? (GetStatusMessage(DataContainer.PublishStatus.Value)?.ToLower() ?? "unknown") : "unknown");
				case CurrentStatus.Normal:
					return null;
				case CurrentStatus.Processing:
					return "Publishing data";
				case CurrentStatus.PublishingAbsenceReason:
					return "Publishing absence reason data";
				case CurrentStatus.PublishingActivity:
					return "Publishing activity data";
				case CurrentStatus.PublishingActivityDay:
					return "Publishing activity day data";
				case CurrentStatus.PublishingActivityPeriod:
					return "Publishing activity period data";
				case CurrentStatus.PublishingActivityRollClass:
					return "Publishing activity roll class data";
				case CurrentStatus.PublishingActivityRoom:
					return "Publishing activity room data";
				case CurrentStatus.PublishingActivityStudent:
					return "Publishing activity student data";
				case CurrentStatus.PublishingActivityTeacher:
					return "Publishing activity teacher data";
				case CurrentStatus.PublishingActivityTeacherRoomLink:
					return "Publishing activity teacher room link data";
				case CurrentStatus.PublishingActivityYardDuty:
					return "Publishing activity yard duty data";
				case CurrentStatus.PublishingActivityProcess:
					return "Processing activity data";
				case CurrentStatus.PublishingAttendanceChange:
					return "Publishing attendance change data";
				case CurrentStatus.PublishingAvailabilityReason:
					return "Publishing availability reason data";
				case CurrentStatus.PublishingBulletins:
					return "Publishing bulletin data";
				case CurrentStatus.PublishingCancelReason:
					return "Publishing cancel reason data";
				case CurrentStatus.PublishingOption:
					return "Publishing option data";
				case CurrentStatus.PublishingClass:
					return "Publishing class data";
				case CurrentStatus.PublishingCourses:
					return "Publishing course data";
				case CurrentStatus.PublishingCourseTeachers:
					return "Publishing course teacher data";
				case CurrentStatus.PublishingCourseRooms:
					return "Publishing course room data";
				case CurrentStatus.PublishingCourseInstances:
					return "Publishing course instance data";
				case CurrentStatus.PublishingConstraint:
					return "Publishing constraint data";
				case CurrentStatus.PublishingCycleDates:
					return "Publishing cycle data";
				case CurrentStatus.PublishingDates:
					return "Publishing date data";
				case CurrentStatus.PublishingDayPeriod:
					return "Publishing day and period data";
				case CurrentStatus.PublishingEmergencyTeacherAvailability:
					return "Publishing emergency teacher availability data";
				case CurrentStatus.PublishingEmergencyTeachers:
					return "Publishing emergency teachers data";
				case CurrentStatus.PublishingEmergencyTeacherYDAvailability:
					return "Publishing emergency teacher yard duty availability data";
				case CurrentStatus.PublishingFaculties:
					return "Publishing faculty data";
				case CurrentStatus.PublishingFileInfo:
					return "Publishing file data";
				case CurrentStatus.PublishingLessonCancellation:
					return "Publishing lesson cancellation data";
				case CurrentStatus.PublishingView:
					return "Publishing view data";
				case CurrentStatus.PublishingLine:
					return "Publishing line data";
				case CurrentStatus.PublishingLoadAdjust:
					return "Publishing load adjustment data";
				case CurrentStatus.PublishingMeeting:
					return "Publishing meeting data";
				case CurrentStatus.PublishingMeetingTeacher:
					return "Publishing meeting teacher data";
				case CurrentStatus.PublishingMeetingInstances:
					return "Publishing meeting instance data";
				case CurrentStatus.PublishingNewRoom:
					return "Publishing new room data";
				case CurrentStatus.PublishingNotices:
					return "Publishing notice data";
				case CurrentStatus.PublishingPreference:
					return "Publishing preference data";
				case CurrentStatus.PublishingPreferenceGroup:
					return "Publishing preference group data";
				case CurrentStatus.PublishingReminder:
					return "Publishing reminder data";
				case CurrentStatus.PublishingRestriction:
					return "Publishing restriction data";
				case CurrentStatus.PublishingRoom:
					return "Publishing room data";
				case CurrentStatus.PublishingRoomUnavailables:
					return "Publishing room unavailability data";
				case CurrentStatus.PublishingRoomAvailability:
					return "Publishing room availability data";
				case CurrentStatus.PublishingActivityAdditionals:
					return "Publishing activity additional data";
				case CurrentStatus.PublishingRoomReplacement:
					return "Publishing room availability replacement data";
				case CurrentStatus.PublishingSettings:
					return "Publishing settings data";
				case CurrentStatus.PublishingStatisticsFiles:
					return "Publishing statisics files data";
				case CurrentStatus.PublishingStudent:
					return "Publishing student data";
				case CurrentStatus.PublishingStudentClass:
					return "Publishing student class data";
				case CurrentStatus.PublishingStudentCompletedSubject:
					return "Publishing student completed subject data";
				case CurrentStatus.PublishingStudentGroup:
					return "Publishing student group data";
				case CurrentStatus.PublishingStudentSet:
					return "Publishing student set data";
				case CurrentStatus.PublishingSubject:
					return "Publishing subject data";
				case CurrentStatus.PublishingTeacher:
					return "Publishing teacher data";
				case CurrentStatus.PublishingTeacherUnavailables:
					return "Publishing teacher unavailability data";
				case CurrentStatus.PublishingTeacherAbsence:
					return "Publishing teacher absence data";
				case CurrentStatus.PublishingTeacherArchives:
					return "Publishing teacher archive data";
				case CurrentStatus.PublishingTeacherReplacement:
					return "Publishing teacher replacement data";
				case CurrentStatus.PublishingTeacherYDReplacement:
					return "Publishing teacher yard duty replacement data";
				case CurrentStatus.PublishingTimetable:
					return "Publishing timetable data";
				case CurrentStatus.PublishingTimetableDay:
					return "Publishing timetable days data";
				case CurrentStatus.PublishingTimetableEdit:
					return "Publishing timetable edit data";
				case CurrentStatus.PublishingUnsupervisedClasses:
					return "Publishing unsupervised class data";
				case CurrentStatus.PublishingYardDuty:
					return "Publishing yard duty data";
				case CurrentStatus.PublishingYDCancellation:
					return "Publishing yard duty cancellation data";
				case CurrentStatus.LinkingFiles:
					return "Publishing file links data";
				case CurrentStatus.PublishingYardDutyArea:
					return "Publishing yard duty area data";
				case CurrentStatus.PublishingYardDutyUnavailable:
					return "Publishing yard duty unavailable data";
				case CurrentStatus.PublishingYardDutyAreaUnavailable:
					return "Publishing yard duty area unavailable data";
				case CurrentStatus.PublishingUnscheduledDuties:
					return "Publishing unscheduled duties data";
				case CurrentStatus.PublishingRollClassGroups:
					return "Publishing class groups data";
				case CurrentStatus.PublishingTeacherStatistics:
					return "Publishing teacher statics";
				case CurrentStatus.PublishingMeetingUnavailables:
					return "Publishing meeting unavailability data";
				case CurrentStatus.PublishingRollClassGroupAllocations:
					return "Publishing roll class group allocations data";
				case CurrentStatus.PublishingRollClassGroupUnavailables:
					return "Publishing roll class group unavailability data";
				case CurrentStatus.PublishingMultiRollClassGroups:
					return "Publishing multi roll class groups data";
				case CurrentStatus.PublishingMultiRollClassGroupLinks:
					return "Publishing multi roll class group links data";
				case CurrentStatus.PublishingCleanup:
					return "Performing cleanup tasks";
				case CurrentStatus.WaitingForBackground:
					return "Waiting for background operations to complete";
				default:
					return null;
			}
		}
		/// <summary>
		/// Writes the status and message and persists them, without touching PublishStatus. The
		/// publish error path calls this directly for that reason.
		/// </summary>
		protected async Task SetFileStatusInternal(CurrentStatus status, string message)
		{
			DataContainer.Status = status;
			DataContainer.StatusMessage = message;

			await Update();
		}

		/// <summary>
		/// Throws only for SOF, TDF and DOF files; any other FileType returns normally even when
		/// the file is reported recycled or deleted.
		/// </summary>
		protected async Task FilePublishValid()
		{
			if (await GetFileRecycledOrDeleted())
				switch (FileType)
				{
					case FileType.SOF:
						throw new Exception("SOF publish aborted due to possible recycle or delete");
					case FileType.TDF:
						throw new Exception("TDF publish aborted due to possible recycle or delete");
					case FileType.DOF:
						throw new Exception("DOF publish aborted due to possible recycle or delete");
				}
		}
		#endregion

		#region Add
		/// <summary>
		/// Adds the file to the folder, or overwrites it when overwriteName names an existing file.
		/// It returns the container only if it ends up with bytes or a storage token.
		/// </summary>
		public virtual async Task<T> Add(int schoolId, int folderId, byte[] fileData, string fileHash, Guid? storageToken, string fileName, string displayName, TDS_SystemFileDetails.FileVersion fileVersion, string overwriteName = null)
		{
			LogInfo("Adding new file: " + fileName);
			await DataAccessSecurity.CheckSchoolAccess(schoolId, UserContext);

			var target = await FolderData.GetFolder(folderId, UserContext);
			if (target == null)
				throw new Exception("The folder defined does not exist");

			// Published and archive folders count against the app file limit, and plain folders
			// against the raw file limit. A folder that is only recycled skips both checks.
			if (target.Published || target.Archive)
			{
				LogInfo("Adding new file: " + fileName + " - Checking file usage limit");
				await SystemIO.EnsureWontExceedMaxAppFiles(target.SchoolID, UserContext, 1);
			}
			else if (!target.Published && !target.Recycled && !target.Archive)
			{
				LogInfo("Adding new file: " + fileName + " - Checking raw file usage limit");
				await SystemIO.EnsureWontExceedMaxRawFiles(target.SchoolID, UserContext, 1);
			}

			try
			{
				LogInfo("Adding new file: " + fileName + " - Loading data");
				// The lookup uses overwriteName when one is given, so the existing record is found
				// under its old name before being renamed to fileName.
				await LoadDataContainer(overwriteName ?? fileName, folderId);
				if (DataContainer == null || DataContainer.IsNew)
				{
					LogInfo("Adding new file: " + fileName + " - No data found");
					await New(schoolId, folderId, fileName, displayName, fileData, fileHash, storageToken, fileVersion);
				}
				else
				{
					LogInfo("Adding new file: " + fileName + " - Data found");
					// An existing file with no overwriteName is a duplicate. The exception it
					// throws is caught below and rethrown with the "Unable to add file" prefix.
					if (string.IsNullOrEmpty(overwriteName))
					{
						LogInfo("Adding new file: " + fileName + " - Not overwriting, throwing error");
						throw new Exception("A file with the same name (" + (string.IsNullOrEmpty(fileName) ? DataContainer.DisplayName : fileName) + ") already exists, please remove this and retry");
					}
					else
					{
						LogInfo("Adding new file: " + fileName + " - Overwriting");
						// The hash is computed when it is not supplied. The bytes and hash are
						// replaced only when the hash differs, so re-uploading identical content
						// keeps the stored data. A null storageToken keeps the existing token.
						fileHash = fileHash ?? ZenvaFen.Security.Security.GenerateMD5Hash(fileData);

						DataContainer.Name = fileName;
						DataContainer.DisplayName = displayName;
						if (DataContainer.FileHash != fileHash)
						{
							DataContainer.FileData = fileData;
							DataContainer.FileHash = fileHash;
							DataContainer.StorageToken = storageToken.HasValue ? storageToken : DataContainer.StorageToken;
						}
						DataContainer.Status = CurrentStatus.Processing;
						DataContainer.StatusMessage = "Publishing Data...";
						await Update();
					}
				}
			}
			catch(Exception exc)
			{
				// Any other exception, including the duplicate-name one above, is logged and
				// wrapped.
				if (exc.Data.Contains("FileLimit"))
				{
					// pass along the exception as is so that we can identity it when trapped at the top level
					throw;
				}

				LogException(exc.Message + "\n" + exc.StackTrace);
				throw new Exception("Error: Unable to add file: " + exc.Message, exc);
			}

			// Without bytes or a storage token, nothing more is updated or logged and null is
			// returned.
			if (DataContainer?.FileData?.Length > 0 || DataContainer?.StorageToken != null)
			{
				// Folder, not target, decides here. In a published folder the file stays
				// Processing and is flagged for publish by the current user; otherwise it is set
				// to Normal at once.
				if (Folder.Published)
				{
					DataContainer.NeedsPublish = true;
					DataContainer.PublishedBy = UserContext;
					await Update();
				}
				else
				{
					DataContainer.Status = CurrentStatus.Normal;
					DataContainer.StatusMessage = null;
					await Update();
				}

				await Log.AddLog(Log.Operation.Add, GetLogType(), DataContainer.ID, Folder.ID, DataContainer.Name, DataContainer.Name, "Name", null, DataContainer.Name, UserContext);

				return DataContainer;
			}

			return null;
		}

		protected override async Task RepublishInternal()
		{
			// republishing should still be allowed if file is raw; the block Republish has added is this call's own
			await TestLocking(true);

			// Only files in published folders are flagged again; in any other folder nothing
			// changes.
			if (Folder.Published)
			{
				DataContainer.NeedsPublish = true;
				DataContainer.PublishedBy = UserContext;
				DataContainer.Status = CurrentStatus.Processing;
				DataContainer.StatusMessage = "Publishing Data...";
				await Update();
			}
		}
		protected override async Task PublishInternal()
		{
			try
			{
				// The lock is keyed by school, file type and file id. If it is not obtained, the
				// method returns quietly, but the finally block still runs.
				bool lockedForPublish = await DatabaseLock(DataContainer.SchoolID, (int)FileType, FileID);
				if (!lockedForPublish)
				{
					return;
				}

				LogInfo("Publishing file: " + FileID + " (" + DataContainer.Name + ")");

				// The publish runs as the user recorded in PublishedBy, which Add and
				// RepublishInternal set when they flag the file.
				UserContext = DataContainer.PublishedBy;

				await CheckReloadNeeded();

				U rw1 = await GetReaderWriter();
				rw1.CacheData();

				// NeedsPublish is cleared and saved before the long publish run, so a republish
				// requested during the run sets the flag again instead of being overwritten when
				// this run finishes.
				DataContainer.NeedsPublish = false;

				await this.Update();

				LogInfo("Commencing publish of file: " + FileID + " (" + DataContainer.Name + ")");
				await RunInternalPublish(rw1);
			}
			catch (Exception ex)
			{
				// Logs the outer exception and then each inner exception in turn, until the chain
				// ends.
				Exception blame = ex;
				do
				{
					LogException(string.Format("An error occurred while publishing: {0}\n{1}", blame.Message, blame.StackTrace));
					blame = blame.InnerException;
				} while (blame != null);
				// The message is shortened with Truncate(482) and its first letter lowercased. For
				// example, "Timeout expired" becomes "Error publishing, timeout expired". The
				// status is then set to Error and the exception is rethrown.
				string message = ex.Message.Truncate(482);
				message = message.Substring(0, 1).ToLower() + message.Substring(1);
				await SetFileStatusInternal(Model.Stateful.CurrentStatus.Error, "Error publishing, " + message);
				throw;
			}
			finally
			{
				// Runs on every exit path, including the early return after a failed lock.
				await DatabaseUnlock(DataContainer.SchoolID, (int)FileType, FileID);
			}
		}
		#endregion
	}
}
