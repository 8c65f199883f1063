/*
 * Keeps a database queue of export jobs, grouped into bundles, and turns queued files into stored
 * exports. Enqueue checks the requestor's access and then saves one bundle with a row for each
 * file. ExportQueuedFiles repeatedly takes the oldest incomplete file from NextFile, builds its
 * data in Export, stores it in the school's blob storage and calls CompleteFile. CompleteFile
 * records the blob path and reports the bundles whose files are now all complete. Each method
 * opens and disposes its own TDSContext, so the database is the only state shared between calls,
 * and ParseExportFile splits a stored path back into a school and a blob name.
 */
using System.Web;
using Microsoft.EntityFrameworkCore;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;
using SelteRia.Model.ExportQueue;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using ZenvaFen;
using ZenvaFen.Azure;
using EXPORT_BundleFile = SelteRia.DBData.Primary.Model.EXPORT_BundleFile;

namespace SelteRia.Business
{
    public static class ExportQueue
    {
        /// <summary>
        /// Return the next file that we need to process.
        /// </summary>
        public static async Task<QueuedExportFile> NextFile()
        {
            using (var db = new TDSContext())
            {
                // Takes the oldest incomplete file by CreatedOn; completed rows are skipped, so
                // once every file has a CompletedOn this yields null.
                var item = await db.EXPORT_Files.
                    OrderBy(x => x.CreatedOn).
                    FirstOrDefaultAsync(x => x.CompletedOn == null);

                if (item == null)
                {
                    return null;
                }

                return new QueuedExportFile(item);
            }
        }

        /// <summary>
        /// Same as NextFile() but only among the given ids; the ids are sent as part of the query,
        /// so an empty list finds nothing and returns null.
        /// </summary>
        public static async Task<QueuedExportFile> NextFile(IEnumerable<Guid> ids)
        {
            using (var db = new TDSContext())
            {
                var item = await db.EXPORT_Files.
                    Where(x => ids.Contains(x.Id)).
                    OrderBy(x => x.CreatedOn).
                    FirstOrDefaultAsync(x => x.CompletedOn == null);

                if (item == null)
                {
                    return null;
                }

                return new QueuedExportFile(item);
            }
        }

        /// <summary>
        /// Mark this file as complete.
        /// Returns the bundles containing this file whose files are now all complete.
        /// </summary>
        public static async Task<IEnumerable<QueuedExportBundle>> CompleteFile(Guid id, string azureURL)
        {
            using (var db = new TDSContext())
            {
                EXPORT_File file = await db.EXPORT_Files.FirstOrDefaultAsync(x => x.Id == id);

                // An unknown id returns null rather than an empty list, so callers must handle
                // both.
                if (file == null)
                {
                    return null;
                }

                file.CompletedOn = DateTime.UtcNow;
                file.AzureURL = azureURL;

                await db.SaveChangesAsync();

                // Not run on its own: this query is composed into the next one as a subquery for
                // the bundles that contain this file.
                var bundleIds = db.EXPORT_BundleFiles.Where(ebf => ebf.ExportFileId == id).Select(ebf => ebf.ExportBundleId);

                // Loads every file of each of those bundles, paired with its bundle, in one round
                // trip.
                var bundleFiles = await db.EXPORT_BundleFiles.Where(ebf => bundleIds.Contains(ebf.ExportBundleId))
                    .Join(db.EXPORT_Bundles, ebf => ebf.ExportBundleId, bdl => bdl.Id, (ebf, bdl) => new { bdl, fle = ebf.ExportFile })
                    .ToArrayAsync();

                // Grouping by the bundle entity works because one tracking context hands back a
                // single instance per bundle row. Example: bundle X holds A, completed earlier,
                // and B, so completing B returns X, while a bundle that also holds a still-pending
                // C is left out.
                return bundleFiles
                    .GroupBy(a => a.bdl, a => a.fle)
                    .Where(g => g.All(x => x.CompletedOn.HasValue))
                    .Select(g => new QueuedExportBundle(g.Key))
                    .ToArray();
            }
        }
        
