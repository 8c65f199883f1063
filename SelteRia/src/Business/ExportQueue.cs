using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using System.Web;
using Microsoft.EntityFrameworkCore;
using SelteRia.DBData.Authentication;
using SelteRia.DBData.Authentication.Model;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;
using ZenvaFen;
using SelteRia.Model.ExportQueue;
using static SelteRia.Business.ImportExport;

namespace SelteRia.Business; 

public static class ExportQueue {

    /// <summary>
    /// Gets the oldest non-completed single export file in the queue.
    /// </summary>
    /// <returns>A single export file to complete or null if one is not available.</returns>
    public static async Task<QueuedExportFile> NextFile() {
        await using TDSContext db = new();
        // Oldest first, so files are handed out in the order they were queued.
        var file = await db.EXPORT_Files
            .OrderBy(x => x.CreatedOn)
            .FirstOrDefaultAsync(x => x.CompletedOn == null);
        return file == null ? null : new QueuedExportFile(file);
    }

    /// <summary>
    /// Gets the oldest non-completed single export file in the queue, narrowed by the given subset of IDs.
    /// </summary>
    /// <returns>A single export file to complete or null if one is not available.</returns>
    public static async Task<QueuedExportFile> NextFile(IEnumerable<Guid> ids) {
        await using TDSContext db = new();
        // Same ordering as the overload above, limited to the given Ids; when no Id matches, the
        // result is null.
        var file = await db.EXPORT_Files.Where(x => ids.Contains(x.Id))
            .OrderBy(x => x.CreatedOn)
            .FirstOrDefaultAsync(x => x.CompletedOn == null);
        return file == null ? null : new QueuedExportFile(file);
    }



    /// <summary>
    /// Marks the file with the matching ID as completed, storing the URI of the completed file in Azure.
    /// </summary>
    /// <param name="id">The unique identifier of the export file.</param>
    /// <param name="azureURL">The Azure URI of the completed export file.</param>
    /// <returns>The bundles whose files are now all completed.</returns>
    public static async Task<IEnumerable<QueuedExportBundle>> CompleteFile(Guid id, string azureURL) {
        await using TDSContext db = new();
        EXPORT_File dbExport = await db.EXPORT_Files.FirstOrDefaultAsync(x => x.Id == id);

        // dbExport is null when no file has this Id, and this assignment then throws before
        // anything is saved.
        dbExport.AzureURL = azureURL;
        dbExport.CompletedOn = ZenvaFen.DatesAndTimes.Now;

        // Find the unfinished files of all bundles that have not completed yet.
        var bundleFiles = await db.EXPORT_BundleFiles
            .Join(db.EXPORT_Bundles.Where(x => x.CompletedOn == null), ebf => ebf.ExportBundleId, b => b.Id, (ebf, b) => new { ebf, b })
            .Join(db.EXPORT_Files.Where(x => x.CompletedOn == null), ebfb => ebfb.ebf.ExportFileId, f => f.Id, (ebfb, f) => new { ebfb.b, f })
            .Select(x => new { x.b, x.f }).ToArrayAsync();

        // If everything in the bundle is now complete, the bundle is finished.
        IEnumerable<QueuedExportBundle> completedBundles = bundleFiles
            .GroupBy(x => x.b, x => x.f)
            .Where(g => g.All(x => x.CompletedOn != null))
            .Select(g => new QueuedExportBundle(g.Key));

        // The completed bundles are computed from the array loaded earlier, so saving afterwards
        // does not change which bundles are reported.
        await db.SaveChangesAsync();

        return completedBundles;
    }
    /// <summary>
    /// Adds a single file to the queue.
    /// </summary>
    /// <param name="fileId">The database table's file id.</param>
    /// <param name="type">The queued file's type (TDF, SOF, or DOF).</param>
    /// <param name="schoolId">The Id of the school associated with the file.</param>
    /// <param name="requestorId">The user Id that requested the file.</param>
    /// <param name="subType">Additional details on this kind of file.</param>
    /// <param name="date">Only used by tracker files.</param>
    public static async Task Enqueue(int fileId, FileType type, int schoolId, int requestorId, QueuedExportSubType subType = QueuedExportSubType.Undefined, DateTime? date = null) {
        await Enqueue(new QueuedExportFile[]{new() { FileId = fileId, Type = type, SubType = subType, Date = date }}, schoolId, requestorId);
    }

