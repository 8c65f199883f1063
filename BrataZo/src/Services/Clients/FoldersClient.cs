// Generated from the operations BrataZo.Client calls; route and wire format: ServiceClientBase.cs.
namespace BrataZo.Services
{
    /// <summary>
    /// Folders are addressed by int ids in a parent-child tree. List takes a parentId, Find takes a
    /// parentId and a name, and Path takes a folderId and returns a collection. GetRoot returns a
    /// single folder, while GetArchiveRoot and GetPublished return collections.
    /// </summary>
    public class FoldersClient : ServiceClientBase
    {
        public FoldersClient() : base("Folders") { }

        public Task<ICollection<TDS_Folder>> Folders_AddAsync(IEnumerable<TDS_Folder> folders) => Call<ICollection<TDS_Folder>>(new { folders });
        /// <summary>
        /// Copy returns a TDS_Folder while Move returns nothing. Both send folderId and
        /// targetFolderId under those property names.
        /// </summary>
        public Task<TDS_Folder> Folders_CopyAsync(int folderId, int targetFolderId) => Call<TDS_Folder>(new { folderId, targetFolderId });
        public Task Folders_DeleteAsync(int folderId) => Call(new { folderId });
        /// <summary>
        /// Find sends the name string exactly as given; this method does no trimming or case change
        /// of its own.
        /// </summary>
        public Task<TDS_Folder> Folders_FindAsync(int parentId, string name) => Call<TDS_Folder>(new { parentId, name });
        public Task<ICollection<TDS_Folder>> Folders_GetArchiveRootAsync() => Call<ICollection<TDS_Folder>>(null);
        public Task<TDS_Folder> Folders_GetAsync(int folderId) => Call<TDS_Folder>(new { folderId });
        public Task<ICollection<TDS_Folder>> Folders_GetPublishedAsync() => Call<ICollection<TDS_Folder>>(null);
        public Task<TDS_Folder> Folders_GetRootAsync() => Call<TDS_Folder>(null);
        public Task<ICollection<TDS_Folder>> Folders_ListAsync(int parentId) => Call<ICollection<TDS_Folder>>(new { parentId });
        public Task Folders_MoveAsync(int folderId, int targetFolderId) => Call(new { folderId, targetFolderId });
        public Task<TDS_Folder> Folders_NewAsync() => Call<TDS_Folder>(null);
        public Task<ICollection<TDS_Folder>> Folders_PathAsync(int folderId) => Call<ICollection<TDS_Folder>>(new { folderId });
        /// <summary>
        /// Recycle and Restore each take one folderId, whereas Add and Update work on sequences of
        /// folders.
        /// </summary>
        public Task Folders_RecycleAsync(int folderId) => Call(new { folderId });
        public Task Folders_RestoreAsync(int folderId) => Call(new { folderId });
        public Task<ICollection<TDS_Folder>> Folders_UpdateAsync(IEnumerable<TDS_Folder> folders) => Call<ICollection<TDS_Folder>>(new { folders });
    }
}
