/*
 * Returns a school's own Azure Storage connection string, decrypted, but only when its
 * EnableCustomAzureStorage setting is true and the stored string is non-empty. Otherwise it
 * returns null.
 */
using SelteRia.Base;
using System.Text;
using static ZenvaFen.Security.Security;

namespace SelteRia.Business
{
    public class AzureStorage
    {
        public static async Task<string> GetConnString(long schoolId)
        {
            string result = null;

            // The long school id is narrowed to int for the settings lookups; the flag defaults to
            // false.
            bool enableCustomAzureStorage = await SettingsData.GetSetting((int)schoolId, "EnableCustomAzureStorage", SettingsData.SettingType.School, false);
            string azureStorageConString = await SettingsData.GetSetting((int)schoolId, "CustomAzureStorageConStr", SettingsData.SettingType.School);
            if (enableCustomAzureStorage && !string.IsNullOrEmpty(azureStorageConString))
                result = await ZenvaFen.Security.Security.DecryptData(azureStorageConString, Encoding.ASCII.GetBytes(Utils.VECTORSTRINGCONST));

            return result;
        }
    }

}
