/*
 * Exposes the school's folder tree through FolderData. The root, archive root and published
 * folders are found by school. Single folders are addressed by "folderId" and children by
 * "parentId", and moves and copies name their destination by "targetFolderId".
 */
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json.Linq;
using SelteRia.Business;
using SelteRia.Model;

namespace SelteRia.Services
{
    public class FoldersController : ServiceController
    {
        /// <summary>
        /// Add passes the school and null for the two arguments after the folders; Update below
        /// passes null in the same two places but no school.
        /// </summary>
        public Task<IEnumerable<NORLAVEX_Folder>> Add([FromBody] JObject body) =>
            FolderData.AddFolders(body.Arg<NORLAVEX_Folder[]>("folders"), SchoolId, null, null, RequestorId);

        /// <summary>
        /// Copy answers the resulting folder and is the only folder action that passes the
        /// authentication id and Logger; Move answers nothing.
        /// </summary>
        public Task<NORLAVEX_Folder> Copy([FromBody] JObject body) =>
            FolderData.CopyFolder(body.Arg<int>("folderId"), body.Arg<int>("targetFolderId"), RequestorId, AuthenticationId, Logger);

        public Task Delete([FromBody] JObject body) =>
            FolderData.DeleteFolder(body.Arg<int>("folderId"), RequestorId);

        /// <summary>
        /// Find looks a name up under one parent and passes true, as List does; the flag is fixed
        /// here, so a caller cannot change it.
        /// </summary>
        public Task<NORLAVEX_Folder> Find([FromBody] JObject body) =>
            FolderData.FindFolder(body.Arg<int>("parentId"), body.Arg<string>("name"), true, RequestorId);

        public Task<IEnumerable<NORLAVEX_Folder>> GetArchiveRoot() =>
            FolderData.GetBaseArchiveFolder(SchoolId, RequestorId);

        public Task<NORLAVEX_Folder> Get([FromBody] JObject body) =>
            FolderData.GetFolder(body.Arg<int>("folderId"), RequestorId);

        public Task<IEnumerable<NORLAVEX_Folder>> GetPublished() =>
            FolderData.GetPublishedFolder(SchoolId, RequestorId);

        public Task<NORLAVEX_Folder> GetRoot() =>
            FolderData.GetBaseFolder(SchoolId, RequestorId);

        public Task<IEnumerable<NORLAVEX_Folder>> List([FromBody] JObject body) =>
            FolderData.GetFolderList(body.Arg<int>("parentId"), SchoolId, true, RequestorId);

        public Task Move([FromBody] JObject body) =>
            FolderData.MoveFolder(body.Arg<int>("folderId"), body.Arg<int>("targetFolderId"), RequestorId);

        /// <summary>
        /// New is the only action that returns without a Task and passes just the school and
        /// requestor.
        /// </summary>
        public NORLAVEX_Folder New() =>
            FolderData.GetNewFolder(SchoolId, RequestorId);

        /// <summary>
        /// Path answers a list of folders for a single "folderId", rather than one folder.
        /// </summary>
        public Task<IEnumerable<NORLAVEX_Folder>> Path([FromBody] JObject body) =>
            FolderData.GetFolderPath(body.Arg<int>("folderId"), RequestorId);

        public Task Recycle([FromBody] JObject body) =>
            FolderData.RecycleFolder(body.Arg<int>("folderId"), RequestorId);

        public Task Restore([FromBody] JObject body) =>
            FolderData.RestoreFolder(body.Arg<int>("folderId"), RequestorId);

        public Task<IEnumerable<NORLAVEX_Folder>> Update([FromBody] JObject body) =>
            FolderData.UpdateFolders(body.Arg<NORLAVEX_Folder[]>("folders"), null, null, RequestorId);
    }
}