    /// <summary>
    /// Adds the list of unique files to the queue and creates a bundle.
    /// </summary>
    /// <param name="files">The list of files to queue.</param>
    /// <param name="schoolId">The ID of the school associated with the files in the queue.</param>
    /// <param name="requestorId">The ID of the requesting user.</param>
    public static async Task Enqueue(IEnumerable<QueuedExportFile> files, int schoolId, int requestorId) {
        // An empty request returns before any permission check, school lookup or bundle is
        // created, so no empty bundle is ever made.
        if (!files.Any())
            return;

        //If there's been an error parsing out this information (bad school, bad loading),
        //we don't want the file to show up in the queue, so don't change the user's bundle.
        {
            //Check if the user has permission to request the files
            foreach (var file in files)
                await CheckPermissionToExport(file, requestorId);
                
            await using AuthContext authDb = new();
            // FirstAsync throws when the school does not exist, which stops the request before
            // anything is written to the queue.
            School school = await authDb.Schools.FirstAsync(x => x.SchoolID == schoolId);
            string customerCode = school.Customer.CustomerCode;
        }
         
        await using TDSContext db = new();
        db.Database.SetCommandTimeout(TimeSpan.FromMinutes(20));
        
        // Files join the school's one open bundle when there is one (not completed, not skipped),
        // so repeated requests accumulate in the same bundle instead of each starting a new one.
        EXPORT_Bundle dbBundle = await db.EXPORT_Bundles
            .Where(x => x.CompletedOn == null && x.ExportSkip == false && x.ExportIdNavigation.SchoolId == schoolId)
            .FirstOrDefaultAsync();

        if (dbBundle == null) {
            // A new bundle's export record is built from the first requested file only; the
            // remaining files are just attached to the bundle below.
            Export export = ExportData.GetExport(schoolId, requestorId, files.First().Type, files.First().FileId);

            dbBundle = new() {
                ExportId = export.id
            };
            db.EXPORT_Bundles.Add(dbBundle);
            // Saved at once so the bundle has its database Id before the bundle-file rows that
            // point to it are created.
            await db.SaveChangesAsync();
        }

        // Leave out the files that are already part of this bundle.
        EXPORT_File[] bundledFiles = await db.EXPORT_BundleFiles
            .Where(ebf => ebf.ExportBundleId == dbBundle.Id)
            .Join(db.EXPORT_Files, ebf => ebf.ExportFileId, ef => ef.Id, (ebf, ef) => ef)
            .ToArrayAsync();
        List<QueuedExportFile> newFiles = files.Except(files
                .Where(f => bundledFiles.Any(ef => ef.ExportFileId == f.FileId
                    && ef.ExportFileType == f.Type.ToString()
                    && ef.SubType == (f.SubType == QueuedExportSubType.Undefined ? (QueuedExportSubType?)null : f.SubType)
                    && ef.TrackerDate == f.Date)))
            .ToList();

        // Create a new export_file to tie it to our bundle
        foreach (QueuedExportFile file in newFiles) {
            // The Id is generated here rather than by the database so it can be placed inside
            // ExportFileReference before the row is saved.
            Guid newFileID = Guid.NewGuid();
            
            EXPORT_File dbFile = new() {
                Id = newFileID,
                ExportFileId = file.FileId,
                ExportFileType = file.Type.ToString(),
                SchoolID = schoolId,
                SubType = file.SubType == QueuedExportSubType.Undefined ? null : file.SubType,
                TrackerDate = file.Date,
                ExportFileReference = file.SubType == QueuedExportSubType.ResultsV3 ? $"{schoolId}-{newFileID}-{SubscoreProcessing.ResultsVersion}" : null,
            };

            db.EXPORT_Files.Add(dbFile);
            // The file row is saved before its bundle link is added; a failure between the two
            // saves leaves a file that belongs to no bundle.
            await db.SaveChangesAsync();

            EXPORT_BundleFile bundleFile = new() {
                ExportBundleId = dbBundle.Id,
                ExportFileId = dbFile.Id
            };
            
            db.EXPORT_BundleFiles.Add(bundleFile);
            await db.SaveChangesAsync();
        }
    }

