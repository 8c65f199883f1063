/*
 * Abstract base for managers of stored timetable data files (the TDF, SOF and DOF kinds). It
 * builds each instance's working path and token, opens managers by id or name, and lists managers
 * per school from the database. Publish, republish, depublish, recycle, restore and delete all
 * check the file's lock and block, add a block, call the subclass's abstract internal step, and
 * remove the block in a finally. Two independent locking layers exist: static in-process
 * semaphores that act only when IntensiveLockingEnabled is set, and cross-instance locks stored as
 * settings whose value names the owning machine. Dispose calls Close, so a manager used in a using
 * block or the Run helpers is closed after its job.
 */
using Microsoft.EntityFrameworkCore;
using System.ComponentModel;
using System.IO.Compression;
using System.Runtime.InteropServices;
using System.Threading;

using Microsoft.Extensions.Logging;
using Newtonsoft.Json;

using SelteRia.Business;
using SelteRia.DBData.Primary;
using SelteRia.Model;
using SelteRia.DBData.Primary.Model;

using ZenvaFen;
using ZenvaFen.Settings;

using static SelteRia.Model.TDS_SystemFileDetails;

using Log = System.Diagnostics.Trace;

namespace SelteRia.DataManagers;

/// <summary>
/// Base class for interacting with timetable data objects.
/// </summary>
public abstract class FileManager : IDisposable
{
	#region Properties.............................................................................

	/// <summary>
	/// The optional authentication session that this file manager adapter is running under.
	/// </summary>
	public Guid? AuthenticationSession { get; protected set; }

	/// <summary>
	/// The user context that this file adapter is running under.
	/// </summary>
	public int UserContext { get; protected set; }

	/// <summary>
	/// The filename of the wrapped file being accessed.
	/// </summary>
	public abstract string FileName { get; }

	/// <summary>
	/// The token that has been assigned to this file and can be used for storage identification.
	/// </summary>
	public abstract string FileIdentToken { get; }

	/// <summary>
	/// The filepath to the wrapped file being accessed.
	/// Note: If this file is on Azure Blob Storage and is not a V8 file, only the
	/// file name is returned rather than a path in the temporary folder.
	/// </summary>
	public string FilePath
	{
		// Builds the name from this instance's GUID plus the unpublished-form extension of
		// MaskVersion, or of GetFileVersion() when no mask is set. It puts that name under the
		// system temp folder unless Blob Storage mode is active for a non-V8 file. Example: in
		// Azure Blob mode with a V9 file the result is just "<guid><ext>"; in any other mode it is
		// "<temp>\<guid><ext>".
		get
		{
			string filename = _fileIdStamp.ToString() + GetFileExtension(MaskVersion.HasValue? MaskVersion.Value: GetFileVersion(), false);
			string rval;

			// The temp path is used in every persistence mode except Azure Blob Storage, and also
			// under Azure when the effective version is V8. Only non-V8 files in Azure get the
			// bare name.
			if (FileIO.FileAdapter.CurrentPersistenceMode != FileIO.FileAdapter.PersistenceMode.AzureBlobStorage || 
				(MaskVersion.HasValue ? MaskVersion.Value : GetFileVersion()) == FileVersion.V8)
			{
				rval = System.IO.Path.Combine(System.IO.Path.GetTempPath(), filename);
			}
			else
			{
				rval = filename;
			}

			return rval;
		}
	}

	/// <summary>
	/// The file token which is used to reference this file in Service Bus messages.
	/// </summary>
	public string FileToken { get { return _fileIdStamp.ToString(); } }

	/// <summary>
	/// The name (key) of the database connection string in the Web.Config file to use when
	/// accessing the database.
	/// </summary>
	public string ConnectionName { get; set; }

	/// <summary>
	/// The wrapping iteration folder that contains this file.
	/// </summary>
	public NORLAVEX_Folder Folder { get; protected set; }
	/// <summary>
	/// Set from a fresh GUID when each instance is created, so two managers opened on the same
	/// stored file have different FilePath and FileToken values. The storage identity comes from
	/// FileIdentToken, not from this field.
	/// </summary>
	private Guid _fileIdStamp = Guid.NewGuid();

	/// <summary>
	/// When set, the file manager and it's values will be following the rules for the given file version.
	/// Useful for conducting conversions between versions.
	/// 
	/// Not to be used for general applications as this can mean that transactions against the file can fail
	/// if the version is not what the manager thinks it is.
	/// </summary>
	public FileVersion? MaskVersion
	{
		// Null means "use GetFileVersion()". FilePath reads this on every access, so changing it
		// changes the path and extension returned from then on.
		get; set;
	}

	#endregion

	#region Construction...........................................................................

