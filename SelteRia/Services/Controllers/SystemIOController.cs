/*
 * Maps each file request from the client onto one of four paths. Batch work on arrays of file
 * details goes straight to SystemIO. Export bundles go to ExportQueue, keyed by a Guid. Widget
 * files go to WidgetFileStore, keyed by a storage token and the school. Work on one DOF, SOF or
 * TDF goes through FileManager.Run, with a lambda that receives the opened manager m. Every
 * argument is read by name from the JSON body, so a key must match the client's spelling exactly,
 * and the keys differ between similar calls.
 */
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json.Linq;
using SelteRia.Business;
using SelteRia.DataManagers;
using SelteRia.Model;
using SelteRia.Model.ExportQueue;
using static SelteRia.Model.TDS_SystemFileDetails;

namespace SelteRia.Services
{
    /// <summary>
    /// A school's files. A single file is opened through its file manager (by id, or by name in a folder), which runs
    /// the job and is closed after; bytes go out as base64 text, as the client reads them.
    /// </summary>
    public class SystemIOController : ServiceController
    {
        /// <summary>
        /// AddDOF alone uses the overload without the two flags; the SOF and TDF adds spell them
        /// out as false, false.
        /// </summary>
        public Task<DOF> AddDOF([FromBody] JObject body) =>
            SystemIO.AddDOF(SchoolId, body.Arg<int>("folderId"), body.Arg<FileVersion>("fileVersion"), body.Arg<DataPackage>("dataPackage"), RequestorId, AuthenticationId, Logger);

        /// <summary>
        /// Across the Add and Overwrite calls, the first flag is true only on the Compressed
        /// endpoints and the second only on the Overwrite ones. For example, OverwriteTDFCompressed
        /// passes true, true, and AddSOF passes false, false.
        /// </summary>
        public Task<DOF> AddDOFCompressed([FromBody] JObject body) =>
            SystemIO.AddDOF(SchoolId, body.Arg<int>("folderId"), body.Arg<FileVersion>("fileVersion"), body.Arg<DataPackage>("dataPackage"), true, false, RequestorId, AuthenticationId, Logger);

        public Task<SOF> AddSOF([FromBody] JObject body) =>
            SystemIO.AddSOF(SchoolId, body.Arg<int>("folderId"), body.Arg<FileVersion>("fileVersion"), body.Arg<DataPackage>("dataPackage"), false, false, RequestorId, AuthenticationId, Logger);

        public Task<SOF> AddSOFCompressed([FromBody] JObject body) =>
            SystemIO.AddSOF(SchoolId, body.Arg<int>("folderId"), body.Arg<FileVersion>("fileVersion"), body.Arg<DataPackage>("dataPackage"), true, false, RequestorId, AuthenticationId, Logger);

        public Task<TDF> AddTDF([FromBody] JObject body) =>
            SystemIO.AddTDF(SchoolId, body.Arg<int>("folderId"), body.Arg<FileVersion>("fileVersion"), body.Arg<DataPackage>("dataPackage"), false, false, RequestorId, AuthenticationId, Logger);

        public Task<TDF> AddTDFCompressed([FromBody] JObject body) =>
            SystemIO.AddTDF(SchoolId, body.Arg<int>("folderId"), body.Arg<FileVersion>("fileVersion"), body.Arg<DataPackage>("dataPackage"), true, false, RequestorId, AuthenticationId, Logger);

        /// <summary>
        /// The ZIP add sends no fileVersion and replies with strings rather than file details.
        /// </summary>
        public Task<IEnumerable<string>> AddZIPCompressed([FromBody] JObject body) =>
            SystemIO.AddZIP(SchoolId, body.Arg<int>("folderId"), body.Arg<DataPackage>("dataPackage"), RequestorId, AuthenticationId, Logger);

        /// <summary>
        /// Two awaits run in turn: the inner one fetches the bundle for this requestor, and the
        /// outer one waits for CompileFileData on it, whose bytes are the reply.
        /// </summary>
        public async Task<byte[]> CompileExportBundle([FromBody] JObject body) => await (await ExportQueue.GetBundle(body.Arg<Guid>("id"), RequestorId)).CompileFileData();

