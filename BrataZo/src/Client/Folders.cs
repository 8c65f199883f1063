/*
 * Static async wrappers over the FoldersClient service proxy for browsing, creating, changing,
 * moving and removing TDS_Folder records. Each method opens its own ServicesClient<FoldersClient>,
 * makes one Folders_*Async call with its arguments unchanged, and disposes the client once the
 * awaited call finishes. Nothing is cached here, so every read goes back to the service.
 */
using BrataZo.Services;

namespace BrataZo.Client
{
    public class Folders
    {
        /// <summary>
        /// Returns the folders the service lists for parentId, and does no filtering or sorting of
        /// its own.
        /// </summary>
        public static async Task<IEnumerable<TDS_Folder>> List(int parentId)
        {
            using var client = new ServicesClient<FoldersClient>();
            return await client.GetClient().Folders_ListAsync(parentId);
        }

        /// <summary>
        /// Returns a sequence of folders for folderId, in whatever order the service supplies it.
        /// </summary>
        public static async Task<IEnumerable<TDS_Folder>> Path(int folderId)
        {
            using var client = new ServicesClient<FoldersClient>();
            return await client.GetClient().Folders_PathAsync(folderId);
        }

        public static async Task<TDS_Folder> Get(int folderId)
        {
            using var client = new ServicesClient<FoldersClient>();
            return await client.GetClient().Folders_GetAsync(folderId);
        }

        /// <summary>
        /// Takes no argument: the service alone decides which folder counts as the root.
        /// </summary>
        public static async Task<TDS_Folder> GetRoot()
        {
            using var client = new ServicesClient<FoldersClient>();
            return await client.GetClient().Folders_GetRootAsync();
        }

        /// <summary>
        /// The empty array is replaced by the service result before returning. If the call throws,
        /// the exception leaves the method instead of any value being returned.
        /// </summary>
        public static async Task<ICollection<TDS_Folder>> GetArchiveRoot()
        {
            ICollection<TDS_Folder> result = new TDS_Folder[] { } ;
            using var client = new ServicesClient<FoldersClient>();
            result = await client.GetClient().Folders_GetArchiveRootAsync();
            return result;
        }

        /// <summary>
        /// Follows the same pattern as GetArchiveRoot: the service result replaces the initial
        /// empty array.
        /// </summary>
        public static async Task<ICollection<TDS_Folder>> GetPublished()
        {
            ICollection<TDS_Folder> result = new TDS_Folder[] { };
            using var client = new ServicesClient<FoldersClient>();
             result = await client.GetClient().Folders_GetPublishedAsync();
            return result;
        }

        /// <summary>
        /// Passes name through unchanged, including null or empty values, so any matching rules
        /// belong to the service.
        /// </summary>
        public static async Task<TDS_Folder> Find(int parentId, string name)
        {
            using var client = new ServicesClient<FoldersClient>();
            return await client.GetClient().Folders_FindAsync(parentId, name);
        }

        /// <summary>
        /// Takes no arguments and returns a folder from the service. Add and Update take and return
        /// sequences, so a single folder has to be wrapped in a collection.
        /// </summary>
        public static async Task<TDS_Folder> New()
        {
            using var client = new ServicesClient<FoldersClient>();
            return await client.GetClient().Folders_NewAsync();
        }

        public static async Task<IEnumerable<TDS_Folder>> Add(IEnumerable<TDS_Folder> folders)
        {
            using var client = new ServicesClient<FoldersClient>();
            return await client.GetClient().Folders_AddAsync(folders);
        }

        public static async Task<IEnumerable<TDS_Folder>> Update(IEnumerable<TDS_Folder> folders)
        {
            using var client = new ServicesClient<FoldersClient>();
            return await client.GetClient().Folders_UpdateAsync(folders);
        }

        /// <summary>
        /// Move returns nothing, whereas Copy below returns a TDS_Folder. Both pass the ids through
        /// unchecked.
        /// </summary>
        public static async Task Move(int folderId, int targetFolderId)
        {
            using var client = new ServicesClient<FoldersClient>();
            await client.GetClient().Folders_MoveAsync(folderId, targetFolderId);
        }

        public static async Task<TDS_Folder> Copy(int folderId, int targetFolderId)
        {
            using var client = new ServicesClient<FoldersClient>();
            return await client.GetClient().Folders_CopyAsync(folderId, targetFolderId);
        }

        /// <summary>
        /// Recycle, Restore and Delete are each a separate service call with only an id. None
        /// returns a result, so failures surface only as exceptions.
        /// </summary>
        public static async Task Recycle(int folderId)
        {
            using var client = new ServicesClient<FoldersClient>();
            await client.GetClient().Folders_RecycleAsync(folderId);
        }

        public static async Task Restore(int folderId)
        {
            using var client = new ServicesClient<FoldersClient>();
            await client.GetClient().Folders_RestoreAsync(folderId);
        }

        public static async Task Delete(int folderId)
        {
            using var client = new ServicesClient<FoldersClient>();
            await client.GetClient().Folders_DeleteAsync(folderId);
        }
    }
}
