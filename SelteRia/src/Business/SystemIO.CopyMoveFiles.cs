/*
 * Copies and moves a mixed set of timetable, daily organiser, student options and folder items for
 * a requestor, moves items back to their source, and finds items whose names already exist in a
 * target folder. Each operation first runs one access check per item type on the IDs of that type.
 * It then resolves every item through FileManager.GetFile and handles the items one at a time.
 * Copy and move look up the target folder and the school's database name once, before the loop.
 * When that folder is published, each copied or moved file is announced on the publishing queue as
 * "Publish:" + database + ":" + token. Move gathers the error of each failed item and raises them
 * all together at the end, while the other operations stop at the first exception.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using SelteRia.DBData.Authentication;
using SelteRia.DBData.Authentication.Model;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;
using SelteRia.DataManagers;
using SelteRia.Model;
using ZenvaFen.Settings;

namespace SelteRia.Business
{
    public partial class SystemIO
    {
        /// <summary>
        /// Returns the IDs of items whose name matches a non-recycled file of the same kind in the
        /// target folder, so a caller can detect name clashes before copying or moving.
        /// </summary>
        public static async Task<IEnumerable<int>> GetExistingFileIdsInTargetFolder(IEnumerable<TDS_SystemFileDetails> items, int folderId, int requestorId)
        {
            // Only folder items are passed to an access check here; items of the other types are
            // compared by name alone.
            await DataAccessSecurity.CheckFolderAccess(items
                .Where(p => p.FileType.Equals(TDS_SystemFileDetails.SystemFileType.Folder))
                .Select(p => p.FileId).ToArray(), requestorId);

            var result = new List<int>();

            using (TDSContext db = new(TDSContext.ConnectionType.Primary))
            {
                // All three queries are scoped to the school of the first item, so the items are
                // expected to share one school. An empty sequence makes First throw before any
                // query runs.
                var schoolId = items.Select(a => a.SchoolId).First();

                //TDF Files

                var tempTDFData = db.TDFXes
                    .Where(a => a.SchoolID == schoolId && a.FolderID == folderId && !a.Folder.Recycled)
                    .Select(TDF.WithoutDataLoad).ToArray();

                // The join on Name runs across every item type and is filtered by item type only
                // afterwards. Example: timetable item 5 and folder item 6 are both named "Year 9",
                // and the folder holds a timetable file named "Year 9". The join pairs both items
                // with that file, and only ID 5 passes the filter.
                result.AddRange(items
                    .Join(tempTDFData, a => a.Name, b => b.Name, (a, b) => new { a, b })
                    .Where(a => a.a.FileType == TDS_SystemFileDetails.SystemFileType.TimetableFile)
                    .Select(a => a.a.FileId));

                //DOF Files

                var tempDOFData = db.DOFs
                    .Where(a => a.SchoolID == schoolId && a.FolderID == folderId && !a.Folder.Recycled)
                    .Select(SelteRia.Model.DOF.WithoutDataLoad).ToArray();

                // Same name matching as above, this time against daily organiser files in the
                // target folder.
                result.AddRange(items
                    .Join(tempDOFData, a => a.Name, b => b.Name, (a, b) => new { a, b })
                    .Where(a => a.a.FileType == TDS_SystemFileDetails.SystemFileType.DailyOrganiserFile)
                    .Select(a => a.a.FileId));

                //SOF Files

                var tempSOFData = db.SOFXes
                    .Where(a => a.SchoolID == schoolId && a.FolderID == folderId && !a.Folder.Recycled)
                    .Select(SOF.WithoutDataLoad).ToArray();

                // Same name matching as above, this time against student options files in the
                // target folder.
                result.AddRange(items
                    .Join(tempSOFData, a => a.Name, b => b.Name, (a, b) => new { a, b })
                    .Where(a => a.a.FileType == TDS_SystemFileDetails.SystemFileType.StudentOptionsFile)
                    .Select(a => a.a.FileId));
            }

            // Join yields one row for each match, so an item whose name matches two files in the
            // folder appears twice here.
            return result;
        }

        /// <summary>
        /// Copies each item into the target folder under its current name, publishing each copy
        /// when the target folder is published.
        /// </summary>
        public static async Task CopyFileItems(IEnumerable<TDS_SystemFileDetails> items, int schoolId, int folderId, int requestorId, Guid authenticationSession, ILogger logger)
        {
            // Each check gets only the IDs of its own item type, and all four run before any file
            // is opened.
            await DataAccessSecurity.CheckListForTDFX(items.Where(a => a.FileType == TDS_SystemFileDetails.SystemFileType.TimetableFile).Select(a => a.FileId).ToArray(), requestorId);
            await DataAccessSecurity.CheckSOFAccess(items.Where(a => a.FileType == TDS_SystemFileDetails.SystemFileType.StudentOptionsFile).Select(a => a.FileId).ToArray(), requestorId);
            await DataAccessSecurity.RestrictDofAccessAsync(items.Where(a => a.FileType == TDS_SystemFileDetails.SystemFileType.DailyOrganiserFile).Select(a => a.FileId).ToArray(), requestorId);
            await DataAccessSecurity.CheckFolderAccess(items.Where(a => a.FileType == TDS_SystemFileDetails.SystemFileType.Folder).Select(a => a.FileId).ToArray(), requestorId);


            // The folder is read once, and its Published flag decides for every copied item
            // whether a publish message is sent.
            var folder = await FolderData.GetFolder(folderId, requestorId);
            // The database name comes from the authentication store's school record. FirstAsync
            // throws if the school is not found, so nothing is copied in that case.
            string dbName = "";

            using (var ctx = await AuthContext.GetContext())
                dbName = (await ctx.Schools.FirstAsync(a => a.SchoolID == schoolId)).Database;

            foreach (var item in items)
            {
                // Items for which GetFile returns null are skipped without any action, and each
                // manager is disposed after its own item is handled.
                using (FileManager? file = FileManager.GetFile(item.FileType, item.FileId, requestorId, authenticationSession, logger))
                {
                    if (file != null)
                    {
                        // The message below uses the token of the new copy, not the source file's
                        // token.
                        var newFile = await file.Copy(folderId);

                        // The queue name comes from settings with an empty-string fallback.
                        if (folder.Published) await ServiceBus.SendMessage(Settings.GetSetting("ServiceBusQueue_Publishing", ""), "Publish:" + dbName + ":" + newFile.FileIdentToken);
                    }
                }
            }
        }

        /// <summary>
        /// Same flow as CopyFileItems, except that each copy takes the item's FileName as its name.
        /// </summary>
        public static async Task CopyFileItemsWithNewName(IEnumerable<TDS_SystemFileDetails> items, int schoolId, int folderId, int requestorId, Guid authenticationSession, ILogger logger)
        {
            await DataAccessSecurity.CheckListForTDFX(items.Where(a => a.FileType == TDS_SystemFileDetails.SystemFileType.TimetableFile).Select(a => a.FileId).ToArray(), requestorId);
            await DataAccessSecurity.CheckSOFAccess(items.Where(a => a.FileType == TDS_SystemFileDetails.SystemFileType.StudentOptionsFile).Select(a => a.FileId).ToArray(), requestorId);
            await DataAccessSecurity.RestrictDofAccessAsync(items.Where(a => a.FileType == TDS_SystemFileDetails.SystemFileType.DailyOrganiserFile).Select(a => a.FileId).ToArray(), requestorId);
            await DataAccessSecurity.CheckFolderAccess(items.Where(a => a.FileType == TDS_SystemFileDetails.SystemFileType.Folder).Select(a => a.FileId).ToArray(), requestorId);


            var folder = await FolderData.GetFolder(folderId, requestorId);
            string dbName = "";

            using (var ctx = await AuthContext.GetContext())
                dbName = (await ctx.Schools.FirstAsync(a => a.SchoolID == schoolId)).Database;

            foreach (var item in items)
            {
                using (FileManager? file = FileManager.GetFile(item.FileType, item.FileId, requestorId, authenticationSession, logger))
                {
                    if (file != null)
                    {
                        // The item's FileName is passed as the new name, together with a null
                        // third argument.
                        var newFile = await file.Copy(folderId, item.FileName, null);

                        if (folder.Published) await ServiceBus.SendMessage(Settings.GetSetting("ServiceBusQueue_Publishing", ""), "Publish:" + dbName + ":" + newFile.FileIdentToken);
                    }
                }
            }
        }

        /// <summary>
        /// Moves each item back to its source and returns only the items whose MoveToSource call
        /// gave a non-null result.
        /// </summary>
        public static async Task<IEnumerable<TDS_SystemFileDetails>> MoveFileItemsToSource(IEnumerable<TDS_SystemFileDetails> items, int requestorId, Guid authenticationSession, ILogger logger)
        {
            await DataAccessSecurity.CheckListForTDFX(items.Where(a => a.FileType == TDS_SystemFileDetails.SystemFileType.TimetableFile).Select(a => a.FileId).ToArray(), requestorId);
            await DataAccessSecurity.CheckSOFAccess(items.Where(a => a.FileType == TDS_SystemFileDetails.SystemFileType.StudentOptionsFile).Select(a => a.FileId).ToArray(), requestorId);
            await DataAccessSecurity.RestrictDofAccessAsync(items.Where(a => a.FileType == TDS_SystemFileDetails.SystemFileType.DailyOrganiserFile).Select(a => a.FileId).ToArray(), requestorId);
            await DataAccessSecurity.CheckFolderAccess(items.Where(a => a.FileType == TDS_SystemFileDetails.SystemFileType.Folder).Select(a => a.FileId).ToArray(), requestorId);

            var result = new List<TDS_SystemFileDetails>();

            foreach (var item in items)
            {
                using (FileManager? file = FileManager.GetFile(item.FileType, item.FileId, requestorId, authenticationSession, logger))
                {
                    if (file != null)
                    {
                        // A null result leaves the item out of the returned set, so callers can
                        // tell which items actually moved.
                        if (await file.MoveToSource() != null)
                        {
                            result.Add(item);
                        }
                    }
                }
            }

            // The list is copied to an array before it is returned.
            return result.ToArray();
        }

        /// <summary>
        /// Moves each item into the target folder. A failure on one item does not stop the rest.
        /// </summary>
        public static async Task MoveFileItems(IEnumerable<TDS_SystemFileDetails> items, int schoolId, int folderId, int requestorId, Guid authenticationSession, ILogger logger)
        {
            await DataAccessSecurity.CheckListForTDFX(items.Where(a => a.FileType == TDS_SystemFileDetails.SystemFileType.TimetableFile).Select(a => a.FileId).ToArray(), requestorId);
            await DataAccessSecurity.CheckSOFAccess(items.Where(a => a.FileType == TDS_SystemFileDetails.SystemFileType.StudentOptionsFile).Select(a => a.FileId).ToArray(), requestorId);
            await DataAccessSecurity.RestrictDofAccessAsync(items.Where(a => a.FileType == TDS_SystemFileDetails.SystemFileType.DailyOrganiserFile).Select(a => a.FileId).ToArray(), requestorId);
            await DataAccessSecurity.CheckFolderAccess(items.Where(a => a.FileType == TDS_SystemFileDetails.SystemFileType.Folder).Select(a => a.FileId).ToArray(), requestorId);

            var folder = await FolderData.GetFolder(folderId, requestorId);
            string dbName = "";

            using (var ctx = await AuthContext.GetContext())
                dbName = (await ctx.Schools.FirstAsync(a => a.SchoolID == schoolId)).Database;

            // Collects the message of each item that failed, one per line, for the combined
            // exception below.
            System.Text.StringBuilder messages = new System.Text.StringBuilder();

            foreach (var item in items)
            {
                // The try is inside the loop, so an exception on one item is recorded and the next
                // item is still processed.
                try
                {
                    using (FileManager? file = FileManager.GetFile(item.FileType, item.FileId, requestorId, authenticationSession, logger))
                    {
                        if (file != null)
                        {
                            await file.Move(folderId);

                            // The token is read from the moved file itself, since a move creates
                            // no new file.
                            if (folder.Published) await ServiceBus.SendMessage(Settings.GetSetting("ServiceBusQueue_Publishing", ""), "Publish:" + dbName + ":" + file.FileIdentToken);
                        }
                        else if (item.FileType == TDS_SystemFileDetails.SystemFileType.Folder)
                        {
                            await FolderData.MoveFolder(item.FileId, folderId, requestorId);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Only the exception message is kept; the exception type and stack trace are
                    // not carried into the combined error.
                    messages.AppendLine(ex.Message);
                }
            }

            if (messages.Length > 0)
            {
                // Items moved before or after a failure stay moved. The single exception lists
                // every failure after the fixed heading.
                throw new Exception(string.Format("The following errors occurred while performing the move: \n{0}", messages));
            }
        }
    }
}