        /// <summary>
        /// m.Copy returns a manager, and the reply is GetDetails from that manager, not from m. The
        /// cast to DOFFileManager has to match the GetDOF call that opened m, or it throws
        /// InvalidCastException.
        /// </summary>
        public Task<DOF> CopyDOF([FromBody] JObject body) =>
            FileManager.Run(FileManager.GetDOF(body.Arg<int>("fileId"), RequestorId, Logger, AuthenticationId), async m => ((DOFFileManager)await m.Copy(body.Arg<int>("targetFolderId"))).GetDetails());

        /// <summary>
        /// Same steps as CopyDOF, but it uses the Copy overload that takes newFileName, with its
        /// third argument left null.
        /// </summary>
        public Task<DOF> CopyDOFNewName([FromBody] JObject body) =>
            FileManager.Run(FileManager.GetDOF(body.Arg<int>("fileId"), RequestorId, Logger, AuthenticationId), async m => ((DOFFileManager)await m.Copy(body.Arg<int>("targetFolderId"), body.Arg<string>("newFileName"), null)).GetDetails());

        /// <summary>
        /// CopyFileItems and its WithNewName twin take file details of any type plus the target
        /// folder and pass SchoolId. The ToSource form below passes no school and replies with a
        /// list of file details.
        /// </summary>
        public Task CopyFileItems([FromBody] JObject body) =>
            SystemIO.CopyFileItems(body.Arg<TDS_SystemFileDetails[]>("files"), SchoolId, body.Arg<int>("targetFolderId"), RequestorId, AuthenticationId, Logger);

        public Task CopyFileItemsWithNewName([FromBody] JObject body) =>
            SystemIO.CopyFileItemsWithNewName(body.Arg<TDS_SystemFileDetails[]>("files"), SchoolId, body.Arg<int>("targetFolderId"), RequestorId, AuthenticationId, Logger);

        public Task<IEnumerable<TDS_SystemFileDetails>> CopyPublishedFileItemsToSource([FromBody] JObject body) =>
            SystemIO.CopyFileItemsToSource(body.Arg<TDS_SystemFileDetails[]>("files"), RequestorId, AuthenticationId, Logger);

        /// <summary>
        /// SOF calls here are keyed by sofId, but GetSOF, GetSOFCompressed, GetSOFDetails and
        /// FindSOFPublishedSource read fileId, so the client must send the key each endpoint reads.
        /// </summary>
        public Task<SOF> CopySOF([FromBody] JObject body) =>
            FileManager.Run(FileManager.GetSOF(body.Arg<int>("sofId"), RequestorId, Logger, AuthenticationId), async m => ((SOFFileManager)await m.Copy(body.Arg<int>("targetFolderId"))).GetDetails());

        public Task<TDF> CopyTDF([FromBody] JObject body) =>
            FileManager.Run(FileManager.GetTDF(body.Arg<int>("tdfId"), RequestorId, Logger, AuthenticationId), async m => ((TDFFileManager)await m.Copy(body.Arg<int>("targetFolderId"))).GetDetails());

        /// <summary>
        /// Mirrors CopyDOFNewName for a TDF; no SOF endpoint here copies under a new name.
        /// </summary>
        public Task<TDF> CopyTDFNewName([FromBody] JObject body) =>
            FileManager.Run(FileManager.GetTDF(body.Arg<int>("tdfId"), RequestorId, Logger, AuthenticationId), async m => ((TDFFileManager)await m.Copy(body.Arg<int>("targetFolderId"), body.Arg<string>("newFileName"), null)).GetDetails());

        /// <summary>
        /// DeleteBundle and GetBundle reach a bundle by its Guid id and the requestor alone, while
        /// GetBundles lists by school.
        /// </summary>
        public Task DeleteBundle([FromBody] JObject body) => ExportQueue.DeleteBundle(body.Arg<Guid>("id"), RequestorId);

        /// <summary>
        /// DOF calls read the id from fileId, except RenameDOF, which reads dofId. A job that
        /// already returns a Task, such as Delete, is passed to Run as it is, without await.
        /// </summary>
        public Task DeleteDOFByID([FromBody] JObject body) => FileManager.Run(FileManager.GetDOF(body.Arg<int>("fileId"), RequestorId, Logger, AuthenticationId), m => m.Delete());

