/*
 * Manages DOF files for the shared data-file base class: finding their rows in the primary
 * database, loading content from per-school blob storage, mapping file extensions to format
 * versions, and recording recycle, lock and block state. Both load paths query a row, fetch its
 * blob when data was requested, fall back to a blank version template if the blob is missing, then
 * pass the row to SetFile. AddBlank creates a V9 file with a default calendar and then calls
 * SetPublished. PrePublishInternal copies the file's settings into its calendar, clamping dates to
 * the linked term, and requires linked archive ranges.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.WindowsAzure.Storage;
using Microsoft.Extensions.Logging;
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using SelteRia.Business;
using SelteRia.Business.DailyOrganiser;
using static SelteRia.Business.ImportExport;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;
using SelteRia.FileIO.ReaderWriters;
using SelteRia.Logging;
using SelteRia.Model;
using SelteRia.Model.Daily;
using SelteRia.Model.IOMapping;
using SelteRia.Model.TDArchive;
using static SelteRia.Model.TDS_SystemFileDetails;
using ZenvaFen;
using ZenvaFen.Azure;
using DOF = SelteRia.Model.DOF;
using CalendarData = SelteRia.Business.DailyOrganiser.CalendarData;

namespace SelteRia.DataManagers
{
    public partial class DOFFileManager : DataFileManager<DOF, DOFFileReaderWriter>
    {
        /// <summary>
        /// When null, AddBlank dates its default calendar from the current UTC time instead.
        /// </summary>
        private DateTime? CurrentDate = null;

        public DOFFileManager(int userContext, Guid? authenticationSession, ILogger logger, string connectionName = null) : base(
            FileType.DOF, userContext, authenticationSession, logger, connectionName)
        {
        }

        public DOFFileManager(int fileId, bool withData, int userContext, Guid? authenticationSession, ILogger logger, string connectionName = null) : base(
            fileId, FileType.DOF, withData, userContext, authenticationSession, logger, connectionName)
        {
        }

        public DOFFileManager(string fileName, int folderId, bool withData, int userContext, Guid? authenticationSession, ILogger logger, string connectionName = null) : base(
            fileName, folderId, FileType.DOF, withData, userContext, authenticationSession, logger, connectionName)
        {
        }

        /// <summary>
        /// Falls back to an empty string when no container has been loaded.
        /// </summary>
        public override string FileName => DataContainer?.DisplayName ?? "";
        /// <summary>
        /// Combines the type prefix with the row ID, e.g. ID 42 gives "DOF:42".
        /// </summary>
        public override string FileIdentToken => $"DOF:{DataContainer.ID}";

        protected override string GetStrippedName(string name)
        {
            // Strips only the last extension, so "plan.v2.dof9" becomes "plan.v2".
            return System.IO.Path.GetFileNameWithoutExtension(name);
        }

        protected override string GetFileExtension(FileVersion version, bool isPublished)
        {
            // Published and unpublished extensions differ by a leading "p"; V10 and any other
            // version take the default arm, e.g. unpublished V10 gives ".dfx".
            return version switch
            {
                FileVersion.V8 => isPublished ? ".pdofx" : ".dofx",
                FileVersion.V9 => isPublished ? ".pdof9" : ".dof9",
                _ => isPublished ? ".pdfx" : ".dfx"
            };
        }

        protected override FileVersion? GetExtensionVersion(string extension)
        {
            // Matching ignores case, and each published and unpublished pair maps to the same
            // version, so the published state cannot be read back from the result; unknown
            // extensions give null.
            return extension.ToLower() switch
            {
                ".dofx" => FileVersion.V8,
                ".pdofx" => FileVersion.V8,
                ".dof9" => FileVersion.V9,
                ".pdof9" => FileVersion.V9,
                ".dfx" => FileVersion.V10,
                ".pdfx" => FileVersion.V10,
                _ => null
            };
        }

        protected override async Task<bool> GetFileRecycledOrDeleted()
        {
            var result = false;
            using (var db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                // True both when the row is recycled and when no row with this ID exists at all,
                // since either way no unrecycled match is found.
                result = !await db.DOFs.Where(p => p.ID.Equals(FileID) && p.RecycledOn == null).AnyAsync();
            }
            return result;
        }

        protected override async Task<bool> DoesFolderHaveMatchingFile(int folderId)
        {
            using (var db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                // The file's own row is excluded so it never collides with itself; recycled and
                // deleted rows are ignored, and the stored Name, not DisplayName, is compared.
                return await db.DOFs.Where(p => p.Name.Equals(DataContainer.Name) && p.FolderID.Equals(folderId) && p.ID != DataContainer.ID && p.RecycledOn == null && p.Deleted == false).AnyAsync();
            }
        }

        protected async override Task<DOF> NewDataContainer()
        {
            // IsNew marks a container that has no database row yet.
            return new DOF { IsNew = true };
        }

        // The row as this manager loaded it: its update writes only the data and token set since.
        private SelteRia.DBData.Primary.Model.DOF loadedRow;

        protected override async Task<DOF> LoadDataContainer()
        {
            using (var db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                // The projection decides whether data columns are read; with no matching row,
                // SetFile is skipped and GetDetails returns whatever the manager already holds.
                var data = await db.DOFs.Where(a => a.ID == FileID).Select(WithData ? DOF.WithDataLoad : DOF.WithoutDataLoad).FirstOrDefaultAsync();
                if (data != null)
                {
                    // Rows without a storage token keep whatever FileData the projection supplied.
                    if (WithData && data.StorageToken != null)
                    {
                        try
                        {
                            data.FileData = await StorageManagement.GetSchoolPermenantBlob(data.SchoolID, data.StorageToken.ToString(), await AzureStorage.GetConnString(data.SchoolID));
                        }
                        catch (StorageException ex)
                        {
                            // Only the missing-blob message is tolerated, replacing the content
                            // with the blank template for the row's version; a version other than
                            // V8 or V9 then throws from GetVersionTemplate, and other storage
                            // errors are rethrown.
                            if (ex.Message == "The specified blob does not exist.")
                            {
                                data.FileData = GetVersionTemplate((FileVersion)data.Version);
                            }
                            else
                            {
                                throw;
                            }
                        }
                    }
                    loadedRow = data;
                    await SetFile(new DOF(data));
                }
            }
            return GetDetails();
        }

        protected override async Task<DOF> LoadDataContainer(string fileName, int folderId)
        {
            using (var db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                // Rows are matched on stored Name and folder alone; the rest follows the ID-based
                // load above.
                var data = await db.DOFs.Where(a => a.Name == fileName && a.FolderID == folderId).Select(WithData ? DOF.WithDataLoad : DOF.WithoutDataLoad).FirstOrDefaultAsync();
                if (data != null)
                {
                    if (WithData && data.StorageToken != null)
                    {
                        try
                        {
                            data.FileData = await StorageManagement.GetSchoolPermenantBlob(data.SchoolID, data.StorageToken.ToString(), await AzureStorage.GetConnString(data.SchoolID));
                        }
                        catch (StorageException ex)
                        {
                            if (ex.Message == "The specified blob does not exist.")
                            {
                                data.FileData = GetVersionTemplate((FileVersion)data.Version);
                            }
                            else
                            {
                                throw;
                            }
                        }
                    }
                    loadedRow = data;
                    await SetFile(new DOF(data));
                }
            }
            return GetDetails();
        }

        protected override async Task CheckFileAccess()
        {
            // Access is checked for this FileID against the caller's user context.
            await DataAccessSecurity.CheckDOFAccess(FileID, UserContext);
        }

        protected override byte[] GetVersionTemplate(FileVersion version)
        {
            // Only V8 and V9 have blank templates, so V10 or any other version throws here.
            return version switch
            {
                FileVersion.V8 => SystemIO.GetBlankDOFX(),
                FileVersion.V9 => SystemIO.GetBlankDOF9(),
                _ => throw new Exception("The given version cannot be supported by DO files"),
            };
        }

        protected override DataFileManager<DOF, DOFFileReaderWriter> NewManager(int userContext, Guid? authenticationSession, ILogger logger)
        {
            // Each factory passes a null connection name, so new managers do not take over this
            // manager's connectionName.
            return new DOFFileManager(userContext, authenticationSession, logger, null);
        }

        protected override DataFileManager<DOF, DOFFileReaderWriter> NewManager(int fileId, bool withData, int userContext, Guid? authenticationSession, ILogger logger)
        {
            return new DOFFileManager(fileId, withData, userContext, authenticationSession, logger, null);
        }

        protected override DataFileManager<DOF, DOFFileReaderWriter> NewManager(string fileName, int folderId, bool withData, int userContext, Guid? authenticationSession, ILogger logger)
        {
            return new DOFFileManager(fileName, folderId, withData, userContext, authenticationSession, logger, null);
        }

        #region Static Methods

        public static async Task<DOF> Add(int schoolId, int folderId, byte[] fileData, string fileHash, Guid? storageToken, string fileName,
            string displayName, FileVersion fileVersion, int userContext, Guid authenticationSession, ILogger logger, string overwriteName = null)
        {
            using (var manager = new DOFFileManager(userContext, authenticationSession, logger))
            {
                // The temporary manager is disposed once the add completes.
                return await manager.Add(schoolId, folderId, fileData, fileHash, storageToken, fileName, displayName, fileVersion, overwriteName);
            }
        }

        public static async Task<DOF> AddCompressed(int schoolId, int folderId, byte[] fileData, string fileName,
            string displayName, FileVersion fileVersion, int userContext, Guid authenticationSession, ILogger logger, string overwriteName = null)
        {
            // Content is decompressed before the add, and the hash and storage token are passed as
            // null.
            return await Add(schoolId, folderId, UtilityMethods.DecompressEncodedByteStream(fileName, fileData), null, null, fileName, displayName, fileVersion, userContext, authenticationSession, logger, overwriteName);
        }

        #endregion

        public override async Task<DOF> AddBlank(int schoolId, int folderId, string fileName, string displayName)
        {
            // The content is always the blank V9 template, whatever extension fileName carries.
            var result = await Add(schoolId, folderId, SystemIO.GetBlankDOF9(), null, null, fileName, displayName,
                TDS_SystemFileDetails.FileVersion.V9, null);

            // The default calendar is named after fileName, uses Monday to Friday, and spans seven
            // days from its start, e.g. a start at 09:00 UTC ends at 09:00 UTC seven days later.
            await CalendarData.AddCalendar(
                new Calendar
                {
                    SchoolID = result.SchoolID,
                    Name = fileName,
                    DOFID = result.ID,
                    UseFriday = true,
                    UseMonday = true,
                    UseSaturday = false,
                    UseSunday = false,
                    UseThursday = true,
                    UseTuesday = true,
                    UseWednesday = true,
                    StartDate = CurrentDate ?? DateTime.UtcNow,
                    EndDate = (CurrentDate ?? DateTime.UtcNow).AddDays(7)
                }, result.SchoolID, FileType, result.ID, UserContext, _logger, false);

            // Publishing happens only after the calendar row exists.
            await SetPublished();

            return result;
        }

        protected async override Task AddRecycleSourceFolder()
        {
            using (var db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                // A source folder is recorded only once per file, so recycling again keeps the
                // first folder.
                if (db.RecycledDOFSourceFolders.Where(p => p.DOFID.Equals(FileID)).Count() == 0)
                {
                    db.RecycledDOFSourceFolders.Add(new RecycledDOFSourceFolder
                    {
                        DOFID = FileID,
                        FolderID = Folder.ID
                    });
                    await db.SaveChangesAsync();
                }
            }
        }

        protected async override Task<int> GetRecycleSourceFolder()
        {
            var result = 0;
            using (var db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                // Gives 0 when the file has no recorded source folder.
                result = await db.RecycledDOFSourceFolders.Where(p => p.DOFID.Equals(FileID)).Select(p => p.FolderID).FirstOrDefaultAsync();
            }
            return result;
        }

        protected async override Task RemoveRecycleSourceFolder()
        {
            using (var db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                // Removes every record for this file, not just the first.
                db.RecycledDOFSourceFolders.RemoveRange(db.RecycledDOFSourceFolders.Where(p => p.DOFID.Equals(FileID)));
                await db.SaveChangesAsync();
            }
        }

        protected async override Task<DOFFileReaderWriter> GetReaderWriterInternal()
        {
            // Empty content is replaced by the version template before the adapter is built, so
            // the reader-writer never sees zero bytes.
            if (DataContainer.FileData.Length == 0)
            {
                DataContainer.FileData = GetVersionTemplate(DataContainer.Version);
            }
            return new DOFFileReaderWriter(await GetFileAdapter(), _logger);
        }

        protected override async Task<bool> FileLockStatus()
        {
            using (var db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                // The lock check matches only locks held by other users in another
                // authentication session.
                return await db.FileLocks.AnyAsync(a => a.DOFID == DataContainer.ID && a.Lock_User != UserContext && a.Lock_Session != AuthenticationSession);
            }
        }

        protected override async Task<bool> FileBlockStatus()
        {
            // Blocked only when the stored setting is exactly "true".
            return await SettingsData.GetSetting(DataContainer.SchoolID, $"DOFBlocking-{DataContainer.ID}", UserContext) == "true";
        }

        protected override async Task AddFileBlock()
        {
            // Writing is skipped when the setting already reads "true", so repeated blocks add no
            // duplicate setting.
            var current = await SettingsData.GetSetting(DataContainer.SchoolID, $"DOFBlocking-{DataContainer.ID}", UserContext);
            if (current != "true")
                await SettingsData.AddSetting(DataContainer.SchoolID, $"DOFBlocking-{DataContainer.ID}", "true", UserContext);
        }

        protected override async Task RemoveFileBlock()
        {
            // Removal runs whether or not a block was set.
            await SettingsData.RemoveSetting(DataContainer.SchoolID, $"DOFBlocking-{DataContainer.ID}", UserContext);
        }

        protected override Log.DataType GetLogType()
        {
            return Log.DataType.DOF;
        }

        protected override async Task<bool> PrePublishInternal(DOFFileReaderWriter readerWriter)
        {
            // A file without a calendar gets one here, named from DisplayName with
            // FirstTimetableDayOrderNo 0, before settings are applied.
            var calendar = await CalendarData.GetCalendarForDOF(FileID, UserContext);

            if (calendar == null)
            {
                calendar = CalendarData.GetNewCalendar(DataContainer.DisplayName, UserContext);
                calendar.SchoolID = DataContainer.SchoolID;
                calendar.DOFID = DataContainer.ID;
                calendar.FirstTimetableDayOrderNo = 0;

                calendar = await CalendarData.AddCalendar(calendar, DataContainer.SchoolID, FileType, FileID, UserContext, _logger, true);
            }

            // The calendar must have a CampusID and its TermDatesID must match one of that
            // campus's terms; otherwise Value or First throws.
            var campus = await CampusData.GetCampus(calendar.CampusID.Value, UserContext);
            var term = campus.Terms.First(a => a.ID == calendar.TermDatesID);
            // The term spans from its earliest range start to its latest range end, so gaps
            // between ranges still count as inside the term.
            var termStartDate = term.Ranges.Select(a => a.StartDate).Min();
            var termEndDate = term.Ranges.Select(a => a.EndDate).Max();

            // Only the first settings record is used.
            var settings = readerWriter.ReadSettings().FirstOrDefault();

            // Without a start setting, the start is the current time, not truncated to midnight,
            // and modifiedStart stays false.
            var startDate = DatesAndTimes.Now;
            var modifiedStart = false;
            if (settings.StartDate != null)
            {
                // Settings hold OLE Automation dates; a start outside the term snaps to the term
                // start and sets modifiedStart so the starting day is recomputed below.
                var temp = DateTime.FromOADate(settings.StartDate.Value);
                if (temp < termStartDate || temp > termEndDate)
                {
                    temp = termStartDate;
                    modifiedStart = true;
                }
                // Truncated to midnight and marked UTC, e.g. 14:30 on a day becomes 00:00 that
                // day.
                startDate = new DateTime(temp.Year, temp.Month, temp.Day, 0, 0, 0, DateTimeKind.Utc);
            }

            // Defaults to seven days after the start; an out-of-term finish snaps to the term end
            // without touching modifiedStart.
            var endDate = startDate.AddDays(7);
            if (settings.FinishDate != null)
            {
                var temp = DateTime.FromOADate(settings.FinishDate.Value);
                if (temp < termStartDate || temp > termEndDate)
                    temp = termEndDate;
                endDate = new DateTime(temp.Year, temp.Month, temp.Day, 0, 0, 0, DateTimeKind.Utc);
            }

            // Lists up to 1000 days of the calendar's archive group, starting at offset 0.
            var days = (await TDArchiveData.Days_ListForGroup(calendar.ArchiveGroupID, 0, 1000, UserContext)).ToArray();
            // A day matches the StartDay setting by either its Code or its Name.
            var startDay = days.FirstOrDefault(x => x.Code == settings.StartDay || x.Name == settings.StartDay);
            if (modifiedStart)
            {
                // DayOfWeek counts Sunday as 0 to Saturday as 6, e.g. a Wednesday start gives
                // index 2 in a five-day cycle; the checks run in order, so 30 days takes the
                // five-day rule, and when no rule matches the index stays 0.
                var dayIndex = 0;
                if (days.Count() % 5 == 0)
                {
                    dayIndex = (int)startDate.DayOfWeek - 1;
                }
                else if (days.Count() % 6 == 0 && settings.UseSunday == true)
                {
                    dayIndex = (int)startDate.DayOfWeek;
                }
                else if (days.Count() % 6 == 0 && settings.UseSaturday == true)
                {
                    // With Saturday in a six-day cycle, Monday is 0, Saturday is 5 and Sunday's -1
                    // wraps to 5.
                    dayIndex = (int)startDate.DayOfWeek - 1;
                    dayIndex = dayIndex < 0 ? 5 : dayIndex;
                }
                else if (days.Count() % 7 == 0)
                {
                    dayIndex = (int)startDate.DayOfWeek;
                }
                // Picks the day at that position in the listed order.
                startDay = days[dayIndex];
            }

            // Day flags missing from settings become false.
            calendar.UseMonday = settings.UseMonday ?? false;
            calendar.UseTuesday = settings.UseTuesday ?? false;
            calendar.UseWednesday = settings.UseWednesday ?? false;
            calendar.UseThursday = settings.UseThursday ?? false;
            calendar.UseFriday = settings.UseFriday ?? false;
            calendar.UseSaturday = settings.UseSaturday ?? false;
            calendar.UseSunday = settings.UseSunday ?? false;
            calendar.StartDate = startDate;
            calendar.EndDate = endDate;
            // Falls back to order 1 when no starting day was found.
            calendar.FirstTimetableDayOrderNo = startDay?.Order ?? 1;
            calendar.Continuous = settings.Continuous ?? false;
            calendar.Initialised = true;

            calendar = await CalendarData.UpdateCalendar(calendar, UserContext, false);

            // Publishing needs at least one linked archive range; with none it throws.
            var ranges = await TDArchiveData.GetPublishingArchiveRanges(calendar.ID, UserContext);
            if (ranges.Count() == 0)
                throw new Exception("No linked archive files were found");

            // The result reports whether the calendar's linked archives are published.
            return await TDArchiveData.LinkedArchivesPublished(calendar.ID);
        }
    }
}