	/// <summary>
	/// Only records identity and logging context. Folder and MaskVersion are left unset, and the
	/// file stamp comes from its field initializer.
	/// </summary>
	public FileManager(int userContext, Guid? authenticationSession, ILogger logger, string connectionName = null)
	{
		_logger = logger;
		UserContext = userContext;
		AuthenticationSession = authenticationSession;
		ConnectionName = connectionName;
	}

	/// <summary>
	/// May be null; LogInfo and LogException test it before use and still write to Trace either
	/// way.
	/// </summary>
	protected ILogger _logger;
	public static readonly string[] V8Extensions = { ".pdofx", ".dofx", ".psfx", ".sofx", ".ptfx", ".tdfx" };

	public static void AppStartup(string appName = null)
	{
	}

	#endregion

	#region Locking State..........................................................................
				
	/// <summary>
	/// Guards _intensiveCurrent and _publishThreads for short sections only. Every acquisition in
	/// this class is paired with a Release in a finally.
	/// </summary>
	private static readonly SemaphoreSlim _intensiveLock = new SemaphoreSlim(1, 1);
	/// <summary>
	/// Serializes entry to LockPublishProcessing and UnlockPublishProcessing. In both methods it is
	/// taken before any other semaphore.
	/// </summary>
	private static readonly SemaphoreSlim _publishLock = new SemaphoreSlim(1, 1);
	/// <summary>
	/// The long-held exclusive slot. The publish locker and each LockIntensiveProcessing caller
	/// wait on it, and it is held until the matching Unlock call releases it, so publish processing
	/// and intensive processing exclude each other.
	/// </summary>
	private static SemaphoreSlim _lockObject = new SemaphoreSlim(1, 1);
	/// <summary>
	/// Guards the read of _publishThreads in UnlockPublishProcessing until the semaphores are
	/// released before any Join.
	/// </summary>
	private static readonly SemaphoreSlim _threadJoinSync = new SemaphoreSlim(1, 1);
	/// <summary>
	/// Threads registered as the publish locker. LockPublishProcessing adds only when the list is
	/// empty, so it holds at most one thread.
	/// </summary>
	private static readonly List<Thread> _publishThreads = new List<Thread>();
	/// <summary>
	/// Incremented before the caller waits on _lockObject, so it counts waiting intensive callers
	/// as well as the running one. It is changed only while _intensiveLock is held.
	/// </summary>
	private static int _intensiveCurrent = 0;
    
    /// <summary>
    /// Can intensive file processing be done at the same time or must it be exclusive.
    /// </summary>
    public static bool IntensiveLockingEnabled { get; set; }

    /// <summary>
    /// Static monitor objects, one per publish category, shared by every FileManager instance in
    /// the process. A lock on one category does not block work holding another.
    /// </summary>
    protected static readonly object _filePublish = new object();
    protected static readonly object _filePublishStudentGroup = new object();
	protected static readonly object _filePublishTDFXSOF = new object();
	protected static readonly object _filePublishTimetable = new object();
	protected static readonly object _filePublishStudentSet = new object();
    protected static readonly object _filePublishStudent = new object();
    protected static readonly object _filePublishSubject = new object();
    protected static readonly object _filePublishTeacher = new object();
    protected static readonly object _filePublishPreferenceGroup = new object();
    protected static readonly object _filePublishPreference = new object();
    protected static readonly object _filePublishPreferenceReceipt = new object();
    protected static readonly object _filePublishLine = new object();
    protected static readonly object _filePublishRoom = new object();
    protected static readonly object _filePublishDayPeriod = new object();
    protected static readonly object _filePublishCompletedSubjects = new object();
    protected static readonly object _filePublishClasses = new object();
    protected static readonly object _filePublishClassStudents = new object();
    protected static readonly object _filePublishClassEvents = new object();
    protected static readonly object _filePublishRestrictions = new object();
    protected static readonly object _filePublishConstraints = new object();
    protected static readonly object _filePublishMeetings = new object();
    protected static readonly object _filePublishYardDuties = new object();
    
    /// <summary>
    /// Static monitor objects, one per import category, shared across all instances in the same way
    /// as the publish objects above.
    /// </summary>
    protected static readonly object _lockStudentImport = new object();
    protected static readonly object _lockTeacherImport = new object();
    protected static readonly object _lockFacultyImport = new object();
    protected static readonly object _lockSubjectImport = new object();
    protected static readonly object _lockLineImport = new object();
    protected static readonly object _lockClassImport = new object();
    protected static readonly object _lockMeetingImport = new object();
    protected static readonly object _lockYardDutyImport = new object();
    
	/// <summary>
	/// Writes to System.Diagnostics.Trace always, and to the ILogger only when one was supplied.
	/// </summary>
	protected void LogInfo(string message)
	{
		Log.TraceInformation(message);
		if (_logger != null) _logger.LogInformation(message);
	}

	/// <summary>
	/// Same dual output as LogInfo, at error level.
	/// </summary>
	protected void LogException(string message)
	{
		Log.TraceError(message);
		if (_logger != null) _logger.LogError(message);
	}