        /// <summary>
        /// The name key differs by call. It is fileName for every DOF by-name call and for the SOF
        /// and TDF gets. It is name for the SOF and TDF deletes and recycles. It is sofFileName for
        /// GetSOFDetailsByName.
        /// </summary>
        public Task DeleteDOFByName([FromBody] JObject body) => FileManager.Run(FileManager.GetDOF(body.Arg<string>("fileName"), body.Arg<int>("folderId"), RequestorId, Logger, AuthenticationId), m => m.Delete());

        /// <summary>
        /// DeleteFileItems takes file details of any type in one call and passes no SchoolId,
        /// unlike the copy, move and recycle of file items.
        /// </summary>
        public Task DeleteFileItems([FromBody] JObject body) => SystemIO.DeleteFileItems(body.Arg<TDS_SystemFileDetails[]>("files"), RequestorId, AuthenticationId, Logger);

        public Task DeleteSOFByID([FromBody] JObject body) => FileManager.Run(FileManager.GetSOF(body.Arg<int>("sofId"), RequestorId, Logger, AuthenticationId), m => m.Delete());

        public Task DeleteSOFByName([FromBody] JObject body) => FileManager.Run(FileManager.GetSOF(body.Arg<string>("name"), body.Arg<int>("folderId"), RequestorId, Logger, AuthenticationId), m => m.Delete());

        public Task DeleteTDFByID([FromBody] JObject body) => FileManager.Run(FileManager.GetTDF(body.Arg<int>("tdfId"), RequestorId, Logger, AuthenticationId), m => m.Delete());

        /// <summary>
        /// This TDF delete runs NotifiedRemoval on the manager instead of Delete; no DOF or SOF
        /// endpoint here has that variant.
        /// </summary>
        public Task DeleteTDFByIDNotified([FromBody] JObject body) => FileManager.Run(FileManager.GetTDF(body.Arg<int>("tdfId"), RequestorId, Logger, AuthenticationId), m => m.NotifiedRemoval());

        public Task DeleteTDFByName([FromBody] JObject body) => FileManager.Run(FileManager.GetTDF(body.Arg<string>("name"), body.Arg<int>("folderId"), RequestorId, Logger, AuthenticationId), m => m.Delete());

        /// <summary>
        /// Enqueues several files at once under the school. Bundles for the school are listed by
        /// GetBundles, and each is reached by its Guid id in GetBundle, CompileExportBundle and
        /// DeleteBundle.
        /// </summary>
        public Task ExportEnqueueMulti([FromBody] JObject body) => ExportQueue.Enqueue(body.Arg<QueuedExportFile[]>("files"), SchoolId, RequestorId);

        /// <summary>
        /// Delete, download and upload of widget files take the storageToken from the body plus
        /// SchoolId, and none of them goes through FileManager.
        /// </summary>
        public Task FileDeleteMPWidget([FromBody] JObject body) => WidgetFileStore.Delete(body.Arg<Guid>("storageToken"), SchoolId);

        public Task<byte[]> FileDownload([FromBody] JObject body) => WidgetFileStore.Get(body.Arg<Guid>("storageToken"), SchoolId);

        // The client sends the bytes as base64 text, which reads as bytes.
        public Task FileUpload([FromBody] JObject body) => WidgetFileStore.Add(body.Arg<Guid>("storageToken"), body.Arg<byte[]>("fileData"), SchoolId);

        /// <summary>
        /// The reply type of Run shows that FindPublishSource already returns a Task of the typed
        /// details, so the job passes it straight through. fileId is the key for all three file
        /// types here.
        /// </summary>
        public Task<DOF> FindDOFPublishedSource([FromBody] JObject body) => FileManager.Run(FileManager.GetDOF(body.Arg<int>("fileId"), RequestorId, Logger, AuthenticationId), m => m.FindPublishSource());

        public Task<SOF> FindSOFPublishedSource([FromBody] JObject body) => FileManager.Run(FileManager.GetSOF(body.Arg<int>("fileId"), RequestorId, Logger, AuthenticationId), m => m.FindPublishSource());

