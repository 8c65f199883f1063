/*
 * Exposes static async wrappers over a generated SystemIOClient for listing, adding, overwriting,
 * reading, moving, copying, renaming, recycling, restoring, deleting and republishing three kinds
 * of stored file (SOF, TDF and DOF), plus batch file-item operations, widget storage and export
 * bundles. Every method builds its own ServicesClient<SystemIOClient>, awaits one service call
 * through GetClient(), and disposes the wrapper when the using block ends. The class keeps no
 * fields, so calls share no state and need no set order. Parameters are mostly passed through
 * unchanged, sometimes reordered. Only the widget upload and download and the export bundle
 * compile convert data, between byte arrays and Base64 strings.
 */
using Microsoft.AspNetCore.Mvc;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using BrataZo.Services;

namespace BrataZo.Client
{
    /// <summary>
    /// Holds only static methods and no fields, so it is never instantiated and each call opens and
    /// closes its own client.
    /// </summary>
    public class SystemIO
    {
        /// <summary>
        /// Sends no school or folder id, so which files come back is decided by the service call
        /// alone; the result is returned as given, including a null.
        /// </summary>
        public static async Task<IEnumerable<TDS_SystemFileDetails>?> GetSchoolFileList()
        {
            // The await sits inside the using block, so the client is disposed only after the
            // service call has completed; returning the task without awaiting it would dispose the
            // client while the request could still be running.
            using (var client = new ServicesClient<SystemIOClient>())
            {
                // GetClient() is called once per request on the freshly created wrapper; no client
                // object outlives this method.
                return await client.GetClient().SystemIO_GetSchoolFileListAsync();
            }
        }

        /// <summary>
        /// folderId is forwarded unchanged; zero or negative ids are not checked here and go to the
        /// service as they are.
        /// </summary>
        public static async Task<IEnumerable<TDS_SystemFileDetails>?> GetFileList(int folderId)
        {
            using (var client = new ServicesClient<SystemIOClient>())
            {
                return await client.GetClient().SystemIO_GetFileListAsync(folderId);
            }
        }

        /// <summary>
        /// Same shape as GetSchoolFileList but hits the recycled-list endpoint; the element type is
        /// still TDS_SystemFileDetails.
        /// </summary>
        public static async Task<IEnumerable<TDS_SystemFileDetails>?> GetSchoolFileListRecycled()
        {
            using (var client = new ServicesClient<SystemIOClient>())
            {
                return await client.GetClient().SystemIO_GetSchoolFileListRecycledAsync();
            }
        }

        /// <summary>
        /// Separate endpoint for the recycled published list; it takes no arguments, so no
        /// filtering by folder happens on this side.
        /// </summary>
        public static async Task<IEnumerable<TDS_SystemFileDetails>?> GetSchoolPublishedFileListRecycled()
        {
            using (var client = new ServicesClient<SystemIOClient>())
            {
                return await client.GetClient().SystemIO_GetSchoolPublishedFileListRecycledAsync();
            }
        }

        /// <summary>
        /// Separate endpoint for the recycled archived list, again with no arguments and no
        /// client-side filtering.
        /// </summary>
        public static async Task<IEnumerable<TDS_SystemFileDetails>?> GetSchoolArchivedFileListRecycled()
        {
            using (var client = new ServicesClient<SystemIOClient>())
            {
                return await client.GetClient().SystemIO_GetSchoolArchivedFileListRecycledAsync();
            }
        }

        /// <summary>
        /// Lists files for publishing through its own endpoint; nothing is merged with the other
        /// lists here.
        /// </summary>
        public static async Task<IEnumerable<TDS_SystemFileDetails>?> GetPublishingFileList()
        {
            using (var client = new ServicesClient<SystemIOClient>())
            {
                return await client.GetClient().SystemIO_GetPublishingFileListAsync();
            }
        }

        /// <summary>
        /// Folder-scoped counterpart of the recycled school list; folderId is passed through
        /// unchanged.
        /// </summary>
        public static async Task<IEnumerable<TDS_SystemFileDetails>?> GetFileListRecycled(int folderId)
        {
            using (var client = new ServicesClient<SystemIOClient>())
            {
                return await client.GetClient().SystemIO_GetFileListRecycledAsync(folderId);
            }
        }

        /// <summary>
        /// Returns SOF records rather than TDS_SystemFileDetails, so callers get the type-specific
        /// shape.
        /// </summary>
        public static async Task<IEnumerable<SOF>?> GetSOFList()
        {
            using (var client = new ServicesClient<SystemIOClient>())
            {
                return await client.GetClient().SystemIO_GetSOFListAsync();
            }
        }

