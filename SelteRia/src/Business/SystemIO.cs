using AutoMapper;
using Microsoft.AspNetCore.StaticFiles;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Serialization;
using SelteRia.Business;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;
using SelteRia.Model;
using SelteRia.Model.Daily;
using SelteRia.Model.TDArchive;
using static SelteRia.Model.User;
using ZenvaFen;
using ZenvaFen.Extensions;
using OfficeOpenXml;
using OfficeOpenXml.Table;
using Fido2NetLib;
using System.Net.Mail;
using System.Net.Mime;
using Microsoft.EntityFrameworkCore.Internal;
using Nito.AsyncEx.Synchronous;
using System.Diagnostics.Contracts;

namespace SelteRia.Business
{
    public partial class SystemIO
    {
        #region Properties



        #endregion

        #region Cache

        /// <summary>
        /// Static, so each of these fields holds one value shared by every caller and request in
        /// the process for as long as it runs; nothing in this part of the class reads or writes
        /// them.
        /// </summary>
        private static IEnumerable<TimeframeArchive> Timeframes;
        private static BaseArchiveData BaseData;

        private static BaseTeacherArchiveData TeacherArchiveData;


        private static IEnumerable<TeacherDetail> TeacherList;

        private static IEnumerable<TDS_StudentsArchive> StudentsList;

        private static BaseReasonData ReasonData;

        private static CalendarActivityBundle CalActivities;

        private static CalendarActivityBundle CalActivitiesForDate;

        private static IEnumerable<TeacherActivityData> TodayTeacherActivitiesBaseData;
        private static IEnumerable<StudentActivityData> TodayStudentActivitiesBaseData;
        #endregion
        #region Logging
        /// <summary>
        /// Sends the message to System.Diagnostics.Trace, so where it ends up depends on the trace
        /// listeners configured for the process.
        /// </summary>
        protected static void LogInfo(string message)
        {
            Trace.TraceInformation(message);
        }

        protected static void LogError(string message)
        {
            Trace.TraceError(message);
        }


        #endregion


        #region System IO
        /// <summary>
        /// Loads the whole school list and then filters it in memory, so the school access check
        /// and the recycle-bin rule of GetSchoolFileList both apply. Items come from separate
        /// tables, so an ID can repeat across types, and both type and ID must match. Returns null
        /// when nothing matches.
        /// </summary>
        public static async Task<TDS_SystemFileDetails> GetSchoolFile(int schoolId, TDS_SystemFileDetails.SystemFileType type, int itemId, bool notRecycled, int requestorId)
        {

            var results = await GetSchoolFileList(schoolId, notRecycled, requestorId);
            return results.Where(p => p.FileType == type && p.ID == itemId).FirstOrDefault();
        }

        public static async Task<IEnumerable<TDS_SystemFileDetails>> GetSchoolFileList(int schoolId, bool notRecycled, int requestorId)
        {
            // Recycling moves an item into the school's recycled folder (0 while the school has
            // none), so an item there is a recycled one: true keeps only items not in the recycle
            // bin and false keeps only recycled items. No value returns both; use
            // GetSchoolFileListAll for that.
            int recycledFolderId = await FolderData.GetRecycledFolderID(schoolId);
            // Worked example: recycled folder 7, item in folder 7, notRecycled true gives (true)
            // != true, which is false, so the item is dropped. With recycledFolderId 0 the left
            // side is always false, so true keeps every item and false keeps none.
            return (await GetSchoolFileListAll(schoolId, requestorId)).Where(p => (recycledFolderId != 0 && p.FolderId == recycledFolderId) != notRecycled);


        }