        public Task<TDF> FindTDFPublishedSource([FromBody] JObject body) => FileManager.Run(FileManager.GetTDF(body.Arg<int>("fileId"), RequestorId, Logger, AuthenticationId), m => m.FindPublishSource());

        public Task<QueuedExportBundle> GetBundle([FromBody] JObject body) => ExportQueue.GetBundle(body.Arg<Guid>("id"), RequestorId);

        public Task<IEnumerable<QueuedExportBundle>> GetBundles() => ExportQueue.GetBundlesForSchool(SchoolId, RequestorId);

        /// <summary>
        /// The plain and Compressed gets open the file by the same fileId and differ only in
        /// calling Get or GetCompressed on the manager.
        /// </summary>
        public Task<byte[]> GetDOF([FromBody] JObject body) => FileManager.Run(FileManager.GetDOF(body.Arg<int>("fileId"), RequestorId, Logger, AuthenticationId), m => m.Get());

        public Task<byte[]> GetDOFByName([FromBody] JObject body) => FileManager.Run(FileManager.GetDOF(body.Arg<string>("fileName"), body.Arg<int>("folderId"), RequestorId, Logger, AuthenticationId), m => m.Get());

        public Task<byte[]> GetDOFCompressed([FromBody] JObject body) => FileManager.Run(FileManager.GetDOF(body.Arg<int>("fileId"), RequestorId, Logger, AuthenticationId), m => m.GetCompressed());

        /// <summary>
        /// GetDetails returns its value directly, so Task.FromResult wraps it to give Run the
        /// task-returning job it takes.
        /// </summary>
        public Task<DOF> GetDOFDetails([FromBody] JObject body) => FileManager.Run(FileManager.GetDOF(body.Arg<int>("fileId"), RequestorId, Logger, AuthenticationId), m => Task.FromResult(m.GetDetails()));

        public Task<DOF> GetDOFDetailsByName([FromBody] JObject body) =>
            FileManager.Run(FileManager.GetDOF(body.Arg<string>("fileName"), body.Arg<int>("folderId"), RequestorId, Logger, AuthenticationId), m => Task.FromResult(m.GetDetails()));

        /// <summary>
        /// Each list call passes true and its Recycled twin passes false; that flag is their only
        /// difference. ToDataCollection turns the awaited result into the IEnumerable reply.
        /// </summary>
        public async Task<IEnumerable<DOF>> GetDOFList() => (await FileManager.GetDOFList(SchoolId, true, RequestorId, Logger, AuthenticationId)).ToDataCollection();

        public async Task<IEnumerable<DOF>> GetDOFListRecycled() => (await FileManager.GetDOFList(SchoolId, false, RequestorId, Logger, AuthenticationId)).ToDataCollection();

        public Task<IEnumerable<int>> GetExistingFileIdsInTargetFolder([FromBody] JObject body) =>
            SystemIO.GetExistingFileIdsInTargetFolder(body.Arg<TDS_SystemFileDetails[]>("files"), body.Arg<int>("targetFolderId"), RequestorId);

        /// <summary>
        /// GetFileList and GetFileListRecycled use the same flag pattern, true and false, for one
        /// folderId.
        /// </summary>
        public Task<IEnumerable<TDS_SystemFileDetails>> GetFileList([FromBody] JObject body) => SystemIO.GetFileList(SchoolId, body.Arg<int>("folderId"), true, RequestorId);

        public Task<IEnumerable<TDS_SystemFileDetails>> GetFileListRecycled([FromBody] JObject body) => SystemIO.GetFileList(SchoolId, body.Arg<int>("folderId"), false, RequestorId);

        /// <summary>
        /// The school lists choose their source by method (publishing, school, archived or
        /// published) and then by the flag. Only the names ending in Recycled pass false.
        /// </summary>
        public Task<IEnumerable<TDS_SystemFileDetails>> GetPublishingFileList() => SystemIO.GetPublishingSchoolFileList(SchoolId, true, RequestorId);

        public Task<byte[]> GetSOF([FromBody] JObject body) => FileManager.Run(FileManager.GetSOF(body.Arg<int>("fileId"), RequestorId, Logger, AuthenticationId), m => m.Get());