        /// <summary>
        /// Makes the queued files' exports, oldest first (the worker runs it in each school's database): each by 005's
        /// code for its sub type, kept in the school's export storage under a GUID before its name (as CompileFileData
        /// reads it back) and completed. Undefined, V8 and V9 are the file itself, the last two in that version;
        /// TD_CSV, TD_Simon and EWorkspace are, for a daily organiser file, its calendar's export for the file's date
        /// (today where none is given). CSV and XLSX have no exporter in 005 (the organiser's CSV/XLS export is the
        /// left-out SystemIO.DOCSVXLSExport), nor have the calendar's exports of other files: such a file is completed without an
        /// export, as is a file whose export fails (its error logged through the logger given, else traced).
        /// </summary>
        public static async Task ExportQueuedFiles(int requestorId, ILogger? logger = null)
        {
            // Each pass completes the file it took, even when no export was made, so NextFile
            // moves on; without the CompleteFile call below, the same oldest file would come back
            // forever.
            for (QueuedExportFile file = await NextFile(); file != null; file = await NextFile())
            {
                string? azureURL = null;
                try
                {
                    (string name, byte[] data) = await Export(file, requestorId);
                    // The GUID prefix keeps blob names unique when files share a name, e.g. two
                    // calendars with the same name and sub type.
                    string token = Guid.NewGuid() + name;
                    // A file with no SchoolID makes the .Value throw here; the general catch logs
                    // it, and the file is still completed.
                    await StorageManagement.SetSchoolExportBlob(file.SchoolID!.Value, token, data, await AzureStorage.GetConnString(file.SchoolID.Value));
                    // ParseExportFile later splits this path: the part before the slash gives the
                    // school once "exportdata-" is removed, and the part after it gives the blob
                    // name.
                    azureURL = $"exportdata-{file.SchoolID}/{token}";
                }
                catch (NotSupportedException)
                {
                    // No export is made of it: the file is completed without one, which CompileFileData leaves out.
                }
                catch (Exception e)
                {
                    // Nor is one made of a file whose export fails: it is completed too, its error logged, so the
                    // files queued after it go on.
                    if (logger != null) logger.LogError(e, "The export of queued file {Id} failed", file.Id);
                    else System.Diagnostics.Trace.TraceError($"The export of queued file {file.Id} failed: {e}");
                }
                // azureURL stays null when either catch ran, which leaves the row completed with
                // no path.
                await CompleteFile(file.Id, azureURL);
            }
        }