        public static async Task<IEnumerable<TDS_SystemFileDetails>> GetSchoolFileListAll(int schoolId, int requestorId)
        {
            // The access check is awaited before the context is opened, so no rows are read for a
            // requestor who fails it.
            await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);
            List<TDS_SystemFileDetails> result = new List<TDS_SystemFileDetails>();
            // Every query is materialized with ToArrayAsync inside the using block. A deferred
            // query would run after the context is disposed.
            using (var db = new TDSContext(TDSContext.ConnectionType.Primary, false, false))
            {

                // Four separate queries are appended in a fixed order: folders, TDF, SOF, then DOF
                // items. Unlike GetFileList, there is no Deleted or RecycledOn filter here, so
                // every row for the school is returned.
                result.AddRange(await db.Folders.Where(p => p.SchoolID.Equals(schoolId)).Select(TDS_SystemFileDetails.FolderLoad).ToArrayAsync());
                result.AddRange(await db.TDFXes.Where(p => p.SchoolID.Equals(schoolId)).Select(TDS_SystemFileDetails.WithoutDataTDFLoad).ToArrayAsync());
                result.AddRange(await db.SOFXes.Select(p => p).Where(p => p.SchoolID.Equals(schoolId)).Select(TDS_SystemFileDetails.WithoutDataSOFLoad).ToArrayAsync());
                result.AddRange(await db.DOFs.Where(p => p.SchoolID.Equals(schoolId)).Select(TDS_SystemFileDetails.WithoutDataDOFLoad).ToArrayAsync());
                
            }
            return result;
        }
        public static async Task<IEnumerable<TDS_SystemFileDetails>> GetPublishedSchoolFileList(int schoolId, bool notRecycled, int requestorId)
        {
            // Combined with the folder rule in GetPublishingSchoolFileList, this drops every
            // folder. A published folder is removed there and an unpublished one is removed here,
            // so only published items of other types remain.
            return (await GetPublishingSchoolFileList(schoolId, notRecycled, requestorId)).Where(p => p.Published);


        }
        public static async Task<IEnumerable<TDS_SystemFileDetails>> GetPublishingSchoolFileList(int schoolId, bool notRecycled, int requestorId)
        {
            // Folders are kept only while not Published. Every other type passes through
            // untouched. The grouping exists only to apply that rule to folders alone.
            return (await GetSchoolFileList(schoolId, notRecycled, requestorId))
                .GroupBy(p => p.FileType)
                .Select(p => p.Key == TDS_SystemFileDetails.SystemFileType.Folder ?
                    p.Where(q => !q.Published)
                : p
                ).SelectMany(p => p).ToArray();

        }

        public static async Task<IEnumerable<TDS_SystemFileDetails>> GetArchivedSchoolFileList(int schoolId, bool notRecycled, int requestorId)
        {
            // Keeps only Archived items of the chosen recycle state. ToArray fixes the result so
            // later enumeration doesn't filter again.
            return (await GetSchoolFileList(schoolId, notRecycled, requestorId))
                .Where(p => p.Archived)
                .ToArray();

        }

        /// <summary>
        /// Returns only the direct children of folderId: folders are matched on ParentID and files
        /// on FolderID. Recycle state comes from RecycledOn.HasValue rather than from membership of
        /// the recycled folder. Access is checked against the folder, yet rows must still match
        /// schoolId.
        /// </summary>
        public static async Task<IEnumerable<TDS_SystemFileDetails>> GetFileList(int schoolId, int folderId, bool notRecycled, int requestorId)
        {
            await DataAccessSecurity.CheckFolderAccess(folderId, requestorId);
            List<TDS_SystemFileDetails> result = new List<TDS_SystemFileDetails>();
            using (var db = new TDSContext(TDSContext.ConnectionType.Primary, false, false))
            {
                result.AddRange(await db.Folders.Where(p => p.ParentID.Equals(folderId)
                    && p.SchoolID.Equals(schoolId)
                    && p.RecycledOn.HasValue != notRecycled)
                    .Select(TDS_SystemFileDetails.FolderLoad)
                    .ToArrayAsync());
                result.AddRange(await db.TDFXes.Where(a => a.FolderID.Equals(folderId)
                    && a.SchoolID.Equals(schoolId)
                    && a.RecycledOn.HasValue != notRecycled && !a.Deleted)
                    .Select(TDS_SystemFileDetails.WithoutDataTDFLoad)
                    .ToArrayAsync());
                result.AddRange(await db.SOFXes.Where(a => a.FolderID.Equals(folderId)
                    && a.SchoolID.Equals(schoolId)
                    && a.RecycledOn.HasValue != notRecycled && !a.Deleted)
                    .Select(TDS_SystemFileDetails.WithoutDataSOFLoad)
                    .ToArrayAsync());
                result.AddRange(await db.DOFs.Where(a => a.FolderID.Equals(folderId)
                    && a.SchoolID.Equals(schoolId)
                    && a.RecycledOn.HasValue != notRecycled && !a.Deleted)
                    .Select(TDS_SystemFileDetails.WithoutDataDOFLoad)
                    .ToArrayAsync());
            }
            return result;
        }