        public Task<byte[]> GetSOFByName([FromBody] JObject body) => FileManager.Run(FileManager.GetSOF(body.Arg<string>("fileName"), body.Arg<int>("folderId"), RequestorId, Logger, AuthenticationId), m => m.Get());

        public Task<byte[]> GetSOFCompressed([FromBody] JObject body) => FileManager.Run(FileManager.GetSOF(body.Arg<int>("fileId"), RequestorId, Logger, AuthenticationId), m => m.GetCompressed());

        public Task<SOF> GetSOFDetails([FromBody] JObject body) => FileManager.Run(FileManager.GetSOF(body.Arg<int>("fileId"), RequestorId, Logger, AuthenticationId), m => Task.FromResult(m.GetDetails()));

        public Task<SOF> GetSOFDetailsByName([FromBody] JObject body) =>
            FileManager.Run(FileManager.GetSOF(body.Arg<string>("sofFileName"), body.Arg<int>("folderId"), RequestorId, Logger, AuthenticationId), m => Task.FromResult(m.GetDetails()));

        public async Task<IEnumerable<SOF>> GetSOFList() => (await FileManager.GetSOFList(SchoolId, true, RequestorId, Logger, AuthenticationId)).ToDataCollection();

        public async Task<IEnumerable<SOF>> GetSOFListRecycled() => (await FileManager.GetSOFList(SchoolId, false, RequestorId, Logger, AuthenticationId)).ToDataCollection();

        public Task<IEnumerable<TDS_SystemFileDetails>> GetSchoolArchivedFileListRecycled() => SystemIO.GetArchivedSchoolFileList(SchoolId, false, RequestorId);

        public Task<IEnumerable<TDS_SystemFileDetails>> GetSchoolFileList() => SystemIO.GetSchoolFileList(SchoolId, true, RequestorId);

        public Task<IEnumerable<TDS_SystemFileDetails>> GetSchoolFileListRecycled() => SystemIO.GetSchoolFileList(SchoolId, false, RequestorId);

        public Task<IEnumerable<TDS_SystemFileDetails>> GetSchoolPublishedFileListRecycled() => SystemIO.GetPublishedSchoolFileList(SchoolId, false, RequestorId);

        public Task<SystemLog> GetSystemLogs([FromBody] JObject body) => SystemIO.GetSystemLogs(body.Arg<int>("fileId"));

        public Task<byte[]> GetTDF([FromBody] JObject body) => FileManager.Run(FileManager.GetTDF(body.Arg<int>("fileId"), RequestorId, Logger, AuthenticationId), m => m.Get());

        public Task<byte[]> GetTDFByName([FromBody] JObject body) => FileManager.Run(FileManager.GetTDF(body.Arg<string>("fileName"), body.Arg<int>("folderId"), RequestorId, Logger, AuthenticationId), m => m.Get());

        public Task<byte[]> GetTDFCompressed([FromBody] JObject body) => FileManager.Run(FileManager.GetTDF(body.Arg<int>("fileId"), RequestorId, Logger, AuthenticationId), m => m.GetCompressed());

        public Task<TDF> GetTDFDetails([FromBody] JObject body) => FileManager.Run(FileManager.GetTDF(body.Arg<int>("fileId"), RequestorId, Logger, AuthenticationId), m => Task.FromResult(m.GetDetails()));

        public Task<TDF> GetTDFDetailsByName([FromBody] JObject body) =>
            FileManager.Run(FileManager.GetTDF(body.Arg<string>("fileName"), body.Arg<int>("folderId"), RequestorId, Logger, AuthenticationId), m => Task.FromResult(m.GetDetails()));

        public async Task<IEnumerable<TDF>> GetTDFList() => (await FileManager.GetTDFList(SchoolId, true, RequestorId, Logger, AuthenticationId)).ToDataCollection();

        public async Task<IEnumerable<TDF>> GetTDFListRecycled() => (await FileManager.GetTDFList(SchoolId, false, RequestorId, Logger, AuthenticationId)).ToDataCollection();