        /// <summary>
        /// Recycled counterpart of GetSOFList, returning the same SOF element type.
        /// </summary>
        public static async Task<IEnumerable<SOF>?> GetSOFListRecycled()
        {
            using (var client = new ServicesClient<SystemIOClient>())
            {
                return await client.GetClient().SystemIO_GetSOFListRecycledAsync();
            }
        }

        /// <summary>
        /// The caller passes folderId, data, name, version, but the service call takes folderId,
        /// version, then a DataPackage carrying Data and Name, so fileData and fileName are bundled
        /// into one object before sending.
        /// </summary>
        public static async Task<SOF?> AddSOF(int folderId, byte[] fileData, string fileName, FileVersion fileVersion)
        {
            using (var client = new ServicesClient<SystemIOClient>())
            {
                // The DataPackage holds the caller's byte array as given; nothing here copies,
                // validates or resizes it, and an empty array is sent as is.
                return await client.GetClient().SystemIO_AddSOFAsync(folderId, fileVersion, new DataPackage { Data = fileData, Name = fileName });
            }
        }

        /// <summary>
        /// Identical arguments to AddSOF; only the endpoint differs, and no compression is
        /// performed on the bytes within this method.
        /// </summary>
        public static async Task<SOF?> AddSOFCompressed(int folderId, byte[] fileData, string fileName, FileVersion fileVersion)
        {
            using (var client = new ServicesClient<SystemIOClient>())
            {
                return await client.GetClient().SystemIO_AddSOFCompressedAsync(folderId, fileVersion, new DataPackage { Data = fileData, Name = fileName });
            }
        }

        /// <summary>
        /// Builds the same DataPackage as AddSOF but calls the overwrite endpoint, returning the
        /// SOF the service reports.
        /// </summary>
        public static async Task<SOF?> OverwriteSOF(int folderId, byte[] fileData, string fileName, FileVersion fileVersion)
        {
            using (var client = new ServicesClient<SystemIOClient>())
            {
                return await client.GetClient().SystemIO_OverwriteSOFAsync(folderId, fileVersion, new DataPackage { Data = fileData, Name = fileName });
            }
        }

        /// <summary>
        /// Compressed overwrite; the bytes are passed through untouched, as in AddSOFCompressed.
        /// </summary>
        public static async Task<SOF?> OverwriteSOFCompressed(int folderId, byte[] fileData, string fileName, FileVersion fileVersion)
        {
            using (var client = new ServicesClient<SystemIOClient>())
            {
                return await client.GetClient().SystemIO_OverwriteSOFCompressedAsync(folderId, fileVersion, new DataPackage { Data = fileData, Name = fileName });
            }
        }

        /// <summary>
        /// Only fileId is sent in the request; the returned string is handed back without decoding,
        /// unlike the Base64 helpers further down.
        /// </summary>
        public static async Task<string?> GetSOFCompressed(int schoolId, int fileId)
        {
            using (var client = new ServicesClient<SystemIOClient>())
            {
                return await client.GetClient().SystemIO_GetSOFCompressedAsync(fileId);
            }
        }

        /// <summary>
        /// Returns the file content as the raw string from the service; no conversion to bytes
        /// happens here.
        /// </summary>
        public static async Task<string?> GetSOF(int fileId)
        {
            using (var client = new ServicesClient<SystemIOClient>())
            {
                return await client.GetClient().SystemIO_GetSOFAsync(fileId);
            }
        }

        /// <summary>
        /// The wrapper takes fileName first, but the service call expects folderId first, so the
        /// two are swapped when forwarded.
        /// </summary>
        public static async Task<string?> GetSOFByName(string fileName, int folderId)
        {
            using (var client = new ServicesClient<SystemIOClient>())
            {
                // Swapping the arguments matters because they have different types; passing them
                // in the wrapper's order would not match the generated signature.
                return await client.GetClient().SystemIO_GetSOFByNameAsync(folderId, fileName);
            }
        }

        /// <summary>
        /// Returns metadata as an SOF object rather than content, looked up by id.
        /// </summary>
        public static async Task<SOF?> GetSOFDetails(int fileId)
        {
            using (var client = new ServicesClient<SystemIOClient>())
            {
                return await client.GetClient().SystemIO_GetSOFDetailsAsync(fileId);
            }
        }

        /// <summary>
        /// Name-based lookup; as with GetSOFByName, folderId and sofFileName are reordered for the
        /// service call.
        /// </summary>
        public static async Task<SOF?> GetSOFDetailsByName(string sofFileName, int folderId)
        {
            using (var client = new ServicesClient<SystemIOClient>())
            {
                return await client.GetClient().SystemIO_GetSOFDetailsByNameAsync(folderId, sofFileName);
            }
        }

        /// <summary>
        /// Returns a plain Task, so the caller gets no updated SOF and must re-query if it needs
        /// the new location.
        /// </summary>
        public static async Task MoveSOF(int sofId, int targetFolderId)
        {
            using (var client = new ServicesClient<SystemIOClient>())
            {
                await client.GetClient().SystemIO_MoveSOFAsync(sofId, targetFolderId);
            }
        }

