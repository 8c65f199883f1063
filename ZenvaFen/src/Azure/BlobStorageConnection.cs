/*
 * Resolves an Azure blob container for a storage mode and reads, writes, lists and deletes blobs
 * in it. A constructor picks the mode and container name; school modes put an eight-digit school
 * id before a fixed suffix, and a non-empty SharedContainer setting replaces the name that SetMode
 * chose. The connection string and container reference are resolved on first use and then cached
 * on the instance, so a later change to Mode does not move an existing connection. Writes pass
 * bytes through UtilityMethods.CompressByteStream, and GetBlob reverses this with
 * DecompressByteStream; both calls receive the blob token.
 */
using Microsoft.WindowsAzure.Storage;
using Microsoft.WindowsAzure.Storage.Blob;

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

using ZenvaFen.Settings;

namespace ZenvaFen.Azure;

public class BlobStorageConnection
{
    public enum StorageMode
    {
        TemporaryStorage,
        SchoolPermenantStorage,
        SchoolArchiveStorage,
        SchoolExportStorage,
        SchoolShareStorage,
        CustomStorage
    }

    /// <summary>
    /// Only the account-name constructor sets this, and GetConnectionString reads it only in
    /// CustomStorage mode.
    /// </summary>
    private string _accountName = null;
    private string _containerName = null;
    /// <summary>
    /// Once set, either by a constructor or by the first GetConnectionString call, it is reused and
    /// the mode-based lookup is skipped.
    /// </summary>
    private string _connString = null;
    /// <summary>
    /// Filled by the first GetBlobContainer call; neither SetMode nor the Mode setter clears it.
    /// </summary>
    private CloudBlobContainer _container = null;

    public StorageMode Mode { get; set; } = StorageMode.TemporaryStorage;
    public string SchoolIdentifier { get; set; } = null;
    public string ContainerName { get => _containerName; set => _containerName = value; }
    /// <summary>
    /// For the five school modes the account name comes from the AzureAccount setting, with a
    /// fallback name, and SchoolIdentifier must already be set. CustomStorage uses the account name
    /// given to the constructor. A cached or supplied string skips both branches and the identifier
    /// check.
    /// </summary>
    private async Task<string> GetConnectionString()
    {
        if (_connString == null)
            switch (this.Mode)
            {
                case StorageMode.TemporaryStorage:
                case StorageMode.SchoolPermenantStorage:
                case StorageMode.SchoolArchiveStorage:
                case StorageMode.SchoolExportStorage:
                case StorageMode.SchoolShareStorage:
                    if (SchoolIdentifier == null) throw new ArgumentNullException("No school identifier was set for Azure containers");
                    string storageAccount = Settings.Settings.GetSetting("AzureAccount", "exampleblobaccount");
                    _connString = await StorageManagement.EnsureStorageAccount(storageAccount);
                    break;
                case StorageMode.CustomStorage:
                    _connString = await StorageManagement.EnsureStorageAccount(_accountName);
                    break;
                default: throw new ArgumentOutOfRangeException("Azure storage mode undefined");
            }
        return _connString;
    }

    /// <summary>
    /// Does not call SetMode, so the given name is kept as is and the SharedContainer setting is
    /// not applied.
    /// </summary>
    public BlobStorageConnection(StorageMode mode, string containerName)
    {
        Mode = mode;
        _containerName = containerName;
    }

    /// <summary>
    /// With no school id, SchoolIdentifier is null and a school mode's container name is just the
    /// suffix. Because no connection string is set here, the first connection in a school mode
    /// throws ArgumentNullException.
    /// </summary>
    public BlobStorageConnection(StorageMode mode)
    {
        SetMode(mode);
    }
    public BlobStorageConnection(int schoolId)
        : this(schoolId, BlobStorageConnection.StorageMode.SchoolPermenantStorage)
    { }
    /// <summary>
    /// Delegates to the permanent-storage constructor, then stores the given connection string so
    /// that no account lookup happens.
    /// </summary>
    public BlobStorageConnection(int schoolId, string customConnection)
        : this(schoolId, BlobStorageConnection.StorageMode.SchoolPermenantStorage)
    {
        _connString = customConnection;
    }

    /// <summary>
    /// SchoolIdentifier must be set before SetMode builds the name from it. For example, school id
    /// 42 becomes "00000042", which gives the container "00000042schoolpermenantstorage" in
    /// permanent mode.
    /// </summary>
    public BlobStorageConnection(int schoolId, StorageMode mode)
    {
        SchoolIdentifier = schoolId.ToString("00000000");
        SetMode(mode);
    }
    public BlobStorageConnection(int schoolId, StorageMode mode, string customConnection)
        : this(schoolId, mode)
    {
        _connString = customConnection;
    }
    /// <summary>
    /// SetMode runs first through the chained constructor, so assigning the container name
    /// afterwards lets the explicit name win over the SharedContainer setting.
    /// </summary>
    public BlobStorageConnection(string accountName, string containerName)
         : this(StorageMode.CustomStorage)
    {
        _accountName = accountName;
        _containerName = containerName;
    }