        /// <summary>
        /// The braced async job awaits Move and returns nothing, so Run's result is a plain Task. A
        /// DOF move reads fileId, while SOF and TDF moves read sofId and tdfId.
        /// </summary>
        public Task MoveDOF([FromBody] JObject body) => FileManager.Run(FileManager.GetDOF(body.Arg<int>("fileId"), RequestorId, Logger, AuthenticationId), async m => { await m.Move(body.Arg<int>("targetFolderId")); });

        /// <summary>
        /// MoveFileItems passes SchoolId with the target folder. MovePublishedFileItemsToSource
        /// passes no school and replies with file details, as the copy-to-source call does.
        /// </summary>
        public Task MoveFileItems([FromBody] JObject body) =>
            SystemIO.MoveFileItems(body.Arg<TDS_SystemFileDetails[]>("files"), SchoolId, body.Arg<int>("targetFolderId"), RequestorId, AuthenticationId, Logger);

        public Task<IEnumerable<TDS_SystemFileDetails>> MovePublishedFileItemsToSource([FromBody] JObject body) =>
            SystemIO.MoveFileItemsToSource(body.Arg<TDS_SystemFileDetails[]>("files"), RequestorId, AuthenticationId, Logger);

        public Task MoveSOF([FromBody] JObject body) => FileManager.Run(FileManager.GetSOF(body.Arg<int>("sofId"), RequestorId, Logger, AuthenticationId), async m => { await m.Move(body.Arg<int>("targetFolderId")); });

        public Task MoveTDF([FromBody] JObject body) => FileManager.Run(FileManager.GetTDF(body.Arg<int>("tdfId"), RequestorId, Logger, AuthenticationId), async m => { await m.Move(body.Arg<int>("targetFolderId")); });

        /// <summary>
        /// The Overwrite calls use the same Add methods and body keys as the adds, with the second
        /// flag set to true.
        /// </summary>
        public Task<DOF> OverwriteDOF([FromBody] JObject body) =>
            SystemIO.AddDOF(SchoolId, body.Arg<int>("folderId"), body.Arg<FileVersion>("fileVersion"), body.Arg<DataPackage>("dataPackage"), false, true, RequestorId, AuthenticationId, Logger);

        public Task<DOF> OverwriteDOFCompressed([FromBody] JObject body) =>
            SystemIO.AddDOF(SchoolId, body.Arg<int>("folderId"), body.Arg<FileVersion>("fileVersion"), body.Arg<DataPackage>("dataPackage"), true, true, RequestorId, AuthenticationId, Logger);

        public Task<SOF> OverwriteSOF([FromBody] JObject body) =>
            SystemIO.AddSOF(SchoolId, body.Arg<int>("folderId"), body.Arg<FileVersion>("fileVersion"), body.Arg<DataPackage>("dataPackage"), false, true, RequestorId, AuthenticationId, Logger);

        public Task<SOF> OverwriteSOFCompressed([FromBody] JObject body) =>
            SystemIO.AddSOF(SchoolId, body.Arg<int>("folderId"), body.Arg<FileVersion>("fileVersion"), body.Arg<DataPackage>("dataPackage"), true, true, RequestorId, AuthenticationId, Logger);

        public Task<TDF> OverwriteTDF([FromBody] JObject body) =>
            SystemIO.AddTDF(SchoolId, body.Arg<int>("folderId"), body.Arg<FileVersion>("fileVersion"), body.Arg<DataPackage>("dataPackage"), false, true, RequestorId, AuthenticationId, Logger);

        public Task<TDF> OverwriteTDFCompressed([FromBody] JObject body) =>
            SystemIO.AddTDF(SchoolId, body.Arg<int>("folderId"), body.Arg<FileVersion>("fileVersion"), body.Arg<DataPackage>("dataPackage"), true, true, RequestorId, AuthenticationId, Logger);

        public Task RecycleDOFByID([FromBody] JObject body) => FileManager.Run(FileManager.GetDOF(body.Arg<int>("fileId"), RequestorId, Logger, AuthenticationId), m => m.Recycle());

        public Task RecycleDOFByName([FromBody] JObject body) => FileManager.Run(FileManager.GetDOF(body.Arg<string>("fileName"), body.Arg<int>("folderId"), RequestorId, Logger, AuthenticationId), m => m.Recycle());

