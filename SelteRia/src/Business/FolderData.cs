using static SelteRia.Business.ImportExport;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;
using SelteRia.Logging;
using SelteRia.Model;
using ZenvaFen;
using ZenvaFen.Security.Errors;

namespace SelteRia.Business
{
    /// <summary>
    /// APIs to retrieve data related to Folders
    /// </summary>
    public class FolderData
    {
        #region Folder

        #region General
        /// <summary>
        /// Get a list of the folders under a parent folder for a given school. This is limited to list only the fields
        /// required to populate a list of folders, some fields are optionally returned.
        /// Will check that the requestor is allowed to access the given folder
        /// </summary>
        /// <param name="parentId">Parent Folder ID</param>
        /// <param name="schoolId">ID of school</param>
        /// <param name="notRecycled">Should the returned folders list have been recycled (false) or NOT been recycled (true)</param>
        /// <param name="requestorId">ID of the requesting user</param>
        /// <returns>List of folders</returns>
        public async static Task<IEnumerable<NORLAVEX_Folder>> GetFolderList(int parentId, int schoolId, bool notRecycled, int requestorId)
        {
            await DataAccessSecurity.CheckFolderAccess(parentId, requestorId);

            IEnumerable<NORLAVEX_Folder> result;
            using (TDSContext db = new TDSContext())
            {
                result = await db.Folders.Where(p => p.ParentID.Equals(parentId)
                    && p.SchoolID.Equals(schoolId)
                    && p.RecycledOn != null != notRecycled).Select(NORLAVEX_Folder.ModelLoad).ToArrayAsync();
            }

            return result.ToArray<NORLAVEX_Folder>();
        }

        public async static Task<IEnumerable<NORLAVEX_Folder>> GetArchiveFolderList(int parentId, bool notRecycled, int requestorId)
        {
            await DataAccessSecurity.CheckFolderAccess(parentId, requestorId);
            using (TDSContext db = new TDSContext())
            {
                return await db.Folders
                    .Where(x => x.ParentID.Equals(parentId)
                    && x.RecycledOn != null != true
                    && x.Archive == true)
                    .Select(NORLAVEX_Folder.ModelLoad).ToArrayAsync();
            };
        }

        /// <summary>
        /// Get a single folder with full details. Will check that the requestor is allowed to access the given folder
        /// </summary>
        /// <param name="folderId">ID of the wanted folder</param>
        /// <param name="requestorId">ID of the requesting user</param>
        /// <returns>NORLAVEX_Folder object</returns>
        public async static Task<NORLAVEX_Folder> GetFolder(int folderId, int requestorId)
        {
            await DataAccessSecurity.CheckFolderAccess(folderId, requestorId);
            NORLAVEX_Folder folder;
            using (TDSContext db = new TDSContext())
            {
                folder = await db.Folders.Where(a => a.ID == folderId)
                    .Select(NORLAVEX_Folder.ModelLoad).FirstOrDefaultAsync();
            }
            return folder;
        }

        /// <summary>
        /// Get a basic list of folder properties. This is a limited version and is fast but only returns a basic version
        /// of the folder object. Will check that the requestor is allowed to access the given folder
        /// </summary>
        /// <param name="folderId"></param>
        /// <param name="requestorId"></param>
        /// <returns></returns>
        public async static Task<NORLAVEX_Folder> GetBasicFolder(int folderId, int requestorId)
        {
            await DataAccessSecurity.CheckFolderAccess(folderId, requestorId);
            NORLAVEX_Folder folder;
            using (TDSContext db = new TDSContext())
            {
                folder = await db.Folders.Where(a => a.ID == folderId)
                    .Select(NORLAVEX_Folder.BasicLoad).FirstOrDefaultAsync();
            }
            return folder;
        }

        /// <summary>
        /// Get the path to a file or folder
        /// </summary>
        /// <param name="folderId">ID of either a system file or a folder</param>
        public async static Task<IEnumerable<NORLAVEX_Folder>> GetFolderPath(int folderId, int requestorId)
        {
            await DataAccessSecurity.CheckFolderAccess(folderId, requestorId);
            List<NORLAVEX_Folder> result = new List<NORLAVEX_Folder>();

            using (TDSContext db = new TDSContext())
            {
                do
                {
                    NORLAVEX_Folder folder = await db.Folders.Where(p => p.ID.Equals(folderId)).Take(1).Select(NORLAVEX_Folder.ModelLoad).FirstOrDefaultAsync();
                    if (folder != null)
                    {
                        result.Add(folder);
                        if (folder.ParentID != null)
                        {
                            folderId = folder.ParentID ?? 0;
                        }
                    }

                } while (folder != null && folder.ParentID != null); //While there is still a parents left
            }


            result.Reverse();
            return result;
        }