        /// <summary>
        /// The manager is chosen by file type, with any type other than TDF or SOF loaded as a DOF,
        /// and the using declaration disposes it when the method returns, after Get has run.
        /// </summary>
        private static async Task<(string Name, byte[] Data)> Export(QueuedExportFile file, int requestorId)
        {
            using DataManagers.FileManager manager = file.Type switch
            {
                ImportExport.FileType.TDF => DataManagers.FileManager.GetTDF((int)file.FileId, requestorId, NullLogger.Instance),
                ImportExport.FileType.SOF => DataManagers.FileManager.GetSOF((int)file.FileId, requestorId, NullLogger.Instance),
                _ => DataManagers.FileManager.GetDOF((int)file.FileId, requestorId, NullLogger.Instance)
            };
            if (file.SubType is QueuedExportSubType.Undefined or QueuedExportSubType.V8 or QueuedExportSubType.V9)
            {
                // Enum.Parse maps the sub type by name, so V8 becomes FileVersion.V8; a name that
                // FileVersion lacks throws ArgumentException, which ExportQueuedFiles treats as a
                // failed export.
                manager.MaskVersion = file.SubType == QueuedExportSubType.Undefined ? null : Enum.Parse<Model.TDS_SystemFileDetails.FileVersion>(file.SubType.ToString());
                // A file made in another version is named with that version's extension (the manager's FilePath's).
                return (manager.MaskVersion == null ? manager.FileName : System.IO.Path.ChangeExtension(manager.FileName, System.IO.Path.GetExtension(manager.FilePath)), await manager.Get());
            }

            // A file that is not a DOF, or a DOF whose calendar lookup gives null, throws
            // NotSupportedException, so ExportQueuedFiles completes it without an export and logs
            // nothing.
            Model.Daily.Calendar calendar = (file.Type == ImportExport.FileType.DOF ? await DailyOrganiser.CalendarData.GetCalendarForDOF((int)file.FileId, requestorId) : null)
                ?? throw new NotSupportedException($"No {file.SubType} export is made of {file.Type} file {file.FileId}");
            // Date is null when the file was enqueued without one, so the export is for the date
            // at run time, not at enqueue time.
            DateTime date = file.Date ?? DatesAndTimes.Now;
            Model.ExportOptions options = new() { ExportType = Model.ExportOptions.Type.CSV };
            string data = file.SubType switch
            {
                QueuedExportSubType.TD_CSV => await SystemIO.GetTDCSVXLSExport(calendar.SchoolID, calendar.ID, date, options, requestorId),
                QueuedExportSubType.TD_Simon => await SystemIO.GetSimonExport(calendar.ID, date, options, requestorId),
                QueuedExportSubType.EWorkspace => await SystemIO.GetEWorkSpaceExportData(calendar.SchoolID, calendar.ID, date, options, requestorId),
                _ => throw new NotSupportedException($"005 has no {file.SubType} export")
            };
            // The exporters return base64 text, and decoding it gives the zip bytes; text that is
            // not base64 throws FormatException, which is handled as a failed export. Example: a
            // calendar named "Week A" with TD_CSV gives "Week A TD_CSV.zip".
            return ($"{calendar.Name} {file.SubType}.zip", Convert.FromBase64String(data));
        }

        public static async Task Enqueue(int fileId, ImportExport.FileType type, int schoolId, int requestorId, QueuedExportSubType subType = QueuedExportSubType.Undefined, DateTime? date = null)
        {
            // Wraps one file into a one-file bundle; the row's SchoolID is later taken from
            // schoolId, not from the file.
            await Enqueue(new QueuedExportFile[] { new QueuedExportFile() { FileId = fileId, Type = type, SubType = subType, Date = date } }, schoolId, requestorId);
        }
        public static async Task Enqueue(IEnumerable<QueuedExportFile> files, int schoolId, int requestorId)
        {
            // School access is checked once for the whole bundle, before any context is opened.
            await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);

            using (var db = new TDSContext())
            {
                {
                    EXPORT_Bundle bundle = new EXPORT_Bundle()
                    {
                        Id = Guid.NewGuid(),
                        CreatedBy = requestorId,
                        CreatedOn = DateTime.UtcNow
                    };

                    // Once the bundle is added, SaveChangesAsync also finds the file rows through
                    // its EXPORT_BundleFiles and inserts them, so they need no Add of their own.
                    db.EXPORT_Bundles.Add(bundle);

                    foreach (QueuedExportFile file in files)
                    {
                        // A failing file check stops the method before SaveChangesAsync, so none
                        // of the bundle is stored.
                        await CheckPermissionToExport(file, requestorId);

                        // CreatedOn is what NextFile orders by; the files of one call get times
                        // taken as the loop runs, and equal times have no set order.
                        DBData.Primary.Model.EXPORT_File fle = new DBData.Primary.Model.EXPORT_File()
                        {
                            Id = Guid.NewGuid(),
                            Type = (int)file.Type,
                            CreatedOn = DateTime.UtcNow,
                            FileId = file.FileId,
                            SchoolID = schoolId,
                            SubType = file.SubType == QueuedExportSubType.Undefined ? null : (int)file.SubType,
                            Date = file.Date
                        };

                        bundle.EXPORT_BundleFiles.Add(new EXPORT_BundleFile()
                        {
                            ExportFile = fle
                        });
                    }

                    // An empty files list still saves a bundle with no files.
                    await db.SaveChangesAsync();
                }
            }
        }