        /// <summary>
        /// Unlike MoveSOF, the copy returns the SOF produced by the service, which callers can use
        /// to refer to the new copy.
        /// </summary>
        public static async Task<SOF?> CopySOF(int sofId, int targetFolderId)
        {
            using (var client = new ServicesClient<SystemIOClient>())
            {
                return await client.GetClient().SystemIO_CopySOFAsync(sofId, targetFolderId);
            }
        }

        /// <summary>
        /// Forwards the id and new name and returns the SOF the service sends back.
        /// </summary>
        public static async Task<SOF?> RenameSOF(int sofId, string name)
        {
            using (var client = new ServicesClient<SystemIOClient>())
            {
                return await client.GetClient().SystemIO_RenameSOFAsync(sofId, name);
            }
        }

        /// <summary>
        /// Overloaded with RecycleSOF(int); the string-and-int signature selects the by-name
        /// endpoint, with folderId moved to the first argument.
        /// </summary>
        public static async Task RecycleSOF(string name, int folderId)
        {
            using (var client = new ServicesClient<SystemIOClient>())
            {
                await client.GetClient().SystemIO_RecycleSOFByNameAsync(folderId, name);
            }
        }

        /// <summary>
        /// The single-int overload selects the by-id endpoint; the compiler chooses between the two
        /// RecycleSOF overloads from the argument types.
        /// </summary>
        public static async Task RecycleSOF(int sofId)
        {
            using (var client = new ServicesClient<SystemIOClient>())
            {
                await client.GetClient().SystemIO_RecycleSOFByIDAsync(sofId);
            }
        }

        /// <summary>
        /// Only an id-based restore exists here; there is no by-name overload.
        /// </summary>
        public static async Task RestoreSOF(int sofId)
        {
            using (var client = new ServicesClient<SystemIOClient>())
            {
                await client.GetClient().SystemIO_RestoreSOFAsync(sofId);
            }
        }

        /// <summary>
        /// Name-based delete; folderId and name are reordered for the service call, as in the other
        /// by-name methods.
        /// </summary>
        public static async Task DeleteSOF(string name, int folderId)
        {
            using (var client = new ServicesClient<SystemIOClient>())
            {
                await client.GetClient().SystemIO_DeleteSOFByNameAsync(folderId, name);
            }
        }

        /// <summary>
        /// Id-based delete overload, chosen when only an int is passed.
        /// </summary>
        public static async Task DeleteSOF(int sofId)
        {
            using (var client = new ServicesClient<SystemIOClient>())
            {
                await client.GetClient().SystemIO_DeleteSOFByIDAsync(sofId);
            }
        }

        /// <summary>
        /// Returns no result; the caller learns of failure only through an exception from the
        /// awaited call.
        /// </summary>
        public static async Task RepublishSOF(int sofId)
        {
            using (var client = new ServicesClient<SystemIOClient>())
            {
                await client.GetClient().SystemIO_RepublishSOFAsync(sofId);
            }
        }

        /// <summary>
        /// Lists TDF records; mirrors GetSOFList with the TDF element type.
        /// </summary>
        public static async Task<IEnumerable<TDF>?> GetTDFList()
        {
            using (var client = new ServicesClient<SystemIOClient>())
            {
                return await client.GetClient().SystemIO_GetTDFListAsync();
            }
        }

        /// <summary>
        /// Recycled TDF list, with no arguments and no client-side filtering.
        /// </summary>
        public static async Task<IEnumerable<TDF>?> GetTDFListRecycled()
        {
            using (var client = new ServicesClient<SystemIOClient>())
            {
                return await client.GetClient().SystemIO_GetTDFListRecycledAsync();
            }
        }

        /// <summary>
        /// Same packaging as AddSOF: fileData and fileName go into a DataPackage, and fileVersion
        /// is placed between folderId and the package.
        /// </summary>
        public static async Task<TDF?> AddTDF(int folderId, byte[] fileData, string fileName, FileVersion fileVersion)
        {
            using (var client = new ServicesClient<SystemIOClient>())
            {
                return await client.GetClient().SystemIO_AddTDFAsync(folderId, fileVersion, new DataPackage { Data = fileData, Name = fileName });
            }
        }

        /// <summary>
        /// Compressed TDF add; the bytes are forwarded as given, with no compression in this
        /// method.
        /// </summary>
        public static async Task<TDF?> AddTDFCompressed(int folderId, byte[] fileData, string fileName, FileVersion fileVersion)
        {
            using (var client = new ServicesClient<SystemIOClient>())
            {
                return await client.GetClient().SystemIO_AddTDFCompressedAsync(folderId, fileVersion, new DataPackage { Data = fileData, Name = fileName });
            }
        }