        /// <summary>
        /// Find an exact match of a folder. This does not consider case sensitivity.
        /// Will check that the requestor is allowed to access the given folder
        /// </summary>
        /// <param name="name">Name of the folder</param>
        /// <param name="parentId">ID of the parent folder</param>
        /// <param name="notRecycled">Search for a folder that is currently available (true) or has been recycled (false)</param>
        /// <returns>NORLAVEX_Folder object, or null if none found</returns>
        /// <param name="requestorId">ID of requesting user</param>
        public async static Task<NORLAVEX_Folder> FindFolder(int parentId, string name, bool notRecycled, int requestorId)
        {
            await DataAccessSecurity.CheckFolderAccess(parentId, requestorId);

            NORLAVEX_Folder folder;
            using (TDSContext db = new TDSContext())
            {
                folder = await db.Folders.Where(a => a.ParentID == parentId && a.Name == name && a.RecycledOn != null != notRecycled)
                                                .Select(NORLAVEX_Folder.ModelLoad)
                                                .FirstOrDefaultAsync();
            }
            return folder;
        }

        /// <summary>
        /// List the base root folder of a school.
        /// Will check that the requestor is allowed to access the given school
        /// </summary>
        /// <param name="schoolId">ID of school</param>
        /// <param name="requestorId">ID of requesting user</param>
        /// <returns>Folder object</returns>
        public async static Task<NORLAVEX_Folder> GetBaseFolder(int schoolId, int requestorId)
        {
            await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);
            NORLAVEX_Folder folder;
            using (TDSContext db = new TDSContext())
            {
                folder = await db.Folders.Where(a => a.SchoolID.HasValue && a.SchoolID == schoolId && !a.ParentID.HasValue)
                    .Select(NORLAVEX_Folder.ModelLoad).FirstOrDefaultAsync();
            }
            return folder;
        }