	/// <summary>
	/// Called every time the publish process is called.  Ensures that a process cannot
	/// run when some other process is taking place.
	/// </summary>
	protected static async Task<bool> LockPublishProcessing()
	{
		// True tells the caller it became the publish locker and must later pass true to
		// UnlockPublishProcessing. With IntensiveLockingEnabled off it stays false and both
		// methods do nothing.
		bool retVal = false;

		if (IntensiveLockingEnabled)
		{
			try
			{
				// Order is _publishLock first, then _intensiveLock. A second caller arriving while
				// a thread is registered finds the list non-empty and returns false without
				// touching _lockObject.
				await _publishLock.WaitAsync();
				await _intensiveLock.WaitAsync();

				if (_publishThreads.Count() == 0)
				{
					_publishThreads.Add(Thread.CurrentThread);
					retVal = true;

					if (_lockObject != null)
					{
						// The wait timeout is the "ThreadTimeout" setting in minutes, with a
						// default of 5. _lockObject stays taken until UnlockPublishProcessing
						// releases it.
						await _lockObject.WaitAsync(new TimeSpan(TimeSpan.TicksPerMinute * Settings.GetSetting("ThreadTimeout", 5)));
					}
				}
			}
			finally
			{
				// _intensiveLock is released in the finally. _publishLock is released after the
				// try block ends.
				_intensiveLock.Release();
			}

			_publishLock.Release();
		}

		return retVal;
	}

	/// <summary>
	/// Complementary to the lockPublish() function, this function allows all other
	/// waiting threads to continue and ensures only one account
	/// is processing its publish tasks at a time.
	/// </summary>
	protected static async Task UnlockPublishProcessing(bool wasLocker)
	{
		// Removes the current thread from the registered list. If a different thread is still
		// registered, both semaphores are released first and then the caller blocks on Thread.Join
		// until that thread ends; otherwise it just releases them.
		if (IntensiveLockingEnabled)
		{
			await _publishLock.WaitAsync();
			await _threadJoinSync.WaitAsync();

			_publishThreads.Remove(Thread.CurrentThread);
			if (_publishThreads.Any())
			{
				Thread joinThread = _publishThreads[0];
				_threadJoinSync.Release();
				_publishLock.Release();

				// Join runs after both semaphores are released, so the joined thread can still
				// enter its own unlock call while this one waits.
				joinThread.Join();
			}
			else
			{
				_threadJoinSync.Release();
				_publishLock.Release();
			}

			// Pass the value LockPublishProcessing returned. _lockObject has a maximum count of 1,
			// so a Release when it is not held throws SemaphoreFullException.
			if (wasLocker && _lockObject != null)
			{
				_lockObject.Release();
			}
		}
	}

	/// <summary>
	/// When called, no other files can start intensive methods until the thread
	/// that called this finishes with it. UnlockIntensiveProcessing must be
	/// called af
	/// </summary>
	/// <returns></returns>
	public static async Task LockIntensiveProcessing()
	{
		// Increments the counter under the short lock and then waits for _lockObject outside it,
		// so other callers can register while one holds the slot. Each call must be matched by
		// exactly one UnlockIntensiveProcessing.
		if (IntensiveLockingEnabled)
		{
			try
			{
				await _intensiveLock.WaitAsync();
				++_intensiveCurrent;
			}
			finally
			{
				_intensiveLock.Release();
			}

			// _lockObject stays taken until UnlockIntensiveProcessing releases it.
			await _lockObject.WaitAsync(new TimeSpan(TimeSpan.TicksPerMinute * Settings.GetSetting("ThreadTimeout", 5)));
		}
	}

	/// <summary>
	/// Complementary to LockIntensiveProcessing.  When finished, call this method
	/// to allow other threads to become intensive.  May not actually finish intensive
	/// processing but will allow one other thread to start.
	/// </summary>
	/// <returns></returns>
	public static async Task UnlockIntensiveProcessing()
	{
		if (IntensiveLockingEnabled)
		{
			try
			{
				await _intensiveLock.WaitAsync();
				// The counter goes down, and the Release lets one waiter on _lockObject proceed,
				// whether it is an intensive caller or the publish locker.
				--_intensiveCurrent;

				_lockObject.Release();
			}
			finally
			{
				_intensiveLock.Release();
			}
		}
	}

	/// <summary>
	/// Used to lock the access to this file to only one instance of the service. Generated ID is stored in database with optional threadId.
	/// </summary>
	/// <param name="schoolId": The school partition that the file belongs to.></param>
	/// <param name="fileType": The file type as a char: ('TDF', 'SOF' etc.></param>
	/// <param name="fileId": The file's ID.></param>
	/// <param name="threadId": The thread ID to identify the requestor, defaults to zero>.
	/// <returns>True if database was locked and false if already locked.<returns>
	protected async Task<bool> DatabaseLock(int schoolId, int fileType, int fileId)
	{
		// Same lock with thread id 0. DatabaseUnlock's short overload also uses 0, so the two
		// short overloads pair up.
		return await DatabaseLock(schoolId, fileType, fileId, 0);
	}

