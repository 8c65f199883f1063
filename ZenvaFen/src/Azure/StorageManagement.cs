/*
 * Manages Azure storage in two ways. Azure Resource Manager calls, authenticated with a service
 * principal's client secret read from settings, list or create the storage accounts of one
 * resource group and build a connection string from an account key. Every other method creates a
 * BlobStorageConnection for a school and storage mode, or for a named account and container, and
 * forwards a single get, set, delete or list call to it. The class has no fields, so each call
 * builds its own credential, client or connection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using ZenvaFen.Settings;
using Azure.ResourceManager;
using Azure.ResourceManager.Resources;
using Azure.ResourceManager.Storage;
using Azure.ResourceManager.Storage.Models;
using Microsoft.WindowsAzure.Storage.Blob;
using Azure.Identity;
using System.Net.Http.Headers;
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json;

namespace ZenvaFen.Azure
{
    public class StorageManagement
    {
        /// <summary>
        /// Requests a bearer token for the Azure Resource Manager scope with the given service
        /// principal. Only the token string is returned, so callers do not get the expiry time that
        /// comes with it.
        /// </summary>
        public static async Task<string> GetAccessToken(string tenantId, string clientId, string clientSecret)
        {
            ClientSecretCredential credential = new ClientSecretCredential(tenantId, clientId, clientSecret);
            // The global:: prefix is required because, inside namespace ZenvaFen.Azure, the name
            // Azure would resolve to ZenvaFen.Azure.
            var tokenRequestContext = new global::Azure.Core.TokenRequestContext(new[] { "https://management.azure.com/.default" });
            var token = await credential.GetTokenAsync(tokenRequestContext);
            return token.Token;
        }

        /// <summary>
        /// Looks up the account by name among all accounts in the configured resource group and
        /// creates it if it is missing. It then returns a connection string built from the first
        /// key the account lists, so calling it twice with the same name reuses the account created
        /// by the first call.
        /// </summary>
        public static async Task<string> EnsureStorageAccount(string accountName)
        {
            string clientId = Settings.Settings.GetSetting("AzureClientId", "");
            string tenantId = Settings.Settings.GetSetting("AzureTenantId", "");
            string secretKey = Settings.Settings.GetSetting("AzureSecretKey", "");
            string azureRG = Settings.Settings.GetSetting("AzureResourceGroup", "");
            // The location matters only when the account has to be created; "Australia Southeast"
            // is passed as the fallback value for the setting.
            string azureSL = Settings.Settings.GetSetting("AzureStorageLocation", "Australia Southeast");

            var StorageManagement = GetStorageAccounts(tenantId, clientId, secretKey, azureRG);
            // GetAllAsync pages through every account in the group, and the whole list is buffered
            // before the name lookup.
            var accounts = await StorageManagement.GetAllAsync().ToListAsync();
            // The comparison is ordinal ==, so "Files01" does not match an account named
            // "files01".
            var account = accounts.FirstOrDefault(a => a.Data.Name == accountName);
            if (account == null)
            {
                // WaitUntil.Completed makes the await last until the long-running creation
                // finishes, so Value is the provisioned account. It is created as Standard LRS,
                // BlobStorage kind, Hot access tier.
                account = (await StorageManagement.CreateOrUpdateAsync(global::Azure.WaitUntil.Completed, accountName,
                    new StorageAccountCreateOrUpdateContent(new StorageSku(StorageSkuName.StandardLrs), StorageKind.BlobStorage, new global::Azure.Core.AzureLocation(azureSL))
                    {
                        AccessTier = StorageAccountAccessTier.Hot
                    })).Value;
            }

            // Keys are fetched for both found and newly created accounts. First() throws
            // InvalidOperationException if the list is empty, and otherwise takes whichever key
            // the service lists first.
            var keys = await account.GetKeysAsync().ToListAsync();
            // Example: accountName "files01" gives
            // DefaultEndpointsProtocol=https;AccountName=files01;AccountKey=<first
            // key>;EndpointSuffix=core.windows.net, the connection-string format the Azure storage
            // SDKs parse.
            string storageEndpointsString =
                $"DefaultEndpointsProtocol=https;AccountName={accountName};AccountKey={keys.First().Value};EndpointSuffix=core.windows.net";
            return storageEndpointsString;
        }

        /// <summary>
        /// Reads the same settings as EnsureStorageAccount and returns only the account names, in
        /// the order the service pages them. The Select is lazy but runs over the already buffered
        /// list.
        /// </summary>
        public static async Task<IEnumerable<string>> GetStorageAccountList()
        {
            string clientId = Settings.Settings.GetSetting("AzureClientId", "");
            string tenantId = Settings.Settings.GetSetting("AzureTenantId", "");
            string secretKey = Settings.Settings.GetSetting("AzureSecretKey", "");
            string azureRG = Settings.Settings.GetSetting("AzureResourceGroup", "");
            string azureSL = Settings.Settings.GetSetting("AzureStorageLocation", "Australia Southeast");

            var StorageManagement = GetStorageAccounts(tenantId, clientId, secretKey, azureRG);
            var accounts = await StorageManagement.GetAllAsync().ToListAsync();
            return accounts.Select(a => a.Data.Name);
        }

        /// <summary>
        /// The storage accounts of the resource group in the subscription named by the
        /// AzureSubscriptionId setting, reached with the service principal's client secret.
        /// </summary>
        private static StorageAccountCollection GetStorageAccounts(string tenantId, string clientId, string clientSecret, string resourceGroup)
        {
            var client = new ArmClient(new ClientSecretCredential(tenantId, clientId, clientSecret));
            // The identifier has the form /subscriptions/{subscription
            // id}/resourceGroups/{resourceGroup}, so both the subscription setting and the
            // resourceGroup argument select which accounts are seen.
            var id = ResourceGroupResource.CreateResourceIdentifier(Settings.Settings.GetSetting("AzureSubscriptionId", ""), resourceGroup);
            return client.GetResourceGroupResource(id).GetStorageAccounts();
        }

        /// <summary>
        /// The permanent-storage methods pass the connection string to the (schoolId, connection)
        /// constructor without a StorageMode, so that constructor decides the container. token
        /// names the blob within it.
        /// </summary>
        public static async Task<byte[]> GetSchoolPermenantBlob(int schoolId, string token, string connection = null)
        {
            BlobStorageConnection storageConnection = new BlobStorageConnection(schoolId, connection);
            return await storageConnection.GetBlob(token);
        }

        public static async Task SetSchoolPermenantBlob(int schoolId, string token, byte[] data, string connection = null)
        {
            BlobStorageConnection storageConnection = new BlobStorageConnection(schoolId, connection);
            await storageConnection.SetBlob(token, data);
        }

        public static async Task DeleteSchoolPermenantBlob(int schoolId, string token, string connection = null)
        {
            BlobStorageConnection storageConnection = new BlobStorageConnection(schoolId, connection);
            await storageConnection.DeleteBlob(token);
        }

        /// <summary>
        /// Temporary blobs go through the school's StorageMode.TemporaryStorage connection; the
        /// get, set and delete calls below share that mode, so a token written by
        /// SetSchoolTemporaryBlob is read back here.
        /// </summary>
        public static async Task<byte[]> GetSchoolTemporaryBlob(int schoolId, string token, string connection = null)
        {
            BlobStorageConnection storageConnection = new BlobStorageConnection(schoolId, BlobStorageConnection.StorageMode.TemporaryStorage);
            return await storageConnection.GetBlob(token);
        }

        public static async Task SetSchoolTemporaryBlob(int schoolId, string token, byte[] data, string connection = null)
        {
            BlobStorageConnection storageConnection = new BlobStorageConnection(schoolId, BlobStorageConnection.StorageMode.TemporaryStorage);
            await storageConnection.SetBlob(token, data);
        }

        public static async Task DeleteSchoolTemporaryBlob(int schoolId, string token, string connection = null)
        {
            BlobStorageConnection storageConnection = new BlobStorageConnection(schoolId, BlobStorageConnection.StorageMode.TemporaryStorage);
            await storageConnection.DeleteBlob(token);
        }

        /// <summary>
        /// Share blobs use StorageMode.SchoolShareStorage for the school, in the same way as the
        /// temporary-storage methods.
        /// </summary>
        public static async Task<byte[]> GetSchoolShareBlob(int schoolId, string token, string connection = null)
        {
            BlobStorageConnection storageConnection = new BlobStorageConnection(schoolId, BlobStorageConnection.StorageMode.SchoolShareStorage);
            return await storageConnection.GetBlob(token);
        }

        public static async Task SetSchoolShareBlob(int schoolId, string token, byte[] data, string connection = null)
        {
            BlobStorageConnection storageConnection = new BlobStorageConnection(schoolId, BlobStorageConnection.StorageMode.SchoolShareStorage);
            await storageConnection.SetBlob(token, data);
        }

        public static async Task DeleteSchoolShareBlob(int schoolId, string token, string connection = null)
        {
            BlobStorageConnection storageConnection = new BlobStorageConnection(schoolId, BlobStorageConnection.StorageMode.SchoolShareStorage);
            await storageConnection.DeleteBlob(token);
        }

        /// <summary>
        /// The archive methods pass both the mode and the connection string. The list comes back as
        /// CloudBlockBlob entries, so callers can read each blob's name to use as a token for the
        /// get and delete calls.
        /// </summary>
        public static async Task<IEnumerable<CloudBlockBlob>> GetSchoolArchiveBlobList(int schoolId, string connection = null)
        {
            BlobStorageConnection storageConnection = new BlobStorageConnection(schoolId, BlobStorageConnection.StorageMode.SchoolArchiveStorage, connection);
            return await storageConnection.GetBlobList();
        }

        public static async Task<byte[]> GetSchoolArchiveBlob(int schoolId, string token, string connection = null)
        {
            BlobStorageConnection storageConnection = new BlobStorageConnection(schoolId, BlobStorageConnection.StorageMode.SchoolArchiveStorage, connection);
            return await storageConnection.GetBlob(token);
        }

        public static async Task SetSchoolArchiveBlob(int schoolId, string token, byte[] data, string connection = null)
        {
            BlobStorageConnection storageConnection = new BlobStorageConnection(schoolId, BlobStorageConnection.StorageMode.SchoolArchiveStorage, connection);
            await storageConnection.SetBlob(token, data);
        }

        public static async Task DeleteSchoolArchiveBlob(int schoolId, string token, string connection = null)
        {
            BlobStorageConnection storageConnection = new BlobStorageConnection(schoolId, BlobStorageConnection.StorageMode.SchoolArchiveStorage, connection);
            await storageConnection.DeleteBlob(token);
        }

        /// <summary>
        /// Deletes the blobs one at a time over a single connection, awaiting each before starting
        /// the next. An exception stops the loop: tokens before it are already deleted and tokens
        /// after it are left untouched. An empty sequence does nothing.
        /// </summary>
        public static async Task DeleteSchoolArchiveBlobs(int schoolId, IEnumerable<string> tokens, string connection = null)
        {
            BlobStorageConnection storageConnection = new BlobStorageConnection(schoolId, BlobStorageConnection.StorageMode.SchoolArchiveStorage, connection);
            foreach (string token in tokens)
                await storageConnection.DeleteBlob(token);
        }


        /// <summary>
        /// Export blobs use StorageMode.SchoolExportStorage, and the list is whatever GetBlobList
        /// returns for that connection.
        /// </summary>
        public static async Task<IEnumerable<CloudBlockBlob>> GetSchoolExportBlobList(int schoolId, string connection = null)
        {
            BlobStorageConnection storageConnection = new BlobStorageConnection(schoolId, BlobStorageConnection.StorageMode.SchoolExportStorage);
            return await storageConnection.GetBlobList();
        }

        public static async Task<byte[]> GetSchoolExportBlob(int schoolId, string token, string connection = null)
        {
            BlobStorageConnection storageConnection = new BlobStorageConnection(schoolId, BlobStorageConnection.StorageMode.SchoolExportStorage, connection);
            return await storageConnection.GetBlob(token);
        }

        public static async Task SetSchoolExportBlob(int schoolId, string token, byte[] data, string connection = null)
        {
            BlobStorageConnection storageConnection = new BlobStorageConnection(schoolId, BlobStorageConnection.StorageMode.SchoolExportStorage, connection);
            await storageConnection.SetBlob(token, data);
        }

        public static async Task DeleteSchoolExportBlob(int schoolId, string token, string connection = null)
        {
            BlobStorageConnection storageConnection = new BlobStorageConnection(schoolId, BlobStorageConnection.StorageMode.SchoolExportStorage, connection);
            await storageConnection.DeleteBlob(token);
        }
        /// <summary>
        /// Deletes the tokens in order, like DeleteSchoolArchiveBlobs, so a failure part-way
        /// through leaves the earlier export blobs already deleted.
        /// </summary>
        public static async Task DeleteSchoolExportBlobs(int schoolId, IEnumerable<string> tokens, string connection = null)
        {
            BlobStorageConnection storageConnection = new BlobStorageConnection(schoolId, BlobStorageConnection.StorageMode.SchoolExportStorage, connection);
            foreach (string token in tokens)
                await storageConnection.DeleteBlob(token);
        }


        /// <summary>
        /// The custom methods skip school ids and modes and address a storage account and container
        /// directly by name through the (account, container) constructor.
        /// </summary>
        public static async Task<IEnumerable<CloudBlockBlob>> GetCustomBlobList(string account, string container)
        {
            BlobStorageConnection storageConnection = new BlobStorageConnection(account, container);
            return await storageConnection.GetBlobList();
        }

        public static async Task<byte[]> GetCustomBlob(string token, string account, string container)
        {
            BlobStorageConnection storageConnection = new BlobStorageConnection(account, container);
            return await storageConnection.GetBlob(token);
        }

        /// <summary>
        /// Writes to whichever account and container are passed in, the same target GetCustomBlob
        /// reads from, so a token written here can be read back there.
        /// </summary>
        public static async Task SetCustomExportBlob(string token, byte[] data, string account, string container)
        {
            BlobStorageConnection storageConnection = new BlobStorageConnection(account, container);
            await storageConnection.SetBlob(token, data);
        }
    }
}