        /// <summary>
        /// List the base root archive folders of a school.
        /// Will check that the requestor is allowed to access the given school
        /// </summary>
        /// <param name="schoolId">ID of school</param>
        /// <param name="requestorId">ID of requesting user</param>
        /// <returns>Folder objects</returns>
        public async static Task<IEnumerable<NORLAVEX_Folder>> GetBaseArchiveFolder(int schoolId, int requestorId)
        {
            await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);
            using (TDSContext db = new TDSContext())
            {
                return await db.Folders.Where(a => a.SchoolID == schoolId && !a.ParentID.HasValue && a.Archive == true)
                .Select(NORLAVEX_Folder.ModelLoad).ToArrayAsync();
            }
        }

        /// <summary>
        /// Get the recycled folder of a school. This is a special folder and must not be modified
        /// Will check that the requestor is allowed to access the given school
        /// </summary>
        /// <param name="schoolId">ID of school</param>
        /// <param name="requestorId">ID of requesting user</param>
        /// <returns>Folder object</returns>
        public async static Task<NORLAVEX_Folder> GetRecycledFolder(int schoolId, int requestorId)
        {
            await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);
            NORLAVEX_Folder folder;
            using (TDSContext db = new TDSContext())
            {
                folder = await db.Folders.Where(a => a.SchoolID == schoolId && !a.ParentID.HasValue && a.Recycled == true)
                    .Select(NORLAVEX_Folder.ModelLoad).FirstOrDefaultAsync();
            }
            return folder;
        }

        /// <summary>
        /// Get the recycled folder ID of a school. This is a special folder and must not be modified
        /// </summary>
        /// <param name="schoolId">ID of school</param>
        /// <returns>Recycled Folder ID</returns>
        public async static Task<int> GetRecycledFolderID(int schoolId)
        {
            using (TDSContext db = new TDSContext())
            {
                return await db.Folders.Where(a => a.SchoolID == schoolId && !a.ParentID.HasValue && a.Recycled == true)
                    .Select(a => a.ID).FirstOrDefaultAsync();
            }
        }

        /// <summary>
        /// List the published folder of a school. This special folder holds the generated root for Published Timetablesg.
        /// Will check that the requestor is allowed to access the given school
        /// </summary>
        /// <param name="schoolId">ID of school</param>
        /// <param name="requestorId">ID of requesting user</param>
        /// <returns>Folder object</returns>
        public async static Task<IEnumerable<NORLAVEX_Folder>> GetPublishedFolder(int schoolId, int requestorId)
        {
            await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);

            using (TDSContext db = new TDSContext())
            {
                return await db.Folders.Where(
                    a => a.SchoolID == schoolId && !a.ParentID.HasValue && a.Published == true && a.Recycled != true
                    )
                    .Select(a => new NORLAVEX_Folder(a))
                    .ToArrayAsync();
            }
        }

        /// <summary>
        /// List the integration published folder of a school. This special folder holds the generated root for Published Timetablesg.
        /// Will check that the requestor is allowed to access the given school
        /// </summary>
        /// <param name="schoolId">ID of school</param>
        /// <param name="requestorId">ID of requesting user</param>
        /// <returns>Folder object</returns>
        public async static Task<NORLAVEX_Folder> GetIntegrationFolder(int schoolId, int requestorId)
        {
            await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);

            NORLAVEX_Folder folder;
            using (TDSContext db = new TDSContext())
            {
                folder = await db.Folders.Where(a => a.SchoolID == schoolId && !a.ParentID.HasValue && a.Published == true && a.Archive == true && a.Recycled == false)
                    .Select(NORLAVEX_Folder.ModelLoad).FirstOrDefaultAsync();
            }
            return folder;
        }

        /// <summary>
        /// Get all of the archived folders.
        /// </summary>
        /// <param name="schoolId"></param>
        /// <param name="requestorId"></param>
        /// <returns></returns>
        public async static Task<IEnumerable<NORLAVEX_Folder>> GetArchivededFolder(int schoolId, int requestorId)
        {
            await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);
            NORLAVEX_Folder[] folder;
            using (TDSContext db = new TDSContext())
            {
                folder = await db.Folders.Where(a => a.SchoolID == schoolId && !a.ParentID.HasValue && a.Published == true && a.Archive == true && a.Recycled == false)
                    .Select(a => new NORLAVEX_Folder(a)).ToArrayAsync();
            }
            return folder;
        }

        #endregion

        #region Add
        /// <summary>
        /// Get the basic folder data required for adding a folder. This returns a valid default folder, that if not inserted will destroy itself. 
        /// This is required for data-binding use
        /// </summary>
        /// <param name="schoolId">ID of school</param>
        /// <param name="requestorId">ID of requesting user</param>
        /// <returns>Generated folder</returns>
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
        /// Create the base/root folder for a school folder structure
        /// Will check that the requestor is allowed to access the given school
        /// </summary>
        /// <param name="schoolId">ID of school</param>
        /// <param name="requestorId">ID of requesting user</param>
        /// <returns></returns>
        public async static Task<NORLAVEX_Folder> AddBaseFolder(int schoolId, int requestorId)
        {
            await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);
            NORLAVEX_Folder result = GetNewFolder(schoolId, requestorId);
            result.Name = "Root";
            result.ParentID = null;
            result = await AddFolder(result, schoolId, requestorId);
            return result;
        }

        /// <summary>
        /// Create the recycled folder for a school folder structure
        /// Will check that the requestor is allowed to access the given school
        /// </summary>
        /// <param name="schoolId">ID of school</param>
        /// <param name="requestorId">ID of requesting user</param>
        /// <returns></returns>
        public async static Task<NORLAVEX_Folder> AddRecycledFolder(int schoolId, int requestorId)
        {
            await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);
            NORLAVEX_Folder result = GetNewFolder(schoolId, requestorId);
            result.Name = "Recycled";
            result.Recycled = true;
            result.ParentID = null;
            result = await AddFolder(result, schoolId, requestorId);
            return result;
        }

        /// <summary>
        /// Create the base/root folder for Published Timetables folder structure
        /// Will check that the requestor is allowed to access the given school
        /// </summary>
        /// <param name="schoolId">ID of school</param>
        /// <param name="requestorId">ID of requesting user</param>
        /// <returns>Folder object</returns>
        public async static Task<NORLAVEX_Folder> AddPublishedFolder(int schoolId, string name, int requestorId)
        {
            await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);
            NORLAVEX_Folder result = GetNewFolder(schoolId, requestorId);
            result.Name = name;
            result.Published = true;
            result = await AddFolder(result, schoolId, requestorId);
            return result;
        }

        /// <summary>
        /// Create an archived folder for a school folder structure
        /// Will check that the requestor is allowed to access the given school
        /// </summary>
        /// <param name="schoolId">ID of school</param>
        /// <param name="requestorId">ID of requesting user</param>
        /// <returns></returns>
        public async static Task<NORLAVEX_Folder> AddArchivedFolder(int schoolId, string name, int requestorId)
        {
            await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);
            NORLAVEX_Folder result = GetNewFolder(schoolId, requestorId);
            result.Name = name;
            result.Published = true;
            result.Archive = true;
            result = await AddFolder(result, schoolId, requestorId);
            return result;
        }

        /// <summary>
        /// Create a folder inside of a school folder, links it to the given parent
        /// Will check that the requestor is allowed to access the parent folder
        /// </summary>
        /// <param name="parentId">ID of parent</param>
        /// <param name="requestorId">ID of requesting user</param>
        /// <returns>Generated folder object</returns>
        /// <param name="name">Name of folder</param>
        public async static Task<NORLAVEX_Folder> AddFolder(int parentId, string name, int requestorId)
        {
            await DataAccessSecurity.CheckFolderAccess(parentId, requestorId);

            int schoolId = 0;
            // Double check that the folder exists
            using (TDSContext db = new TDSContext())
            {
                Folder data = db.Folders.FirstOrDefault(a => a.ID == parentId);
                if (data == null) throw new InvalidInputException("Parent folder not found");
                schoolId = data.SchoolID;
            }

            NORLAVEX_Folder result = GetNewFolder(schoolId, requestorId);
            result.ParentID = parentId;
            result.Name = name;
            return await AddFolder(result, schoolId, requestorId);
        }

        /// <summary>
        /// Create a folder without a parent for a school folder structure
        /// Will check that the requestor is allowed to access the given school
        /// </summary>
        /// <param name="schoolId">ID of school</param>
        /// <param name="requestorId">ID of requesting user</param>
        /// <returns></returns>
        public async static Task<NORLAVEX_Folder> AddParentlessFolder(int schoolId, string name, int requestorId)
        {
            await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);
            NORLAVEX_Folder result = GetNewFolder(schoolId, requestorId);
            result.Name = name;
            result = await AddFolder(result, schoolId, requestorId);
            return result;
        }

        /// <summary>
        /// Insert the given folder object, this will correct the details of the new object before
        /// saving. After save the object will be reloaded with all the newly generated IDs
        /// </summary>
        /// <param name="folder">Folder object</param>
        /// <param name="schoolId">ID of school</param>
        /// <param name="requestorId">ID of requesting user</param>
        /// <returns>Updated object</returns>
        public async static Task<NORLAVEX_Folder> AddFolder(NORLAVEX_Folder folder, int schoolId, int requestorId)
        {
            return (await AddFolders(new NORLAVEX_Folder[] { folder }, schoolId, null, null, requestorId)).FirstOrDefault();
        }

        /// <summary>
        /// Insert a collection of folders to a given school. 
        /// </summary>
        /// <param name="folders">List of folders to add</param>
        /// <param name="schoolId">ID of school</param>
        /// <param name="fileType">The enum file type which references the file the folder is being added from</param>
        /// <param name="fileId">The ID of the file the folder is being added from</param>
        /// <param name="requestorId">ID of the user making the change</param>
        /// <returns>Added folders</returns>
        public async static Task<IEnumerable<NORLAVEX_Folder>> AddFolders(IEnumerable<NORLAVEX_Folder> folders, int schoolId, FileType? fileType, int? fileId, int requestorId)
        {
            List<NORLAVEX_Folder> result = new List<NORLAVEX_Folder>();

            if (folders.Any())
            {
                using (TDSContext db = new TDSContext(readOnly: false))         //Force a write context (if a secondary with rep is in use)
                {

                    foreach (NORLAVEX_Folder folder in folders)
                    {
                        // Folders must have a unique name in the same container.
                        if (folder.ParentID != null && db.Folders.Any(a => a.Name == folder.Name && a.ParentID == folder.ParentID))
                            throw new InvalidInputException("The destination folder already contains a folder with the name " + folder.Name);

                        folder.CreatedBy = requestorId;
                        folder.EditedBy = requestorId;
                        folder.CreatedOn = DatesAndTimes.Now;
                        folder.EditedOn = DatesAndTimes.Now;
                        folder.SchoolID = schoolId;

                        folder.Published = folder.Archive || folder.Published;

                        db.Folders.Add(folder.FolderData);
                        result.Add(new NORLAVEX_Folder(folder.FolderData));
                    }

                    await db.SaveChangesAsync();

                    //Refresh the added objects now couterparts have been added to the database and have an ID
                    foreach (NORLAVEX_Folder folder in result)
                    {
                        folder.RefreshIds();
                    }

                    //Save the logging
                    await Log.MultiLog(Log.Operation.Add, Log.DataType.Folder, fileType, fileId, "ID",
                                    "ParentID", "Name",
                                    "Name", "Name", result.ToArray(), requestorId, schoolId,
                                    db
                                );

                    await db.SaveChangesAsync();
                }
            }

            return result;
        }
        #endregion

        #region Update

        /// <summary>
        /// Updates the given folder if it already exists in the database, will throw exception if the
        /// folder hasn't been inserted already. Will check that the requestor is allowed to access
        /// the given folder
        /// </summary>
        /// <param name="folder">Folder to update</param>
        /// <param name="requestorId">ID of requesting user</param>
        /// <returns>Saved object</returns>
        public async static Task<NORLAVEX_Folder> UpdateFolder(NORLAVEX_Folder folder, int requestorId)
        {
            return (await UpdateFolders(new NORLAVEX_Folder[] { folder }, null, null, requestorId)).FirstOrDefault();
        }


        /// <summary>
        /// Updates a collection of folder if it already exists in the database, will throw exception if the
        /// folder hasn't been inserted already. Will check that the requestor is allowed to access
        /// the given folders
        /// </summary>
        /// <param name="folders">List of folders to update</param>
        /// <param name="fileType">The enum file type which references the file the folder is being updated from</param>
        /// <param name="fileId">The ID of the file the folder is being updated from</param>
        /// <param name="requestorId">ID of requesting user</param>
        /// <returns>Saved objects</returns>
        public async static Task<IEnumerable<NORLAVEX_Folder>> UpdateFolders(IEnumerable<NORLAVEX_Folder> folders, FileType? fileType, int? fileId, int requestorId)
        {
            if (folders.Any())
            {
                await DataAccessSecurity.CheckFolderAccess(folders.Select(a => a.ID), requestorId);
                using (TDSContext db = new TDSContext())
                {
                    TypedLogChangeSetCollection<NORLAVEX_Folder> logs = new TypedLogChangeSetCollection<NORLAVEX_Folder>();

                    foreach (NORLAVEX_Folder folder in folders)
                    {
                        TypedLogChangeSet<NORLAVEX_Folder> changeSet = new TypedLogChangeSet<NORLAVEX_Folder>(folder.ID, folder.Name, folder.ID.ToString(), folder);

                        if (folder.ID == 0) throw new InvalidInputException("A new folder cannot be updated, it must be inserted");

                        //Check in case the folder has been deleted
                        Folder currFolder = await db.Folders.FirstOrDefaultAsync(a => a.ID == folder.ID);
                        if (currFolder != null)
                        {
                            changeSet.LoggedChange(currFolder, folder, "Name");
                            changeSet.LoggedChange(currFolder, folder, "ParentID");
                            changeSet.LoggedChange(currFolder, folder, "Published");


                            currFolder.EditedBy = requestorId;
                            currFolder.EditedOn = DatesAndTimes.Now;

                            logs.Add(changeSet);
                        }
                    }
                    await Log.LogTypedChangeSet(Log.Operation.Edit, Log.DataType.Folder, fileType, fileId, logs, requestorId, db);

                    await db.SaveChangesAsync();
                }
            }

            return folders;
        }
        #endregion

        #region Move, Copy, Recycle, Restore, Delete

        /// <summary>
        /// Move a folder from one parent to another. Will check that the requestor is allowed to access 
        /// the given folder and the target folder
        /// </summary>
        /// <param name="folderId">ID of the folder to move</param>
        /// <param name="targetFolderId">ID of the new parent folder</param>
        /// <param name="requestorId">ID of requesting user</param>
        public async static Task MoveFolder(int folderId, int targetFolderId, int requestorId)
        {
            await DataAccessSecurity.CheckFolderAccess(folderId, requestorId);
            using (TDSContext db = new TDSContext())
            {
                Folder data = db.Folders.FirstOrDefault(a => a.ID == targetFolderId);

                if (data != null)
                {
                    Folder source = db.Folders.FirstOrDefault(a => a.ID == folderId);
                    if (source != null && db.Folders.Any(a => a.Name == source.Name && a.ParentID == targetFolderId))
                        throw new InvalidInputException("The destination folder already contains a folder with the name " + source.Name);

                    int? ancestorId = data.ID;
                    while (ancestorId != null)
                    {
                        if (ancestorId == folderId)
                            throw new InvalidInputException("You cannot move a folder into one of its sub-folders");
                        ancestorId = db.Folders.Where(a => a.ID == ancestorId).Select(a => a.ParentID).FirstOrDefault();
                    }
                }
                else throw new InvalidInputException("Target folder not found.");

            }

            await DataAccessSecurity.CheckFolderAccess(targetFolderId, requestorId);
            NORLAVEX_Folder moveFolder = await GetFolder(folderId, requestorId);

            moveFolder.ParentID = targetFolderId;

            await UpdateFolder(moveFolder, requestorId);
        }

        /// <summary>
        /// Copies a given folder from one school to another. The target folder must already exist. 
        /// This will copy all folders and files. The copied files will generate links to any files in the
        /// external connections.
        /// Will check that the requestor is allowed to access the given folder
        /// </summary>
        /// <param name="folderId">ID of the folder to copy</param>
        /// <param name="targetFolderId">ID of the target folder</param>
        /// <param name="requestorId">ID of requesting user</param>
        /// <param name="authenticationSession"></param>
        /// <param name="logger"></param>
        /// <returns></returns>
        public async static Task<NORLAVEX_Folder> CopyFolder(int folderId, int targetFolderId, int requestorId, Guid authenticationSession, Microsoft.Extensions.Logging.ILogger logger)
        {
            await DataAccessSecurity.CheckFolderAccess(folderId, requestorId);

            NORLAVEX_Folder targetFolder = await GetFolder(targetFolderId, requestorId);

            if (targetFolder == null) throw new InvalidInputException("Target folder not found.");

            NORLAVEX_Folder copyFolder = await GetFolder(folderId, requestorId);
            //Now create a copy of the folder.
            NORLAVEX_Folder newFolder = GetNewFolder(copyFolder.SchoolID, requestorId);
            newFolder.ParentID = targetFolderId;
            newFolder = await AddFolder(newFolder, targetFolder.SchoolID, requestorId);


            IEnumerable<TDS_SystemFileDetails> contents = await SystemIO.GetFileList(copyFolder.SchoolID, folderId, true, requestorId);

            foreach (TDS_SystemFileDetails details in contents.Where(a => a.FileType == TDS_SystemFileDetails.SystemFileType.StudentOptionsFile))
            {
                await DataManagers.FileManager.GetSOF(details.FileId, true, requestorId, logger, authenticationSession, null).Copy(newFolder.ID);
            }

            foreach (TDS_SystemFileDetails details in contents.Where(a => a.FileType == TDS_SystemFileDetails.SystemFileType.TimetableFile))
            {
                await DataManagers.FileManager.GetTDF(details.FileId, true, requestorId, logger, authenticationSession, null).Copy(newFolder.ID);
            }

            //Recurive copy from our working folder to the target folder
            foreach (TDS_SystemFileDetails details in contents.Where(a => a.FileType == TDS_SystemFileDetails.SystemFileType.DailyOrganiserFile))
            {
                await CopyFolder(details.FileId, newFolder.ID, requestorId, authenticationSession, logger);
            }

            return newFolder;
        }

        /// <summary>
        /// Flag the given folder and all contents as recycled, remembering the folder it was taken from.
        /// Will check that the requestor is allowed to access the given folder
        /// </summary>
        /// <param name="folderId">ID of the folder to be recycled</param>
        /// <param name="requestorId">ID of requesting user</param>
        public async static Task RecycleFolder(int folderId, int requestorId)
        {
            await DataAccessSecurity.CheckFolderAccess(folderId, requestorId);

            using (TDSContext db = new TDSContext())
            {
                Folder folder = await db.Folders.Where(a => a.ID == folderId && a.ParentID.HasValue).FirstOrDefaultAsync();
                if (folder != null)
                {
                    RecycledFolderSourceFolder FolderSource = new RecycledFolderSourceFolder();
                    FolderSource.FolderID = folderId;
                    FolderSource.ContainerFolderID = folder.ParentID ?? 0;
                    folder.ParentID = null;
                    folder.RecycledBy = requestorId;
                    folder.RecycledOn = DatesAndTimes.Now;

                    db.RecycledFolderSourceFolders.Add(FolderSource);
                }

                await db.SaveChangesAsync();
            }
        }

        /// <summary>
        /// Restore a folder from the recycled folder. This will first check that the restore does not cause the 
        /// file system to contain 2 iedentical folders at the same level. Will check that the requestor is allowed to 
        /// access the given folder
        /// </summary>
        /// <param name="folderId">ID of the folder to be restored from the recycled folder</param>
        /// <param name="requestorId">ID of requesting user</param>
        public async static Task RestoreFolder(int folderId, int requestorId)
        {
            await DataAccessSecurity.CheckFolderAccess(folderId, requestorId);

            Folder folder = null;
            using (TDSContext db = new TDSContext())
            {
                folder = await db.Folders.Where(a => a.ID == folderId && a.ParentID.HasValue).FirstOrDefaultAsync();
                if (folder != null)
                {
                    RecycledFolderSourceFolder contFolder = await db.RecycledFolderSourceFolders.Where(a => a.FolderID.Equals(folderId)).FirstOrDefaultAsync();

                    if (contFolder != null)
                    {
                        if (db.Folders.Any(a => a.Name == folder.Name && a.ParentID == contFolder.ContainerFolderID))
                            throw new InvalidInputException("The destination folder already contains a folder with the name " + folder.Name);

                        folder.ParentID = contFolder.ContainerFolderID;
                        db.RecycledFolderSourceFolders.Remove(contFolder);

                    }
                    folder.RecycledOn = null;
                    folder.RecycledBy = null;
                    await db.SaveChangesAsync();
                }
            }
            if (folder != null)
            {
                await Log.AddLog(Log.Operation.Recovery, Log.DataType.Folder, folderId, folder.ParentID, folder.Name, null, "Name", folder.Name, null, requestorId);
            }
        }

        /// <summary>
        /// Physically remove the given folder and all its links from the database file system. This operation is destructive
        /// and will delete all sub-folders and links. It is only for real folders and does not nor should it be considered to 
        /// deal with the special system folders.
        /// </summary>
        /// <param name="folderId">The ID of the folder to be deleted</param>
        /// <param name="requestorId">ID of requesting user</param>
        internal async static Task DoFolderDelete(int folderId, int requestorId)
        {
            Folder folder;
            using (TDSContext db = new TDSContext())
            {
                folder = db.Folders.FirstOrDefault(a => a.ID == folderId);
                if (folder != null)
                {

                    db.Folders.Remove(folder);
                    await db.SaveChangesAsync();
                }
            }

            if (folder != null)
            {
                await Log.AddLog(Log.Operation.Delete, Log.DataType.Folder, folderId, folder.ParentID, folder.Name, null, "Name", folder.Name, null, requestorId);
            }
        }

        /// <summary>
        /// Physically remove the given folder and all its links from the database file system. This operation is destructive
        /// and will delete all sub-folders and links. It is only for real folders and does not nor should it be considered to 
        /// deal with the special system folders. Will check that the requestor is allowed to access the given folder
        /// </summary>
        /// <param name="folderId">The ID of the folder to be deleted</param>
        /// <param name="requestorId">ID of requesting user</param>
        public async static Task DeleteFolder(int folderId, int requestorId)
        {
            await DataAccessSecurity.CheckFolderAccess(folderId, requestorId);

            await DoFolderDelete(folderId, requestorId);
        }
        #endregion

        #endregion
        #region Archive group

        #region general
        /// <summary>
        /// Retreive an archive list.
        /// </summary>
        /// <param name="schoolId"></param>
        /// <returns></returns>
        public async static Task<IEnumerable<TDS_ArchiveGroup>> GetArchiveGroupList(int schoolId, int requestorId)
        {
            await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);
            TDS_ArchiveGroup[] result = new TDS_ArchiveGroup[0];
            using (TDSContext db = new())
            {
                result = await db.ArchiveGroups.Where(a => a.SchoolID == schoolId && a.RecycledOn == null).Select(a => new TDS_ArchiveGroup(a)).ToArrayAsync();
            }
            return result;
        }

        /// <summary>
        /// Retreive an arhive group based on it's id.
        /// </summary>
        /// <param name="archiveGroupId"></param>
        /// <returns></returns>
        public async static Task<TDS_ArchiveGroup> GetArchiveGroup(int archiveGroupId, int requestorId)
        {
            await DataAccessSecurity.CheckArchiveGroupAccess(archiveGroupId, requestorId);
            TDS_ArchiveGroup result;
            using (TDSContext db = new TDSContext())
            {
                result = await db.ArchiveGroups.Where(a => a.ID == archiveGroupId).Select(a => new TDS_ArchiveGroup(a)).FirstOrDefaultAsync();
            }
            return result;
        }

        /// <summary>
        /// Get a new archive group.
        /// </summary>
        /// <param name="schoolId"></param>
        /// <param name="requestorId"></param>
        /// <returns></returns>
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
                RecycledBy = null,
            });
        }

        #endregion

        #region add/update

        /// <summary>
        /// Add an archive group.
        /// </summary>
        /// <param name="archiveGroup"></param>
        /// <param name="schoolId"></param>
        /// <param name="requestorId"></param>
        /// <returns></returns>
        /// <exception cref="InvalidInputException"></exception>
        public async static Task<TDS_ArchiveGroup> AddArchiveGroup(TDS_ArchiveGroup archiveGroup, int schoolId, int requestorId)
        {
            await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);
            archiveGroup.SchoolID = schoolId;
            if (!archiveGroup.HasData)
            {
                archiveGroup.CreatedOn = DatesAndTimes.Now;
                archiveGroup.CreatedBy = requestorId;
                archiveGroup.EditedOn = DatesAndTimes.Now;
                archiveGroup.EditedBy = requestorId;
            }

            using (TDSContext db = new TDSContext())
            {
                //first check if this name already exist and we stop if it exist.
                if (await db.ArchiveGroups.Where(p => p.Name.Equals(archiveGroup.Name)
                                        && p.SchoolID == archiveGroup.SchoolID
                                        && p.RecycledOn == null).AnyAsync())
                    throw new InvalidInputException("A Published Timetable group already exist with this name, please use a different name.");


                db.ArchiveGroups.Add(archiveGroup.ArchiveGroupData);
                await Log.AddLog(Log.Operation.Add, Log.DataType.ArchiveGroup, null, null, archiveGroup.ID, null, archiveGroup.Name, archiveGroup.Name, "Name", null, archiveGroup.Name.ToString(), requestorId, db);
                await db.SaveChangesAsync();

                archiveGroup.RefreshIds();
            }

            return archiveGroup;
        }


        /// <summary>
        /// Update an archive group.
        /// </summary>
        /// <param name="archiveGroup"></param>
        /// <param name="requestorId"></param>
        /// <returns></returns>
        /// <exception cref="InvalidInputException"></exception>
        public async static Task UpdateArchiveGroup(TDS_ArchiveGroup archiveGroup, int requestorId)
        {
            await DataAccessSecurity.CheckArchiveGroupAccess(archiveGroup.ID, requestorId);
            using (TDSContext db = new TDSContext())
            {
                if (archiveGroup.ID == 0) throw new InvalidInputException("A new Published Timetable group cannot be updated, it must be inserted");

                //first check if this name already exist and we stop if it exist.
                if (await db.ArchiveGroups.Where(p => p.Name.Equals(archiveGroup.Name)
                                        && p.SchoolID == archiveGroup.SchoolID
                                        && p.ID != archiveGroup.ID
                                        && p.RecycledOn == null).AnyAsync())
                    throw new InvalidInputException("A Published Timetable group already exist with this name, please use a different name.");

                TypedLogChangeSet<TDS_ArchiveGroup> logSet = new TypedLogChangeSet<TDS_ArchiveGroup>(archiveGroup.ID, archiveGroup.Name, archiveGroup.Name, archiveGroup);
                ArchiveGroup dItem = db.ArchiveGroups.First(a => a.ID == archiveGroup.ID);
                logSet.LoggedChange(dItem, archiveGroup, "Name");

                dItem.EditedOn = DatesAndTimes.Now;
                dItem.EditedBy = requestorId;

                await Log.LogTypedChangeSet(Log.Operation.Edit, Log.DataType.ArchiveGroup, logSet, requestorId, db);

                await db.SaveChangesAsync();
            }
        }

        #endregion

        #region ricycle/remove
        /// <summary>
        /// Recycle an Archive Group and all of its relationships
        /// </summary>
        /// <param name="archiveGroupId">The ID of the archive group to be recycled</param>
        /// <param name="requestorId">ID of requesting user</param>
        public async static Task RecycleArchiveGroup(int archiveGroupId, int requestorId)
        {
            await RecycleArchiveGroups(new int[] { archiveGroupId }, requestorId);
        }

        /// <summary>
        /// Reccycle one or more Archive Groups and all of their relationships(TTFs)
        /// </summary>
        /// <param name="archiveGroupIds">The IDs of the archive groups to be recycled</param>
        /// <param name="requestorId">ID of requesting user</param>
        public async static Task RecycleArchiveGroups(int[] archiveGroupIds, int requestorId)
        {
            foreach (int archiveGroupId in archiveGroupIds)
            {
                await DataAccessSecurity.CheckArchiveGroupAccess(archiveGroupId, requestorId);
            }

            using TDSContext db = new();

            List<TDS_ArchiveGroup> tidyUpList = [.. (await db.ArchiveGroups.Where(a => archiveGroupIds.Contains(a.ID))
                .Select(a => new TDS_ArchiveGroup(a)).ToArrayAsync())];

            int[] tempIds = tidyUpList.Select(a => a.ID).ToArray();

            ArchiveGroup[] archiveGroups = await db.ArchiveGroups.Where(a => tempIds.Contains(a.ID)).ToArrayAsync();
            foreach (var item in archiveGroups)
            {
                item.RecycledOn = DatesAndTimes.Now;
                item.RecycledBy = requestorId;
            }

            await Log.MultiLog(Log.Operation.Delete, Log.DataType.ArchiveGroup, tidyUpList, requestorId, db: db);

            await db.SaveChangesAsync();
        }

        /// <summary>
        /// Gets the number of TDFs the specified archive group refers to.
        /// </summary>
        /// <param name="archiveGroupId"></param>
        /// <param name="schoolId"></param>
        /// <returns></returns>
        public async static Task<int> GetArchiveGroupLinkedTdfFileCounts(int archiveGroupId, int schoolId)
        {
            using TDSContext db = new();
            int result = await db.TDFiles.Where(td => td.SchoolID == schoolId && td.Deleted == null && td.ArchiveGroup != null && td.ArchiveGroup.ParentGroupID == archiveGroupId).CountAsync();

            foreach (var item in await db.ArchiveGroups.Where(a => a.ParentGroupID == archiveGroupId).Select(a => a.ID).ToArrayAsync())
            {
                result += await GetArchiveGroupLinkedTdfFileCounts(item, schoolId);
            }

            return result;
        }
        #endregion
        #endregion
    }
}
