/*
 * Abstract base for managers of one kind of data file T. Subclasses supply loading, access checks,
 * naming, versioning and publish links, while this class keeps the loaded container, its ID and
 * its folder. SetFile fills that state by ID, from a given container or as a new file, and
 * ClearFile resets it. Update runs the lock test before the subclass's UpdateInternal.
 */
using System;
using System.Threading.Tasks;
using SelteRia.Model;
using Microsoft.Extensions.Logging;
using System.IO;
using SelteRia.Business;
using SelteRia.Logging;
using FileVersion = SelteRia.Model.TDS_SystemFileDetails.FileVersion;

namespace SelteRia.DataManagers
{
    public abstract class TypedFileManager<T> : FileManager where T:DataFile
    {
        public T DataContainer { get; private set; }
        public int FileID { get; private set; }

        protected abstract string GetStrippedName(string name);
        protected abstract FileVersion? GetExtensionVersion(string extension);
        protected abstract Task CheckFileAccess();
        protected abstract Task<T> NewDataContainer();
        protected abstract Task<T> LoadDataContainer();
        protected abstract Task<T> LoadDataContainer(string fileName, int folderId);

        public abstract Task<T> New(int schoolId, int folderId, string fileName, string displayName, byte[] fileData, string fileHash, Guid? storageToken, FileVersion fileVersion);


        public TypedFileManager(int userContext, Guid? authenticationSession, ILogger logger, string connectionName = null) : base(userContext, authenticationSession, logger, connectionName)
        {
        }

        protected async Task SetFile(int? fileId = null)
        {
            // With an ID, FileID is assigned before the access check and the load run, and Folder
            // comes from the loaded container's FolderID. Without an ID, only DataContainer is
            // replaced, with a new container.
            if (fileId.HasValue)
            {
                this.FileID = fileId.Value;
                await CheckFileAccess();
                DataContainer = await LoadDataContainer();
                Folder = await FolderData.GetFolder(DataContainer.FolderID, UserContext);
            }
            else
            {
                DataContainer = await NewDataContainer();
            }
        }

        protected async Task SetFile(string fileName, int folderId)
        {
            await LoadDataContainer(fileName, folderId);
        }

        protected async Task SetFile(T dataContainer)
        {
            FileID = dataContainer.ID;
            // The container is stored only after the access check has completed, while FileID
            // already holds its ID.
            await CheckFileAccess();
            DataContainer = dataContainer;
            // GetExtension returns an empty string for a name with no extension, such as "Report",
            // which then gets one appended; a name that already has an extension is left as it is.
            if (String.IsNullOrEmpty(System.IO.Path.GetExtension(DataContainer.Name)))
                AppendExtension();
            Folder = await FolderData.GetFolder(DataContainer.FolderID, UserContext);
        }

        private void AppendExtension()
        {
            // When MaskVersion is set, it takes precedence over the container's own version in
            // choosing the extension.
            DataContainer.Name += GetFileExtension(MaskVersion.HasValue ? MaskVersion.Value : DataContainer.Version, false);
        }

        protected void ClearFile()
        {
            FileID = 0;
            DataContainer = default(T) ;
            Folder = null;
        }

        protected override FileVersion GetFileVersion()
        {
            // Requires DataContainer to be set, so it only has a value to return after a SetFile
            // call.
            return DataContainer.Version;
        }

        protected abstract Task<T> UpdateInternal();

        protected abstract override Task<bool> FileLockStatus();

        protected abstract Task SetPublishSourceLink(int srcId);

        protected abstract Task AddPublishLink(int newId);

        protected abstract Task RemovePublishLinks();

        public async Task<T> Update()
        {
            await TestLocking(true);
            return await UpdateInternal();
        }

        public abstract Task<T> FindPublishSource();

        public abstract Task<NORLAVEX_Folder> FindPublishSourceFolder();

        public override async Task UpdateContainer()
        {
            // Routed through Update so the lock test also applies here; the updated container is
            // discarded.
            await Update();
        }

        public virtual T GetDetails()
        {
            return DataContainer;
        }

        protected abstract Log.DataType GetLogType();
    }
}