        /// <summary>
        /// Overwrite variant for TDF; returns the TDF the service reports.
        /// </summary>
        public static async Task<TDF?> OverwriteTDF(int folderId, byte[] fileData, string fileName, FileVersion fileVersion)
        {
            using (var client = new ServicesClient<SystemIOClient>())
            {
                return await client.GetClient().SystemIO_OverwriteTDFAsync(folderId, fileVersion, new DataPackage { Data = fileData, Name = fileName });
            }
        }

        /// <summary>
        /// Compressed overwrite for TDF, with the same argument order as OverwriteTDF.
        /// </summary>
        public static async Task<TDF?> OverwriteTDFCompressed(int folderId, byte[] fileData, string fileName, FileVersion fileVersion)
        {
            using (var client = new ServicesClient<SystemIOClient>())
            {
                return await client.GetClient().SystemIO_OverwriteTDFCompressedAsync(folderId, fileVersion, new DataPackage { Data = fileData, Name = fileName });
            }
        }

        /// <summary>
        /// Returns TDF metadata by id rather than the file content.
        /// </summary>
        public static async Task<TDF?> GetTDFDetails(int fileId)
        {
            using (var client = new ServicesClient<SystemIOClient>())
            {
                return await client.GetClient().SystemIO_GetTDFDetailsAsync(fileId);
            }
        }

        /// <summary>
        /// The wrapper takes fileName then folderId; the service call takes folderId first.
        /// </summary>
        public static async Task<TDF?> GetTDFDetailsByName(string fileName, int folderId)
        {
            using (var client = new ServicesClient<SystemIOClient>())
            {
                return await client.GetClient().SystemIO_GetTDFDetailsByNameAsync(folderId, fileName);
            }
        }

        /// <summary>
        /// Returns the service's string without decoding.
        /// </summary>
        public static async Task<string?> GetTDFCompressed(int fileId)
        {
            using (var client = new ServicesClient<SystemIOClient>())
            {
                return await client.GetClient().SystemIO_GetTDFCompressedAsync(fileId);
            }
        }

        /// <summary>
        /// Returns the content string by id with no conversion.
        /// </summary>
        public static async Task<string?> GetTDF(int fileId)
        {
            using (var client = new ServicesClient<SystemIOClient>())
            {
                return await client.GetClient().SystemIO_GetTDFAsync(fileId);
            }
        }

        /// <summary>
        /// Name-based content fetch; the arguments are reordered for the service as in
        /// GetTDFDetailsByName.
        /// </summary>
        public static async Task<string?> GetTDFByName(string fileName, int folderId)
        {
            using (var client = new ServicesClient<SystemIOClient>())
            {
                return await client.GetClient().SystemIO_GetTDFByNameAsync(folderId, fileName);
            }
        }

        /// <summary>
        /// No result is returned; callers needing the moved TDF must fetch it again.
        /// </summary>
        public static async Task MoveTDF(int tdfId, int targetFolderId)
        {
            using (var client = new ServicesClient<SystemIOClient>())
            {
                await client.GetClient().SystemIO_MoveTDFAsync(tdfId, targetFolderId);
            }
        }

        /// <summary>
        /// Returns the TDF created by the copy.
        /// </summary>
        public static async Task<TDF?> CopyTDF(int tdfId, int targetFolderId)
        {
            using (var client = new ServicesClient<SystemIOClient>())
            {
                return await client.GetClient().SystemIO_CopyTDFAsync(tdfId, targetFolderId);
            }
        }

        /// <summary>
        /// Adds a third argument, newFileName, passed after targetFolderId in the same position the
        /// service call expects.
        /// </summary>
        public static async Task<TDF?> CopyTDFNewName(int tdfId, int targetFolderId, string newFileName)
        {
            using (var client = new ServicesClient<SystemIOClient>())
            {
                return await client.GetClient().SystemIO_CopyTDFNewNameAsync(tdfId, targetFolderId, newFileName);
            }
        }

        /// <summary>
        /// Forwards the id and new name and returns the updated TDF from the service.
        /// </summary>
        public static async Task<TDF?> RenameTDF(int tdfId, string name)
        {
            using (var client = new ServicesClient<SystemIOClient>())
            {
                return await client.GetClient().SystemIO_RenameTDFAsync(tdfId, name);
            }
        }

        /// <summary>
        /// By-name recycle overload; folderId goes first in the service call.
        /// </summary>
        public static async Task RecycleTDF(string name, int folderId)
        {
            using (var client = new ServicesClient<SystemIOClient>())
            {
                await client.GetClient().SystemIO_RecycleTDFByNameAsync(folderId, name);
            }
        }