    /// <summary>
    /// Retrieves a single bundle after verifying that the user has permission to view all the underlying files.
    /// </summary>
    /// <param name="id">The unique identifier of a Queued Export Bundle.</param>
    /// <returns>Returns a single export bundle.</returns>
    public static async Task<QueuedExportBundle> GetBundle(Guid id, int requestorId) {
        // Check that the user has permission to view the whole bundle
        await CheckBundleAccess(id, requestorId);

        await using TDSContext db = new();
        EXPORT_Bundle dbBundle = await db.EXPORT_Bundles.FirstOrDefaultAsync(x => x.Id == id);
        return dbBundle == null ? null : new QueuedExportBundle(dbBundle);
    }


    /// <summary>
    /// Retrieves the queue status for a given school.
    /// </summary>
    /// <param name="schoolId">The ID of the school.</param>
    /// <returns>Returns a collection of QueuedExportBundle, which can be empty.</returns>
    public static async Task<IEnumerable<QueuedExportBundle>> GetBundlesForSchool(int schoolId, int requestorId) {
        // Check that the user has access to the school
        await DataAccessSecurity.CheckSOFAccess(schoolId, requestorId);

        // maintain 100 record limit, rough transference to EFCore.
        await using TDSContext db = new();
        IQueryable<EXPORT_File> schoolFiles = db.EXPORT_Files.Where(f => f.SchoolID == schoolId);
        // A bundle counts as the school's if any one of its files belongs to the school; Distinct
        // removes duplicates when several of its files do.
        IQueryable<EXPORT_Bundle> bundles = db.EXPORT_BundleFiles
            .Join(schoolFiles, ebf => ebf.ExportFileId, f => f.Id, (ebf, f) => ebf)
            .Join(db.EXPORT_Bundles, ebf => ebf.ExportBundleId, b => b.Id, (ebf, b) => b)
            .Distinct();

        // Newest bundles first, capped at 100, so older bundles for a busy school are left out of
        // the result.
        return await bundles
            .OrderByDescending(b => b.CreatedOn)
            .Take(100)
            .Select(x => new QueuedExportBundle(x))
            .ToArrayAsync();
    }
    /// <summary>
    /// Delete a bundle by the bundle's id, and only delete the associated files if they are not in other bundles.
    /// </summary>
    /// <param name="id">The bundle id that you would like to delete.</param>
    /// <param name="requestorId">The user id that is requesting the deletion of the bundle.</param>
    public static async Task DeleteBundle(Guid id, int requestorId) {

        // Check that the user has permission to view the whole bundle
        await CheckBundleAccess(id, requestorId);

        await using TDSContext db = new();
        db.Database.SetCommandTimeout(TimeSpan.FromMinutes(20));
        EXPORT_Bundle dbBundle = await db.EXPORT_Bundles.FirstOrDefaultAsync(x => x.Id == id);
        if (dbBundle == null)
            return;

        // Every bundle entry that references one of the files of this bundle.
        var fileUses = await db.EXPORT_BundleFiles
            .Where(ebf => ebf.ExportBundleId == id)
            .Join(db.EXPORT_BundleFiles, a => a.ExportFileId, b => b.ExportFileId, (a, b) => new { a, b })
            .Join(db.EXPORT_Files, ab => ab.a.ExportFileId, c => c.Id, (ab, c) => new { ab.a, ab.b, c })
            .ToArrayAsync();
        
        //Get the files that are only included in one bundle.
        EXPORT_File[] oneFileOnly = fileUses
            .GroupBy(x => new { x.a, x.c }, x => x.b)
            .Where(g => g.Count() == 1)
            .Select(g => g.Key.c)
            .ToArray();

        // For UPDATE_DOF_URL bundles the files are always kept; only the links and the bundle row
        // are removed.
        if(dbBundle.ExportIdNavigation.Action == SelteRia.Model.Data.ExportQueueActions.UPDATE_DOF_URL) {
            //If this is an update, we don't want to delete the files, as the bundle only exists to point to the new azure URL.
            await db.EXPORT_BundleFiles
                .Where(ebf => ebf.ExportBundleId == id)
                .ExecuteDeleteAsync();

            await db.EXPORT_Bundles
                .Where(ebf => ebf.Id == id)
                .ExecuteDeleteAsync();

        } else if (dbBundle.ExportIdNavigation.Action == SelteRia.Model.Data.ExportQueueActions.QUERY ||
                   dbBundle.ExportIdNavigation.Action == SelteRia.Model.Data.ExportQueueActions.QueryAndUpdateDOFURL ||
                   dbBundle.ExportIdNavigation.Action == SelteRia.Model.Data.ExportQueueActions.QueryAndShow) {
            //Delete just the bundle, we don't need any of this information anymore.
            await db.EXPORT_BundleFiles
                .Where(ebf => ebf.ExportBundleId == id)
                .ExecuteDeleteAsync();

            await db.EXPORT_Bundles
                .Where(ebf => ebf.Id == id)
                .ExecuteDeleteAsync();

            // Files are deleted after their links so that no bundle-file row is left pointing at a
            // missing file.
            await db.EXPORT_Files
                .Where(ef => oneFileOnly.Select(f => f.Id).Contains(ef.Id))
                .ExecuteDeleteAsync();
        } else {
            //Remove the bundle and the files that belong only to this bundle.
            await db.EXPORT_BundleFiles
                .Where(ebf => ebf.ExportBundleId == id)
                .ExecuteDeleteAsync();

            await db.EXPORT_Bundles
                .Where(ebf => ebf.Id == id)
                .ExecuteDeleteAsync();

            await db.EXPORT_Files
                .Where(ef => oneFileOnly.Select(f => f.Id).Contains(ef.Id))
                .ExecuteDeleteAsync();
        }
    }
    