        /// <summary>
        /// RecycleFileItems is the batch form of the per-file recycles and passes SchoolId;
        /// RestoreFileItems and DeleteFileItems do not.
        /// </summary>
        public Task RecycleFileItems([FromBody] JObject body) => SystemIO.RecycleFileItems(body.Arg<TDS_SystemFileDetails[]>("files"), SchoolId, RequestorId, AuthenticationId, Logger);

        public Task RecycleSOFByID([FromBody] JObject body) => FileManager.Run(FileManager.GetSOF(body.Arg<int>("sofId"), RequestorId, Logger, AuthenticationId), m => m.Recycle());

        public Task RecycleSOFByName([FromBody] JObject body) => FileManager.Run(FileManager.GetSOF(body.Arg<string>("name"), body.Arg<int>("folderId"), RequestorId, Logger, AuthenticationId), m => m.Recycle());

        public Task RecycleTDFByID([FromBody] JObject body) => FileManager.Run(FileManager.GetTDF(body.Arg<int>("tdfId"), RequestorId, Logger, AuthenticationId), m => m.Recycle());

        public Task RecycleTDFByName([FromBody] JObject body) => FileManager.Run(FileManager.GetTDF(body.Arg<string>("name"), body.Arg<int>("folderId"), RequestorId, Logger, AuthenticationId), m => m.Recycle());

        /// <summary>
        /// Rename is awaited before GetDetails is read, so the reply is taken only after the rename
        /// has finished. The DOF id comes from dofId here, unlike every other DOF call.
        /// </summary>
        public Task<DOF> RenameDOF([FromBody] JObject body) =>
            FileManager.Run(FileManager.GetDOF(body.Arg<int>("dofId"), RequestorId, Logger, AuthenticationId), async m => { await m.Rename(body.Arg<string>("name")); return m.GetDetails(); });

        public Task<SOF> RenameSOF([FromBody] JObject body) =>
            FileManager.Run(FileManager.GetSOF(body.Arg<int>("sofId"), RequestorId, Logger, AuthenticationId), async m => { await m.Rename(body.Arg<string>("name")); return m.GetDetails(); });

        public Task<TDF> RenameTDF([FromBody] JObject body) =>
            FileManager.Run(FileManager.GetTDF(body.Arg<int>("tdfId"), RequestorId, Logger, AuthenticationId), async m => { await m.Rename(body.Arg<string>("name")); return m.GetDetails(); });

        public Task RepublishDOF([FromBody] JObject body) => FileManager.Run(FileManager.GetDOF(body.Arg<int>("fileId"), RequestorId, Logger, AuthenticationId), m => m.Republish());

        public Task RepublishSOF([FromBody] JObject body) => FileManager.Run(FileManager.GetSOF(body.Arg<int>("sofId"), RequestorId, Logger, AuthenticationId), m => m.Republish());

        public Task RepublishTDF([FromBody] JObject body) => FileManager.Run(FileManager.GetTDF(body.Arg<int>("tdfId"), RequestorId, Logger, AuthenticationId), m => m.Republish());

        public Task RestoreDOF([FromBody] JObject body) => FileManager.Run(FileManager.GetDOF(body.Arg<int>("fileId"), RequestorId, Logger, AuthenticationId), m => m.Restore());

        /// <summary>
        /// RestoreFileItems takes file details of any type in one call, while the per-file restores
        /// below each open one manager and reply with nothing.
        /// </summary>
        public Task RestoreFileItems([FromBody] JObject body) => SystemIO.RestoreFileItems(body.Arg<TDS_SystemFileDetails[]>("files"), RequestorId, AuthenticationId, Logger);

        public Task RestoreSOF([FromBody] JObject body) => FileManager.Run(FileManager.GetSOF(body.Arg<int>("sofId"), RequestorId, Logger, AuthenticationId), m => m.Restore());

        public Task RestoreTDF([FromBody] JObject body) => FileManager.Run(FileManager.GetTDF(body.Arg<int>("tdfId"), RequestorId, Logger, AuthenticationId), m => m.Restore());
    }
}