        /// <summary>
        /// By-id recycle overload, chosen when one int is passed.
        /// </summary>
        public static async Task RecycleTDF(int tdfId)
        {
            using (var client = new ServicesClient<SystemIOClient>())
            {
                await client.GetClient().SystemIO_RecycleTDFByIDAsync(tdfId);
            }
        }

        /// <summary>
        /// Restores by id only; there is no by-name variant.
        /// </summary>
        public static async Task RestoreTDF(int tdfId)
        {
            using (var client = new ServicesClient<SystemIOClient>())
            {
                await client.GetClient().SystemIO_RestoreTDFAsync(tdfId);
            }
        }

        /// <summary>
        /// By-name delete; the arguments are reordered for the service.
        /// </summary>
        public static async Task DeleteTDF(string name, int folderId)
        {
            using (var client = new ServicesClient<SystemIOClient>())
            {
                await client.GetClient().SystemIO_DeleteTDFByNameAsync(folderId, name);
            }
        }

        /// <summary>
        /// By-id delete through the plain delete endpoint.
        /// </summary>
        public static async Task DeleteTDF(int tdfId)
        {
            using (var client = new ServicesClient<SystemIOClient>())
            {
                await client.GetClient().SystemIO_DeleteTDFByIDAsync(tdfId);
            }
        }

        /// <summary>
        /// Uses a distinct endpoint from DeleteTDF(int), so choosing between the two selects which
        /// service operation runs; the wrapper itself behaves the same for both.
        /// </summary>
        public static async Task DeleteTDFNotified(int tdfId)
        {
            using (var client = new ServicesClient<SystemIOClient>())
            {
                await client.GetClient().SystemIO_DeleteTDFByIDNotifiedAsync(tdfId);
            }
        }

        /// <summary>
        /// Returns nothing; any failure surfaces as an exception from the awaited call.
        /// </summary>
        public static async Task RepublishTDF(int tdfId)
        {
            using (var client = new ServicesClient<SystemIOClient>())
            {
                await client.GetClient().SystemIO_RepublishTDFAsync(tdfId);
            }
        }

        /// <summary>
        /// Lists DOF records, parallel to the SOF and TDF lists.
        /// </summary>
        public static async Task<IEnumerable<DOF>?> GetDOFList()
        {
            using (var client = new ServicesClient<SystemIOClient>())
            {
                return await client.GetClient().SystemIO_GetDOFListAsync();
            }
        }

        /// <summary>
        /// Recycled DOF list.
        /// </summary>
        public static async Task<IEnumerable<DOF>?> GetDOFListRecycled()
        {
            using (var client = new ServicesClient<SystemIOClient>())
            {
                return await client.GetClient().SystemIO_GetDOFListRecycledAsync();
            }
        }

        /// <summary>
        /// Same DataPackage bundling and argument reordering as AddSOF and AddTDF.
        /// </summary>
        public static async Task<DOF?> AddDOF(int folderId, byte[] fileData, string fileName, FileVersion fileVersion)
        {
            using (var client = new ServicesClient<SystemIOClient>())
            {
                return await client.GetClient().SystemIO_AddDOFAsync(folderId, fileVersion, new DataPackage { Data = fileData, Name = fileName });
            }
        }

        /// <summary>
        /// Compressed DOF add; no compression happens in this method.
        /// </summary>
        public static async Task<DOF?> AddDOFCompressed(int folderId, byte[] fileData, string fileName, FileVersion fileVersion)
        {
            using (var client = new ServicesClient<SystemIOClient>())
            {
                return await client.GetClient().SystemIO_AddDOFCompressedAsync(folderId, fileVersion, new DataPackage { Data = fileData, Name = fileName });
            }
        }

        /// <summary>
        /// Widget upload keyed by a Guid token; unlike the Add methods, no DataPackage is built and
        /// the bytes travel as a Base64 string.
        /// </summary>
        public static async Task AddFileUploadMPWidget(Guid storageToken, [FromBody] byte[] fileData)
        {
            using (ServicesClient<SystemIOClient> client = new())
            {
                // Convert.ToBase64String turns every 3 bytes into 4 characters, e.g. bytes 1, 2, 3
                // become "AQID"; a null fileData makes it throw ArgumentNullException before any
                // request is sent.
                await client.GetClient().SystemIO_FileUploadAsync(storageToken, Convert.ToBase64String(fileData));
            }
        }

        /// <summary>
        /// Reverses the upload encoding, so the caller gets raw bytes back instead of the service's
        /// Base64 string.
        /// </summary>
        public static async Task<byte[]> GetFileDownloadMPWidget(Guid storageToken)
        {
            using (ServicesClient<SystemIOClient> client = new())
            {
                // Decoding runs after the await completes; a null reply makes
                // Convert.FromBase64String throw ArgumentNullException, and text that is not valid
                // Base64 throws FormatException, both inside the using block so the client is
                // still disposed.
                return Convert.FromBase64String(await client.GetClient().SystemIO_FileDownloadAsync(storageToken));
            }
        }