        /// <summary>
        /// Get a single bundle by its id
        /// </summary>
        public static async Task<QueuedExportBundle> GetBundle(Guid id, int requestorId)
        {
            // The check runs before the lookup; for an id with no bundle rows there are no files
            // to check, so it passes and null is returned.
            await CheckBundleAccess(id, requestorId);

            using (var db = new TDSContext())
            {
                var dbBundle = await db.EXPORT_Bundles
                    .FirstOrDefaultAsync(x => x.Id == id);

                return dbBundle != null
                    ? new QueuedExportBundle(dbBundle)
                    : null;
            }
        }

        /// <summary>
        /// Get a list of the bundles for a given school
        /// </summary>
        public static async Task<IEnumerable<QueuedExportBundle>> GetBundlesForSchool(int schoolId, int requestorId)
        {
            await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);

            using (var db = new TDSContext())
            {
                // A file's school is found through the TDF, DOF or SOF row it was made from, not
                // through EXPORT_File.SchoolID; the three sets are concatenated, and a file of any
                // other type is never matched.
                var files = db.EXPORT_Files.Where(fle => fle.Type == (int)ImportExport.FileType.TDF).
                    Join(db.TDFXes, fle => fle.FileId, tdf => tdf.ID, (fle, tdf) => new { fle, tdf }).
                    Where(tdf => tdf.tdf.SchoolID == schoolId).
                    Select(tdf => tdf.fle).
                    Concat(db.EXPORT_Files.Where(fle => fle.Type == (int)ImportExport.FileType.DOF).
                    Join(db.DOFs, fle => fle.FileId, dof => dof.ID, (fle, dof) => new { fle, dof}).Where(dof => dof.dof.SchoolID == schoolId).Select(dof => dof.fle)).
                    Concat(db.EXPORT_Files.Where(fle => fle.Type == (int)ImportExport.FileType.SOF).
                    Join(db.SOFXes, fle => fle.FileId, sof => sof.ID, (fle, sof) => new { fle, sof}).Where(sof => sof.sof.SchoolID == schoolId).Select(sof => sof.fle));
                
                // A bundle appears once for each matching file, so Distinct keeps one row per
                // bundle; the whole query runs as one database call at ToArrayAsync.
                var bundles = db.EXPORT_BundleFiles.
                    Join(files, ebf => ebf.ExportFileId, fle => fle.Id, (ebf, fle) => new { ebf, fle }).
                    Join(db.EXPORT_Bundles, f => f.ebf.ExportBundleId, bdl => bdl.Id, (f, bdl) => bdl).
                    Distinct();

                return await bundles.Select(x => new QueuedExportBundle(x)).ToArrayAsync();
            }
        }

        public static async Task DeleteBundle(Guid id, int requestorId)
        {
            await CheckBundleAccess(id, requestorId);

            using (var db = new TDSContext())
            {
                // FirstAsync throws InvalidOperationException when the bundle is gone, e.g.
                // deleted between the access check and here.
                EXPORT_Bundle dbBundle = await db.EXPORT_Bundles.FirstAsync(x => x.Id == id);

                db.EXPORT_Bundles.Remove(dbBundle);

                await db.SaveChangesAsync();
            }
        }

        public static Tuple<int, string> ParseExportFile(QueuedExportFile file)
        {
            int? school = file.SchoolID;
            // A null AzureURL becomes an empty string, which splits into one empty part. Example:
            // "exportdata-12/abcWeek A TD_CSV.zip" splits into "exportdata-12" and "abcWeek A
            // TD_CSV.zip".
            var fileParts = HttpUtility.UrlDecode(file.AzureURL ?? "").Split('/');

            // The school falls back on the path prefix only when the row has none; a prefix that
            // does not parse as a number is ignored, leaving null.
            if (!school.HasValue && fileParts.Count() > 1)
            {
                try
                {
                    school = int.Parse(fileParts[0].Replace("exportdata-", ""));
                }
                catch(Exception) { }
            }

            if (!school.HasValue)
                return null;

            // Without a slash the whole decoded path is the name; with one, only the second part
            // is used.
            var fileName = fileParts.Count() > 1 ? fileParts[1] : fileParts[0];

            return new Tuple<int, string>(school.Value, fileName);
        }

        /// <summary>
        /// Same parsing as the overload above, for a database row instead of a queued file.
        /// </summary>
        public static Tuple<int, string> ParseExportFile(EXPORT_File file)
        {
            int? school = file.SchoolID;
            var fileParts = HttpUtility.UrlDecode(file.AzureURL ?? "").Split('/');

            if (!school.HasValue)
            {
                if (fileParts.Count() > 1)
                {
                    try
                    {
                        school = int.Parse(fileParts[0].Replace("exportdata-", ""));
                    }
                    catch (Exception) { }
                }
            }

            if (!school.HasValue)
                return null;

            var fileName = fileParts.Count() > 1 ? fileParts[1] : fileParts[0];

            return new Tuple<int, string>(school.Value, fileName);
        }

        public static async Task<bool> BundleExists(Guid id)
        {
            using(TDSContext c = new TDSContext())
            {
                return await c.EXPORT_Bundles.AnyAsync(a => a.Id == id);
            }
        }

        public static async Task<bool> FileExists(Guid id)
        {
            using (TDSContext c = new TDSContext())
            {
                return await c.EXPORT_Files.AnyAsync(a => a.Id == id);
            }
        }

        /// <summary>
        /// Each file type has its own access check, and one that fails stops the caller; a type
        /// other than TDF, DOF or SOF passes with no check.
        /// </summary>
        private static async Task CheckPermissionToExport(QueuedExportFile file, int userId)
        {
            switch (file.Type)
            {
                case ImportExport.FileType.TDF:

                    await DataAccessSecurity.CheckListForTDFX((int)file.FileId, userId);
                    break;

                case ImportExport.FileType.DOF:

                    await DataAccessSecurity.RestrictDofAccessAsync((int)file.FileId, userId);
                    break;

                case ImportExport.FileType.SOF:

                    await DataAccessSecurity.CheckSOFAccess((int)file.FileId, userId);
                    break;
            }
        }

        private static async Task CheckBundleAccess(Guid id, int userId)
        {
            // Support users skip the per-file checks entirely.
            if (await AuthenticationData.CheckHasSupport(userId))
            {//We're support, we can access everything
                return;
            }

            using (var db = new TDSContext())
            {
                // For anyone else, every file in the bundle must pass its type's check, so access
                // to a bundle needs access to all of its files.
                var files = await db.EXPORT_BundleFiles.Where(ebf => ebf.ExportBundleId == id)
                    .Join(db.EXPORT_Files, ebf => ebf.ExportFileId, fle => fle.Id, (ebf, fle) => fle).ToArrayAsync();

                foreach (var fle in files)
                {
                    await CheckPermissionToExport(new QueuedExportFile(fle), userId);
                }
            }
        }

        public static async Task<IEnumerable<QueuedExportBundle>> GetExpiredBundles(int cutoff = 48)
        {
            using (var db = new TDSContext())
            {
                // cutoff is in hours: with the default 48, a bundle counts as expired once its
                // last file completed more than 48 hours before now.
                var expiry = DatesAndTimes.Now.AddHours(-cutoff);

                // A bundle with any file still incomplete is never expired, however old it is.
                var expired = db.EXPORT_Bundles.Where(a =>
                            a.EXPORT_BundleFiles.Select(b => b.ExportFile).All(b => b.CompletedOn != null) &&
                            a.EXPORT_BundleFiles.Select(b => b.ExportFile).Max(x => x.CompletedOn) < expiry);

                return await expired.Select(x => new QueuedExportBundle(x)).ToArrayAsync();
            }
        }
    }
}
