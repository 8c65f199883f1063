/*
 * Manages TDF timetable files, whose metadata sits in TDFX database rows and whose bytes live in
 * Azure blob storage. It maps file versions to draft and published extensions and back. Loading
 * finds a row by id or by name and folder, fetches the blob when data is requested, and falls back
 * to a blank template when the blob is gone. Recycle folders and block flags are kept in the
 * database and settings. Publishing to a standard folder runs one import step per call, keyed on
 * PublishStatus, so a caller must call it repeatedly until the status returns to Normal.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using SelteRia.Business;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;
using SelteRia.FileIO.ReaderWriters;
using SelteRia.Logging;
using SelteRia.Model;
using static SelteRia.Model.Stateful;
using ZenvaFen;

namespace SelteRia.DataManagers;

public partial class TDFFileManager : DataFileManager<TDF, TDFFileReaderWriter>
{
    /// <summary>
    /// Builds a manager with no file attached; the static Add and NewManager use this form to
    /// create new files.
    /// </summary>
    public TDFFileManager(int userContext, Guid? authenticationSession, ILogger logger, string? connectionName = null) :
        base(Business.ImportExport.FileType.TDF, userContext, authenticationSession, logger, connectionName) { }

    /// <summary>
    /// Builds a manager for an existing file found by its id; withData decides whether the file
    /// bytes are loaded as well as the row.
    /// </summary>
    public TDFFileManager(int fileId, bool withData, int userContext, Guid? authenticationSession, ILogger logger, string? connectionName = null) :
        base(fileId, Business.ImportExport.FileType.TDF, withData, userContext, authenticationSession, logger, connectionName) { }

    /// <summary>
    /// Builds a manager for an existing file found by name within one folder, instead of by id.
    /// </summary>
    public TDFFileManager(string fileName, int folderId, bool withData, int userContext, Guid? authenticationSession, ILogger logger, string? connectionName = null) :
        base(fileName, folderId, Business.ImportExport.FileType.TDF, withData, userContext, authenticationSession, logger, connectionName) { }

    /// <summary>
    /// Falls back to an empty string while no container is loaded, so callers never get null.
    /// </summary>
    public override string FileName => DataContainer?.DisplayName ?? "";
    /// <summary>
    /// Reads DataContainer.ID without a null check, so the token can only be built once a container
    /// is set.
    /// </summary>
    public override string FileIdentToken => $"TDF:{DataContainer.ID}";

    protected override string GetStrippedName(string name)
    {
        // Drops the directory and only the last extension, so "plan.v2.tdf9" becomes "plan.v2".
        return System.IO.Path.GetFileNameWithoutExtension(name);
    }

    protected override string GetFileExtension(TDS_SystemFileDetails.FileVersion version, bool isPublished)
    {
        // Each version has a draft and a published extension; the default branch covers V10 and
        // any version not listed, for example V10 published gives ".ptx".
        switch (version)
        {
            case TDS_SystemFileDetails.FileVersion.V8:
                return isPublished ? ".ptfx" : ".tdfx";
            case TDS_SystemFileDetails.FileVersion.V9:
                return isPublished ? ".ptf9" : ".tdf9";
            default:
                return isPublished ? ".ptx" : ".tfx";
        }
    }

    protected override TDS_SystemFileDetails.FileVersion? GetExtensionVersion(string extension)
    {
        // Lowercases first so ".TDF9" also matches; draft and published extensions map to the same
        // version, and an unknown extension gives null. Round trip: V9 draft gives ".tdf9", which
        // maps back to V9.
        switch (extension.ToLower())
        {
            case ".ptfx":
            case ".tdfx":
                return TDS_SystemFileDetails.FileVersion.V8;
            case ".ptf9":
            case ".tdf9":
                return TDS_SystemFileDetails.FileVersion.V9;
            case ".ptx":
            case ".tfx":
                return TDS_SystemFileDetails.FileVersion.V10;
        }
        return null;
    }

    protected override async Task<bool> GetFileRecycledOrDeleted()
    {
        var result = false;
        using (var db = new TDSContext(TDSContext.ConnectionType.Primary))
        {
            // Counts rows with this id that have no RecycledOn; zero means recycled, and a row
            // that no longer exists also yields true.
            result = await db.TDFXes.Where(p => p.ID.Equals(FileID) && !p.RecycledOn.HasValue).CountAsync() == 0;
        }
        return result;
    }

    protected override async Task<bool> DoesFolderHaveMatchingFile(int folderId)
    {
        // Uses the Background connection, unlike most other queries here, which use Primary.
        using (var db = new TDSContext(TDSContext.ConnectionType.Background))
        {
            // Excludes the file's own id so the file never counts as a clash with itself; only an
            // exact name match in the target folder counts.
            var dataLine = await db.TDFXes.Where(p => p.Name == DataContainer.Name && p.FolderID == folderId  && p.ID != DataContainer.ID).FirstOrDefaultAsync();
            return dataLine != null;
        }
    }

    protected override async Task<TDF> NewDataContainer()
    {
        // Has no await; it returns an in-memory container flagged IsNew, which nothing has saved
        // yet.
        return new TDF { IsNew = true };
    }

    protected override async Task<TDF?> LoadDataContainer()
    {
        using (var db = new TDSContext(TDSContext.ConnectionType.Primary))
        {
            // WithData picks the projection, so the heavier load is only used when the file bytes
            // are wanted.
            var data = await db.TDFXes.Where(a => a.ID == FileID).Select(WithData ? TDF.WithDataLoad : TDF.WithoutDataLoad).FirstOrDefaultAsync();
            if (data != null)
            {
                // The blob is only fetched when data was asked for and the row has a storage
                // token; otherwise FileData is left as the projection set it.
                if (WithData && data.StorageToken != null)
                {
                    try
                    {
                        data.FileData = await ZenvaFen.Azure.StorageManagement.GetSchoolPermenantBlob(data.SchoolID, data.StorageToken.ToString(), await AzureStorage.GetConnString(data.SchoolID));
                    }
                    catch (Microsoft.WindowsAzure.Storage.StorageException ex)
                    {
                        // A missing blob is matched by message text and replaced with the blank
                        // template for the row's stored version; any other storage error is
                        // rethrown.
                        if (ex.Message == "The specified blob does not exist.")
                        {
                            data.FileData = GetVersionTemplate((TDS_SystemFileDetails.FileVersion)data.Version);
                        }
                        else
                            throw;
                    }
                }
                // The loaded row is wrapped in a new TDF before SetFile; the returned value comes
                // from GetDetails whether or not a row was found.
                await SetFile(new TDF(data));
            }
        }
        return GetDetails();
    }

    /// <summary>
    /// Same flow as the id-based load, but looked up by name and folder; if several rows match,
    /// FirstOrDefault takes one with no ordering.
    /// </summary>
    protected override async Task<TDF?> LoadDataContainer(string fileName, int folderId)
    {
        using (var db = new TDSContext(TDSContext.ConnectionType.Primary))
        {
            var data = await db.TDFXes.Where(a => a.Name == fileName && a.FolderID == folderId)
                .Select(WithData ? TDF.WithDataLoad : TDF.WithoutDataLoad).FirstOrDefaultAsync();
            if (data != null)
            {
                if (WithData && data.StorageToken != null)
                {
                    try
                    {
                        data.FileData = await ZenvaFen.Azure.StorageManagement.GetSchoolPermenantBlob(data.SchoolID, data.StorageToken.ToString(), await AzureStorage.GetConnString(data.SchoolID));
                    }
                    catch (Microsoft.WindowsAzure.Storage.StorageException ex)
                    {
                        if (ex.Message == "The specified blob does not exist.")
                        {
                            data.FileData = GetVersionTemplate((TDS_SystemFileDetails.FileVersion)data.Version);
                        }
                        else
                            throw;
                    }
                }
                await SetFile(new TDF(data));
            }
        }
        return GetDetails();
    }

    protected override async Task CheckFileAccess()
    {
        // Access checking is handed to DataAccessSecurity with the file id and user context.
        await DataAccessSecurity.CheckListForTDFX(FileID, UserContext);
    }

    /// <summary>
    /// Only V8, V9 and V10 have templates; any other version throws, although GetFileExtension
    /// gives such versions the V10 extensions.
    /// </summary>
    protected override byte[] GetVersionTemplate(TDS_SystemFileDetails.FileVersion version)
    {
        switch (version)
        {
            case TDS_SystemFileDetails.FileVersion.V8:
                return SystemIO.GetBlankTDFX();
            case TDS_SystemFileDetails.FileVersion.V9:
                return SystemIO.GetBlankTDF9();
            case TDS_SystemFileDetails.FileVersion.V10:
                return SystemIO.GetBlankTFX();
            default:
                throw new Exception("The given version cannot be supported by TD files");
        }
    }

    /// <summary>
    /// The factory overloads pass no connectionName, so the new manager gets the constructor's
    /// default.
    /// </summary>
    protected override DataFileManager<TDF, TDFFileReaderWriter> NewManager(int userContext, Guid? authenticationSession, ILogger logger)
    {
        return new TDFFileManager(userContext, authenticationSession, logger);
    }

    protected override DataFileManager<TDF, TDFFileReaderWriter> NewManager(int fileId, bool withData, int userContext, Guid? authenticationSession, ILogger logger)
    {
        return new TDFFileManager(fileId, withData, userContext, authenticationSession, logger);
    }

    protected override DataFileManager<TDF, TDFFileReaderWriter> NewManager(string fileName, int folderId, bool withData, int userContext, Guid? authenticationSession, ILogger logger)
    {
        return new TDFFileManager(fileName, folderId, withData, userContext, authenticationSession, logger);
    }

    /// <summary>
    /// Creates a short-lived manager and disposes of it once the instance Add completes.
    /// </summary>
    public static async Task<TDF> Add(int schoolId, int folderId, byte[]? fileData, string? fileHash, Guid? storageToken, string fileName, string displayName,
        TDS_SystemFileDetails.FileVersion fileVersion, int userContext, Guid authenticationSession, ILogger logger, string? overwriteName = null)
    {
        using (var manager = new TDFFileManager(userContext, authenticationSession, logger))
        {
            return await manager.Add(schoolId, folderId, fileData, fileHash, storageToken, fileName, displayName, fileVersion, overwriteName);
        }
    }

    /// <summary>
    /// Decompresses the encoded bytes first, then adds them with no hash or storage token.
    /// </summary>
    public static async Task<TDF> AddCompressed(int schoolId, int folderId, byte[]? fileData,
        string fileName, string displayName, TDS_SystemFileDetails.FileVersion fileVersion, int userContext, Guid authenticationSession, ILogger logger, string? overwriteName = null)
    {
        return await Add(schoolId, folderId, UtilityMethods.DecompressEncodedByteStream(fileName, fileData),
            null, null, fileName, displayName, fileVersion, userContext, authenticationSession, logger, overwriteName);
    }

    /// <summary>
    /// Creates a V9 file from the blank template, then marks it published straight away.
    /// </summary>
    public override async Task<TDF> AddBlank(int schoolId, int folderId, string fileName, string displayName)
    {
        var result = await Add(schoolId, folderId, SystemIO.GetBlankTDF9(), null, null, fileName, displayName,
            TDS_SystemFileDetails.FileVersion.V9, null);
        await SetPublished();
        return result;
    }

    /// <summary>
    /// Inserts at most one source-folder record per file, so recycling twice keeps the first folder
    /// recorded.
    /// </summary>
    protected override async Task AddRecycleSourceFolder()
    {
        using (var db = new TDSContext(TDSContext.ConnectionType.Primary))
        {
            if (db.RecycledTDFXSourceFolders.Where(p => p.TDFXID.Equals(FileID)).Count() == 0)
            {
                db.RecycledTDFXSourceFolders.Add(new RecycledTDFXSourceFolder()
                {
                    TDFXID = FileID!,
                    FolderID = Folder.ID
                });
                await db.SaveChangesAsync();
            }
        }
    }

    /// <summary>
    /// FirstOrDefaultAsync on an int gives 0 when no record exists, so 0 means no source folder was
    /// recorded.
    /// </summary>
    protected override async Task<int> GetRecycleSourceFolder()
    {
        var result = 0;
        using (var db = new TDSContext(TDSContext.ConnectionType.Primary))
        {
            result = await db.RecycledTDFXSourceFolders.Where(p => p.TDFXID.Equals(FileID)).Select(p => p.FolderID).FirstOrDefaultAsync();
        }
        return result;
    }

    protected override async Task RemoveRecycleSourceFolder()
    {
        using (var db = new TDSContext(TDSContext.ConnectionType.Primary))
        {
            // Removes every record for this file, not just the first.
            db.RecycledTDFXSourceFolders.RemoveRange(db.RecycledTDFXSourceFolders.Where(p => p.TDFXID.Equals(FileID)));
            await db.SaveChangesAsync();
        }
    }

    protected override async Task<TDFFileReaderWriter> GetReaderWriterInternal()
    {
        // An empty payload is replaced with the blank template for the container's version before
        // the reader is built.
        if (DataContainer.FileData.Length == 0)
        {
            DataContainer.FileData = GetVersionTemplate(DataContainer.Version);
        }
        return new TDFFileReaderWriter(await GetFileAdapter(), _logger);
    }

    protected override async Task<bool> FileLockStatus()
    {
        using (var db = new TDSContext(TDSContext.ConnectionType.Primary))
        {
            // A lock counts as held only when it belongs to a different user and comes from
            // another session.
            return await db.FileLocks.AnyAsync(a => a.TDFID == DataContainer.ID && a.Lock_User != UserContext && a.Lock_Session != AuthenticationSession);
        }
    }

    protected override async Task<bool> FileBlockStatus()
    {
        // The block is a per-file setting keyed "TDFBlocking-{id}"; only the exact value "true"
        // counts as blocked.
        return await SettingsData.GetSetting(DataContainer.SchoolID, $"TDFBlocking-{DataContainer.ID}", UserContext) == "true";
    }

    protected override async Task AddFileBlock()
    {
        // Reads the setting first so that an existing "true" value is not added again.
        var current = await SettingsData.GetSetting(DataContainer.SchoolID, $"TDFBlocking-{DataContainer.ID}", UserContext);
        if (current != "true")
            await SettingsData.AddSetting(DataContainer.SchoolID, $"TDFBlocking-{DataContainer.ID}", "true", UserContext);
    }

    protected override async Task RemoveFileBlock()
    {
        // Clears the block by deleting the setting instead of writing a value other than "true".
        await SettingsData.RemoveSetting(DataContainer.SchoolID, $"TDFBlocking-{DataContainer.ID}", UserContext);
    }

    /// <summary>
    /// Log entries for this manager are tagged with the TDF data type.
    /// </summary>
    protected override Log.DataType GetLogType()
    {
        return Log.DataType.TDF;
    }

    protected override async Task<bool> PrePublishInternal(TDFFileReaderWriter readerWriter)
    {
        // Standard folders may always publish; an archive folder needs FindArchive to return a
        // positive value.
        if (!Folder.Archive)
            return true;
        return await FindArchive() > 0;
    }

    protected override async Task PostPublishInternal()
    {
        // Only an archive publish that ended in Error with a message containing "Period Structure
        // Realignment" resets the linked organisers, passing 0.
        if (Folder.Archive && DataContainer.Status == CurrentStatus.Error &&
            DataContainer.StatusMessage.Contains("Period Structure Realignment"))
            await ResetArchiveLinkedOrganisers(0);
    }

    protected override async Task PublishInternal(TDFFileReaderWriter readerWriter)
    {
        // The folder's Archive flag chooses between the staged standard import and the archive
        // publish.
        if (!Folder.Archive)
        {
            await PublishStandard(readerWriter);
        }
        else
        {
            await PublishArchive(readerWriter);
        }
    }

    /// <summary>
    /// Each call runs one step chosen by PublishStatus, moves the status to the next step, then
    /// saves, so one publish needs many calls. The order matters because later steps look up
    /// records that earlier steps saved.
    /// </summary>
    private async Task PublishStandard(TDFFileReaderWriter readerWriter)
    {
        using (var db = new TDSContext(TDSContext.ConnectionType.Primary))
        {
            // The file record is read before the switch, so the step that creates it gets nothing
            // here; later calls read it again once it has been saved.
            var file = Import_GetFile(db);

            // The null-forgiving operator asserts PublishStatus is set; a null value throws here.
            switch (DataContainer.PublishStatus!.Value)
            {
                case CurrentStatus.WaitingForBackground:
                    // The first step only moves the status and imports nothing.
                    await SetFileStatus(CurrentStatus.PublishingTimetable);
                    break;
                case CurrentStatus.PublishingTimetable:
                    // Creates the file record that every later step attaches its data to.
                    Import_CreateFile(db);
                    await SetFileStatus(CurrentStatus.LinkingFiles);
                    break;
                case CurrentStatus.LinkingFiles:
                    await Import_LinkFiles(file, readerWriter.ReadLinkedFiles(), db);
                    await SetFileStatus(CurrentStatus.PublishingFaculties);
                    break;
                case CurrentStatus.PublishingFaculties:
                    Import_CreateFaculties(file, readerWriter.ReadFacultyGroups(), readerWriter.ReadFaculties(), db);
                    await SetFileStatus(CurrentStatus.PublishingStudent);
                    break;
                case CurrentStatus.PublishingStudent:
                    Import_CreateStudents(file, readerWriter.ReadStudents(), db);
                    await SetFileStatus(CurrentStatus.PublishingTeacher);
                    break;
                case CurrentStatus.PublishingTeacher:
                    Import_CreateTeachers(file, readerWriter.ReadTeachers(), db);
                    await SetFileStatus(CurrentStatus.PublishingDayPeriod);
                    break;
                case CurrentStatus.PublishingDayPeriod:
                    // Days, periods and sessions run in one step because periods need the new days
                    // and sessions need the new periods, passed straight across without a reload.
                    var days = Import_CreateDays(file, readerWriter.ReadDays(), db);
                    var periods = Import_CreatePeriods(file, readerWriter.ReadPeriods(), days, db);
                    Import_CreateSessions(file, readerWriter.ReadYardDutySessions(), periods, db);
                    await SetFileStatus(CurrentStatus.PublishingYardDutyArea);
                    break;
                case CurrentStatus.PublishingYardDutyArea:
                    Import_CreateAreas(file, readerWriter.ReadYardDutyAreas(), db);
                    await SetFileStatus(CurrentStatus.PublishingTeacherFaculties);
                    break;
                case CurrentStatus.PublishingTeacherFaculties:
                    // Faculties and teachers are reloaded from the database because they were
                    // saved on earlier calls.
                    Import_CreateFacultyTeachers(file, readerWriter.ReadFacultyTeachers(), Import_GetFaculties(file, db), Import_GetTeachers(file, db),
                        db);
                    await SetFileStatus(CurrentStatus.PublishingTeacherUnavailables);
                    break;
                case CurrentStatus.PublishingTeacherUnavailables:
                    Import_CreateTeacherUnavailables(file, readerWriter.ReadTeacherUnavailables(),
                        Import_GetPeriods(file, db), Import_GetTeachers(file, db), db);
                    await SetFileStatus(CurrentStatus.PublishingSubject);
                    break;
                case CurrentStatus.PublishingSubject:
                    Import_CreateSubjects(file, readerWriter.ReadSubjects(), db);
                    await SetFileStatus(CurrentStatus.PublishingSubjectFaculties);
                    break;
                case CurrentStatus.PublishingSubjectFaculties:
                    // Reads the subjects again to build faculty links, using the subject records
                    // saved by the previous step.
                    Import_CreateFacultySubjects(file, readerWriter.ReadSubjects(), Import_GetFaculties(file, db),
                        Import_GetSubjects(file, db), db);
                    await SetFileStatus(CurrentStatus.PublishingClass);
                    break;
                case CurrentStatus.PublishingClass:
                    // Classes depend on the subjects saved earlier, so subjects must be published
                    // first.
                    Import_CreateClasses(file, readerWriter.ReadClasses(), Import_GetSubjects(file, db), db);
                    await SetFileStatus(CurrentStatus.PublishingStudentClass);
                    break;
                case CurrentStatus.PublishingStudentClass:
                    Import_CreateClassStudents(file, readerWriter.ReadStudentLessons(), Import_GetClasses(file, db),
                        Import_GetStudents(file, db), db);
                    await SetFileStatus(CurrentStatus.PublishingRoom);
                    break;
                case CurrentStatus.PublishingRoom:
                    Import_CreateRooms(file, readerWriter.ReadRooms(), db);
                    await SetFileStatus(CurrentStatus.PublishingRoomUnavailables);
                    break;
                case CurrentStatus.PublishingRoomUnavailables:
                    Import_CreateRoomUnavailables(file, readerWriter.ReadRoomUnavailables(), Import_GetPeriods(file, db),
                        Import_GetRooms(file, db), db);
                    await SetFileStatus(CurrentStatus.PublishingYearLevels);
                    break;
                case CurrentStatus.PublishingYearLevels:
                    Import_CreateYearLevels(file, readerWriter.ReadYearLevels(), db);
                    await SetFileStatus(CurrentStatus.PublishingRollClasses);
                    break;
                case CurrentStatus.PublishingRollClasses:
                    Import_CreateRollClasses(file, readerWriter.ReadRollClasses(), Import_GetYearLevels(file, db), db);
                    await SetFileStatus(CurrentStatus.PublishingRollClassGroups);
                    break;
                case CurrentStatus.PublishingRollClassGroups:
                    Import_CreateRollClassGroups(file, readerWriter.ReadClassGroups(), Import_GetRollClasses(file, db), db);
                    await SetFileStatus(CurrentStatus.PublishingRollClassGroupAllocations);
                    break;
                case CurrentStatus.PublishingRollClassGroupAllocations:
                    // Allocations are read with the multi roll class group links and matched
                    // against saved periods and roll class groups.
                    Import_CreateRollClassGroupAllocations(file, readerWriter.ReadAllocations(), readerWriter.ReadMRCGClassGroups(),
                        Import_GetPeriods(file, db), Import_GetRollClassGroups(file, db), db);
                    await SetFileStatus(CurrentStatus.PublishingRollClassGroupUnavailables);
                    break;
                case CurrentStatus.PublishingRollClassGroupUnavailables:
                    Import_CreateRollClassGroupUnavailables(file, readerWriter.ReadGroupPeriodUnavailables(), readerWriter.ReadMRCGClassGroups(),
                        Import_GetPeriods(file, db), Import_GetRollClassGroups(file, db), db);
                    await SetFileStatus(CurrentStatus.PublishingMultiRollClassGroups);
                    break;
                case CurrentStatus.PublishingMultiRollClassGroups:
                    // Multi roll class groups are created in their own step before the link step,
                    // which needs them saved.
                    Import_CreateMultiRollClassGroups(file, readerWriter.ReadMRCGs(), db);
                    await SetFileStatus(CurrentStatus.PublishingMultiRollClassGroupLinks);
                    break;
                case CurrentStatus.PublishingMultiRollClassGroupLinks:
                    Import_CreateMultiRollClassGroupClassGroups(file, readerWriter.ReadMRCGClassGroups(), Import_GetRollClassGroups(file, db),
                        Import_GetMultiRollClassGroups(file, db), db);
                        await SetFileStatus(CurrentStatus.PublishingCourses);
                        break;
                case CurrentStatus.PublishingCourses:
                    // Courses need both classes and roll class groups, so they come after both.
                    Import_CreateCourses(file, readerWriter.ReadCourses(), Import_GetClasses(file, db),Import_GetRollClassGroups(file, db), db);
                    await SetFileStatus(CurrentStatus.PublishingCourseTeachers);
                    break;
                case CurrentStatus.PublishingCourseTeachers:
                    // Teacher and room links for courses each use the saved courses and read the
                    // course data again.
                    Import_CreateCourseTeachers(file, readerWriter.ReadCourses(), Import_GetTeachers(file, db), Import_GetCourses(file, db), db);
                    await SetFileStatus(CurrentStatus.PublishingCourseRooms);
                    break;
                case CurrentStatus.PublishingCourseRooms:
                    Import_CreateCourseRooms(file, readerWriter.ReadCourses(), Import_GetRooms(file, db), Import_GetCourses(file, db), db);
                    await SetFileStatus(CurrentStatus.PublishingCourseInstances);
                    break;
                case CurrentStatus.PublishingCourseInstances:
                    // Instances are the last course step because they need saved periods, courses
                    // and both course link tables.
                    Import_CreateCourseInstances(file, readerWriter.ReadTimetables(), Import_GetPeriods(file, db), Import_GetCourses(file, db), Import_GetCourseTeachers(file, db), Import_GetCourseRooms(file, db), db);
                    await SetFileStatus(CurrentStatus.PublishingMeeting);
                    break;
                case CurrentStatus.PublishingMeeting:
                    // Meetings follow the same pattern as courses: meetings, then teachers, then
                    // instances, then unavailables.
                    Import_CreateMeetings(file, readerWriter.ReadMeetings(), db);
                    await SetFileStatus(CurrentStatus.PublishingMeetingTeacher);
                    break;
                case CurrentStatus.PublishingMeetingTeacher:
                    Import_CreateMeetingTeachers(file, readerWriter.ReadMeetingTeachers(), Import_GetTeachers(file, db), Import_GetMeetings(file, db), db);
                    await SetFileStatus(CurrentStatus.PublishingMeetingInstances);
                    break;
                case CurrentStatus.PublishingMeetingInstances:
                    Import_CreateMeetingInstances(file, readerWriter.ReadMeetingAllocations(), Import_GetPeriods(file, db), Import_GetMeetings(file, db), db);
                    await SetFileStatus(CurrentStatus.PublishingMeetingUnavailables);
                    break;
                case CurrentStatus.PublishingMeetingUnavailables:
                    Import_CreateMeetingUnavailables(file, readerWriter.ReadMeetingUnavailables(), Import_GetPeriods(file, db), Import_GetMeetings(file, db), db);
                    // The final step returns the status to Normal, which ends the staged publish.
                    await SetFileStatus(CurrentStatus.Normal);
                    break;
                default:
                    // Any status not handled above restarts the cycle at WaitingForBackground.
                    await SetFileStatus(CurrentStatus.WaitingForBackground);
                    break;
            }

            // Changes made by each step are saved once, after the status update for that step.
            await db.SaveChangesAsync();
        }
    }
}