	/// <summary>
	/// The key is "file-&lt;type&gt;-&lt;id&gt;" and the owner value is
	/// "&lt;MAC&gt;-&lt;threadId&gt;". Example: fileType 1, fileId 42, threadId 0 gives key
	/// "file-1-42" and value "&lt;mac&gt;-0". Returns true when the key is empty, already holds
	/// this owner, or holds another owner that has aged past 20 minutes; otherwise false.
	/// </summary>
	protected async Task<bool> DatabaseLock(int schoolId, int fileType, int fileId, int threadId)
	{
		bool retVal = false;
		string lockKey = "file-" + fileType + "-" + fileId;


		string macAddress = SettingsData.GetMACAddress() + "-" + threadId;

		string settingVal = await SettingsData.GetSetting(schoolId, lockKey, UserContext);
		if (string.IsNullOrEmpty(settingVal))
		{
			LogInfo("Locking database for file: " + fileType + "-" + fileId + " on instance: " + macAddress);
			await SettingsData.AddSetting(schoolId, lockKey, macAddress, UserContext);
			retVal = true;
		}
		else if (settingVal == macAddress)
		{
			LogInfo("Retained lock for file: " + fileType + "-" + fileId + " on instance: " + macAddress);
			// The owner's own value is written again and the call still reports success.
			await SettingsData.AddSetting(schoolId, lockKey, macAddress, UserContext);
			retVal = true;
		}
		else
		{
			var settingAge = await SettingsData.GetSettingAge(schoolId, lockKey, UserContext);
			// Strictly greater than 20: a lock aged 25 minutes is taken over, while one aged
			// exactly 20 still blocks. A takeover removes the old setting before writing the new
			// owner.
			if (settingAge.TotalMinutes > 20)
			{
				LogInfo("Timing out database lock for file: " + fileType + "-" + fileId + " on instance: " + macAddress);

				await SettingsData.RemoveSetting(schoolId, lockKey, UserContext);
				await SettingsData.AddSetting(schoolId, lockKey, macAddress, UserContext);
				retVal = true;
			}
		}

		return retVal;
	}

	protected async Task DatabaseUnlock(int schoolId, int fileType, int fileId)
	{
		await DatabaseUnlock(schoolId, fileType, fileId, 0);
	}

	/// <summary>
	/// Removes the key only when it still holds this machine-and-thread value. A holder whose lock
	/// was taken over after the timeout leaves the new owner's lock alone. threadId must match the
	/// value used when locking.
	/// </summary>
	protected async Task DatabaseUnlock(int schoolId, int fileType, int fileId, int threadId)
	{
		string lockKey = "file-" + fileType + "-" + fileId;
		string settingVal = await SettingsData.GetSetting(schoolId, lockKey, UserContext);

		string macAddress = SettingsData.GetMACAddress() + "-" + threadId;
		if (settingVal == macAddress) await SettingsData.RemoveSetting(schoolId, lockKey, UserContext);
	}

	/// <summary>
	/// Globally lock all files
	/// </summary>
	/// <param name="userContext">Data context</param>
	/// <returns></returns>
	public static async Task<bool> DatabaseLock(int userContext)
	{
		bool retVal = false;
		string lockKey = "publish-locking";

		string macAddress = SettingsData.GetMACAddress();

		string settingVal = await SettingsData.GetSetting(0, lockKey, userContext);
		if (string.IsNullOrEmpty(settingVal))
		{
			Log.TraceInformation("Locking database for instance: " + macAddress);
			await SettingsData.AddSetting(0, lockKey, macAddress, userContext);
			retVal = true;
		}
		else if (settingVal == macAddress)
		{
			Log.TraceInformation("Retained lock for instance: " + macAddress);
			await SettingsData.AddSetting(0, lockKey, macAddress, userContext);
			retVal = true;
		}
		else
		{
			var settingAge = await SettingsData.GetSettingAge(0, lockKey, userContext);
			if (settingAge.TotalMinutes > 20)
			{
				Log.TraceInformation("Timing out database lock for instance: " + macAddress);

				await SettingsData.RemoveSetting(0, lockKey, userContext);
				await SettingsData.AddSetting(0, lockKey, macAddress, userContext);
				retVal = true;
			}
		}

		return retVal;
	}