    /// <summary>
    /// Tries to find the school ID that owns a file based on the file's AzureURL. Will return null on error, or if the exportdata folder is not expected.
    /// </summary>
    /// <param name="file">A queued export file.</param>
    /// <returns>A tuple containing the school ID and the file name.</returns>
    public static Tuple<int, string> ParseExportFile(QueuedExportFile file) {
        int? id = file.SchoolID;
        // A null AzureURL becomes an empty string, giving a single empty path segment instead of
        // an exception.
        string[] path = HttpUtility.UrlDecode(file.AzureURL??"").Split('/');

        if(id == null && path.Count() > 1) {
            try {
                // The folder name is expected to look like "exportdata-12", which gives school 12;
                // a name that does not parse leaves id null and the method returns null.
                id = int.Parse(path[0].Replace("exportdata-", ""));
            } catch(Exception) { /* Filename did not correspond to exportdata-[\d]+, so something went wrong. */ }
        }

        if (id == null)
            return null;

        // Only the first two segments are used, so with more folder levels the second segment is
        // returned as the name, not the last one.
        string fileName = path.Count() > 1 ? path[1] : path[0];
        return new(id.Value, fileName);
    }

    /// <summary>
    /// Tries to find the school ID that owns a file based on the file's AzureURL. Will return null on error, or if the exportdata folder is not expected.
    /// </summary>
    /// <param name="file">An export file.</param>
    /// <returns>A tuple containing the school ID and the file name.</returns>
    public static Tuple<int, string> ParseExportFile(EXPORT_File file) {
        // A stored SchoolID takes priority, and the URL is read only when it is missing.
        int? id = file.SchoolID;
        string[] path = HttpUtility.UrlDecode(file.AzureURL??"").Split('/');

        if(id == null && path.Count() > 1) {
            try {
                id = int.Parse(path[0].Replace("exportdata-", ""));
            } catch(Exception) { /* Filename did not correspond to exportdata-[\d]+, so something went wrong. */ }
        }

        if (id == null)
            return null;

        string fileName = path.Count() > 1 ? path[1] : path[0];
        return new(id.Value, fileName);
    }

