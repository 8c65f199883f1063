/*
 * Stores, reads and deletes compressed per-school blobs named by a storage token, resolving the
 * school's storage connection string on every call.
 */
using System;
using System.Threading.Tasks;
using ZenvaFen;
using ZenvaFen.Azure;
using static ZenvaFen.UtilityMethods;
using SelteRia.Business;

namespace SelteRia.DataManagers
{
    public class WidgetFileStore
    {
        public static async Task Add(Guid storageToken, byte[] fileData, int schoolId)
        {
            // Empty data writes no blob, so a later Get for that token has nothing stored; a null
            // array throws here.
            if (fileData.Length != 0)
            {
                await StorageManagement.SetSchoolPermenantBlob(schoolId, storageToken.ToString(), CompressByteStream(storageToken.ToString(), fileData), await AzureStorage.GetConnString(schoolId));
            }
        }

        public static async Task Delete(Guid storageToken, int schoolId)
        {
            await StorageManagement.DeleteSchoolPermenantBlob(schoolId, storageToken.ToString(), await AzureStorage.GetConnString(schoolId));
        }

        public static async Task<byte[]> Get(Guid storageToken, int schoolId)
        {
            var compressed = await StorageManagement.GetSchoolPermenantBlob(schoolId, storageToken.ToString(), await AzureStorage.GetConnString(schoolId));
            // Decompressed with the same token string that Add passed to compression.
            return DecompressByteStream(storageToken.ToString(), compressed);
        }
    }
}