        /// <summary>
        /// Deletes by the same Guid token used for upload and download; no bytes are exchanged.
        /// </summary>
        public static async Task DeleteFileMPWidget(Guid storageToken)
        {
            using (ServicesClient<SystemIOClient> client = new())
            {
                await client.GetClient().SystemIO_FileDeleteMPWidgetAsync(storageToken);
            }
        }

        /// <summary>
        /// Overwrite variant for DOF, using the same package shape as the add.
        /// </summary>
        public static async Task<DOF?> OverwriteDOF(int folderId, byte[] fileData, string fileName, FileVersion fileVersion)
        {
            using (var client = new ServicesClient<SystemIOClient>())
            {
                return await client.GetClient().SystemIO_OverwriteDOFAsync(folderId, fileVersion, new DataPackage { Data = fileData, Name = fileName });
            }
        }

        /// <summary>
        /// Compressed overwrite for DOF, with the bytes passed through unchanged.
        /// </summary>
        public static async Task<DOF?> OverwriteDOFCompressed(int folderId, byte[] fileData, string fileName, FileVersion fileVersion)
        {
            using (var client = new ServicesClient<SystemIOClient>())
            {
                return await client.GetClient().SystemIO_OverwriteDOFCompressedAsync(folderId, fileVersion, new DataPackage { Data = fileData, Name = fileName });
            }
        }

        /// <summary>
        /// Takes no FileVersion and returns a collection of strings rather than a DOF; the bytes
        /// and name are still wrapped in a DataPackage.
        /// </summary>
        public static async Task<ICollection<string>?> AddZIPCompressed(int folderId, byte[] fileData, string fileName)
        {
            using (var client = new ServicesClient<SystemIOClient>())
            {
                return await client.GetClient().SystemIO_AddZIPCompressedAsync(folderId, new DataPackage { Data = fileData, Name = fileName });
            }
        }

        /// <summary>
        /// Returns the service's string without decoding.
        /// </summary>
        public static async Task<string?> GetDOFCompressed(int fileId)
        {
            using (var client = new ServicesClient<SystemIOClient>())
            {
                return await client.GetClient().SystemIO_GetDOFCompressedAsync(fileId);
            }
        }

        /// <summary>
        /// Returns the content string by id.
        /// </summary>
        public static async Task<string?> GetDOF(int fileId)
        {
            using (var client = new ServicesClient<SystemIOClient>())
            {
                return await client.GetClient().SystemIO_GetDOFAsync(fileId);
            }
        }

        /// <summary>
        /// The arguments are reordered, folderId first, for the service call.
        /// </summary>
        public static async Task<string?> GetDOFByName(string fileName, int folderId)
        {
            using (var client = new ServicesClient<SystemIOClient>())
            {
                return await client.GetClient().SystemIO_GetDOFByNameAsync(folderId, fileName);
            }
        }

        /// <summary>
        /// DOF metadata by id.
        /// </summary>
        public static async Task<DOF?> GetDOFDetails(int fileId)
        {
            using (var client = new ServicesClient<SystemIOClient>())
            {
                return await client.GetClient().SystemIO_GetDOFDetailsAsync(fileId);
            }
        }

        /// <summary>
        /// Name-based metadata lookup with reordered arguments.
        /// </summary>
        public static async Task<DOF?> GetDOFDetailsByName(string fileName, int folderId)
        {
            using (var client = new ServicesClient<SystemIOClient>())
            {
                return await client.GetClient().SystemIO_GetDOFDetailsByNameAsync(folderId, fileName);
            }
        }

        /// <summary>
        /// No result is returned from the move.
        /// </summary>
        public static async Task MoveDOF(int fileId, int targetFolderId)
        {
            using (var client = new ServicesClient<SystemIOClient>())
            {
                await client.GetClient().SystemIO_MoveDOFAsync(fileId, targetFolderId);
            }
        }

        /// <summary>
        /// Returns the DOF created by the copy.
        /// </summary>
        public static async Task<DOF?> CopyDOF(int fileId, int targetFolderId)
        {
            using (var client = new ServicesClient<SystemIOClient>())
            {
                return await client.GetClient().SystemIO_CopyDOFAsync(fileId, targetFolderId);
            }
        }

        /// <summary>
        /// newFileName is forwarded as the third argument, matching CopyTDFNewName.
        /// </summary>
        public static async Task<DOF?> CopyDOFNewName(int fileId, int targetFolderId, string newFileName)
        {
            using (var client = new ServicesClient<SystemIOClient>())
            {
                return await client.GetClient().SystemIO_CopyDOFNewNameAsync(fileId, targetFolderId, newFileName);
            }
        }