    public static async Task<bool> BundleExists(Guid id) {
        await using TDSContext db = new();
        return await db.EXPORT_Bundles.AnyAsync(x => x.Id == id);
    }
    public static async Task<bool> FileExists(Guid id) {
        await using TDSContext db = new();
        return await db.EXPORT_Files.AnyAsync(x => x.Id == id);
    }

    /// <summary>
    /// Make sure the requestor has rights to access this file.
    /// Check that the userID has access to read the TDF, DOF, or SOF.
    /// </summary>
    private static async Task CheckPermissionToExport(QueuedExportFile file, int userId) {
        // File types outside TDF, DOF and SOF are not checked, so they pass without any permission
        // test.
        switch (file.Type) {
            case FileType.TDF:
                await DataAccessSecurity.CheckListForTDFX((int)file.FileId, userId);
            break;

            case FileType.DOF:
                await DataAccessSecurity.RestrictDofAccessAsync((int)file.FileId, userId);
            break;

            case FileType.SOF:
                await DataAccessSecurity.CheckSOFAccess((int)file.FileId, userId);
            break;
        }
    }

    /// <summary>
    /// Make sure the user has rights to access all the files in this bundle, preventing the user from gaining export privilages by sharing bundles.
    /// Support users can access any bundle.
    /// </summary>
    private static async Task CheckBundleAccess(Guid id, int userId) {
        // Support users skip the per-file checks entirely.
        if (await AuthenticationData.CheckHasSupport(userId))
            return;

        await using TDSContext db = new();
        // Every file in the bundle is checked, so one file the user cannot export blocks access to
        // the whole bundle.
        foreach (var file in await db.EXPORT_BundleFiles.Where(ebf => ebf.ExportBundleId == id)
            .Join(db.EXPORT_Files, ebf => ebf.ExportFileId, fle => fle.Id, (ebf, fle) => fle).ToArrayAsync())
            await CheckPermissionToExport(new(file), userId);
    }

    /// <summary>
    /// Gets the bundles whose files were all completed longer ago than the cutoff.
    /// </summary>
    /// <param name="cutoff">The max age of any bundle, in hours.</param>
    /// <returns>Returns a collection of expired export bundles, which can be empty.</returns>
    public static async Task<IEnumerable<QueuedExportBundle>> GetExpiredBundles(int cutoff = 48) {
        await using TDSContext db = new();
        // With the default cutoff of 48, a bundle whose last file finished 49 hours ago is
        // expired, while one that finished 47 hours ago is not.
        var expiry = DatesAndTimes.Now.AddHours(-cutoff);
        var expired = db.EXPORT_Bundles
            .Where(a => a.EXPORT_BundleFiles.Select(b => b.ExportFile).All(b => b.CompletedOn != null) &&
                a.EXPORT_BundleFiles.Select(b => b.ExportFile).Max(x => x.CompletedOn) < expiry
            );

        return await expired.Select(x => new QueuedExportBundle(x)).ToArrayAsync();
    }
}