	/// <summary>
	/// The parameter is passed where the other calls pass the user context. Only the machine
	/// holding the lock removes it.
	/// </summary>
	public static async Task DatabaseUnlock(int dataContext)
	{
		string lockKey = "publish-locking";
		string settingVal = await SettingsData.GetSetting(0, lockKey, dataContext);

		string macAddress = SettingsData.GetMACAddress();
		if (settingVal == macAddress)
		{
			await SettingsData.RemoveSetting(0, lockKey, dataContext);
		}
	}

	#endregion

	#region Abstract & Virtual Properties...........................................................

	/// <summary>
	/// TestLocking treats true from FileLockStatus as "locked by another account or session" and
	/// true from FileBlockStatus as "a blocking operation is running".
	/// </summary>
	protected abstract Task<bool>		FileLockStatus();
	protected abstract Task<bool>		FileBlockStatus();
	protected abstract Task			    AddFileBlock();
	protected abstract Task			    RemoveFileBlock();
	
	/// <summary>
	/// Read by FilePath whenever MaskVersion is null.
	/// </summary>
	protected abstract FileVersion		GetFileVersion();
	protected abstract string			GetFileExtension(FileVersion version, bool isPublished);

	/// <summary>
	/// Called by the public wrappers below only after TestLocking passes and AddFileBlock runs, and
	/// always followed by RemoveFileBlock.
	/// </summary>
	protected abstract Task     		PublishInternal();
	protected abstract Task     		RepublishInternal();
	protected abstract Task     		DepublishInternal();
	protected abstract Task     		RecycleInternal();
	protected abstract Task     		RestoreInternal();
	protected abstract Task     		DeleteInternal();

	public abstract Task RemovePublishAction();

	public abstract Task<byte[]>		Get();
	public abstract Task<byte[]>		GetCompressed();
	protected abstract Task<FileManager>MoveInternal(int folderId);
	protected abstract Task<FileManager>MoveToSourceInternal();
	public abstract Task<FileManager>	Copy(int folderId, string overwriteName = null);
	public abstract Task<FileManager>	Copy(int folderId, string newFileName, string overwriteName = null);
	public abstract Task<FileManager>	CopyToSource();
	public abstract Task<FileManager>	CopyToSource(string newFileName, string overwriteName = null);
	public abstract Task				Rename(string name);
	public abstract Task				UpdateContainer();

	public abstract Dictionary<string, NORLAVEX_Student>		GetStudentLookup();
	public abstract Dictionary<string, TDS_Subject>		GetSubjectLookup();

	/// <summary>
	/// Called by Dispose, so it runs at the end of every using block and Run helper.
	/// </summary>
	public abstract void				Close();

	/// <summary>
	/// Checks lock and block status but, unlike Publish, adds no block of its own around the move.
	/// </summary>
	public async Task<FileManager>	Move(int folderId)
	{
		await TestLocking();
		return await MoveInternal(folderId);
	}

	public async Task<FileManager>	MoveToSource()
	{
		await TestLocking();
		return await MoveToSourceInternal();
	}

	#endregion

	#region DataFile Management....................................................................

	/// <summary>
	/// Dispatches on file type and returns null for any other type. The required session Guid
	/// widens to Guid?. connectionName is forwarded only for timetable files, and the SOF and DOF
	/// factories get their default of null.
	/// </summary>
	public static FileManager GetFile(SystemFileType type, int fileId, int userContext, Guid authenticationSession, ILogger logger, string connectionName = null)
	{
		switch (type)
		{
			case SystemFileType.TimetableFile:
				return GetTDF(fileId, userContext, logger, authenticationSession, connectionName);

			case SystemFileType.StudentOptionsFile:
				return GetSOF(fileId, userContext, logger, authenticationSession);

			case SystemFileType.DailyOrganiserFile:
				return GetDOF(fileId, userContext, logger, authenticationSession);

			default:
				return null;
		}
	}

	/// <summary>
	/// One job on a manager just opened (a GetTDF/GetSOF/GetDOF factory), closing the manager after it as the
	/// SystemIO jobs' using blocks do.
	/// </summary>
	public static async Task<TResult> Run<TManager, TResult>(TManager manager, Func<TManager, Task<TResult>> job) where TManager : FileManager
	{
		// Awaiting inside the using means the manager is disposed, and so closed, after the job's
		// task finishes or throws, not when the task is created.
		using (manager)
			return await job(manager);
	}

	public static async Task Run<TManager>(TManager manager, Func<TManager, Task> job) where TManager : FileManager
	{
		// Same disposal rule for jobs that return no value.
		using (manager)
			await job(manager);
	}

	#region Static Factories

	#region Student Options File

	public static SOFFileManager GetSOF(int fileId, int userContext, ILogger logger, Guid? authenticationSession = null, string connectionName = null)
	{
		return GetSOF(fileId, false, userContext, logger, authenticationSession, connectionName);
	}

