using Microsoft.WindowsAzure.Storage.Shared.Protocol;
using ZenvaFen.Security;
using static SelteRia.Base.Utils;

namespace SelteRia.Business
{
    public class AzureStorage
    {
        /// <summary>
        /// Retrieve a school's Azure connection string if the school has a customized Azure connection,
        /// otherwise return empty connection string
        /// </summary>
        /// <param name="schoolId"></param>
        /// <returns></returns>
        public static async Task<string> GetConnString(long schoolId)
        {
            // Stays null, not empty, when the feature is off or no string is stored, so callers
            // must handle null.
            string result = null;

            // The school ID is narrowed to int for the settings lookup, so IDs above int range
            // would not map correctly.
            bool enableCustomAzureStorage = await SettingsData.GetSetting((int)schoolId, "EnableCustomAzureStorage", 1, false);
            string azureStorageConString = await SettingsData.GetSetting((int)schoolId, "CustomAzureStorageConStr", 1);

            // Decrypt the string
            if (enableCustomAzureStorage && !string.IsNullOrEmpty(azureStorageConString))
                result = await Security.DecryptData(azureStorageConString, System.Text.Encoding.ASCII.GetBytes(VECTORSTRINGCONST), false);

            return result;
        }
    }
}