        /// <summary>
        /// Forwards the id and name and returns the renamed DOF from the service.
        /// </summary>
        public static async Task<DOF?> RenameDOF(int dofId, string name)
        {
            using (var client = new ServicesClient<SystemIOClient>())
            {
                return await client.GetClient().SystemIO_RenameDOFAsync(dofId, name);
            }
        }

        /// <summary>
        /// By-name recycle overload; folderId is sent first.
        /// </summary>
        public static async Task RecycleDOF(string fileName, int folderId)
        {
            using (var client = new ServicesClient<SystemIOClient>())
            {
                await client.GetClient().SystemIO_RecycleDOFByNameAsync(folderId, fileName);
            }
        }

        /// <summary>
        /// By-id recycle overload.
        /// </summary>
        public static async Task RecycleDOF(int fileId)
        {
            using (var client = new ServicesClient<SystemIOClient>())
            {
                await client.GetClient().SystemIO_RecycleDOFByIDAsync(fileId);
            }
        }

        /// <summary>
        /// Restores by id only.
        /// </summary>
        public static async Task RestoreDOF(int fileId)
        {
            using (var client = new ServicesClient<SystemIOClient>())
            {
                await client.GetClient().SystemIO_RestoreDOFAsync(fileId);
            }
        }

        /// <summary>
        /// By-name delete; folderId and fileName are reordered.
        /// </summary>
        public static async Task DeleteDOF(string fileName, int folderId)
        {
            using (var client = new ServicesClient<SystemIOClient>())
            {
                await client.GetClient().SystemIO_DeleteDOFByNameAsync(folderId, fileName);
            }
        }

        /// <summary>
        /// By-id delete overload.
        /// </summary>
        public static async Task DeleteDOF(int fileId)
        {
            using (var client = new ServicesClient<SystemIOClient>())
            {
                await client.GetClient().SystemIO_DeleteDOFByIDAsync(fileId);
            }
        }

        /// <summary>
        /// Returns nothing; failures appear only as exceptions.
        /// </summary>
        public static async Task RepublishDOF(int fileId)
        {
            using (var client = new ServicesClient<SystemIOClient>())
            {
                await client.GetClient().SystemIO_RepublishDOFAsync(fileId);
            }
        }

        /// <summary>
        /// The wrapper takes files first, but the service call expects targetFolderId first, so
        /// they are swapped; the return type is non-nullable ICollection&lt;int&gt;.
        /// </summary>
        public static async Task<ICollection<int>> GetExistingFileIdsInTargetFolder(IEnumerable<TDS_SystemFileDetails> files, int targetFolderId)
        {
            using (var client = new ServicesClient<SystemIOClient>())
            {
                return await client.GetClient().SystemIO_GetExistingFileIdsInTargetFolderAsync(targetFolderId, files);
            }
        }

        /// <summary>
        /// Batch copy over the whole files sequence in one request; targetFolderId is moved to the
        /// first argument.
        /// </summary>
        public static async Task CopyFileItems(IEnumerable<TDS_SystemFileDetails> files, int targetFolderId)
        {
            using (var client = new ServicesClient<SystemIOClient>())
            {
                await client.GetClient().SystemIO_CopyFileItemsAsync(targetFolderId, files);
            }
        }

        /// <summary>
        /// Same argument handling as CopyFileItems but calls the endpoint that copies under a new
        /// name; no names are chosen on the client.
        /// </summary>
        public static async Task CopyFileItemsWithNewName(IEnumerable<TDS_SystemFileDetails> files, int targetFolderId)
        {
            using (var client = new ServicesClient<SystemIOClient>())
            {
                await client.GetClient().SystemIO_CopyFileItemsWithNewNameAsync(targetFolderId, files);
            }
        }

        /// <summary>
        /// Takes no target folder and returns a sequence of file details from the service.
        /// </summary>
        public static async Task<IEnumerable<TDS_SystemFileDetails>?> CopyPublishedFileItemsToSource(IEnumerable<TDS_SystemFileDetails> files)
        {
            using (var client = new ServicesClient<SystemIOClient>())
            {
                return await client.GetClient().SystemIO_CopyPublishedFileItemsToSourceAsync(files);
            }
        }

        /// <summary>
        /// Batch move in one request, with targetFolderId sent first and no result returned.
        /// </summary>
        public static async Task MoveFileItems(IEnumerable<TDS_SystemFileDetails> files, int targetFolderId)
        {
            using (var client = new ServicesClient<SystemIOClient>())
            {
                await client.GetClient().SystemIO_MoveFileItemsAsync(targetFolderId, files);
            }
        }