	public static SOFFileManager GetSOF(int fileId, bool withData, int userContext, ILogger logger, Guid? authenticationSession = null, string connectionName = null)
	{
		// Only constructs the manager; which data loads and when is up to the SOFFileManager
		// constructor.
		return new SOFFileManager(fileId, withData, userContext, authenticationSession, logger, connectionName);
	}

	public static SOFFileManager GetSOF(string fileName, int folderId, int userContext, ILogger logger, Guid? authenticationSession = null, string connectionName = null)
	{
		return GetSOF(fileName, folderId, false, userContext, logger, authenticationSession, connectionName);
	}

	public static SOFFileManager GetSOF(string fileName, int folderId, bool withData, int userContext, ILogger logger, Guid? authenticationSession = null, string connectionName = null)
	{
		return new SOFFileManager(fileName, folderId, withData, userContext, authenticationSession, logger, connectionName);
	}

	public static async Task<SOFFileManagerCollection> GetSOFList(int schoolId, bool notRecycled, int userContext, ILogger logger, Guid? authenticationSession = null, string connectionName = null)
	{
		return await GetSOFList(schoolId, null, notRecycled, userContext, logger, authenticationSession, connectionName);
	}

	/// <summary>
	/// The access check runs before any query. notRecycled true keeps rows with no RecycledOn;
	/// false keeps only recycled rows. A null folderId matches every folder.
	/// </summary>
	public static async Task<SOFFileManagerCollection> GetSOFList(int schoolId, int? folderId, bool notRecycled, int userContext, ILogger logger, Guid? authenticationSession = null, string connectionName = null)
	{
		SOFFileManagerCollection sofList = new SOFFileManagerCollection();
		await DataAccessSecurity.CheckSchoolAccess(schoolId, userContext);

		using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary, false, false))
		{
            // The id query is enumerated while the context is open. Each match gets a new manager
            // opened without data, using the given connection name.
            foreach (int id in db.SOFXes.Where(p => p.SchoolID.Equals(schoolId) &&
													p.RecycledOn.HasValue != notRecycled &&
													(!folderId.HasValue || p.FolderID == folderId)).Select(p => p.ID))
			{
				sofList.Add(new SOFFileManager(id, false, userContext, authenticationSession, logger, connectionName));
			}
		}

		return sofList;
	}

	/// <summary>
	/// Ids with no matching row are skipped silently. Each matching row yields one manager,
	/// regardless of duplicates in sofIds. No connection name is passed, so each manager gets null.
	/// </summary>
	public static async Task<SOFFileManagerCollection> GetSOFList(int[] sofIds, int userContext, ILogger logger, Guid? authenticationSession = null)
	{
		SOFFileManagerCollection sofList = new SOFFileManagerCollection();
		await DataAccessSecurity.CheckSOFAccess(sofIds, userContext);

		using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary, false, false))
		{
			foreach (int id in db.SOFXes.Where(p => sofIds.Contains(p.ID)).Select(p => p.ID))
			{
				sofList.Add(new SOFFileManager(id, false, userContext, authenticationSession, logger));
			}
		}

		return sofList;
	}

	#endregion

	#region TDF File

	public static TDFFileManager GetTDF(int fileId, int userContext, ILogger logger, Guid? authenticationSession = null, string connectionName = null)
	{
		return GetTDF(fileId, false, userContext, logger, authenticationSession, connectionName);
	}

	public static TDFFileManager GetTDF(int fileId, bool withData, int userContext, ILogger logger, Guid? authenticationSession = null, string connectionName = null)
	{
		return new TDFFileManager(fileId, false, userContext, authenticationSession, logger, connectionName);
	}

	public static TDFFileManager GetTDF(string fileName, int folderId, int userContext, ILogger logger, Guid? authenticationSession = null, string connectionName = null)
	{
		return GetTDF(fileName, folderId, false, userContext, logger, authenticationSession, connectionName);
	}

	public static TDFFileManager GetTDF(string fileName, int folderId, bool withData, int userContext, ILogger logger, Guid? authenticationSession = null, string connectionName = null)
	{
		return new TDFFileManager(fileName, folderId, withData, userContext, authenticationSession, logger, connectionName);
	}

	public static async Task<TDFFileManagerCollection> GetTDFList(int schoolId, bool notRecycled, int userContext, ILogger logger, Guid? authenticationSession = null, string connectionName = null)
	{
		return await GetTDFList(schoolId, null, notRecycled, userContext, logger, authenticationSession, connectionName);
	}

	/// <summary>
	/// Same filtering rules as the SOF list: recycled state chosen by notRecycled, and folder
	/// optional.
	/// </summary>
	public static async Task<TDFFileManagerCollection> GetTDFList(int schoolId, int? folderId, bool notRecycled, int userContext, ILogger logger, Guid? authenticationSession = null, string connectionName = null)
	{
		TDFFileManagerCollection tdfList = new TDFFileManagerCollection();
		await DataAccessSecurity.CheckSchoolAccess(schoolId, userContext);

		using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary, false, false))
		{
            foreach (int id in db.TDFXes.Where(p => p.SchoolID.Equals(schoolId) &&
													p.RecycledOn.HasValue != notRecycled &&
													(!folderId.HasValue || p.FolderID == folderId)).Select(p => p.ID))
			{
				tdfList.Add(new TDFFileManager(id, false, userContext, authenticationSession, logger, connectionName));
			}
		}

		return tdfList;
	}

	/// <summary>
	/// Filters on the folder's Published flag instead of a folder id, with the same recycled-state
	/// rule.
	/// </summary>
	public static async Task<TDFFileManagerCollection> GetPublishedTDFList(int schoolId, bool notRecycled, int userContext, ILogger logger, Guid? authenticationSession = null, string connectionName = null)
	{
		TDFFileManagerCollection tdfList = new TDFFileManagerCollection();
		await DataAccessSecurity.CheckSchoolAccess(schoolId, userContext);

		using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary, false, false))
		{
			foreach (int id in db.TDFXes.Where(p => p.SchoolID.Equals(schoolId) &&
													p.RecycledOn.HasValue != notRecycled &&
													p.Folder.Published).Select(p => p.ID))
			{
				tdfList.Add(new TDFFileManager(id, false, userContext, authenticationSession, logger, connectionName));
			}
		}

		return tdfList;
	}

	#endregion

	#region DOF File

	public static DOFFileManager GetDOF(int fileId, int userContext, ILogger logger, Guid? authenticationSession = null, string connectionName = null)
	{
		return GetDOF(fileId, false, userContext, logger, authenticationSession, connectionName);
	}

	public static DOFFileManager GetDOF(int fileId, bool withData, int userContext, ILogger logger, Guid? authenticationSession = null, string connectionName = null)
	{
		return new DOFFileManager(fileId, withData, userContext, authenticationSession, logger, connectionName);
	}

	public static DOFFileManager GetDOF(string fileName, int folderId, int userContext, ILogger logger, Guid? authenticationSession = null, string connectionName = null)
	{
		return GetDOF(fileName, folderId, false, userContext, logger, authenticationSession, connectionName);
	}

	public static DOFFileManager GetDOF(string fileName, int folderId, bool withData, int userContext, ILogger logger, Guid? authenticationSession = null, string connectionName = null)
	{
		return new DOFFileManager(fileName, folderId, withData, userContext, authenticationSession, logger, connectionName);
	}

	public static async Task<DOFFileManagerCollection> GetDOFList(int schoolId, bool notRecycled, int userContext, ILogger logger, Guid? authenticationSession = null, string connectionName = null)
	{
		return await GetDOFList(schoolId, null, notRecycled, userContext, logger, authenticationSession, connectionName);
	}

	/// <summary>
	/// Decompresses the archive and stores each entry by its extension, awaiting each Add in turn.
	/// Every entry name is added to the result whatever its extension, so the list also includes
	/// entries no branch stored.
	/// </summary>
	public static async Task<IEnumerable<string>> AddZIP(int schoolId, int folderId, byte[] fileData, string fileName, int userContext, Guid authenticationSession, ILogger logger)
	{
		Dictionary<string, MemoryStream> decompressData = UtilityMethods.DecompressByteStreamByZIP(fileName, fileData);

		List<string> fileNames = new List<string>();

		foreach (KeyValuePair<string, MemoryStream> entry in decompressData)
		{
			entry.Value.Position = 0;

			// Lower-casing makes the match case-insensitive; for example "A.TDF9" yields ".tdf9".
			switch (System.IO.Path.GetExtension(entry.Key).ToLower())
			{
				case ".tdf9":
				case ".ptf9":
					await TDFFileManager.Add(schoolId, folderId, entry.Value.ToArray(), null, null, entry.Key, entry.Key, FileVersion.V9, userContext, authenticationSession, logger);
					break;

				case ".tfx":
				case ".ptx":
				case ".ptfx":
					// These three extensions are all stored as V10 timetable files, while ".tdf9"
					// and ".ptf9" above are stored as V9.
					await TDFFileManager.Add(schoolId, folderId, entry.Value.ToArray(), null, null, entry.Key, entry.Key, FileVersion.V10, userContext, authenticationSession, logger);
					break;

				case ".dof9":
					await DOFFileManager.Add(schoolId, folderId, entry.Value.ToArray(), null, null, entry.Key, entry.Key, FileVersion.V9, userContext, authenticationSession, logger);
					break;

				case ".sof9":
					break;

				case ".sfx":
					break;
			}
			fileNames.Add(entry.Key);
		}

		return fileNames;
	}

	/// <summary>
	/// Same filtering rules as the SOF and TDF lists, producing DOF managers opened without data.
	/// </summary>
	public static async Task<DOFFileManagerCollection> GetDOFList(int schoolId, int? folderId, bool notRecycled, int userContext, ILogger logger, Guid? authenticationSession = null, string connectionName = null)
	{
		DOFFileManagerCollection dofList = new DOFFileManagerCollection();
		await DataAccessSecurity.CheckSchoolAccess(schoolId, userContext);

		using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary, false, false))
		{
            foreach (int id in db.DOFs.Where(p => p.SchoolID.Equals(schoolId) &&
													p.RecycledOn.HasValue != notRecycled &&
													(!folderId.HasValue || p.FolderID == folderId)).Select(p => p.ID))
			{
				dofList.Add(new DOFFileManager(id, false, userContext, authenticationSession, logger, connectionName));
			}
		}

		return dofList;
	}

	#endregion

	#endregion
	#endregion

	#region Publish/Block Management..............................................................

	/// <summary>
	/// Used to test whether the file manager is allowed to access the file.
	/// </summary>
	protected async Task TestLocking(bool ignoreBlocks = false)
	{
		if (await FileLockStatus()) throw new AccessViolationException("This file is locked by another account or session and cannot be modified");
		if (!ignoreBlocks && await FileBlockStatus())
			throw new Exception("This file currently has a blocking operation being performed on it, please try again later.");
	}

	/// <summary>
	/// Publish this file and start the cascade process.
	/// </summary>
	public async Task Publish()
	{
		LogInfo("Publish requested");
		// TestLocking is outside the try, so a locked or blocked file throws before any block is
		// added and RemoveFileBlock is not called.
		await TestLocking();
		try
		{
			await AddFileBlock();

			await PublishInternal();
		}
		finally
		{
			// Runs whether PublishInternal succeeds or throws, so a failed publish does not leave
			// the file blocked.
			await RemoveFileBlock();
		}
	}

	/// <summary>
	/// Republish this file and start the cascade process.
	/// </summary>
	public async Task Republish()
	{
		// Same check, block, internal step, unblock sequence as Publish.
		LogInfo("Republish requested");
		await TestLocking();
		try
		{
			await AddFileBlock();

			await RepublishInternal();
		}
		finally
		{
			await RemoveFileBlock();
		}
	}

	/// <summary>
	/// Depublish this file.
	/// </summary>
	public async Task Depublish()
	{
		// Same sequence as Publish, wrapping DepublishInternal.
		LogInfo("Depublish requested");
		await TestLocking();
		try
		{
			await AddFileBlock();

			await DepublishInternal();
		}
		finally
		{
			await RemoveFileBlock();
		}
	}

	public async Task Recycle()
	{
		// Same sequence as Publish but with no log line; Restore and Delete below also omit it.
		await TestLocking();
		try
		{
			await AddFileBlock();

			await RecycleInternal();
		}
		finally
		{
			await RemoveFileBlock();
		}
	}

	public async Task Restore()
	{
		await TestLocking();
		try
		{
			await AddFileBlock();

			await RestoreInternal();
		}
		finally
		{
			await RemoveFileBlock();
		}
	}

	public async Task Delete()
	{
		await TestLocking();
		try
		{
			await AddFileBlock();

			await DeleteInternal();
		}
		finally
		{
			await RemoveFileBlock();
		}

		// Reached only when DeleteInternal did not throw. It sends "Cleanup:<Database
		// claim>:<FileIdentToken>" to the queue named by the "ServiceBusQueue_Cleanup" setting,
		// which defaults to an empty name.
		string queueName = Settings.GetSetting("ServiceBusQueue_Cleanup", "");
		await ServiceBus.SendMessage(queueName, "Cleanup:" + ZenvaFen.Session.SessionAccess.GetClaim("Database") + ":" + FileIdentToken);
	}

	#endregion
	
	#region File Version Management................................................................

	/// <summary>
	/// Accepts V8, V9 and V10 and throws for any other value.
	/// </summary>
	public void CheckFileVersion(FileVersion version)
	{
		if (version != FileVersion.V8 &&
			version != FileVersion.V9 &&
			version != FileVersion.V10)
		{
			throw new Exception("The given file version is invalid");
		}
	}

	#endregion

	#region As Type.................................................................................

	// Lets a client who is using a result with a base class convert it to the
	// specified type without consequence.
	//
	public T AsType<T>() where T : FileManager
	{
		// The result comes from whichever TypeConverter TypeDescriptor associates with T, so its
		// behaviour depends on the converter registered for that type.
		var tc = TypeDescriptor.GetConverter(typeof(T));
		if (tc != null)
		{
			return (T)tc.ConvertFrom(this);
		}
		else return default(T);
	}

	#endregion

	#region IDisposable Methods.....................................................................

	/// <summary>
	/// Only calls Close, so disposal behaves exactly as the subclass's Close does.
	/// </summary>
	public void Dispose()
	{
		Close();
	}
	#endregion
}