    protected void SetMode(StorageMode mode)
    {
        Mode = mode;
        switch (mode)
        {
            case BlobStorageConnection.StorageMode.SchoolPermenantStorage:
                _containerName = SchoolIdentifier + "schoolpermenantstorage"; break;
            case BlobStorageConnection.StorageMode.SchoolArchiveStorage:
                _containerName = SchoolIdentifier + "schoolarchivestorage"; break;
            case BlobStorageConnection.StorageMode.SchoolExportStorage:
                _containerName = SchoolIdentifier + "schoolexportstorage"; break;
            case BlobStorageConnection.StorageMode.SchoolShareStorage:
                _containerName = SchoolIdentifier + "schoolsharestorage"; break;
            case BlobStorageConnection.StorageMode.TemporaryStorage:
                _containerName = SchoolIdentifier + "schooltemporarystorage"; break;
            case BlobStorageConnection.StorageMode.CustomStorage: break;
            default: throw new ArgumentOutOfRangeException("Azure storage mode undefined");
        }
        // This applies to every mode, CustomStorage included.
        string sharedContainer = Settings.Settings.GetSetting("SharedContainer");
        if (!string.IsNullOrEmpty(sharedContainer)) _containerName = sharedContainer;
    }

    protected async Task<CloudStorageAccount> GetBlobAccount()
    {
        return CloudStorageAccount.Parse(await GetConnectionString());
    }

    protected async Task<CloudBlobClient> GetBlobClient()
    {
        return (await GetBlobAccount()).CreateCloudBlobClient();
    }

    /// <summary>
    /// The first call creates the container if it is missing; later calls return the cached
    /// reference without contacting the service.
    /// </summary>
    protected async Task<CloudBlobContainer> GetBlobContainer()
    {
        if (_container == null)
        {
            _container = (await GetBlobClient()).GetContainerReference(ContainerName);
            await _container.CreateIfNotExistsAsync();
        }
        return _container;
    }
    /// <summary>
    /// Keeps only block blobs from the full flat listing, so other blob types in the container are
    /// dropped.
    /// </summary>
    public async Task<IEnumerable<CloudBlockBlob>> GetBlobList()
    {
        return (await (await GetBlobContainer()).ListBlobsSegmentedInFlatListing()).OfType<CloudBlockBlob>();
    }

    /// <summary>
    /// Removes the blob together with its snapshots and does nothing if the blob does not exist.
    /// </summary>
    public async Task DeleteBlob(string token)
    {
        CloudBlobContainer blobContainer = await GetBlobContainer();
        var blob = blobContainer.GetBlockBlobReference(token);
        await blob.DeleteIfExistsAsync(DeleteSnapshotsOption.IncludeSnapshots, null, null, null);
    }

    /// <summary>
    /// The whole blob is buffered in memory and rewound before the callback runs. The stream is
    /// disposed once the callback's task completes, so the callback must finish reading by then.
    /// </summary>
    protected async Task UseBlobStream(string token, Func<Stream, Task> func)
    {
        using (var outputStream = new MemoryStream())
        {
            CloudBlobContainer blobContainer = await GetBlobContainer();
            await blobContainer.GetBlockBlobReference(token).DownloadToStreamAsync(outputStream);
            outputStream.Position = 0;
            await func.Invoke(outputStream);
        }
    }
    /// <summary>
    /// Returns the downloaded bytes after UtilityMethods.DecompressByteStream, which makes it the
    /// read counterpart of SetBlob.
    /// </summary>
    public async Task<byte[]> GetBlob(string token)
    {
        using (MemoryStream output = new MemoryStream())
        {
            await UseBlobStream(token, async (dataStream) =>
            {
                await dataStream.CopyToAsync(output);
            });
            return UtilityMethods.DecompressByteStream(token, output.ToArray());
        }
    }
    /// <summary>
    /// Returns the bytes exactly as stored and skips the step that GetBlob applies.
    /// </summary>
    public async Task<byte[]> GetBlobWithoutDecompress(string token)
    {
        using (MemoryStream output = new MemoryStream())
        {
            await UseBlobStream(token, async (dataStream) =>
            {
                await dataStream.CopyToAsync(output);
            });
            return output.ToArray();
        }
    }

    /// <summary>
    /// The upload replaces any existing blob with the same token.
    /// </summary>
    public async Task SetBlob(string token, byte[] data)
    {
        byte[] temp = UtilityMethods.CompressByteStream(token, data);
        CloudBlobContainer blobContainer = await GetBlobContainer();
        await blobContainer.GetBlockBlobReference(token).UploadFromByteArrayAsync(temp, 0, temp.Length);
    }
}

public static class Extensions
{
    /// <summary>
    /// Gathers every page into one in-memory list before returning.
    /// </summary>
    public static async Task<IEnumerable<IListBlobItem>> ListBlobsSegmentedInFlatListing(this CloudBlobContainer container)
    {
        List<IListBlobItem> result = new List<IListBlobItem>();
        BlobContinuationToken continuationToken = null;
        BlobResultSegment resultSegment = null;

        do
        {
            // Requests ten items per page in a flat listing with blob metadata, and follows the
            // continuation token until the service returns none.
            resultSegment = await container.ListBlobsSegmentedAsync("", true, BlobListingDetails.Metadata, 10, continuationToken, null, null);
            if (resultSegment.Results.Count() > 0)
            {
                result.AddRange(resultSegment.Results);
            }
            continuationToken = resultSegment.ContinuationToken;
        } while (continuationToken != null);

        return result;
    }
}