        public static async Task<IEnumerable<TDS_SystemFileDetails>> GetArchiveFileList(int folderId, bool notRecycled, int requestorId)
        {
            // The listing is the top-level folder's direct children with the top-level folder
            // itself appended last. Because schoolId 0 is passed, only rows whose SchoolID is 0
            // pass the school filter in GetFileList.
            int topLevelParent = await DataHelper.GetTopParentFolder(folderId);
            return (await GetFileList(0, topLevelParent, notRecycled, requestorId)).Concat(new TDS_SystemFileDetails[] { (await FolderData.GetFolder(topLevelParent, requestorId)).GetTDSFile() });


        }



        public static async Task<IEnumerable<TDF>> GetTDFInFolderList(int folderId, bool notRecycled, int requestorId)
        {
            await DataAccessSecurity.CheckFolderAccess(folderId, requestorId);
            List<TDF> tdfList = new List<TDF>();
            using (var db = new TDSContext(TDSContext.ConnectionType.Primary, false, false))
            {
                // No SchoolID filter is applied. Selection is by folder, recycle state and Deleted
                // only.
                TDFX[] tdfs = await db.TDFXes.Where(a => a.FolderID.Equals(folderId)
                    && a.RecycledOn.HasValue != notRecycled && !a.Deleted)
                    .Select(TDF.WithoutDataLoad)
                    .ToArrayAsync();
                // Publish dates are fetched in one batch for all IDs rather than once per TDF. An
                // ID with no entry gets a null date.
                var publishDates = await TasksData.GetTDFPublishDates(tdfs.Select(p => p.ID).ToArray());
                foreach (var tdf in tdfs)
                {
                    tdfList.Add(new TDF(tdf, publishDates.ContainsKey(tdf.ID) ? publishDates[tdf.ID] : null));
                }
            }
            return tdfList.ToArray();
        }
        /// <summary>
        /// The type is fully qualified because DOF exists in both SelteRia.Model and
        /// SelteRia.DBData.Primary.Model, and both namespaces are imported.
        /// </summary>
        public static async Task<IEnumerable<SelteRia.Model.DOF>> GetDOFInFolderList(int folderId, bool notRecycled, int requestorId)
        {
            await DataAccessSecurity.CheckFolderAccess(folderId, requestorId);
            List<SelteRia.Model.DOF> dofList = new List<SelteRia.Model.DOF>();
            using (var db = new TDSContext(TDSContext.ConnectionType.Primary, false, false))
            {
                DBData.Primary.Model.DOF[] dofs = await db.DOFs.Where(a => a.FolderID.Equals(folderId)
                    && a.RecycledOn.HasValue != notRecycled && !a.Deleted)
                    .Select(SelteRia.Model.DOF.WithoutDataLoad)
                    .ToArrayAsync();
                // Same batching as for TDFs: one lookup for all IDs, with a null publish date for
                // any ID missing from the result.
                var publishDates = await TasksData.GetDOFPublishDates(dofs.Select(p => p.ID).ToArray());
                foreach (var dof in dofs)
                {
                    dofList.Add(new SelteRia.Model.DOF(dof, publishDates.ContainsKey(dof.ID) ? publishDates[dof.ID] : null));
                }
            }
            return dofList.ToArray();
        }
        #endregion

        #region File Aggregation

        /// <summary>
        /// Passing !includeRecycled means false counts only non-recycled items, while true counts
        /// only recycled ones, not both together. Items are joined in memory against every row of
        /// the Folders table. An item whose FolderId matches no folder is dropped by the inner
        /// join, as is any item in an archive, published or recycled folder.
        /// </summary>
        public static async Task<int> GetAppFilesCount(int schoolId, int requestorId, bool includeRecycled = false)
        {
            var files = (await GetSchoolFileList(schoolId, !includeRecycled, requestorId));
            using (var db = new TDSContext(TDSContext.ConnectionType.Primary, false, false))
            {
                return files.Join(db.Folders.AsEnumerable(), p => p.FolderId, p => p.ID, (file, folder) => new { file, folder }).Where(a => !a.folder.Archive && !a.folder.Published && !a.folder.Recycled).Select(a => 1).Count();
            }
        }

