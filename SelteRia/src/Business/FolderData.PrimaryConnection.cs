/*
 * Reads, creates, moves, copies, recycles, restores and deletes folders and published-timetable
 * archive groups in the primary database. Most public methods first await a DataAccessSecurity
 * check for the folder, school or archive group, then open a short-lived primary TDSContext for
 * the work. Creation paths build a template with GetNewFolder, adjust it, and funnel through
 * AddFolder into AddFolders, which saves, refreshes generated IDs and logs. Edits go through
 * UpdateFolders or UpdateArchiveGroup, which record changes in typed change sets. Recycling moves
 * a folder under the school's parentless recycled root and remembers its old parent so
 * RestoreFolder can put it back.
 */
using static SelteRia.Business.ImportExport;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;
using Microsoft.EntityFrameworkCore;
using ZenvaFen.Security.Errors;
using ZenvaFen;
using SelteRia.Logging;
using SelteRia.Model;
using SelteRia.DataManagers;
using Microsoft.Extensions.Logging;

namespace SelteRia.Business
{
    /// <summary>
    /// Stateless static service: every method opens and disposes its own context, so no data is
    /// shared between calls except through the database.
    /// </summary>
    public class FolderData
    {

        /// <summary>
        /// Children of parentId in one school, split by recycle state: with notRecycled true the
        /// filter keeps rows whose RecycledOn is null, with false only rows that have RecycledOn
        /// set.
        /// </summary>
        public static async Task<IEnumerable<NORLAVEX_Folder>> GetFolderList(int parentId, int schoolId, bool notRecycled, int requestorId)
        {
            // Access to the parent folder is checked before any query runs, so a refused request
            // never reaches the database.
            await DataAccessSecurity.CheckFolderAccess(parentId, requestorId);
            IEnumerable<NORLAVEX_Folder> result;
            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                result = await db.Folders.
                    Where(p => p.ParentID.Equals(parentId) && p.SchoolID.Equals(schoolId) && p.RecycledOn.HasValue != notRecycled)
                    .Select(NORLAVEX_Folder.ModelLoad)
                    .ToArrayAsync();
            }
            return result.ToArray();
        }
        /// <summary>
        /// Returns archived, non-recycled children of parentId; the filter on RecycledOn is fixed
        /// in the query rather than taken from notRecycled.
        /// </summary>
        public static async Task<IEnumerable<NORLAVEX_Folder>> GetArchiveFolderList(int parentId, bool notRecycled, int requestorId)
        {
            await DataAccessSecurity.CheckFolderAccess(parentId, requestorId);
            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                return await db.Folders.Where(x => x.ParentID.Equals(parentId) && x.RecycledOn.HasValue != true && x.Archive).Select(NORLAVEX_Folder.ModelLoad).ToArrayAsync();
            }
        }
        /// <summary>
        /// Returns the full ModelLoad projection of one folder, or null when the ID does not exist.
        /// </summary>
        public static async Task<NORLAVEX_Folder> GetFolder(int folderId, int requestorId)
        {
            await DataAccessSecurity.CheckFolderAccess(folderId, requestorId);
            NORLAVEX_Folder folder;
            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                folder = await db.Folders.Where(a => a.ID == folderId).Select(NORLAVEX_Folder.ModelLoad).FirstOrDefaultAsync();
            }
            return folder;
        }
        /// <summary>
        /// Same lookup as GetFolder but projected through BasicLoad instead of ModelLoad.
        /// </summary>
        public static async Task<NORLAVEX_Folder> GetBasicFolder(int folderId, int requestorId)
        {
            await DataAccessSecurity.CheckFolderAccess(folderId, requestorId);
            NORLAVEX_Folder folder;
            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                folder = await db.Folders.Where(a => a.ID == folderId).Select(NORLAVEX_Folder.BasicLoad).FirstOrDefaultAsync();
            }
            return folder;
        }
        /// <summary>
        /// Builds the chain from the given folder up to its root, then reverses it so the root
        /// comes first.
        /// </summary>
        public static async Task<IEnumerable<NORLAVEX_Folder>> GetFolderPath(int folderId, int requestorId)
        {
            await DataAccessSecurity.CheckFolderAccess(folderId, requestorId);
            List<NORLAVEX_Folder> result = new List<NORLAVEX_Folder>();
            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                NORLAVEX_Folder folder;
                // Each pass loads one folder and steps folderId to its parent; the loop ends at a
                // folder with no ParentID or at a missing ID. Example: folder 9 with parent 4
                // whose parent 1 has none gives [9, 4, 1], reversed to [1, 4, 9].
                do
                {
                    folder = await db.Folders.Where(p => p.ID.Equals(folderId)).Take(1).Select(NORLAVEX_Folder.ModelLoad).FirstOrDefaultAsync();
                    if (folder != null)
                    {
                        result.Add(folder);
                        if (folder.ParentID.HasValue) folderId = folder.ParentID.Value;
                    }
                }
                while ((folder != null) && folder.ParentID.HasValue);
            }
            result.Reverse();
            return result;
        }
        /// <summary>
        /// Looks up a child of parentId by exact name, using the same recycle-state rule as
        /// GetFolderList, and returns the first match or null.
        /// </summary>
        public static async Task<NORLAVEX_Folder> FindFolder(int parentId, string name, bool notRecycled, int requestorId)
        {
            await DataAccessSecurity.CheckFolderAccess(parentId, requestorId);
            NORLAVEX_Folder folder;
            using (var db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                folder = await db.Folders.Where(a => a.ParentID == parentId && a.Name == name && a.RecycledOn.HasValue != notRecycled).Select(NORLAVEX_Folder.ModelLoad).FirstOrDefaultAsync();
            }
            return folder;
        }

        /// <summary>
        /// Finds the school's project folder: a folder qualifies only when an NVP row of the same
        /// school, named "projectFolder", holds that folder's ID as its string value.
        /// </summary>
        public static async Task<NORLAVEX_Folder> GetBaseFolder(int schoolId, int requestorId)
        {
            await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);
            NORLAVEX_Folder folder;
            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                // The join matches on an anonymous key of school, name and ID, so the folder ID is
                // converted to text to compare with the NVP Value column.
                folder = await db.Folders.Where(p => p.SchoolID == schoolId)
                    .Join(
                    db.NVPs,
                    p => new { SchoolID = p.SchoolID, Name = "projectFolder", ID = p.ID.ToString() },
                    q => new { SchoolID = q.SchoolID, Name = q.Name, ID = q.Value },
                    (p, q) => new { p, q }
                    )
                    .Where(h => h.p.SchoolID.Equals(schoolId) && (!h.p.Published) && (!h.p.Archive) && (!h.p.Recycled)).Select(h => h.p).Select(NORLAVEX_Folder.ModelLoad).FirstOrDefaultAsync();
            }
            return folder;
        }

        /// <summary>
        /// Same NVP join as GetBaseFolder but keyed on "publishedTimetablesFolder" and kept only
        /// when published, archived and not recycled; every match is returned.
        /// </summary>
        public static async Task<IEnumerable<NORLAVEX_Folder>> GetBaseArchiveFolder(int schoolId, int requestorId)
        {
            await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);
            IEnumerable<NORLAVEX_Folder> folder;
            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                folder = await db.Folders.Where(p => p.SchoolID == schoolId)
                    .Join(
                    db.NVPs,
                    p => new { SchoolID = p.SchoolID, Name = "publishedTimetablesFolder", ID = p.ID.ToString() },
                    q => new { SchoolID = q.SchoolID, Name = q.Name, ID = q.Value },
                    (p, q) => new { p, q }
                    )
                    .Where(h => h.p.SchoolID.Equals(schoolId) && (h.p.Published) && (h.p.Archive) && (!h.p.Recycled)).Select(h => h.p).Select(NORLAVEX_Folder.ModelLoad).ToArrayAsync();
            }
            return folder;
        }
        /// <summary>
        /// The recycled root is the school's folder that has no parent and has the Recycled flag
        /// set; null when the school has none.
        /// </summary>
        public static async Task<NORLAVEX_Folder> GetRecycledFolder(int schoolId, int requestorId)
        {
            await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);
            NORLAVEX_Folder folder;
            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                folder = await db.Folders.Where(a => (a.SchoolID == schoolId) && (!a.ParentID.HasValue) && (a.Recycled)).Select(NORLAVEX_Folder.ModelLoad).FirstOrDefaultAsync();
            }
            return folder;
        }
        /// <summary>
        /// Returns only the ID of the recycled root and performs no access check; when no such
        /// folder exists FirstOrDefault yields 0.
        /// </summary>
        public static async Task<int> GetRecycledFolderID(int schoolId)
        {
            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                return await db.Folders.Where(a => (a.SchoolID == schoolId) && (!a.ParentID.HasValue) && (a.Recycled)).Select(a => a.ID).FirstOrDefaultAsync();
            }
        }
        /// <summary>
        /// Published, unarchived, non-recycled folders that an NVP row named "dailyOrganiserFolder"
        /// points to; here the flag filter runs before the join.
        /// </summary>
        public static async Task<IEnumerable<NORLAVEX_Folder>> GetPublishedFolder(int schoolId, int requestorId)
        {
            await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);
            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                return await db.Folders.Where(p => p.SchoolID.Equals(schoolId) && (p.Published) && (!p.Archive) && (!p.Recycled))
                    .Join(
                    db.NVPs,
                    p => new { SchoolID = p.SchoolID, Name = "dailyOrganiserFolder", ID = p.ID.ToString() },
                    q => new { SchoolID = q.SchoolID, Name = q.Name, ID = q.Value },
                    (p, q) => new { p, q }
                    )
                    .Select(h => h.p).Select(NORLAVEX_Folder.ModelLoad).ToArrayAsync();
            }
        }
        /// <summary>
        /// Same lookup pattern keyed on "integrationTimetablesFolder", returning the first
        /// unpublished, unarchived, non-recycled match.
        /// </summary>
        public static async Task<NORLAVEX_Folder> GetIntegrationFolder(int schoolId, int requestorId)
        {
            await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);
            NORLAVEX_Folder folder;
            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                folder = await db.Folders.Where(p => p.SchoolID == schoolId)
                    .Join(
                    db.NVPs,
                    p => new { SchoolID = p.SchoolID, Name = "integrationTimetablesFolder", ID = p.ID.ToString() },
                    q => new { SchoolID = q.SchoolID, Name = q.Name, ID = q.Value },
                    (p, q) => new { p, q }
                    )
                    .Where(h => h.p.SchoolID.Equals(schoolId) && (!h.p.Published) && (!h.p.Archive) && (!h.p.Recycled)).Select(h => h.p).Select(NORLAVEX_Folder.ModelLoad).FirstOrDefaultAsync();
            }
            return folder;
        }
        /// <summary>
        /// Parentless folders that are published, archived and not recycled; unlike the other
        /// readers these are built with the NORLAVEX_Folder constructor rather than ModelLoad.
        /// </summary>
        public static async Task<IEnumerable<NORLAVEX_Folder>> GetArchivededFolder(int schoolId, int requestorId)
        {
            await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);
            NORLAVEX_Folder[] folder;
            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                folder = await db.Folders.Where(a => (a.SchoolID == schoolId) && (!a.ParentID.HasValue) && (a.Published) && (a.Archive) && (!a.Recycled)).Select(a => new NORLAVEX_Folder(a)).ToArrayAsync();
            }
            return folder;
        }

        /// <summary>
        /// Builds an unsaved folder template named "New Folder", unpublished and not recycled, with
        /// creator and editor set to requestorId; the long school ID is narrowed to int.
        /// </summary>
        public static NORLAVEX_Folder GetNewFolder(long schoolId, int requestorId)
        {
            return new NORLAVEX_Folder()
            {
                SchoolID = (int)schoolId,
                Name = "New Folder",
                Published = false,
                Recycled = false,
                CreatedBy = requestorId,
                EditedBy = requestorId,
                CreatedOn = DatesAndTimes.Now,
                EditedOn = DatesAndTimes.Now
            };
        }

        /// <summary>
        /// Creates the school's parentless "Root" folder; because it has no parent, AddFolders
        /// skips the duplicate-name check for it.
        /// </summary>
        public static async Task<NORLAVEX_Folder> AddBaseFolder(int schoolId, int requestorId)
        {
            await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);
            NORLAVEX_Folder folder = GetNewFolder(schoolId, requestorId);
            folder.Name = "Root";
            folder.ParentID = null;
            folder = await AddFolder(folder, schoolId, requestorId);
            return folder;
        }
        /// <summary>
        /// Creates the parentless folder flagged Recycled, which GetRecycledFolder and
        /// GetRecycledFolderID later find as the recycled root.
        /// </summary>
        public static async Task<NORLAVEX_Folder> AddRecycledFolder(int schoolId, int requestorId)
        {
            await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);
            NORLAVEX_Folder folder = GetNewFolder(schoolId, requestorId);
            folder.Name = "Recycled";
            folder.Recycled = true;
            folder.ParentID = null;
            folder = await AddFolder(folder, schoolId, requestorId);
            return folder;
        }
        /// <summary>
        /// Adds a published folder with the given name; ParentID is left as GetNewFolder leaves it.
        /// </summary>
        public static async Task<NORLAVEX_Folder> AddPublishedFolder(int schoolId, string name, int requestorId)
        {
            await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);
            NORLAVEX_Folder folder = GetNewFolder(schoolId, requestorId);
            folder.Name = name;
            folder.Published = true;
            folder = await AddFolder(folder, schoolId, requestorId);
            return folder;
        }
        /// <summary>
        /// Sets both Published and Archive; AddFolders would force Published on for an archived
        /// folder anyway.
        /// </summary>
        public static async Task<NORLAVEX_Folder> AddArchivedFolder(int schoolId, string name, int requestorId)
        {
            await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);
            NORLAVEX_Folder folder = GetNewFolder(schoolId, requestorId);
            folder.Name = name;
            folder.Published = true;
            folder.Archive = true;
            folder = await AddFolder(folder, schoolId, requestorId);
            return folder;
        }

        /// <summary>
        /// Creates a named child under parentId, reading the parent's SchoolID so the new folder
        /// lands in the same school.
        /// </summary>
        public static async Task<NORLAVEX_Folder> AddFolder(int parentId, string name, int requestorId)
        {
            await DataAccessSecurity.CheckFolderAccess(parentId, requestorId);
            int schoolId = 0;
            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                // The parent is loaded only for its SchoolID; a missing parent raises
                // InvalidInputException before anything is written.
                var data = db.Folders.FirstOrDefault(a => a.ID == parentId);
                if (data == null) throw new InvalidInputException("Parent folder not found");
                schoolId = data.SchoolID;
            }
            NORLAVEX_Folder folder = GetNewFolder(schoolId, requestorId);
            folder.ParentID = parentId;
            folder.Name = name;
            return await AddFolder(folder, schoolId, requestorId);
        }
        /// <summary>
        /// Adds a folder with the given name to the school, with ParentID left as GetNewFolder
        /// leaves it.
        /// </summary>
        public static async Task<NORLAVEX_Folder> AddParentlessFolder(int schoolId, string name, int requestorId)
        {
            await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);
            NORLAVEX_Folder folder = GetNewFolder(schoolId, requestorId);
            folder.Name = name;
            folder = await AddFolder(folder, schoolId, requestorId);
            return folder;
        }

        /// <summary>
        /// Single-folder wrapper around AddFolders with no file type or file ID, returning the one
        /// created folder.
        /// </summary>
        public static async Task<NORLAVEX_Folder> AddFolder(NORLAVEX_Folder folder, int schoolId, int requestorId)
        {
            return (await AddFolders(new NORLAVEX_Folder[] { folder }, schoolId, null, null, requestorId)).FirstOrDefault();
        }
        /// <summary>
        /// Inserts a batch in one context and returns new wrapper objects rather than the inputs;
        /// an empty input returns an empty list without opening a context.
        /// </summary>
        public static async Task<IEnumerable<NORLAVEX_Folder>> AddFolders(IEnumerable<NORLAVEX_Folder> folders, int schoolId, FileType? fileType, int? fileId, int requestorId)
        {
            List<NORLAVEX_Folder> result = new List<NORLAVEX_Folder>();
            if (folders.Any())
            {
                using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
                {
                    foreach (NORLAVEX_Folder folder in folders)
                    {
                        // For folders that have a parent, a saved sibling with the same name under
                        // that parent aborts the whole batch before any save.
                        if (folder.ParentID.HasValue && db.Folders.Any(a => a.Name == folder.Name && a.ParentID == folder.ParentID)) throw new InvalidInputException("The destination folder already contains a folder with the name " + folder.Name);
                        folder.CreatedBy = requestorId;
                        folder.EditedBy = requestorId;
                        folder.CreatedOn = DatesAndTimes.Now;
                        folder.EditedOn = DatesAndTimes.Now;
                        folder.SchoolID = schoolId;
                        // An archived folder is always stored as published: Archive true with
                        // Published false ends as Published true.
                        folder.Published = folder.Archive || folder.Published;
                        db.Folders.Add(folder.FolderData);
                        // The returned wrapper is built around the same FolderData entity that was
                        // added, which is why RefreshIds after the save can pick up the generated
                        // IDs.
                        result.Add(new NORLAVEX_Folder(folder.FolderData));
                    }
                    // The first save assigns database IDs; the log below needs them, so the save
                    // must come before RefreshIds and MultiLog.
                    await db.SaveChangesAsync();

                    foreach (NORLAVEX_Folder subject in result)
                        subject.RefreshIds();

                    await Log.MultiLog(Log.Operation.Add, Log.DataType.Folder, fileType, fileId, "ID", "ParentID", "Name", "Name", "Name", result.ToArray(), requestorId, schoolId, db);
                    // A second save persists the log entries that MultiLog added to the same
                    // context.
                    await db.SaveChangesAsync();
                }
            }
            return result;
        }

        /// <summary>
        /// Single-folder wrapper around UpdateFolders with no file type or file ID.
        /// </summary>
        public static async Task<NORLAVEX_Folder> UpdateFolder(NORLAVEX_Folder folder, int requestorId)
        {
            return (await UpdateFolders(new NORLAVEX_Folder[] { folder }, null, null, requestorId)).FirstOrDefault();
        }
        /// <summary>
        /// Applies edits to existing folders after one access check over all their IDs, and returns
        /// the input sequence as given.
        /// </summary>
        public static async Task<IEnumerable<NORLAVEX_Folder>> UpdateFolders(IEnumerable<NORLAVEX_Folder> folders, FileType? fileType, int? fileId, int requestorId)
        {
            if (folders.Any())
            {
                await DataAccessSecurity.CheckFolderAccess(folders.Select(a => a.ID), requestorId);
                using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
                {
                    TypedLogChangeSetCollection<NORLAVEX_Folder> logs = new TypedLogChangeSetCollection<NORLAVEX_Folder>();
                    foreach (NORLAVEX_Folder folder in folders)
                    {
                        // The change set is created before the ID check, but an ID of 0 still
                        // throws before anything is saved.
                        TypedLogChangeSet<NORLAVEX_Folder> changeSet = new TypedLogChangeSet<NORLAVEX_Folder>(folder.ID, folder.Name, folder.ID.ToString(), folder, null, null, null);
                        if (folder.ID == 0) throw new InvalidInputException("A new folder cannot be updated, it must be inserted");

                        // currFolder is the tracked database row; folders whose ID is not found
                        // are skipped without error and get no log entry.
                        Folder currFolder = await db.Folders.FirstOrDefaultAsync(a => a.ID == folder.ID);

                        if (currFolder != null)
                        {
                            // Only Name, ParentID and Published are passed to LoggedChange, and
                            // the only other fields this method sets are the edit stamps, so other
                            // properties of the passed folder are not written here.
                            changeSet.LoggedChange(currFolder, folder, "Name");
                            changeSet.LoggedChange(currFolder, folder, "ParentID");
                            changeSet.LoggedChange(currFolder, folder, "Published");

                            currFolder.EditedBy = requestorId;
                            currFolder.EditedOn = DatesAndTimes.Now;

                            logs.Add(changeSet);
                        }
                    }
                    // The change-set log and the row edits are saved together in one
                    // SaveChangesAsync.
                    await Log.LogTypedChangeSet(Log.Operation.Edit, Log.DataType.Folder, fileType, fileId, logs, requestorId, db);
                    await db.SaveChangesAsync();
                }
            }
            return folders;
        }

        /// <summary>
        /// Reparents folderId under targetFolderId after checking the name clash and that the
        /// target is not inside the moved folder.
        /// </summary>
        public static async Task MoveFolder(int folderId, int targetFolderId, int requestorId)
        {
            await DataAccessSecurity.CheckFolderAccess(folderId, requestorId);
            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                var moving = db.Folders.FirstOrDefault(a => a.ID == folderId);
                var data = db.Folders.FirstOrDefault(a => a.ID == targetFolderId);
                if (data != null)
                {
                    // The clash check ignores the moving folder itself, so moving a folder into
                    // its current parent does not fail on its own name.
                    if (moving != null && db.Folders.Any(a => a.Name == moving.Name && a.ParentID == targetFolderId && a.ID != folderId)) throw new InvalidInputException("The destination folder already contains a folder with the name " + moving.Name);
                    // Walks from the target up through its ancestors; meeting folderId means the
                    // target is the folder itself or one of its descendants. Example: moving A
                    // into C where C's parent is B and B's parent is A throws on reaching A.
                    while (data != null)
                    {
                        if (data.ID.Equals(folderId)) throw new InvalidInputException("You cannot move a folder into one of its sub-folders");
                        int? parentId = data.ParentID;
                        data = parentId.HasValue ? db.Folders.FirstOrDefault(a => a.ID == parentId.Value) : null;
                    }
                }
                else throw new InvalidInputException("Target folder not found.");
            }
            // The target is access-checked only after the context is closed, then the move is
            // applied through GetFolder and UpdateFolder, so it is logged as an ordinary ParentID
            // edit.
            await DataAccessSecurity.CheckFolderAccess(targetFolderId, requestorId);
            NORLAVEX_Folder moveFolder = await GetFolder(folderId, requestorId);
            moveFolder.ParentID = targetFolderId;
            await UpdateFolder(moveFolder, requestorId);
        }
        /// <summary>
        /// Creates a new folder under the target and copies the source folder's files into it,
        /// returning the new folder.
        /// </summary>
        public static async Task<NORLAVEX_Folder> CopyFolder(int folderId, int targetFolderId, int requestorId, Guid authenticationSession, ILogger logger)
        {
            await DataAccessSecurity.CheckFolderAccess(folderId, requestorId);
            NORLAVEX_Folder targetFolder = await GetFolder(targetFolderId, requestorId);
            if (targetFolder == null) throw new InvalidInputException("Target folder not found.");
            NORLAVEX_Folder copyFolder = await GetFolder(folderId, requestorId);
            // The copy is built from GetNewFolder, so it is named "New Folder" rather than taking
            // the source name, and AddFolder assigns it to the target folder's school.
            NORLAVEX_Folder newFolder = GetNewFolder(copyFolder.SchoolID, requestorId);
            newFolder.ParentID = targetFolderId;
            newFolder = await AddFolder(newFolder, targetFolder.SchoolID, requestorId);
            // The source listing is split by file type: student options and timetable files are
            // copied through FileManager into the new folder.
            IEnumerable<TDS_SystemFileDetails> contents = await SystemIO.GetFileList(copyFolder.SchoolID, folderId, true, requestorId);
            foreach (TDS_SystemFileDetails details in contents.Where(a => a.FileType == TDS_SystemFileDetails.SystemFileType.StudentOptionsFile))
                await FileManager.GetSOF(details.FileId, true, requestorId, logger, authenticationSession).Copy(newFolder.ID);
            foreach (TDS_SystemFileDetails details in contents.Where(a => a.FileType == TDS_SystemFileDetails.SystemFileType.TimetableFile))
                await FileManager.GetTDF(details.FileId, true, requestorId, logger, authenticationSession).Copy(newFolder.ID);
            // Daily organiser entries are copied by calling CopyFolder again with their FileId as
            // the folder ID and the new folder as target, so the copy recurses.
            foreach (TDS_SystemFileDetails details in contents.Where(a => a.FileType == TDS_SystemFileDetails.SystemFileType.DailyOrganiserFile))
                await CopyFolder(details.FileId, newFolder.ID, requestorId, authenticationSession, logger);
            return newFolder;
        }

        /// <summary>
        /// Moves a folder under the school's recycled root and stamps RecycledOn and RecycledBy; an
        /// unknown folder ID does nothing and logs nothing.
        /// </summary>
        public static async Task RecycleFolder(int folderId, int requestorId)
        {
            await DataAccessSecurity.CheckFolderAccess(folderId, requestorId);
            Folder folder = null;
            int recycledFolderId = 0;
            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                folder = await db.Folders.FirstOrDefaultAsync(a => (a.ID == folderId));
                if (folder != null)
                {
                    recycledFolderId = await GetRecycledFolderID(folder.SchoolID);
                    // A folder with the same name already in the recycled root blocks the recycle
                    // before any change.
                    if (db.Folders.Any(a => a.Name == folder.Name && a.ParentID == recycledFolderId)) throw new InvalidInputException("The recycled folder already contains a folder with the name " + folder.Name);
                    // The original parent is stored in RecycledFolderSourceFolders so
                    // RestoreFolder can return the folder to where it was.
                    db.RecycledFolderSourceFolders.Add(new RecycledFolderSourceFolder() { FolderID = folderId, ContainerFolderID = folder.ParentID.Value });
                    folder.ParentID = recycledFolderId;
                    folder.RecycledOn = DatesAndTimes.Now;
                    folder.RecycledBy = requestorId;
                    await db.SaveChangesAsync();
                }
            }
            // The log entry is written after the context is disposed, so it is not part of the
            // same save as the move.
            if (folder != null) await Log.AddLog(Log.Operation.Edit, Log.DataType.Folder, folderId, folder.ParentID, folder.Name, null, "ParentID", folderId, recycledFolderId, requestorId);
        }
        /// <summary>
        /// Only a folder that has a parent is restored; the stored source row, when present,
        /// supplies the destination.
        /// </summary>
        public static async Task RestoreFolder(int folderId, int requestorId)
        {
            await DataAccessSecurity.CheckFolderAccess(folderId, requestorId);
            Folder folder = null ;
            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                folder = await db.Folders.Where(a => (a.ID == folderId) && (a.ParentID.HasValue)).FirstOrDefaultAsync();
                if (folder != null)
                {
                    RecycledFolderSourceFolder contFolder = await db.RecycledFolderSourceFolders.Where(a => a.FolderID.Equals(folderId)).FirstOrDefaultAsync();
                    if (contFolder != null)
                    {
                        // Restoring is refused if the original parent already holds a folder with
                        // the same name, before any change is made.
                        if (db.Folders.Any(a => a.Name == folder.Name && a.ParentID == contFolder.ContainerFolderID)) throw new InvalidInputException("The destination folder already contains a folder with the name " + folder.Name);
                        folder.ParentID = contFolder.ContainerFolderID;
                        // The source row is removed in the same save as the reparenting, so it is
                        // used only once.
                        db.RecycledFolderSourceFolders.Remove(contFolder);
                    }
                    // The recycle stamps are cleared even when no source row exists, leaving the
                    // folder where it is but marked not recycled.
                    folder.RecycledOn = null;
                    folder.RecycledBy = null;
                    await db.SaveChangesAsync();
                }
            }
            await Log.AddLog(Log.Operation.Edit, Log.DataType.Folder, folderId, folder.ParentID, folder.Name, null, "Name", folder.Name, null, requestorId);
        }
        /// <summary>
        /// Removes the folder row and logs the delete, with no access check of its own;
        /// DeleteFolder is the checked entry point.
        /// </summary>
        internal static async Task DoFolderDelete(int folderId, int requestorId)
        {
            Folder folder;
            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                folder = db.Folders.FirstOrDefault(a => a.ID == folderId);
                if (folder != null)
                {
                    db.Folders.Remove(folder);
                    await db.SaveChangesAsync();
                }
            }
            // As with recycling, the delete log is written only after the delete has been saved
            // and the context disposed.
            if (folder != null) await Log.AddLog(Log.Operation.Delete, Log.DataType.Folder, folderId, folder.ParentID, folder.Name, null, "Name", folder.Name, null, requestorId);
        }
        public static async Task DeleteFolder(int folderId, int requestorId)
        {
            await DataAccessSecurity.CheckFolderAccess(folderId, requestorId);
            await DoFolderDelete(folderId, requestorId);
        }

        /// <summary>
        /// Lists the school's archive groups, leaving out those with RecycledOn set.
        /// </summary>
        public static async Task<IEnumerable<TDS_ArchiveGroup>> GetArchiveGroupList(int schoolId, int requestorId)
        {
            await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);
            TDS_ArchiveGroup[] result = {};

            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                result = await db.ArchiveGroups.Where(a => a.SchoolID == schoolId && !a.RecycledOn.HasValue).Select(a => new TDS_ArchiveGroup(a)).ToArrayAsync();
            }
            return result;
        }
        /// <summary>
        /// Returns the group wrapped as TDS_ArchiveGroup, or null when the ID does not exist.
        /// </summary>
        public static async Task<TDS_ArchiveGroup> GetArchiveGroup(int archiveGroupId, int requestorId)
        {
            await DataAccessSecurity.CheckArchiveGroupAccess(archiveGroupId, requestorId);
            TDS_ArchiveGroup result; 
            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                result = await db.ArchiveGroups.Where(a => a.ID == archiveGroupId).Select(a => new TDS_ArchiveGroup(a)).FirstOrDefaultAsync();
            }
            return result;
        }
        /// <summary>
        /// Builds an unsaved, non-recycled group template with a default name and creator and
        /// editor set to requestorId.
        /// </summary>
        public static TDS_ArchiveGroup GetNewArchiveGroup(int schoolId, int requestorId)
        {
            return new TDS_ArchiveGroup(new ArchiveGroup()
            {
                Name = "New Published Timetable Group",
                SchoolID = schoolId,
                CreatedOn = DatesAndTimes.Now,
                CreatedBy = requestorId,
                EditedOn = DatesAndTimes.Now,
                EditedBy = requestorId,
                RecycledOn = null,
                RecycledBy = null
            }
                );
        }

        /// <summary>
        /// Saves a new group for the school, stamping creation and edit data only when HasData is
        /// false.
        /// </summary>
        public static async Task<TDS_ArchiveGroup> AddArchiveGroup(TDS_ArchiveGroup archiveGroup, int schoolId, int requestorId)
        {
            archiveGroup.SchoolID = schoolId;
            if (!archiveGroup.HasData)
            {
                archiveGroup.CreatedOn = DatesAndTimes.Now;
                archiveGroup.CreatedBy = requestorId;
                archiveGroup.EditedOn = DatesAndTimes.Now;
                archiveGroup.EditedBy = requestorId;
            }
            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                // Group names must be unique among the school's non-recycled groups, so a recycled
                // group's name can be reused.
                if (await db.ArchiveGroups.Where(p => p.Name.Equals(archiveGroup.Name) && p.SchoolID == archiveGroup.SchoolID && !p.RecycledOn.HasValue).AnyAsync())
                {
                    throw new InvalidInputException("A Published Timetable group already exist with this name, please use a different name.");
                }
                db.ArchiveGroups.Add(archiveGroup.ArchiveGroupData);
                // The log entry is added to the same context before the save, so the group and its
                // log are committed together; RefreshIds then reads the generated ID.
                await Log.AddLog(Log.Operation.Add, Log.DataType.ArchiveGroup, null, null, archiveGroup.ID, null, archiveGroup.Name, archiveGroup.Name, "Name", null, archiveGroup.Name.ToString(), requestorId, db);
                await db.SaveChangesAsync();
                archiveGroup.RefreshIds();
            }

            return archiveGroup;
        }
        /// <summary>
        /// Renames an existing group after checking access, refusing ID 0 and names already used by
        /// another non-recycled group of the same school.
        /// </summary>
        public static async Task UpdateArchiveGroup(TDS_ArchiveGroup archiveGroup, int requestorId)
        {
            await DataAccessSecurity.CheckArchiveGroupAccess(archiveGroup.ID, requestorId);
            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                if (archiveGroup.ID == 0) throw new InvalidInputException("A new Published Timetable group cannot be updated, it must be inserted");
                if (await db.ArchiveGroups.Where(p => p.Name.Equals(archiveGroup.Name) && p.SchoolID == archiveGroup.SchoolID && p.ID != archiveGroup.ID && !p.RecycledOn.HasValue).AnyAsync())
                {
                    throw new InvalidInputException("A Published Timetable group already exist with this name, please use a different name.");
                }

                TypedLogChangeSet<TDS_ArchiveGroup> logSet = new TypedLogChangeSet<TDS_ArchiveGroup>(archiveGroup.ID,archiveGroup.Name,archiveGroup.Name, archiveGroup, null, null, null);
                // First throws when the row is missing, so a stale ID fails here rather than being
                // skipped.
                ArchiveGroup dItem = db.ArchiveGroups.First(a => a.ID == archiveGroup.ID);

                // Name is the only property passed to LoggedChange; besides the edit stamps
                // nothing else on the row is changed here.
                logSet.LoggedChange(dItem, archiveGroup, "Name");
                dItem.EditedOn = DatesAndTimes.Now;
                dItem.EditedBy = requestorId;

                await Log.LogTypedChangeSet(Log.Operation.Edit, Log.DataType.ArchiveGroup, logSet, requestorId, db);
                await db.SaveChangesAsync();
            }
        }
        /// <summary>
        /// Single-ID wrapper around RecycleArchiveGroups.
        /// </summary>
        public static async Task RecycleArchiveGroup(int archiveGroupId, int requestorId)
        {
            await RecycleArchiveGroups(new int[]{ archiveGroupId }, requestorId);
        }
        /// <summary>
        /// All access checks finish before any row is loaded, so a refusal for one ID leaves every
        /// group untouched.
        /// </summary>
        public static async Task RecycleArchiveGroups(int[] archiveGroupIds , int requestorId)
        {
            foreach (int archiveGroupId in archiveGroupIds)
                await DataAccessSecurity.CheckArchiveGroupAccess(archiveGroupId, requestorId);

            List<TDS_ArchiveGroup> result = new List<TDS_ArchiveGroup>();
            // The ID array is copied to a local before it is used in the query filter.
            int[] tempIds = archiveGroupIds;
            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                ArchiveGroup[] items = await db.ArchiveGroups.Where(a => tempIds.Contains(a.ID)).ToArrayAsync();
                foreach (ArchiveGroup item in items)
                {
                    // Each link count is read in its own context; one linked group throws before
                    // the single save, so none of the groups in the call are recycled.
                    int linkCounts = await GetArchiveGroupLinkedTdfFileCounts(item.ID, item.SchoolID);
                    if (linkCounts > 0) throw new InvalidInputException("Unable to delete this teaching group as it is associated with at least one published timetable. Please remove the link to any published timetables before deleting this teaching group.");
                    item.RecycledBy = requestorId;
                    item.RecycledOn = DatesAndTimes.Now;
                }
                // Logs are queued only after every group has passed the link check, then saved
                // with the recycle stamps in one call.
                foreach (ArchiveGroup item in items)
                    await Log.AddLog(Log.Operation.Delete, Log.DataType.ArchiveGroup, null, null, item.ID, null, item.Name, null, "Name", item.Name, null, requestorId, db);
                await db.SaveChangesAsync();
            }
        }

        /// <summary>
        /// Counts Archive_TDs rows of the school that point to the group, joined on ArchiveGroupID;
        /// a recycled group always counts 0, so it never blocks recycling.
        /// </summary>
        public static async Task<int> GetArchiveGroupLinkedTdfFileCounts(int archiveGroupId, int schoolId)
        {
            int linkCounts = 0;
            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                linkCounts = await db.Archive_TDs.Join(
                    db.ArchiveGroups,
                    a => a.ArchiveGroupID,
                    b => b.ID,
                    (a, b) => new { a, b }
                    ).Where(a => a.a.SchoolID == schoolId && a.b.ID == archiveGroupId && !a.b.RecycledOn.HasValue).Select(a => a.a).CountAsync();
            }

            return linkCounts;
        }

        
    }
} 