        /// <summary>
        /// Like CopyPublishedFileItemsToSource, takes no target folder and returns the file details
        /// the service reports.
        /// </summary>
        public static async Task<IEnumerable<TDS_SystemFileDetails>?> MovePublishedFileItemsToSource(IEnumerable<TDS_SystemFileDetails> files)
        {
            using (var client = new ServicesClient<SystemIOClient>())
            {
                return await client.GetClient().SystemIO_MovePublishedFileItemsToSourceAsync(files);
            }
        }

        /// <summary>
        /// Recycles every item in files with one service call; the sequence is passed as given,
        /// including when it is empty.
        /// </summary>
        public static async Task RecycleFileItems(IEnumerable<TDS_SystemFileDetails> files)
        {
            using (var client = new ServicesClient<SystemIOClient>())
            {
                await client.GetClient().SystemIO_RecycleFileItemsAsync(files);
            }
        }

        /// <summary>
        /// Batch restore in one request, with no result.
        /// </summary>
        public static async Task RestoreFileItems(IEnumerable<TDS_SystemFileDetails> files)
        {
            using (var client = new ServicesClient<SystemIOClient>())
            {
                await client.GetClient().SystemIO_RestoreFileItemsAsync(files);
            }
        }

        /// <summary>
        /// Batch delete in one request, with no result.
        /// </summary>
        public static async Task DeleteFileItems(IEnumerable<TDS_SystemFileDetails> files)
        {
            using (var client = new ServicesClient<SystemIOClient>())
            {
                await client.GetClient().SystemIO_DeleteFileItemsAsync(files);
            }
        }

        /// <summary>
        /// Returns a single SystemLog object for the file id, which can be null.
        /// </summary>
        public static async Task<SystemLog?> GetSystemLogs(int fileId)
        {
            using (var client = new ServicesClient<SystemIOClient>())
            {
                return await client.GetClient().SystemIO_GetSystemLogsAsync(fileId);
            }
        }

        /// <summary>
        /// Looks up the source SOF for a file id; the result may be null.
        /// </summary>
        public static async Task<SOF?> FindSOFPublishedSource(int fileId)
        {
            using (var client = new ServicesClient<SystemIOClient>())
            {
                return await client.GetClient().SystemIO_FindSOFPublishedSourceAsync(fileId);
            }
        }

        /// <summary>
        /// TDF counterpart of FindSOFPublishedSource.
        /// </summary>
        public static async Task<TDF?> FindTDFPublishedSource(int fileId)
        {
            using (var client = new ServicesClient<SystemIOClient>())
            {
                return await client.GetClient().SystemIO_FindTDFPublishedSourceAsync(fileId);
            }
        }

        /// <summary>
        /// DOF counterpart of FindSOFPublishedSource.
        /// </summary>
        public static async Task<DOF?> FindDOFPublishedSource(int fileId)
        {
            using (var client = new ServicesClient<SystemIOClient>())
            {
                return await client.GetClient().SystemIO_FindDOFPublishedSourceAsync(fileId);
            }
        }

        /// <summary>
        /// Sends the whole files sequence to the multi-file enqueue endpoint in one call; nothing
        /// is returned.
        /// </summary>
        public static async Task ExportEnqueue(IEnumerable<QueuedExportFile> files)
        {
            using (var client = new ServicesClient<SystemIOClient>())
            {
                await client.GetClient().SystemIO_ExportEnqueueMultiAsync(files);
            }
        }

        /// <summary>
        /// Fetches one export bundle by its Guid; the result may be null.
        /// </summary>
        public static async Task<QueuedExportBundle?> GetBundle(Guid id)
        {
            using (var client = new ServicesClient<SystemIOClient>())
            {
                return await client.GetClient().SystemIO_GetBundleAsync(id);
            }
        }

        /// <summary>
        /// Lists export bundles with no filter argument.
        /// </summary>
        public static async Task<IEnumerable<QueuedExportBundle>?> GetBundles()
        {
            using (var client = new ServicesClient<SystemIOClient>())
            {
                return await client.GetClient().SystemIO_GetBundlesAsync();
            }
        }

        /// <summary>
        /// The service returns the compiled bundle as Base64 text, which is decoded to bytes after
        /// the await; a null or malformed reply throws as described for GetFileDownloadMPWidget.
        /// </summary>
        public static async Task<byte[]> CompileExportBundle(Guid id)
        {
            using (var client = new ServicesClient<SystemIOClient>())
            {
                return Convert.FromBase64String(await client.GetClient().SystemIO_CompileExportBundleAsync(id));
            }
        }

        /// <summary>
        /// Removes a bundle by Guid and returns nothing.
        /// </summary>
        public static async Task DeleteBundle(Guid id)
        {
            using (var client = new ServicesClient<SystemIOClient>())
            {
                await client.GetClient().SystemIO_DeleteBundleAsync(id);
            }
        }
    }
}
