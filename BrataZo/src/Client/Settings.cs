/*
 * Static async wrappers read and write named string values through a remote settings service.
 * Settings, preferences and configuration settings are kept as separate groups, each with its own
 * service operations. Each method creates a SettingsClient wrapper in a using block, awaits a
 * single call and lets the wrapper be disposed after the reply. Nothing is cached, so every read
 * goes to the service, and names and values pass through unmodified.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace BrataZo.Client
{
    public class Settings
    {
        public static async Task<IDictionary<string, string>> GetAllSettings()
        {
            IDictionary<string, string> result;

            using (var client = new BrataZo.Services.ServicesClient<BrataZo.Services.SettingsClient>())
            {
                // Returns the dictionary the service sends back; this method neither copies nor
                // filters it.
                result = await client.GetClient().Settings_GetAllSettingsAsync();
            }

            return result;
        }

        public static async Task AddAllSettings(IDictionary<string, string> settings)
        {
            using (var client = new BrataZo.Services.ServicesClient<BrataZo.Services.SettingsClient>())
            {
                // The whole dictionary is sent in one call; whether existing entries are replaced
                // or merged is decided by the service, not here.
                await client.GetClient().Settings_AddAllSettingsAsync(settings);
            }
        }

        public static async Task<IDictionary<string, string>> GetAllPreferences()
        {
            IDictionary<string, string> result;

            using (var client = new BrataZo.Services.ServicesClient<BrataZo.Services.SettingsClient>())
            {
                // Works like GetAllSettings but against the preferences operation, so settings and
                // preferences are fetched by separate calls.
                result = await client.GetClient().Settings_GetAllPreferencesAsync();
            }

            return result;
        }

        public static async Task AddAllPreferences(IDictionary<string, string> settings)
        {
            using (var client = new BrataZo.Services.ServicesClient<BrataZo.Services.SettingsClient>())
            {
                await client.GetClient().Settings_AddAllPreferencesAsync(settings);
            }
        }

        public static async Task<string> GetSetting(string settingName)
        {
            string result;

            using (var client = new BrataZo.Services.ServicesClient<BrataZo.Services.SettingsClient>())
            {
                result = await client.GetClient().Settings_GetSettingAsync(settingName);
            }

            return result;
        }

        public static async Task<string> GetSettingWithDecrypt(string settingName)
        {
            string result;

            using (var client = new BrataZo.Services.ServicesClient<BrataZo.Services.SettingsClient>())
            {
                // Calls a different service operation from GetSetting; the client does no decoding
                // itself and returns the string the service sends.
                result = await client.GetClient().Settings_GetSettingWithDecryptAsync(settingName);
            }

            return result;
        }

        public static async Task AddSetting(string settingName, string settingValue)
        {
            using (var client = new BrataZo.Services.ServicesClient<BrataZo.Services.SettingsClient>())
            {
                await client.GetClient().Settings_AddSettingAsync(settingName, settingValue);
            }
        }

        public static async Task AddSettingWithEncrypt(string settingName, string settingValue)
        {
            using (var client = new BrataZo.Services.ServicesClient<BrataZo.Services.SettingsClient>())
            {
                // The counterpart of AddSetting that uses the encrypting operation; the value
                // leaves this method exactly as it was passed in.
                await client.GetClient().Settings_AddSettingWithEncryptAsync(settingName, settingValue);
            }
        }

        /// <summary>
        /// Takes a concrete Dictionary, while GetConfigurationSetting returns IDictionary, so a
        /// result read back cannot be passed here without a cast or a copy.
        /// </summary>
        public static async Task SaveConfigurationSetting(Dictionary<string, string> settingValue) {
            using (var client = new BrataZo.Services.ServicesClient<BrataZo.Services.SettingsClient>())
            {
                await client.GetClient().Settings_SaveConfigureSettingsAsync(settingValue);
            }
        }

        public static async Task<IDictionary<string, string>> GetConfigurationSetting()
        {
            using (var client = new BrataZo.Services.ServicesClient<BrataZo.Services.SettingsClient>())
            {
                return await client.GetClient().Settings_GetConfigureSettingsAsync();
            }
        }

        public static async Task RemoveSetting(string settingName)
        {
            using (var client = new BrataZo.Services.ServicesClient<BrataZo.Services.SettingsClient>())
            {
                // No check that the name exists is made before the removal request is sent.
                await client.GetClient().Settings_RemoveSettingAsync(settingName);
            }
        }

        public static async Task<string> GetPreference(string preferenceName)
        {
            string result;

            using (var client = new BrataZo.Services.ServicesClient<BrataZo.Services.SettingsClient>())
            {
                result = await client.GetClient().Settings_GetPreferenceAsync(preferenceName);
            }

            return result;
        }

        public static async Task AddPreference(string preferenceName, string preferenceValue)
        {
            using (var client = new BrataZo.Services.ServicesClient<BrataZo.Services.SettingsClient>())
            {
                // Preferences use their own add and remove operations, so AddPreference never
                // touches a setting of the same name through this code.
                await client.GetClient().Settings_AddPreferenceAsync(preferenceName, preferenceValue);
            }
        }

        public static async Task RemovePreference(string preferenceName)
        {
            using (var client = new BrataZo.Services.ServicesClient<BrataZo.Services.SettingsClient>())
            {
                await client.GetClient().Settings_RemovePreferenceAsync(preferenceName);
            }
        }

    }
}
