/*
 * Manages SOF files for a school. Each SOFXes row holds the file's details, and its contents sit
 * in blob storage under the row's StorageToken: they are fetched on load, uploaded by New and
 * replaced on update. The base manager drives the lifecycle and calls these overrides to load,
 * recycle, lock, block, link, export and publish. Publishing works as a state machine: each
 * PublishInternal call runs one stage chosen by PublishStatus and sets the next status. Successive
 * calls copy the file into the SO_ tables, one stage after another. The Import_ stages match
 * stored rows by code or key, add missing rows and, in most stages, remove rows the import no
 * longer holds.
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
		#region File Specific Functions

		#region Constructors
		/// <summary>
		/// Builds a manager with no file selected, as used for creating files; the file type passed
		/// to the base is fixed to SOF.
		/// </summary>
		public SOFFileManager(
			int userContext,
			Guid? authenticationSession,
			ILogger logger,
			string connectionName = null
		) : base(
			SelteRia.Business.ImportExport.FileType.SOF,
			userContext,
			authenticationSession,
			logger,
			connectionName
		) { }

		/// <summary>
		/// Opens the file with the given ID. withData goes to the base and comes back as WithData,
		/// which LoadDataContainer uses to pick the projection and to decide whether the blob is
		/// fetched.
		/// </summary>
		public SOFFileManager(
			int fileId,
			bool withData,
			int userContext,
			Guid? authenticationSession,
			ILogger logger,
			string connectionName = null) :
			base(
				fileId,
				SelteRia.Business.ImportExport.FileType.SOF,
				withData,
				userContext,
				authenticationSession,
				logger,
				connectionName
			) { }

		/// <summary>
		/// Opens a file by its Name inside a folder instead of by ID; the matching
		/// LoadDataContainer overload filters on Name and FolderID.
		/// </summary>
		public SOFFileManager(
			string fileName,
			int folderId,
			bool withData,
			int userContext,
			Guid? authenticationSession,
			ILogger logger,
			string connectionName = null) :
			base(
				fileName,
				folderId,
				SelteRia.Business.ImportExport.FileType.SOF,
				withData,
				userContext,
				authenticationSession,
				logger,
				connectionName
			) { }

		#endregion
		#region Properties

		/// <summary>
		/// Gives an empty string when no container is loaded, so a caller never gets null here.
		/// </summary>
		public override string FileName => DataContainer?.DisplayName ?? "";
		/// <summary>
		/// Unlike FileName, this reads DataContainer.ID directly, so a container must be loaded
		/// first; the token looks like "SOF:42" for file 42.
		/// </summary>
		public override string FileIdentToken => $"SOF:{this.DataContainer.ID}";


		#endregion

		#region Sync Handling
		protected override bool ShouldRunSync() => true;
		/// <summary>
		/// Strips only the last extension, so "Plan.sof9" becomes "Plan". Import_CreateFile names
		/// the SO_File row with this stripped form.
		/// </summary>
		protected override string GetStrippedName(string name) => System.IO.Path.GetFileNameWithoutExtension(name);

		#endregion
		#region Extention and Name Handling

		/// <summary>
		/// Published files use the p-prefixed form of the same version. Any version other than V8
		/// or V9, V10 included, falls to the ".psx"/".sfx" pair.
		/// </summary>
		protected override string GetFileExtension(TDS_SystemFileDetails.FileVersion version, bool isPublished) => version switch
		{
			SelteRia.Model.TDS_SystemFileDetails.FileVersion.V8 => isPublished ? ".psfx" : ".sofx",
			SelteRia.Model.TDS_SystemFileDetails.FileVersion.V9 => isPublished ? ".psf9" : ".sof9",
			_ => isPublished ? ".psx" : ".sfx",
		};

		/// <summary>
		/// The reverse of GetFileExtension, case-insensitive through ToLower, so ".SOF9" gives V9.
		/// An unknown extension gives null, and New then keeps the version it was passed.
		/// </summary>
		protected override SelteRia.Model.TDS_SystemFileDetails.FileVersion? GetExtensionVersion(string extension) => extension.ToLower() switch
		{
			".psfx" or ".sofx" => SelteRia.Model.TDS_SystemFileDetails.FileVersion.V8,
			".psf9" or ".sof9" => SelteRia.Model.TDS_SystemFileDetails.FileVersion.V9,
			".psx" or ".sfx" => SelteRia.Model.TDS_SystemFileDetails.FileVersion.V10,
			_ => null
		};

		#endregion


		/// <summary>
		/// Counts the file as gone when no row with this ID has RecycledOn unset, so a recycled row
		/// and a missing row both give true.
		/// </summary>
		protected override async Task<bool> GetFileRecycledOrDeleted()
		{
			var result = false;
			using (var db = new TDSContext(TDSContext.ConnectionType.Primary))
			{
				result = !await db.SOFXes.Where(p => p.ID.Equals(this.FileID) && p.RecycledOn == null).AnyAsync();
			}
			return result;
		}

		/// <summary>
		/// A clash is another row (a different ID) in the target folder with the same Name;
		/// DisplayName is not compared here.
		/// </summary>
		protected override async Task<bool> DoesFolderHaveMatchingFile(int folderId)
		{
			var result = false;
			using (var db = new TDSContext(TDSContext.ConnectionType.Primary))
			{
				result = await db.SOFXes.Where(p => p.Name == this.DataContainer.Name && p.FolderID.Equals(folderId) && !p.ID.Equals(this.FileID)).AnyAsync();
			}
			return result;
		}

		#region Load And Setter Methods

		/// <summary>
		/// A blank container flagged IsNew; no row and no blob exist for it yet.
		/// </summary>
		protected override async Task<SOF> NewDataContainer()
		{
			return new SelteRia.Model.SOF
			{
				IsNew = true,
			};
		}

		/// <summary>
		/// Loads by FileID with the projection WithData picks. Contents come from blob storage only
		/// when WithData is set and the row has a token. When no row matches, SetFile is skipped
		/// and GetDetails returns what the manager already holds.
		/// </summary>
		protected override async Task<SOF> LoadDataContainer()
		{

			using (var db = new TDSContext(TDSContext.ConnectionType.Primary))
			{
				var data = await db.SOFXes
					.Where(a => a.ID == this.FileID)
					.Select(this.WithData ? SelteRia.Model.SOF.WithDataLoad : SelteRia.Model.SOF.WithoutDataLoad)
					.FirstOrDefaultAsync();
				if (data != null)
				{
					if (this.WithData && data.StorageToken != null)
						try
						{
							// The blob is named by the token's string form and read through the
							// school's own storage connection string.
							data.FileData = await ZenvaFen.Azure.StorageManagement.GetSchoolPermenantBlob(data.SchoolID, data.StorageToken.ToString(), await Business.AzureStorage.GetConnString(data.SchoolID));
						}
						catch (Microsoft.WindowsAzure.Storage.StorageException e)
						{
							// Only this exact message counts as recoverable. The file then opens
							// as the blank template of its stored version, and every other storage
							// error propagates.
							if (e.Message == "The specified blob does not exist.")
							{
								data.FileData = GetVersionTemplate((TDS_SystemFileDetails.FileVersion)data.Version);
							}
							else
							{
								throw;
							}
						}

					// Installs the loaded row, wrapped in a new SOF, as the manager's current
					// file.
					await this.SetFile(new SelteRia.Model.SOF(data));
				}
			}

			return this.GetDetails();
		}

		/// <summary>
		/// Works like the ID overload but matches Name and FolderID. If several rows match,
		/// FirstOrDefaultAsync takes the first one the database returns, since no order is given.
		/// </summary>
		protected override async Task<SOF> LoadDataContainer(string fileName, int folderId)
		{
			using (var db = new TDSContext(TDSContext.ConnectionType.Primary))
			{
				var data = await db.SOFXes
					.Where(a => a.Name == fileName && a.FolderID == folderId)
					.Select(this.WithData ? SelteRia.Model.SOF.WithDataLoad : SelteRia.Model.SOF.WithoutDataLoad)
					.FirstOrDefaultAsync();
				if (data != null)
				{
					if (this.WithData && data.StorageToken != null)
						try
						{
							data.FileData = await ZenvaFen.Azure.StorageManagement.GetSchoolPermenantBlob(data.SchoolID, data.StorageToken.ToString(), await Business.AzureStorage.GetConnString(data.SchoolID));
						}
						catch (Microsoft.WindowsAzure.Storage.StorageException e)
						{
							if (e.Message == "The specified blob does not exist.")
							{
								data.FileData = GetVersionTemplate((TDS_SystemFileDetails.FileVersion)data.Version);
							}
							else
							{
								throw;
							}
						}

					await this.SetFile(new SelteRia.Model.SOF(data));
				}
			}

			return this.GetDetails();
		}

		protected override async Task CheckFileAccess()
		{
			// The check runs on this file's ID and the user context, not on the loaded container.
			await DataAccessSecurity.CheckSOFAccess(this.FileID, this.UserContext);
		}

		/// <summary>
		/// Blank file bytes for each supported version. An unlisted version throws rather than
		/// giving an empty payload. It is used whenever stored contents are missing or empty.
		/// </summary>
		protected override byte[] GetVersionTemplate(TDS_SystemFileDetails.FileVersion version) => version switch
		{
			SelteRia.Model.TDS_SystemFileDetails.FileVersion.V8 => SystemIO.GetBlankSOFX(),
			SelteRia.Model.TDS_SystemFileDetails.FileVersion.V9 => SystemIO.GetBlankSOF9(),
			SelteRia.Model.TDS_SystemFileDetails.FileVersion.V10 => SystemIO.GetBlankSFX(),
			_ => throw new Exception("The given version cannot be supported by SO files"),
		};

		#endregion
		#region EF4 SCHEMA Creation and Externalised Methods

		/// <summary>
		/// A static entry point. It builds a short-lived manager for the user and session, awaits
		/// the instance Add, and `using var` disposes the manager once that call completes.
		/// </summary>
		public static async Task<SelteRia.Model.SOF> Add(
			int schoolId,
			int folderId,
			byte[] fileData,
			string fileHash,
			Guid? storageToken,
			string fileName,
			string displayName,
			TDS_SystemFileDetails.FileVersion fileVersion,
			int userContext,
			Guid authenticationSession,
			ILogger? logger,
			string? overwriteName = null
		)
		{
			using var manager = new SOFFileManager(userContext, authenticationSession, logger);
			return await manager.Add(
				schoolId,
				folderId,
				fileData,
				fileHash,
				storageToken,
				fileName,
				displayName,
				fileVersion,
				overwriteName
			);
		}

		/// <summary>
		/// Decompresses the payload first, with the file name passed to the decompressor. It then
		/// adds the file with no hash and no token, so New hashes the contents and uploads them
		/// under a fresh token.
		/// </summary>
		public static async Task<SelteRia.Model.SOF> AddCompressed(
			int schoolId,
			int folderId,
			byte[] fileData,
			string fileName,
			string displayName,
			TDS_SystemFileDetails.FileVersion fileVersion,
			int userContext,
			Guid authenticationSession,
			ILogger? logger,
			string? overwriteName = null
		)
		{
			return await Add(
				schoolId,
				folderId,
				UtilityMethods.DecompressEncodedByteStream(fileName, fileData),
				null,
				null,
				fileName,
				displayName,
				fileVersion,
				userContext,
				authenticationSession,
				logger,
				overwriteName
			);
		}

		#endregion
		#region Manager Construction
		/// <summary>
		/// These factory overrides let the base build new managers of this concrete type in the
		/// same three forms as the constructors.
		/// </summary>
		protected override DataFileManager<SOF, SOFFileReaderWriter> NewManager(int userContext, Guid? authenticationSession, ILogger logger)
		{
			return new SOFFileManager(userContext, authenticationSession, logger);
		}

		protected override DataFileManager<SOF, SOFFileReaderWriter> NewManager(int fileId, bool withData, int userContext, Guid? authenticationSession, ILogger logger)
		{
			return new SOFFileManager(fileId, withData, userContext, authenticationSession, logger);
		}

		protected override DataFileManager<SOF, SOFFileReaderWriter> NewManager(string fileName, int folderId, bool withData, int userContext, Guid? authenticationSession, ILogger logger)
		{
			return new SOFFileManager(fileName, folderId, withData, userContext, authenticationSession, logger);
		}

		#endregion

		#region Source Folder Recycling

		/// <summary>
		/// Records the folder the file was in before recycling, once only. If a record already
		/// exists for this file it is left as it is, so recycling a second time keeps the first
		/// folder.
		/// </summary>
		protected override async Task AddRecycleSourceFolder()
		{
			using (var db = new TDSContext(TDSContext.ConnectionType.Primary))
			{
				if (!await db.RecycledSOFXSourceFolders.Where(p => p.SOFXID.Equals(this.FileID)).AnyAsync())
				{
					db.RecycledSOFXSourceFolders.Add(new RecycledSOFXSourceFolder
					{
						SOFXID = this.FileID,
						FolderID = this.Folder.ID
					});
					await db.SaveChangesAsync();
				}
			}
		}

		/// <summary>
		/// Returns the recorded folder ID, or 0 when none was recorded, because FirstOrDefaultAsync
		/// on an int gives 0.
		/// </summary>
		protected override async Task<int> GetRecycleSourceFolder()
		{
			var result = 0;
			using (var db = new TDSContext(TDSContext.ConnectionType.Primary))
			{
				result = await db.RecycledSOFXSourceFolders
					.Where(p => p.SOFXID.Equals(this.FileID))
					.Select(p => p.FolderID)
					.FirstOrDefaultAsync();
			}
			return result;
		}

		/// <summary>
		/// Deletes every source-folder record for this file. With none recorded, RemoveRange gets
		/// an empty array and the save has nothing to write.
		/// </summary>
		protected override async Task RemoveRecycleSourceFolder()
		{
			using (var db = new TDSContext(TDSContext.ConnectionType.Primary))
			{
				var recyclings = db.RecycledSOFXSourceFolders;
				var existing = await db.RecycledSOFXSourceFolders.Where(p => p.SOFXID.Equals(this.FileID)).ToArrayAsync();
				recyclings.RemoveRange(existing);
				await db.SaveChangesAsync();
			}
		}

		#endregion

		#region Required Overrides

		protected override async Task<SOFFileReaderWriter> GetReaderWriterInternal()
		{
			// The reader/writer needs something to parse, so null or zero-length contents are
			// swapped for the blank template of the file's version before the adapter is built.
			if ((DataContainer.FileData?.Length ?? 0) == 0) DataContainer.FileData = GetVersionTemplate(DataContainer.Version);
			return new SOFFileReaderWriter(await base.GetFileAdapter(), this._logger);
		}
		/// <summary>
		/// A lock counts only if it belongs to another user and to another session as well. A lock
		/// held by this user in any session, or by this session under any user, does not block.
		/// </summary>
		protected override async Task<bool> FileLockStatus()
		{
			using (var db = new TDSContext(TDSContext.ConnectionType.Primary))
			{
				return await db.FileLocks.AnyAsync(a =>
					a.SOID == this.DataContainer.ID &&
					a.Lock_User != UserContext &&
					a.Lock_Session != AuthenticationSession
				);
			}
		}

		protected override async Task<bool> FileBlockStatus()
		{
			// The block is a per-school setting keyed "SOFBlocking-{ID}". Only the exact string
			// "true" means blocked, so a missing setting reads as unblocked.
			return (await SelteRia.Business.SettingsData.GetSetting(this.DataContainer.SchoolID, $"SOFBlocking-{this.DataContainer.ID}", this.UserContext)) == "true";
		}

		protected override async Task AddFileBlock()
		{
			// The setting is written only when it is not already "true", so repeated calls do not
			// add it again.
			string? current = await SelteRia.Business.SettingsData.GetSetting(this.DataContainer.SchoolID, $"SOFBlocking-{this.DataContainer.ID}", this.UserContext);
			if (current != "true") await SelteRia.Business.SettingsData.AddSetting(this.DataContainer.SchoolID, $"SOFBlocking-{this.DataContainer.ID}", "true", this.UserContext);
		}

		protected override async Task RemoveFileBlock()
		{
			// Removes the setting instead of writing a non-true value; FileBlockStatus reads both
			// cases as unblocked.
			await SelteRia.Business.SettingsData.RemoveSetting(this.DataContainer.SchoolID, $"SOFBlocking-{this.DataContainer.ID}", this.UserContext);
		}

		protected override Log.DataType GetLogType() => Log.DataType.SOF;
		/// <summary>
		/// No checks run before publishing for this file type: this returns true.
		/// </summary>
		protected override async Task<bool> PrePublishInternal(SOFFileReaderWriter readerWriter) => true;
		/// <summary>
		/// Runs one stage per call, chosen by PublishStatus: WaitingForBackground, then the
		/// timetable stage, linking, students, subjects, views, lines, options, constraints,
		/// student classes, then Normal. Each stage reads what it needs from the reader/writer,
		/// stages changes on a single context and sets the next status. One save follows the
		/// switch. An unmatched status goes back to WaitingForBackground. PublishStatus must hold a
		/// value, because .Value throws on null.
		/// </summary>
		protected override async Task PublishInternal(SOFFileReaderWriter readerWriter)
		{
			using (var db = new TDSContext(TDSContext.ConnectionType.Primary, false, true))
			{
				// The SO_File row is fetched before the switch. In the PublishingTimetable stage
				// it can still be null, so that stage runs its own query and creates the row if
				// needed.
				var file = this.Import_GetFile(db);
				switch (this.DataContainer.PublishStatus.Value)
				{
					case CurrentStatus.WaitingForBackground:
						{
							// The first stage only moves the status on; the import work starts on
							// the next call.
							await SetFileStatus(CurrentStatus.PublishingTimetable, "...");
							break;
						}
					case CurrentStatus.PublishingTimetable:
						{
							// Settings come from the first settings record; First() throws if the
							// file has none.
							await Import_CreateFile(readerWriter.ReadSettings().First(), db);
							await SetFileStatus(CurrentStatus.LinkingFiles, "...");
							break;
						}
					case CurrentStatus.LinkingFiles:
						{
							// Linking needs the SO_File's database ID, which exists once the
							// previous call has saved the new row.
							await Import_LinkFiles(file, db);
							await SetFileStatus(CurrentStatus.PublishingStudent, "...");
							break;
						}
					case CurrentStatus.PublishingStudent:
						{
							// Students are read fresh from the reader/writer in each stage that
							// needs them; no data is carried between calls.
							await Import_CreateStudents(file, readerWriter.ReadStudents(), db);
							await SetFileStatus(CurrentStatus.PublishingSubject, "...");
							break;
						}
					case CurrentStatus.PublishingSubject:
						{
							await Import_CreateSubjects(file, readerWriter.ReadSubjects(), db);
							await SetFileStatus(CurrentStatus.PublishingView, "...");
							break;
						}
					case CurrentStatus.PublishingView:
						{
							await Import_CreateViews(file, readerWriter.ReadViews(), db);
							await SetFileStatus(CurrentStatus.PublishingLine, "...");
							break;
						}
					case CurrentStatus.PublishingLine:
						{
							await Import_CreateLines(file, readerWriter.ReadLines(), db);
							await SetFileStatus(CurrentStatus.PublishingOption, "...");
							break;
						}
					case CurrentStatus.PublishingOption:
						{
							// Options find their subjects and lines among stored rows by code, so
							// they need the subject and line stages saved first.
							await Import_CreateOptions(file, readerWriter.ReadSubjects(), readerWriter.ReadLines(), readerWriter.ReadOptions(), readerWriter.ReadLineJoins(), readerWriter.ReadLineRestrictions(), readerWriter.ReadSubgridConstraints(), readerWriter.ReadClasses(), db);
							await SetFileStatus(CurrentStatus.PublishingConstraint, "...");
							break;
						}
					case CurrentStatus.PublishingConstraint:
						{
							// Constraints find their options through IsOption, so the options
							// stage must have saved its rows.
							await Import_CreateConstraints(file, readerWriter.ReadOptions(), readerWriter.ReadSubjects(), readerWriter.ReadConstraints(), readerWriter.ReadConstraintOptions(), db);
							await SetFileStatus(CurrentStatus.PublishingStudentClass, "...");
							break;
						}
					case CurrentStatus.PublishingStudentClass:
						{
							// Preferences and do-not-assigns share this stage and its single save,
							// and both depend on the students and options stored earlier.
							await Import_CreatePreferences(file, readerWriter.ReadStudents(), readerWriter.ReadOptions(), readerWriter.ReadSubjects(), readerWriter.ReadClasses(), readerWriter.ReadPreferences(), db);
							await Import_CreateDoNotAssigns(file, readerWriter.ReadStudents(), readerWriter.ReadClasses(), readerWriter.ReadClassRestrictions(), db);
							await SetFileStatus(CurrentStatus.Normal, "...");
							break;
						}
					default:
						{
							await SetFileStatus(CurrentStatus.WaitingForBackground, "...");
							break;
						}
				}

				// Saves everything the stage staged in one call. If a stage throws before this
				// line, nothing it staged is saved on this context.
				await db.SaveChangesAsync();
			}
		}

		/// <summary>
		/// Cancels the scheduled publish actions for this file: its SOF publish actions that are
		/// not recycled are recycled through TasksData. The Tasks_Execution queue form is in
		/// SOFFileManager.Foreign.cs.
		/// </summary>
		public override async Task RemovePublishAction()
		{
			int[] actionIds;
			using (var db = new TDSContext(TDSContext.ConnectionType.Primary))
				actionIds = await db.Tasks_PublishActions
					.Where(p => p.FileID == this.FileID && p.Type == (int)SelteRia.Model.ScheduledTasks.PublishAction.PublishFileType.SOF && !p.RecycledOn.HasValue)
					.Select(p => p.ID)
					.ToArrayAsync();

			// Skips TasksData entirely when the file has no open publish actions.
			if (actionIds.Any()) await Business.TasksData.RecyclePublishActions(actionIds, UserContext);
		}

		/// <summary>
		/// Produces the bytes to hand out. It throws while a publish is under way (PublishStatus
		/// not null). It converts to the masked version when one is asked, and when published
		/// student options exist it writes students and subjects back with their current keys. It
		/// returns GetFileData after the reader/writer is flushed.
		/// </summary>
		protected override async Task<byte[]> Export(SOFFileReaderWriter readerWriter)
		{
			if (DataContainer != null)
			{
				if (DataContainer.PublishStatus != null) throw new Exception("File data cannot be exported prior to publish completion");

				// A file asked for in another version starts from its own data: a reader/writer on the
				// file's own version is copied into this one, which is on the asked version's blank.
				if (MaskVersion != null && MaskVersion != DataContainer.Version)
				{
					// MaskVersion is cleared only around the GetReaderWriterInternal call and
					// restored straight after, so later reads still see the asked version.
					var maskVersion = MaskVersion;
					MaskVersion = null;
					var ownReaderWriter = await GetReaderWriterInternal();
					MaskVersion = maskVersion;
					ownReaderWriter.CopyTo(readerWriter);
					readerWriter.FlushAll();
				}

				// update all student keys that are blank
				var options = await Business.StudentOptions.FileData.GetSO_FileBySOF(this.DataContainer.ID, this.UserContext);
				// A new file, not yet published into its student options, reads back as it is stored (in the
				// asked version, converted above).
				if (options == null) return await this.GetFileData();
				// The options file's students are written with the keys of the school's students they stand for.
				var students = await Business.StudentOptions.StudentData.GetStudentList(options.ID, this.UserContext);
				// Keeps only the school students that the options file points at by StudentID. The
				// nested Any makes this a scan of both lists.
				var schoolStudents = (await Business.StudentData.GetStudentList(this.DataContainer.SchoolID, this.UserContext)).Where(a => students.Any(b => b.StudentID == a.ID)).ToArray();
				// Guid.Empty marks a student with no key yet. Each gets a new Guid, and only these
				// changed students are passed back to be saved.
				var updateStudents = schoolStudents.Where(a => a.Key == Guid.Empty).ToArray();
				foreach (var item in updateStudents) item.Key = Guid.NewGuid();
				await Business.StudentData.AddOrUpdateStudents(this.DataContainer.SchoolID, this.UserContext, updateStudents, false);
				// Each options student takes its school student's key; one with no matching school
				// student is written with Guid.Empty.
				foreach (var item in students) item.Key = schoolStudents.FirstOrDefault(a => a.ID == item.StudentID)?.Key ?? Guid.Empty;
				readerWriter.WriteStudents(students);

				// update all subject keys that are blank
				var subjects = await Business.StudentOptions.SubjectData.GetSubjectList(options.ID, this.UserContext);
				// Blank subject keys are filled the same way as student keys and saved before the
				// subjects are written.
				var updateSubjects = subjects.Where(a => a.Key == Guid.Empty).ToArray();
				foreach (var item in updateSubjects) item.Key = Guid.NewGuid();
				await Business.StudentOptions.SubjectData.UpdateSubjects(updateSubjects.ToArray(), this.DataContainer.SchoolID, this.UserContext);
				readerWriter.WriteSubjects(subjects);

				// save changes
				readerWriter.FlushAll();
					
			}
			else
			{
				// With no container there is nothing to export, so this throws instead of
				// returning stored bytes.
				throw new Exception("Error: Unable to restore SOF file ");
			}

			return await this.GetFileData();
		}

		/// <summary>
		/// Marks the file as Processing and takes the intensive-processing lock. It then runs a
		/// block on a context with a longer timeout, retrying on SqlException. Afterwards the
		/// status goes back to Normal, or to Error with a logged message if any other exception is
		/// thrown. The finally releases the lock on every path that acquired it.
		/// </summary>
		protected override async Task DepublishInternal()
		{
			var ex = default(Exception);
			var done = false;
			var tryCount = 5;
			int schoolId = 0;

			// mark data as depublishing
			await SetFileStatusInternal(CurrentStatus.Processing, "Depublishing Student Options ..");

			try
			{
				try
				{
					// start intensive processing block
					await FileManager.LockIntensiveProcessing();

					using (var db = new TDSContext(TDSContext.ConnectionType.Primary))
					{
						// Raises this context's command timeout to 300 seconds.
						db.Database.SetCommandTimeout(300); // 5 Mins
						// Each SqlException uses up one of five tries. Once done is set or the
						// tries run out the loop ends, and other exceptions go to the outer catch.
						while (!done && tryCount > 0)
						{
							try
							{
								foreach (var sId in await db.SOFXes
									         .Where(p => p.ID.Equals(this.FileID))
									         .Select(p => p.SchoolID)
									         .ToArrayAsync()) schoolId = sId;
								await db.SaveChangesAsync();

								done = true;
							}
							catch (SqlException)
							{
								// Deadlock
								tryCount--;
							}
						}
					}

					await SetFileStatusInternal(CurrentStatus.Normal, "...");
				}
				catch (Exception e)
				{
					// The exception is kept, not rethrown, so the status can be set to Error
					// below; the caller does not see it.
					ex = e;
				}

				if (ex != null)
				{
					LogException($"An error occurred while depublishing: {ex.Message}\n{ex.StackTrace}");
					await SetFileStatusInternal(CurrentStatus.Error, "An error occurred, please retry depublishing");
				}
			}
			finally
			{
				// The lock is released in finally, so an exception after locking still releases
				// it.
				await FileManager.UnlockIntensiveProcessing();
			}
		}

		#endregion

		/// <summary>
		/// Creates the row for a new file. It checks the school's quota for the folder kind: the
		/// raw-file limit for ordinary folders, the app-file limit for published or archive
		/// folders, and no check for a recycled folder that is neither. It then validates the
		/// version, picks a free display name, uploads the contents when needed and inserts the row
		/// with an empty FileData column.
		/// </summary>
		public override async Task<SOF> New(int schoolId, int folderId, string fileName, string displayName, byte[] fileData, string fileHash, Guid? storageToken, TDS_SystemFileDetails.FileVersion fileVersion)
		{
			var folder = await SelteRia.Business.FolderData.GetFolder(folderId, UserContext);
			// A folder that is both recycled and published still takes the app-file check on the
			// next line.
			if (!folder.Published && !folder.Recycled && !folder.Archive) await SelteRia.Business.SystemIO.EnsureWontExceedMaxRawFiles(schoolId, UserContext, 1);
			if (folder.Published || folder.Archive) await SelteRia.Business.SystemIO.EnsureWontExceedMaxAppFiles(schoolId, UserContext, 1);
			// Ensure the version is valid
			CheckFileVersion(fileVersion);

			var sof = default(SOFX);
			using (var db = new TDSContext(TDSContext.ConnectionType.Primary))
			{
				// The row starts as Processing with a publishing message. Example: "Plan.sof9"
				// given with fileVersion V8 is stored as V9, because the extension's version wins
				// over the argument.
				sof = new SOFX
				{
					SchoolID = schoolId,
					Name = fileName,
					DisplayName = GetTargetName(0, displayName, folderId),
					FileData = new byte[0],
					FolderID = folderId,
					Status = (int)CurrentStatus.Processing,
					StatusMessage = "Publishing Student Options Data...",
					Version = (int)(GetExtensionVersion(System.IO.Path.GetExtension(fileName)) ?? fileVersion), // Prioritise the filename version (if any)
					CreatedBy = UserContext,
					CreatedOn = DatesAndTimes.Now,
					EditedBy = UserContext,
					EditedOn = DatesAndTimes.Now,
					NeedsPublish = false,
					PublishedBy = UserContext,
					FileHash = fileHash ?? ZenvaFen.Security.Security.GenerateMD5Hash(fileData),
					StorageToken = storageToken ?? Guid.NewGuid()
				};

				// An upload happens only when this call made the token and there is data. With a
				// supplied token nothing is uploaded, and empty data uploads nothing under the new
				// token.
				if (storageToken == null && fileData.Length > 0) await ZenvaFen.Azure.StorageManagement.SetSchoolPermenantBlob(sof.SchoolID, sof.StorageToken.ToString(), fileData, await SelteRia.Business.AzureStorage.GetConnString(sof.SchoolID));

				db.SOFXes.Add(sof);

				var saved = false;
				// Retries the insert while SQL Server reports error 1205, the deadlock-victim
				// error, and rethrows any other SqlException. The loop has no retry count and ends
				// only on success or on another error.
				while (!saved)
				{
					try
					{
						await db.SaveChangesAsync();
						saved = true;
					}
					catch (SqlException ex)
					{
						switch (ex.Number)
						{
							case 1205:
								break;
							default:
								throw;
						}
					}
				}
			}

			// Wraps the saved row so DataContainer now carries the ID the database assigned.
			await this.SetFile(new SelteRia.Model.SOF(sof));
			return DataContainer;
		}

		/// <summary>
		/// Adds a blank V9 file through the instance Add, with no hash, token or overwrite name,
		/// then marks it published with SetPublished.
		/// </summary>
		public override async Task<SOF> AddBlank(int schoolId, int folderId, string fileName, string displayName)
		{
			var result = await this.Add(
				schoolId,
				folderId,
				SystemIO.GetBlankSOF9(),
				null,
				null,
				fileName,
				displayName,
				TDS_SystemFileDetails.FileVersion.V9,
				null);
			await SetPublished();
			return result;
		}

		/// <summary>
		/// The display name must be given and at most 255 characters. When a new payload is present
		/// the old blob is deleted and the content is stored under a new token; the row's payload
		/// column is always cleared, because contents live only in blob storage. The form written
		/// on a Validation/DBCopy framework is in SOFFileManager.Foreign.cs.
		/// </summary>
		protected override async Task<SOF> UpdateInternal()
		{
			if (string.IsNullOrEmpty(this.DataContainer.DisplayName) || this.DataContainer.DisplayName.Length > 255)
				throw new Exception("SOF File: Display Name must be given and at most 255 characters");

			using (var db = new TDSContext(TDSContext.ConnectionType.Primary, false))
			{
				var sof = await db.SOFXes.Where(p => p.ID.Equals(this.DataContainer.ID)).FirstOrDefaultAsync();
				// A row that no longer exists is not recreated; the container comes back
				// unchanged.
				if (sof == null) return this.DataContainer;

				if (this.DataContainer.FileData != null && this.DataContainer.FileData.Length > 0)
				{
					var connString = await Business.AzureStorage.GetConnString(sof.SchoolID);
					// The old blob is deleted before the upload, and the new contents go under a
					// fresh token instead of overwriting the old blob.
					if (sof.StorageToken != null)
						await ZenvaFen.Azure.StorageManagement.DeleteSchoolPermenantBlob(sof.SchoolID, sof.StorageToken.ToString(), connString);

					var token = Guid.NewGuid();
					await ZenvaFen.Azure.StorageManagement.SetSchoolPermenantBlob(sof.SchoolID, token.ToString(), this.DataContainer.FileData, connString);
					sof.StorageToken = token;
					this.DataContainer.StorageToken = token;
					// Clearing FileData after the upload means a later update without new contents
					// leaves the blob alone.
					this.DataContainer.FileData = null;
				}

				// The previous Name is kept for the log, which records it as old and new values
				// even when the name has not changed.
				string name = sof.Name;
				sof.Name = this.DataContainer.Name;
				sof.DisplayName = this.DataContainer.DisplayName;
				sof.FileHash = this.DataContainer.FileHash;
				sof.FolderID = this.DataContainer.FolderID;
				sof.NeedsPublish = this.DataContainer.NeedsPublish;
				sof.Status = (int)this.DataContainer.Status;
				sof.StatusMessage = this.DataContainer.StatusMessage;
				sof.RecycledBy = this.DataContainer.RecycledBy;
				sof.RecycledOn = this.DataContainer.RecycledOn;
				sof.EditedBy = UserContext;
				sof.EditedOn = DatesAndTimes.Now;
				sof.FileData = new byte[0];

				await db.SaveChangesAsync();
				await Log.AddLog(Log.Operation.Edit, Log.DataType.SOF, sof.ID, sof.DisplayName, sof.Name, "Name", name, sof.Name, UserContext);
			}

			return this.DataContainer;
		}

		/// <summary>
		/// Soft-deletes the row by setting the recycle fields and the Deleted flag. The blob is
		/// removed only when no other undeleted row shares the same StorageToken, so a blob shared
		/// by copies stays in storage. The deletion is then logged through MultiLog.
		/// </summary>
		protected override async Task DeleteInternal()
		{
			using (var db = new TDSContext(TDSContext.ConnectionType.Primary))
			{
				// Raises the command timeout to 300 seconds for this context.
				db.Database.SetCommandTimeout(300);
				var sof = await db.SOFXes
					.Where(p => p.ID.Equals(this.FileID))
					.FirstOrDefaultAsync();
				if (sof != null)
				{
					if (sof.StorageToken != null)
						if (!db.SOFXes.Any(a => a.StorageToken == sof.StorageToken && a.ID != sof.ID && !a.Deleted))
							await ZenvaFen.Azure.StorageManagement.DeleteSchoolPermenantBlob(
								sof.SchoolID,
								sof.StorageToken.ToString(),
								await Business.AzureStorage.GetConnString(sof.SchoolID));

					sof.RecycledBy = UserContext;
					sof.RecycledOn = DatesAndTimes.Now;
					sof.Deleted = true;
					await db.SaveChangesAsync();
					await Log.MultiLog(
						Log.Operation.Delete,
						Log.DataType.SOF,
						"ID",
						"{DisplayName}",
						"Name",
						"Name",
						new[] { sof },
						UserContext);
				}
			}
		}

		/// <summary>
		/// Finds a display name that is free in the folder, leaving out the file with ID fileId. On
		/// a clash it tries "name (n).ext", counting n up from 1. Example: with "Plan.sof9" and
		/// "Plan (1).sof9" taken, the result is "Plan (2).sof9". New passes 0, so every row in the
		/// folder counts.
		/// </summary>
		private string GetTargetName(int fileId, string name, int folderId)
		{
			var result = name;
			using (var db = new TDSContext(TDSContext.ConnectionType.Primary))
			{
				var counter = 0;
				var done = false;
				while (!done)
				{
					// Each try is a separate synchronous query, run until a free name is found.
					var exists = db.SOFXes.Any(p => p.FolderID.Equals(folderId) && !p.ID.Equals(fileId) && p.DisplayName.Equals(result));
					if (exists)
					{
						counter++;
						result = $"{System.IO.Path.GetFileNameWithoutExtension(name)} ({counter}){System.IO.Path.GetExtension(name)}";
					}
					else
					{
						done = true;
					}
				}
			}

			return result;
		}

		/// <summary>
		/// newId is the published copy. Any source and source-folder links already on that copy are
		/// cleared and saved first, then the copy is linked to this file and to this file's folder.
		/// </summary>
		protected override async Task AddPublishLink(int newId)
		{
			using (var db = new TDSContext(TDSContext.ConnectionType.Primary))
			{
				db.PublishedSOFXSources.RemoveRange(db.PublishedSOFXSources.Where(p => p.PublishedID == newId));
				db.PublishedSOFXSourceFolders.RemoveRange(db.PublishedSOFXSourceFolders.Where(p => p.SOFXID == newId));
				await db.SaveChangesAsync();

				db.PublishedSOFXSources.Add(new PublishedSOFXSource
				{
					SourceID = this.FileID,
					PublishedID = newId
				});
				db.PublishedSOFXSourceFolders.Add(new PublishedSOFXSourceFolder
				{
					FolderID = this.Folder.ID,
					SOFXID = newId
				});
				await db.SaveChangesAsync();
			}
		}

		protected override async Task SetPublishSourceLink(int srcId)
		{
			// Only a file in a published folder carries a source link; anywhere else this returns
			// without changes.
			if (!this.Folder.Published) return;

			using (var db = new TDSContext(TDSContext.ConnectionType.Primary))
			{
				// Replaces this file's source link with one pointing at srcId, clearing the old
				// link first.
				db.PublishedSOFXSources.RemoveRange(db.PublishedSOFXSources.Where(p => p.PublishedID == this.FileID));
				await db.SaveChangesAsync();

				db.PublishedSOFXSources.Add(new PublishedSOFXSource
				{
					SourceID = srcId,
					PublishedID = this.FileID
				});
				await db.SaveChangesAsync();
			}
		}

		/// <summary>
		/// Replaces this file's source-folder record with sourceFolderId. Unlike
		/// SetPublishSourceLink, it does not check whether the folder is published.
		/// </summary>
		public async Task SetSourceFolder(int sourceFolderId)
		{
			using (var db = new TDSContext(TDSContext.ConnectionType.Primary))
			{
				db.PublishedSOFXSourceFolders.RemoveRange(db.PublishedSOFXSourceFolders.Where(p => p.SOFXID == this.FileID));
				await db.SaveChangesAsync();

				db.PublishedSOFXSourceFolders.Add(new PublishedSOFXSourceFolder
				{
					FolderID = sourceFolderId,
					SOFXID = this.FileID
				});
				await db.SaveChangesAsync();
			}
		}

		/// <summary>
		/// Drops both kinds of link where this file is the published copy; links where it is the
		/// source stay.
		/// </summary>
		protected override async Task RemovePublishLinks()
		{
			using (var db = new TDSContext(TDSContext.ConnectionType.Primary))
			{
				db.PublishedSOFXSources.RemoveRange(db.PublishedSOFXSources.Where(p => p.PublishedID == this.FileID));
				db.PublishedSOFXSourceFolders.RemoveRange(db.PublishedSOFXSourceFolders.Where(p => p.SOFXID == this.FileID));
				await db.SaveChangesAsync();
			}
		}

		/// <summary>
		/// Returns the file this published copy came from, or null when no link exists.
		/// </summary>
		public override async Task<SOF> FindPublishSource()
		{
			SOF result = null;
			using (var db = new TDSContext(TDSContext.ConnectionType.Primary))
			{
				var data = await db.PublishedSOFXSources
					.Where(p => p.PublishedID == this.FileID)
					.Select(p => p.Source)
					.FirstOrDefaultAsync();
				if (data != null) result = new SOF(data);
			}
			return result;
		}

		/// <summary>
		/// Returns the folder recorded as this copy's source, or null when none is recorded.
		/// </summary>
		public override async Task<NORLAVEX_Folder> FindPublishSourceFolder()
		{
			NORLAVEX_Folder result = null;
			using (var db = new TDSContext(TDSContext.ConnectionType.Primary))
			{
				var data = await db.PublishedSOFXSourceFolders
					.Where(p => p.SOFXID == this.FileID)
					.Select(p => p.Folder)
					.FirstOrDefaultAsync();
				if (data != null) result = new NORLAVEX_Folder(data);
			}
			return result;
		}

		#region Import Methods

		/// <summary>
		/// A synchronous lookup on the caller's context, so the row it returns is tracked there and
		/// saved with that context; it gives null before the first publish.
		/// </summary>
		public Model.SO_File Import_GetFile(TDSContext db)
		{
			return db.SO_Files.Where(a => a.SOFID == this.FileID).FirstOrDefault<Model.SO_File>();
		}

		/// <summary>
		/// Creates the SO_File on first publish and updates its settings on later ones. On update,
		/// Name, Year, LinesProposed and Key keep their first values. Changes are only staged; the
		/// caller saves them.
		/// </summary>
		private async Task Import_CreateFile(SelteRia.Model.StudentOptions.SO_File settings, TDSContext db)
		{
			var file = await db.SO_Files.FirstOrDefaultAsync(a => a.SOFID == this.FileID);
			if (file == null)
			{
				db.SO_Files.Add(new Model.SO_File
				{
					SchoolID = this.DataContainer.SchoolID,
					SOFID = this.FileID,
					Name = GetStrippedName(this.DataContainer.DisplayName),
					Year = DatesAndTimes.Now.Year,
					DefaultPeriods = settings.DefaultPeriods,
					DefaultStudentUnits = settings.DefaultStudentUnits,
					LinesProposed = settings.LinesProposed,
					Subgrids = settings.Subgrids,
					ShowHomeGroup = settings.ShowHomeGroup,
					StudentSpareField1 = settings.StudentSpareField1,
					StudentSpareField2 = settings.StudentSpareField2,
					StudentSpareField3 = settings.StudentSpareField3,
					OptionSpareField1 = settings.OptionSpareField1,
					OptionSpareField2 = settings.OptionSpareField2,
					Key = Guid.NewGuid(),
					CreatedOn = DatesAndTimes.Now,
					CreatedBy = UserContext,
					EditedOn = DatesAndTimes.Now,
					EditedBy = UserContext
				});
			}
			else 
			{
				file.DefaultStudentUnits = settings.DefaultStudentUnits;
				file.DefaultPeriods = settings.DefaultPeriods;
				file.Subgrids = settings.Subgrids;
				file.ShowHomeGroup = settings.ShowHomeGroup;
				file.StudentSpareField1 = settings.StudentSpareField1;
				file.StudentSpareField2 = settings.StudentSpareField2;
				file.StudentSpareField3 = settings.StudentSpareField3;
				file.OptionSpareField1 = settings.OptionSpareField1;
				file.OptionSpareField2 = settings.OptionSpareField2;
			}
		}

		/// <summary>
		/// Links this options file to each TD file listed for its school and folder that already
		/// has an imported timetable file and names this file among its linked files. A pair
		/// already stored in TT_SOLinks is not added again.
		/// </summary>
		private async Task Import_LinkFiles(Model.SO_File file, TDSContext db)
		{
			var publishedTDFiles = await FileManager.GetTDFList(this.DataContainer.SchoolID, this.DataContainer.FolderID, true, UserContext, _logger);
			foreach (var tdFile in publishedTDFiles)
			{
				// Find TTRef
				var tt_file = tdFile.Import_GetFile(db);
				// A TD file with no imported timetable file has no ID to link to, so it is
				// skipped.
				if (tt_file == null) continue;
				var ttID = tt_file.ID;
				// Generate TDFLinkedFiles
				var readerWriter = await tdFile.GetReaderWriter();
				foreach (var link in readerWriter.ReadLinkedFiles())
				{
					// Only names without an extension are compared, so a link to "Plan.sof9"
					// matches this file stored as "Plan.sofx".
					if (System.IO.Path.GetFileNameWithoutExtension(link.FileName) == System.IO.Path.GetFileNameWithoutExtension(this.DataContainer.Name))
					{
						if (db.TT_SOLinks.Where(a => a.SO_FileID == file.ID && a.TT_FileID == ttID).Count() == 0)
						{
							db.TT_SOLinks.Add(new TT_SOLink()
							{
								SO_FileID = file.ID,
								TT_FileID = ttID
							});
						}
					}
				}
			}
		}

		/// <summary>
		/// Matches imported students to the school's students by Code. Unmatched ones become new
		/// Student rows with a Person, an email, school membership and the next Number. Every
		/// student then takes the imported values, and an SO_Student link is added for each student
		/// not yet linked to this file.
		/// </summary>
		private async Task Import_CreateStudents(Model.SO_File file, IEnumerable<SelteRia.Model.Student> importData, TDSContext ctx)
		{
			var exitsingStudents = await ctx.SchoolStudents
				.Include(a => a.Student)
				.ThenInclude(a => a.Person)
				.Where(a => a.SchoolID == DataContainer.SchoolID)
				.Select(a => a.Student)
				.ToArrayAsync();

			var exitsingLinks = await ctx.SO_Students
				.Where(a => a.SO_FileID == file.ID)
				.ToArrayAsync();

			var addItems = new List<Model.Student>();
			var addSOItems = new List<Model.SO_Student>();

			var index = 0;
			try
			{
				// Numbering continues after the school's highest student Number. MaxAsync throws
				// on an empty set, and the empty catch turns that into a start of 0. Example: a
				// highest Number of 41 gives new students 42, 43 and so on.
				index = await ctx.SchoolStudents
					.Include(a => a.Student)
					.Where(a => a.SchoolID == DataContainer.SchoolID)
					.MaxAsync(a => a.Student.Number);
			}
			catch (Exception) { }
			foreach (var item in importData)
			{
				var working = exitsingStudents.FirstOrDefault(a => a.Code == item.Code);
				if (working == null)
				{
					// A new student keeps the imported Key, so export can later match it by key.
					working = new Model.Student
					{
						Key = item.Key,
						Person = new Model.Person
						{
							OtherNames = item.PreferredName,
							FirstName = item.FirstName,
							MiddleName = item.MiddleName,
							LastName = item.LastName,
							Gender = UtilityMethods.GenderToShort(item.Gender),
							SchoolPeople = new List<SchoolPerson>(1)
							{
								new SchoolPerson
								{
									SchoolID = this.DataContainer.SchoolID
								}
							},
							CreatedOn = System.DateTime.UtcNow,
							CreatedBy = UserContext,
							EditedOn = System.DateTime.UtcNow,
							EditedBy = UserContext,
							PersonEmailAddresses = new List<PersonEmailAddress>(1) { new PersonEmailAddress() { EmailAddress = new SelteRia.DBData.Primary.Model.EmailAddress() { Address = item.Email ?? "", Primary = true, CreatedOn = DateTime.UtcNow, CreatedBy = UserContext, EditedOn = DateTime.UtcNow, EditedBy = UserContext } } },
						},
						Number = ++index,
						SchoolStudents = new List<SchoolStudent>(1)
						{
							new SchoolStudent
							{
								SchoolID = this.DataContainer.SchoolID
							}
						},
						CreatedOn = System.DateTime.UtcNow,
						CreatedBy = UserContext,
						EditedOn = System.DateTime.UtcNow,
						EditedBy = UserContext
					};
				}
					
				// These fields are overwritten for matched and new students alike. A null imported
				// value keeps the stored one and then falls back to empty: a null House with "Red"
				// stored stays "Red".
				working.Code = item.Code;
				working.BOSCode = item.BOSCode ?? working.BOSCode ?? "";
					working.Person.FirstName = item.FirstName ?? working.Person.FirstName ?? "";
					working.Person.MiddleName = item.MiddleName ?? working.Person.MiddleName ?? "";
					working.Person.LastName = item.LastName ?? working.Person.LastName ?? "";
					working.Person.OtherNames = item.PreferredName ?? working.Person.OtherNames ?? "";
					// Gender is always taken from the import, with no fallback to the stored
					// value.
					working.Person.Gender = UtilityMethods.GenderToShort(item.Gender);

				working.YearLevel = item.YearLevel ?? working.YearLevel ?? "";
				working.House = item.House ?? working.House ?? "";
				working.HomeGroup = item.HomeGroup ?? working.HomeGroup ?? "";
				working.RollClass = item.RollClass ?? working.RollClass ?? "";
				// UnitsToAssign and UnitCutoff are copied as imported, with no fallback.
				working.UnitsToAssign = item.UnitsToAssign;
				working.UnitCutoff = item.UnitCutoff;
				working.SpareField1 = item.SpareField1 ?? working.SpareField1 ?? "";
				working.SpareField2 = item.SpareField2 ?? working.SpareField2 ?? "";
				working.SpareField3 = item.SpareField3 ?? working.SpareField3 ?? "";
				// Only an existing student stored with Number 0 is numbered here; new students
				// were numbered when they were built.
				if (working.Number == 0) working.Number = ++index;
				working.IsArchived = false;
				// StudentID is unset until saved, so a non-positive ID marks a student created in
				// this call.
				if (working.StudentID <= 0) addItems.Add(working);

				// A new student cannot have a link yet, so it always gets one. An existing student
				// gets one only if this file does not already link it.
				var workingLink = working.StudentID > 0 ? exitsingLinks.FirstOrDefault(a => a.StudentID == working.StudentID) : null;
				// The link copies year level, house, home group and roll class as imported, nulls
				// included, unlike the fallbacks on the Student itself.
				if (workingLink == null) addSOItems.Add(new Model.SO_Student
				{
					SO_FileID = file.ID,

					LockLessons = item.LockLessons,
					YearLevel = item.YearLevel,
					House = item.House,
					HomeGroup = item.HomeGroup,
					RollClass = item.RollClass,
					UnitsToAssign = item.UnitsToAssign,
					Number = working.Number,

					Student = working,

					CreatedOn = System.DateTime.UtcNow,
					CreatedBy = UserContext,
					EditedOn = System.DateTime.UtcNow,
					EditedBy = UserContext
				});
			}

			// Only staged here; PublishInternal saves them.
			if (addItems.Any()) await ctx.Students.AddRangeAsync(addItems);
			if (addSOItems.Any()) await ctx.SO_Students.AddRangeAsync(addSOItems);
		}

		/// <summary>
		/// Matches imported subjects to the school's subjects by Code, creating the missing ones
		/// with the next OrderNo. It updates their fields and links each one to this file once
		/// through SO_Subject, with its own running order.
		/// </summary>
		private async Task Import_CreateSubjects(Model.SO_File file, IEnumerable<SelteRia.Model.StudentOptions.SO_Subject> importData, TDSContext ctx)
		{
			var exitsingSubjects = await ctx.SchoolSubjects
				.Include(a => a.Subject)
				.Where(a => a.SchoolID == DataContainer.SchoolID)
				.Select(a => a.Subject)
				.ToArrayAsync();

			var exitsingLinks = await ctx.SO_Subjects
				.Where(a => a.SO_FileID == file.ID)
				.ToArrayAsync();

			var addItems = new List<Model.Subject>();
			var addSOItems = new List<Model.SO_Subject>();

			var index = 0;
			try
			{
				index = await ctx.SchoolSubjects
					.Include(a => a.Subject)
					.Where(a => a.SchoolID == DataContainer.SchoolID)
					.MaxAsync(a => a.Subject.OrderNo);
			}
			catch (Exception) { }
			var linkIndex = 0;
			try
			{
				// Link order continues from this file's highest SO_Subject OrderNo; a file with no
				// links starts at 0, so its first link gets 1.
				linkIndex = exitsingLinks.Length > 0 ? exitsingLinks.Max(a => a.OrderNo) : 0;
			}
			catch (Exception) { }
			foreach (var item in importData)
			{
				var working = exitsingSubjects.FirstOrDefault(a => a.Code == item.Code);
				if (working == null)
				{
					// A new subject gets at least one subgrid and Gender "B" when the import has
					// none. A null Gender later keeps that "B", while an empty string replaces it.
					working = new Model.Subject
					{
						SchoolID = this.DataContainer.SchoolID,
						NoOfSubgrids = item.NoOfSubgrids > 0 ? item.NoOfSubgrids : 1,
						SubjectValue = item.SubjectValue,
						Gender = string.IsNullOrEmpty(item.Gender) ? "B" : item.Gender,
						AllowGenderBreaches = item.AllowGenderBreaches,
						AllowPrerequisiteBreaches = item.AllowPrerequisiteBreaches,
						OrderNo = ++index,
						CodeGenScheme = 1010008L,
						CreatedOn = System.DateTime.UtcNow,
						CreatedBy = UserContext,
						EditedOn = System.DateTime.UtcNow,
						EditedBy = UserContext,
						IsDeleted = false,
						IsArchived = false,
						SchoolSubjects = new List<SchoolSubject>(1)
						{
							new SchoolSubject
							{
								SchoolID = this.DataContainer.SchoolID
							}
						}
					};
				}

				working.Code = item.Code;
				working.Name = item.Name ?? working.Name ?? "";
				// Description is filled from the imported Name, the same as Name.
				working.Description = item.Name ?? working.Description ?? "";
				working.BOSCode = item.BOSCode ?? working.BOSCode ?? "";

				working.YearLevel = item.YearLevel ?? working.YearLevel ?? "";
				working.Gender = item.Gender ?? working.Gender ?? "";
				working.UnitValue = item.UnitValue;
				working.Load = item.Load;
				working.MaxClassSize = item.MaxClassSize;
				// The spare fields are copied as imported, with no fallback to stored values.
				working.SpareField1 = item.SpareField1;
				working.SpareField2 = item.SpareField2;
				if (working.OrderNo == 0) working.OrderNo = ++index;
				working.IsArchived = false;
				if (working.ID <= 0) addItems.Add(working);

				var workingLink = working.ID > 0 ? exitsingLinks.FirstOrDefault(a => a.SubjectID == working.ID) : null;
				if (workingLink == null)
				{
					// A missing or non-positive subgrid count becomes 1: null or 0 gives 1, while
					// 3 stays 3.
					workingLink = new Model.SO_Subject
					{
						SO_FileID = file.ID,
						NoOfSubgrids = (item.NoOfSubgrids > 0 ? item.NoOfSubgrids : 1) ?? 1,
						MaxClassSize = item.MaxClassSize,
						CorrespondingLines = item.CorrespondingLines,
						SameStudents = item.SameStudents,
						OrderNo = ++linkIndex,
						Subject = working,
						CreatedOn = System.DateTime.UtcNow,
						CreatedBy = UserContext,
						EditedOn = System.DateTime.UtcNow,
						EditedBy = UserContext
					};
					addSOItems.Add(workingLink);
				}
				// Only SameStudents and CorrespondingLines are refreshed on an existing link; its
				// other fields keep their stored values.
				workingLink.SameStudents = item.SameStudents;
				workingLink.CorrespondingLines = item.CorrespondingLines;
			}

			if (addItems.Any()) await ctx.Subjects.AddRangeAsync(addItems);
			if (addSOItems.Any()) await ctx.SO_Subjects.AddRangeAsync(addSOItems);
		}

		/// <summary>
		/// Each imported view's Items string is split on " / ". Views are numbered 1, 2 and so on
		/// in import order, and fields by their position. A stored row with the same view number
		/// and field is kept and reordered, missing ones are added, and stored rows left unmatched
		/// are removed. Example: a second view "Code / Name" gives (2, Code, 1) and (2, Name, 2).
		/// </summary>
		private async Task Import_CreateViews(
			Model.SO_File file, 
			IEnumerable<SelteRia.Model.IOMapping.CustomView> importData, 
			TDSContext ctx)
		{
			var existingViews = await ctx.SO_Views
				.Where(a => a.SO_FileID == file.ID)
				.ToArrayAsync();

			var addItems = new List<Model.SO_View>();
			var retainItems = new List<Model.SO_View>();

			var viewIndex = 1;
			foreach (var item in importData)
			{
				var fieldIndex = 1;
				var itemFields = item.Items.Split(" / ", StringSplitOptions.RemoveEmptyEntries);
				for (int i = 0; i < itemFields.Length; i++)
				{
					var field = itemFields[i];
					var working = existingViews.FirstOrDefault(a => a.View == viewIndex && a.Field == field);
					if (working == null) working = new Model.SO_View
					{
						SO_FileID = file.ID,
						View = viewIndex,
						Field = field,
						OrderNo = fieldIndex
					};
					else retainItems.Add(working);

					working.OrderNo = fieldIndex;
					if (working.ID <= 0) addItems.Add(working);
					fieldIndex++;
				}
				viewIndex++;
			}

			if (addItems.Any()) await ctx.SO_Views.AddRangeAsync(addItems);
			// Except compares the loaded instances, so the rows removed are exactly the stored
			// rows not matched above.
			var remItems = existingViews.Except(retainItems);
			if (remItems.Any()) ctx.SO_Views.RemoveRange(remItems);
		}

		/// <summary>
		/// Matches lines by Code. A new line takes its OrderNo from LineNo, while an existing one
		/// keeps its order. lookup maps each imported LineID to its row, so every imported line
		/// needs a LineID, and Add throws on a repeated one. Stored lines missing from the import
		/// are left in place.
		/// </summary>
		private async Task Import_CreateLines(Model.SO_File file, IEnumerable<SelteRia.Model.IOMapping.Line> importData, TDSContext ctx)
		{
			var existingLines = await ctx.SO_Lines
				.Where(a => a.SO_FileID == file.ID)
				.ToArrayAsync();

			var addItems = new List<Model.SO_Line>();
			var lookup = new Dictionary<Guid, Model.SO_Line>();

			foreach (var item in importData)
			{
				var working = existingLines.FirstOrDefault(a => a.Code == item.LineCode);
				if (working == null) working = new Model.SO_Line
				{
					SO_FileID = file.ID,
					Code = item.LineCode,
					Name = item.LineName,
					Subgrid = item.SubgridNo,
					OrderNo = item.LineNo,
					HasClasses = false,
					CreatedOn = System.DateTime.UtcNow,
					CreatedBy = UserContext,
					EditedOn = System.DateTime.UtcNow,
					EditedBy = UserContext
				};

				working.Code = item.LineCode;
				working.Name = item.LineName;
				working.Subgrid = item.SubgridNo;
				lookup.Add(item.LineID.Value, working);
				
				if (working.ID <= 0) addItems.Add(working);
			}

			var processed = new List<Model.SO_Line>();
			// A second pass runs once every line is in lookup, so a tag can point at a line that
			// comes later in the import.
			foreach (var item in importData)
			{
				if (item.LineTagID.HasValue && lookup.ContainsKey(item.LineTagID.Value))
				{
					var primary = lookup[item.LineID.Value];
					var tagged = lookup[item.LineTagID.Value];
					// Each line joins at most one pair. Example: if A tags B and B tags A, the
					// first entry links A to B, and B's entry finds both already paired and is
					// skipped.
					if (!processed.Contains(primary) && !processed.Contains(tagged))
					{
						primary.TaggedChild = tagged;
						tagged.TaggedParent = primary;
						processed.Add(primary);
						processed.Add(tagged);
					}
				}
			}

			if (addItems.Any()) await ctx.SO_Lines.AddRangeAsync(addItems);
		}

		/// <summary>
		/// Options are matched to existing rows by option code. When the option code is empty, the
		/// subject code and the subgrid are used instead (one codeless option per subgrid), and the
		/// constraint and preference stages use the same lookup (IsOption) so they find the same row.
		/// Line joins, restrictions, classes and subgrid constraints are reconciled against the
		/// import: missing ones are added and extra ones are removed. First() throws if a
		/// referenced subject, line or published subject row is missing, which aborts the stage
		/// before it saves.
		/// </summary>
		private async Task Import_CreateOptions(Model.SO_File file, IEnumerable<SelteRia.Model.StudentOptions.SO_Subject> importSubjects, IEnumerable<SelteRia.Model.IOMapping.Line> importLines, IEnumerable<SelteRia.Model.IOMapping.Option> importData, IEnumerable<SelteRia.Model.IOMapping.LineJoin> importJoins, IEnumerable<SelteRia.Model.IOMapping.LineRestriction> importRestrictions, IEnumerable<SelteRia.Model.IOMapping.SubgridConstraint> importSubgridConstraints, IEnumerable<SelteRia.Model.IOMapping.SchoolClass> importClasses, TDSContext ctx)
		{
			var existingSubjects = await ctx.SO_Subjects
				.Include(a => a.Subject)
				.Where(a => a.SO_FileID == file.ID)
				.ToArrayAsync();

			var existingLines = await ctx.SO_Lines
				.Where(a => a.SO_FileID == file.ID)
				.ToArrayAsync();

			var existingOptions = await ctx.SO_Options
				.Include(a => a.LineJoins)
				.Include(a => a.LineRestrictions)
				.Include(a => a.Classes)
				.Include(a => a.SubgridConstraints)
				.Where(a => a.SO_FileID == file.ID)
				.ToArrayAsync();

			var addItems = new List<Model.SO_Option>();

			// usedSames numbers each imported SameID from 1 and is shared by every option in this
			// call. Example: SameIDs "p", "q", "p" become 1, 2, 1.
			var usedSames = new Dictionary<string, long>();
			var nextSame = 1;
			foreach (var item in importData)
			{
				// The option's subject is found by Key among the imported subjects, then by Code
				// among this file's stored SO_Subjects.
				var importSubject = importSubjects.First(a => a.Key == item.SubjectID);
				var working = existingOptions.FirstOrDefault(a => IsOption(a, item, importSubject.Code));
				var workingSubject = existingSubjects.First(a => a.Subject.Code == importSubject.Code);

				// SO_SubjectID is set only on a new option; an existing option keeps its stored
				// subject.
				if (working == null) working = new Model.SO_Option
				{
					SO_FileID = file.ID,
					SO_SubjectID = workingSubject.ID,
					Code = string.IsNullOrEmpty(item.OptionCode) ? importSubject.Code : item.OptionCode,
					Name = string.IsNullOrEmpty(item.OptionName) ? importSubject.Name : item.OptionName,
					Subgrid = item.SubgridNo,
					ClassCount = item.NoLessons,
					LineCount = item.NoLines,
					TeacherCount = item.NoTeachers,
					AutoCreate = item.AutoCreate,
					LineConstraintNote = item.LineConstraintNote,
					SubgridConstraintsNote = item.SubgridConstraintsNote,
					CreatedOn = System.DateTime.UtcNow,
					CreatedBy = UserContext,
					EditedOn = System.DateTime.UtcNow,
					EditedBy = UserContext
				};
				working.Code = string.IsNullOrEmpty(item.OptionCode) ? importSubject.Code : item.OptionCode;
				working.Name = string.IsNullOrEmpty(item.OptionName) ? importSubject.Name : item.OptionName;
				working.Subgrid = item.SubgridNo;
				working.ClassCount = item.NoLessons;
				working.LineCount = item.NoLines;
				working.TeacherCount = item.NoTeachers;
				working.AutoCreate = item.AutoCreate;
				working.LineConstraintNote = item.LineConstraintNote;
				working.SubgridConstraintsNote = item.SubgridConstraintsNote;
				if (working.ID <= 0) addItems.Add(working);

				#region Line Joins
				// Imported LineIDs are turned into stored line IDs through each line's Code. The
				// option's joins are then made to match that set.
				var lineJoins = new List<long>();
				foreach (var subItem in importJoins.Where(a => a.OptionID == item.OptionID))
				{
					var importLine = importLines.First(a => a.LineID == subItem.LineID);
					var existingLine = existingLines.First(a => a.Code == importLine.LineCode);

					lineJoins.Add(existingLine.ID);
				}
				foreach (var entry in lineJoins)
				{
					if (!working.LineJoins.Any(a => a.SO_LineID == entry)) working.LineJoins.Add(new Model.SO_OptionLineJoin { SO_LineID = entry });
				}
				// ToArray copies the collection so entries can be removed while looping.
				foreach (var entry in working.LineJoins.ToArray())
					if (!lineJoins.Contains(entry.SO_LineID))
						working.LineJoins.Remove(entry);
				#endregion

				#region Line Restrictions
				var lineRestrictions = new List<long>();
				foreach (var subItem in importRestrictions.Where(a => a.OptionID == item.OptionID))
				{
					var importLine = importLines.First(a => a.LineID == subItem.LineID);
					var existingLine = existingLines.First(a => a.Code == importLine.LineCode);

					lineRestrictions.Add(existingLine.ID);
				}
				foreach (var entry in lineRestrictions)
				{
					if (!working.LineRestrictions.Any(a => a.SO_LineID == entry)) working.LineRestrictions.Add(new Model.SO_OptionLineRestriction { SO_LineID = entry });
				}
				foreach (var entry in working.LineRestrictions.ToArray())
					if (!lineRestrictions.Contains(entry.SO_LineID))
						working.LineRestrictions.Remove(entry);
				#endregion

				#region Classes
				var optionClasses = importClasses.Where(a => a.OptionID == item.OptionID);
				var optionClassCodes = optionClasses.Select(a => a.ClassCode);

				foreach (var subItem in optionClasses)
				{
					var importLine = importLines.First(a => a.LineID == subItem.LineID);
					var existingLine = existingLines.First(a => a.Code == importLine.LineCode);

					// Classes are matched only within this option, and only by Code.
					var workingClass = working.Classes.FirstOrDefault(a => a.Code == subItem.ClassCode);
					if (workingClass == null)
						workingClass = new Model.SO_Class
						{
							SO_FileID = file.ID,
							SO_LineID = existingLine.ID,
							Code = subItem.ClassCode,
							Name = subItem.ClassName,
							RollClassCode = subItem.RollClassCode,
							LessonNo = subItem.LessonNo,
							Periods = subItem.Periods,
							MaximumClassSize = subItem.MaximumClassSize,
							Lock = subItem.LockUnlock,
							CreatedOn = System.DateTime.UtcNow,
							CreatedBy = UserContext,
							EditedOn = System.DateTime.UtcNow,
							EditedBy = UserContext
						};

					workingClass.SO_LineID = existingLine.ID;
					workingClass.Code = subItem.ClassCode;
					workingClass.Name = subItem.ClassName;
					workingClass.RollClassCode = subItem.RollClassCode;
					workingClass.LessonNo = subItem.LessonNo;
					workingClass.Periods = subItem.Periods;
					workingClass.MaximumClassSize = subItem.MaximumClassSize;
					workingClass.TagLevel = subItem.TagLevel;
					workingClass.Lock = subItem.LockUnlock;
					// A class with no SameID in the import keeps any SameID it already had.
					if (subItem.SameID != null)
					{
						if (!usedSames.ContainsKey(subItem.SameID)) usedSames.Add(subItem.SameID, nextSame++);
						workingClass.SameID = usedSames[subItem.SameID];
					}

					if (!working.Classes.Contains(workingClass)) working.Classes.Add(workingClass);
				}

				// A class the import no longer lists is deleted from SO_Classes as well as taken
				// off the option.
				foreach (var entry in working.Classes.ToArray())
					if (!optionClassCodes.Contains(entry.Code))
					{
						working.Classes.Remove(entry);
						ctx.SO_Classes.Remove(entry);
					}

				#endregion

				#region Subgrid Constraints
				var optionSubgridConstrainsts = importSubgridConstraints.Where(a => a.OptionID == item.OptionID);
				var optionSubgridConstrainstSubgrids = optionSubgridConstrainsts.Select(a => a.SubgridNo);
				foreach (var subItem in optionSubgridConstrainsts)
				{
					// Subgrid constraints are matched within the option by subgrid number, one per
					// subgrid.
					var workingConstraint = working.SubgridConstraints.FirstOrDefault(a => a.Subgrid == subItem.SubgridNo);
					if (workingConstraint == null) workingConstraint = new Model.SO_SubgridConstraint
					{
						SO_FileID = file.ID,
						Subgrid = subItem.SubgridNo,
						Minimum = subItem.Minimum,
						Maximum = subItem.Maximum
					};
					workingConstraint.Minimum = subItem.Minimum;
					workingConstraint.Maximum = subItem.Maximum;
					if (!working.SubgridConstraints.Contains(workingConstraint)) working.SubgridConstraints.Add(workingConstraint);
				}
				foreach (var entry in working.SubgridConstraints.ToArray())
					if (!optionSubgridConstrainstSubgrids.Contains(entry.Subgrid))
						working.SubgridConstraints.Remove(entry);
				#endregion
			}

			if (addItems.Any()) await ctx.SO_Options.AddRangeAsync(addItems);
		}

		/// <summary>
		/// Matches constraints by Key against the imported ConstraintID and updates their note,
		/// type and limit. It makes each constraint's option set match the import, then removes
		/// stored constraints whose Key the import lacks. The string converter turns any non-null
		/// name into a type, so the numeric TypeOf is used only when TypeStr is null.
		/// </summary>
		private async Task Import_CreateConstraints(Model.SO_File file, IEnumerable<SelteRia.Model.IOMapping.Option> importOptions, IEnumerable<SelteRia.Model.StudentOptions.SO_Subject> importSubjects, IEnumerable<SelteRia.Model.IOMapping.Constraint> importData, IEnumerable<SelteRia.Model.IOMapping.ConstraintOption> importConstraintOptions, TDSContext ctx)
		{
			var existingOptions = await ctx.SO_Options
				.Where(a => a.SO_FileID == file.ID)
				.ToArrayAsync();

			var existingConstraints = await ctx.SO_Constraints
				.Where(a => a.SO_FileID == file.ID)
				.ToArrayAsync();

			var addItems = new List<Model.SO_Constraint>();
			var allKeys = importData.Select(a => a.ConstraintID);
			foreach (var item in importData)
			{
				var working = existingConstraints.FirstOrDefault(a => a.Key == item.ConstraintID);
				if (working == null) working = new Model.SO_Constraint
				{
					SO_FileID = file.ID,
					Note = item.Note,
					Type = ConvertType(item.TypeStr) ?? ConvertType(item.TypeOf),
					Limit = item.Limit,
					CreatedOn = System.DateTime.UtcNow,
					CreatedBy = UserContext,
					EditedOn = System.DateTime.UtcNow,
					EditedBy = UserContext
				};

				working.Note = item.Note;
				working.Type = ConvertType(item.TypeStr) ?? ConvertType(item.TypeOf);
				working.Limit = item.Limit;
				if (working.ID <= 0) addItems.Add(working);

				#region Constraint Options
				var options = new List<long>();
				foreach (var subItem in importConstraintOptions.Where(a => a.ConstraintID == item.ConstraintID))
				{
					var importOption = importOptions.First(a => a.OptionID == subItem.OptionID);
					var importSubject = importSubjects.First(a => a.Key == importOption.SubjectID);

					// First throws if a constraint names an option that the options stage did not
					// store.
					var existingOption = existingOptions.First(a => IsOption(a, importOption, importSubject.Code));

					options.Add(existingOption.ID);
				}
				foreach (var entry in options)
				{
					if (!working.Options.Any(a => a.SO_OptionID == entry)) working.Options.Add(new Model.SO_ConstraintOption { SO_OptionID = entry });
				}
				foreach (var entry in working.Options.ToArray())
					if (!options.Contains(entry.SO_OptionID))
						working.Options.Remove(entry);
				#endregion
			}

			foreach (var item in existingConstraints)
				if (!allKeys.Contains(item.Key))
					ctx.SO_Constraints.Remove(item);

			if (addItems.Any()) await ctx.SO_Constraints.AddRangeAsync(addItems);
		}

		private async Task Import_CreatePreferences(
			Model.SO_File file,
			IEnumerable<SelteRia.Model.Student> importStudents,
			IEnumerable<SelteRia.Model.IOMapping.Option> importOptions,
			IEnumerable<SelteRia.Model.StudentOptions.SO_Subject> importSubjects,
			IEnumerable<SelteRia.Model.IOMapping.SchoolClass> importClasses,
			IEnumerable<SelteRia.Model.IOMapping.Preference> importData,
			TDSContext ctx)
		{
			var existingStudents = await ctx.SO_Students
				.Include(a => a.Student)
				.Include(a => a.Preferences)
				.Where(a => a.SO_FileID == file.ID)
				.ToArrayAsync();

			var existingOptions = await ctx.SO_Options
				.Include(a => a.Classes)
				.Where(a => a.SO_FileID == file.ID)
				.ToArrayAsync();

			// Preferences are grouped by student and handled in PreferenceNo order within each
			// group.
			foreach (var itemGroup in importData.GroupBy(a => a.StudentID))
			{
				// The counter advances only when a row is created. Example: if a student's first
				// preference already exists and the second is new, the new one gets number 1, and
				// existing rows keep their stored numbers.
				var preferenceNo = 1;

				var importStudent = importStudents.First(a => a.Key == itemGroup.Key);
				foreach (var item in itemGroup.OrderBy(a => a.PreferenceNo))
				{
					var importOption = importOptions.First(a => a.OptionID == item.OptionID);
					var importSubject = importSubjects.First(a => a.Key == importOption.SubjectID);
					// A preference may name no class; it is then stored with no class.
					var importClass = importClasses.FirstOrDefault(a => a.MyGuid == item.ClassID);

					var workingStudent = existingStudents.FirstOrDefault(a => a.Student.Code == importStudent.Code);
					var workingOption = existingOptions.FirstOrDefault(a => IsOption(a, importOption, importSubject.Code));
					// A student or option not found among the stored rows is skipped instead of
					// failing.
					if (workingStudent == null || workingOption == null) continue;

					var workingClass = importClass == null ? null : workingOption.Classes.FirstOrDefault(a => a.Code == importClass.ClassCode);
					// One preference per student and option. A second imported entry for the same
					// option only replaces the class.
					var working = workingStudent.Preferences.FirstOrDefault(a => a.SO_OptionID == workingOption.ID);
					if (working == null) working = new Model.SO_Preference
					{
						SO_FileID = file.ID,
						SO_OptionID = workingOption.ID,
						SO_ClassID = workingClass?.ID,
						PreferenceNo = preferenceNo++,
						CreatedOn = System.DateTime.UtcNow,
						CreatedBy = UserContext,
						EditedOn = System.DateTime.UtcNow,
						EditedBy = UserContext
					};
					else working.SO_ClassID = workingClass?.ID;
					if (!workingStudent.Preferences.Contains(working)) workingStudent.Preferences.Add(working);
				}
			}

			// function to remove preferences that do not exist anymore
			foreach (var item in existingStudents)
			{
				// First throws when a stored student has no imported student with the same Code.
				var importStudent = importStudents.First(a => a.Code == item.Student.Code);

				foreach (var subItem in item.Preferences.ToArray())
				{
					var workingOption = existingOptions.FirstOrDefault(a => a.ID == subItem.SO_OptionID);
					// Pairs each imported option with its subject by Key and finds the one
					// IsOption maps to this stored option, so a row is kept only if the import
					// still has that student and option pair.
					var importOption = importOptions.Join(importSubjects, a => a.SubjectID, a => a.Key, (a, b) => new { Option = a, Subject = b }).First(a => IsOption(workingOption, a.Option, a.Subject.Code)).Option;
					if (!importData.Any(a => a.StudentID == importStudent.Key && a.OptionID == importOption.OptionID))
					{
						item.Preferences.Remove(subItem);
					}
				}
			}
		}

		/// <summary>
		/// Each imported restriction names a student and a class. The option is the first stored
		/// option that has a class with that code, and each student holds one entry per option, so
		/// a later restriction on the same option replaces the class. A stored entry is removed
		/// once the import no longer pairs its student with its class.
		/// </summary>
		private async Task Import_CreateDoNotAssigns(
			Model.SO_File file,
			IEnumerable<SelteRia.Model.Student> importStudents,
			IEnumerable<SelteRia.Model.IOMapping.SchoolClass> importClasses,
			IEnumerable<SelteRia.Model.IOMapping.ClassRestriction> importData,
			TDSContext ctx)
		{
			var existingStudents = await ctx.SO_Students
				.Include(a => a.Student)
				.Include(a => a.DoNotAssigns)
				.Where(a => a.SO_FileID == file.ID)
				.ToArrayAsync();

			var existingOptions = await ctx.SO_Options
				.Include(a => a.Classes)
				.Where(a => a.SO_FileID == file.ID)
				.ToArrayAsync();

			foreach (var item in importData)
			{
				var importStudent = importStudents.First(a => a.Key == item.StudentID);
				var importClass = importClasses.FirstOrDefault(a => a.MyGuid == item.ClassID);

				var workingStudent = existingStudents.FirstOrDefault(a => a.Student.Code == importStudent.Code);
				var workingOption = existingOptions.FirstOrDefault(a => a.Classes.Any(b => b.Code == importClass.ClassCode));
				// A student or option not found among the stored rows is skipped instead of
				// failing.
				if (workingStudent == null || workingOption == null) continue;

				var workingClass = workingOption.Classes.FirstOrDefault(a => a.Code == importClass.ClassCode);
				var working = workingStudent.DoNotAssigns.FirstOrDefault(a => a.SO_OptionID == workingOption.ID);
				if (working == null) working = new Model.SO_DoNotAssign
				{
					SO_FileID = file.ID,
					SO_OptionID = workingOption.ID,
					SO_ClassID = workingClass.ID
				};
				working.SO_ClassID = workingClass.ID;
				if (!workingStudent.DoNotAssigns.Contains(working)) workingStudent.DoNotAssigns.Add(working);
			}

			// Gathers every stored class across all options, so an entry's class can be found by
			// ID.
			var existingClasses = existingOptions.SelectMany(a => a.Classes);
			// function to remove do not assigns that do not exist anymore
			foreach (var item in existingStudents)
			{
				var importStudent = importStudents.First(a => a.Code == item.Student.Code);

				foreach (var subItem in item.DoNotAssigns.ToArray())
				{
					var workingClass = existingClasses.FirstOrDefault(a => a.ID == subItem.SO_ClassID);
					// The import's class is found by the stored class's Code, and its MyGuid is
					// then checked against the restrictions.
					var importClass = importClasses.First(a => a.ClassCode == workingClass.Code);
					if (!importData.Any(a => a.StudentID == importStudent.Key && a.ClassID == importClass.MyGuid)) item.DoNotAssigns.Remove(subItem);
				}
			}
		}

		/// <summary>
		/// The one lookup the option, constraint and preference stages repeat: an imported option is the
		/// stored one of its option code, or, where it has none, of its subject's code and its subgrid.
		/// </summary>
		private static bool IsOption(Model.SO_Option option, SelteRia.Model.IOMapping.Option import, string subjectCode) =>
			option.Code == (string.IsNullOrEmpty(import.OptionCode) ? subjectCode : import.OptionCode) && (!string.IsNullOrEmpty(import.OptionCode) || option.Subgrid == import.SubgridNo);

		/// <summary>
		/// A null name gives null so the caller can fall back to the numeric code. Any name not
		/// listed becomes Resource.
		/// </summary>
		private Model.SO_ConstraintType? ConvertType(string type) => type switch
		 {
			 null => null,
			 "Resource" => Model.SO_ConstraintType.Resource,
			 "Join" => Model.SO_ConstraintType.Join,
			 "Exclusive Join" => Model.SO_ConstraintType.Exclusive_Join,
			 "Corresponding Lines" => Model.SO_ConstraintType.Corresponding_Lines,
			 "More Than" => Model.SO_ConstraintType.More_Than,
			 "Less Than" => Model.SO_ConstraintType.Less_Than,
			 "Equal To" => Model.SO_ConstraintType.Equal_To,
			 "Nominated" => Model.SO_ConstraintType.Nominated,
			 "Not Nominated" => Model.SO_ConstraintType.Not_Nominated,
			 _ => Model.SO_ConstraintType.Resource
		 };

		/// <summary>
		/// Codes 0 to 7 map to types and any other code becomes Resource. No code maps to
		/// Corresponding_Lines, which only the string form gives.
		/// </summary>
		private Model.SO_ConstraintType ConvertType(int type) => type switch
		{
			0 => Model.SO_ConstraintType.Not_Nominated,
			1 => Model.SO_ConstraintType.Nominated,
			2 => Model.SO_ConstraintType.Resource,
			3 => Model.SO_ConstraintType.More_Than,
			4 => Model.SO_ConstraintType.Less_Than,
			5 => Model.SO_ConstraintType.Equal_To,
			6 => Model.SO_ConstraintType.Join,
			7 => Model.SO_ConstraintType.Exclusive_Join,
			_ => Model.SO_ConstraintType.Resource
		};

		#endregion
		#endregion

		public override Dictionary<string, SelteRia.Model.NORLAVEX_Student> GetStudentLookup()
		{
			// Student lookups by code are not used for this file type.
			throw new Exception("Unsupported method");
		}

		public override Dictionary<string, SelteRia.Model.TDS_Subject> GetSubjectLookup()
		{
			// Subject lookups by code are not used for this file type.
			throw new Exception("Unsupported method");
		}
	}
}