        /// <summary>
        /// Uses exactly the same query and counting rule as GetAppFilesCount, so both limits are
        /// measured against the same number.
        /// </summary>
        public static async Task<int> GetRawFilesCount(int schoolId, int requestorId, bool includeRecycled = false)
        {
            var files = (await GetSchoolFileList(schoolId, !includeRecycled, requestorId));
            using (var db = new TDSContext(TDSContext.ConnectionType.Primary, false, false))
            {
                return files.Join(db.Folders.AsEnumerable(), p => p.FolderId, p => p.ID, (file, folder) => new { file, folder }).Where(a => !a.folder.Archive && !a.folder.Published && !a.folder.Recycled).Select(a => 1).Count();
            }
        }
        /// <summary>
        /// The limit is taken from the school setting, then the global setting, then 500. A setting
        /// that is empty or not an integer falls through to the next source. Reaching the limit
        /// exactly is allowed; only exceeding it throws.
        /// </summary>
        public static async Task EnsureWontExceedMaxAppFiles(int schoolId, int requestorId, int filesToAdd)
        {
            var totalCount = await GetAppFilesCount(schoolId, requestorId, false);
            var maxCount_string = await SettingsData.GetSetting(schoolId, "MaxAppFiles", requestorId: requestorId);
            int maxCount;
            if (String.IsNullOrEmpty(maxCount_string) || !int.TryParse(maxCount_string, out maxCount))
            {
                maxCount_string = await SettingsData.GetGlobalSetting("MaxAppFiles");
                if (String.IsNullOrEmpty(maxCount_string) || !int.TryParse(maxCount_string, out maxCount))
                {
                    maxCount = 500;
                }
            }

            // Worked example: 498 in use, adding 5, limit 500 gives 503 > 500, so it throws and
            // asks for at least 3 files to be deleted. With 495 in use, 495 + 5 = 500 passes.
            if (totalCount + filesToAdd > maxCount)
            {
                // A totalCount of 0 or 1 both read "file is".
                var e = new Exception($"This action would exceed this school's maximum file limit of: {maxCount}. {totalCount} file{(totalCount > 1 ? "s are" : " is")} already in use.\n" +
                    $"Please delete at least {totalCount + filesToAdd - maxCount} file{(totalCount + filesToAdd - maxCount > 1 ? "s" : "")} to continue. \n\n" + "Note this quota is shared between all TTS Web Applications, please get in touch if you would like to increase this limit.");
                // The Data entries let callers tell which limit was hit ("App" or "Raw") and read
                // the limit and the current count without parsing the message.
                e.Data.Add("FileLimit", "App");
                e.Data.Add("MaxVal", maxCount);
                e.Data.Add("Val", totalCount);
                throw e;
            }
        }

        /// <summary>
        /// Same resolution order as the app-file check, using the MaxRawFiles setting and a final
        /// default of 100.
        /// </summary>
        public static async Task EnsureWontExceedMaxRawFiles(int schoolId, int requestorId, int filesToAdd)
        {
            var totalCount = await GetRawFilesCount(schoolId, requestorId, false);
            var maxCount_string = await SettingsData.GetSetting(schoolId, "MaxRawFiles", requestorId: requestorId);
            int maxCount;
            if (String.IsNullOrEmpty(maxCount_string) || !int.TryParse(maxCount_string, out maxCount))
            {
                maxCount_string = await SettingsData.GetGlobalSetting("MaxRawFiles");
                if (String.IsNullOrEmpty(maxCount_string) || !int.TryParse(maxCount_string, out maxCount))
                {
                    maxCount = 100;
                }
            }

            // Worked example: 100 in use, adding 1, limit 100 gives 101 > 100, so it throws and
            // asks for at least 1 file to be deleted.
            if (totalCount + filesToAdd > maxCount)
            {
                var e = new Exception($"This action would exceed this school's maximum project folder file limit of: {maxCount}. {totalCount} file{(totalCount > 1 ? "s are" : " is")} already in use.\n" +
                    $"Please delete at least {totalCount + filesToAdd - maxCount} file{(totalCount + filesToAdd - maxCount > 1 ? "s" : "")} to continue. \n\n" + "Please get in touch if you would like to increase this limit.");
                // Tagged "Raw" so callers can distinguish this from the app-file limit.
                e.Data.Add("FileLimit", "Raw");
                e.Data.Add("MaxVal", maxCount);
                e.Data.Add("Val", totalCount);
                throw e;
            }
        }


        #endregion

    }
}
