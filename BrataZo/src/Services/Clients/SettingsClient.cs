// Generated from the operations BrataZo.Client calls; route and wire format: ServiceClientBase.cs.
namespace BrataZo.Services
{
    /// <summary>
    /// Settings and preferences each have single, bulk and remove calls; settings also have encrypt
    /// and decrypt forms with the same payload shape.
    /// </summary>
    public class SettingsClient : ServiceClientBase
    {
        public SettingsClient() : base("Settings") { }

        /// <summary>
        /// The whole dictionary goes as member settings.
        /// </summary>
        public Task Settings_AddAllPreferencesAsync(IDictionary<string, string> settings) => Call(new { settings });
        /// <summary>
        /// Same member name settings as the preference bulk call.
        /// </summary>
        public Task Settings_AddAllSettingsAsync(IDictionary<string, string> settings) => Call(new { settings });
        /// <summary>
        /// Sends a name and value pair under preferenceName and preferenceValue.
        /// </summary>
        public Task Settings_AddPreferenceAsync(string preferenceName, string preferenceValue) => Call(new { preferenceName, preferenceValue });
        /// <summary>
        /// Sends settingName and settingValue.
        /// </summary>
        public Task Settings_AddSettingAsync(string settingName, string settingValue) => Call(new { settingName, settingValue });
        /// <summary>
        /// Same payload as the plain add; only the method called differs. Pairs with the decrypting
        /// get below.
        /// </summary>
        public Task Settings_AddSettingWithEncryptAsync(string settingName, string settingValue) => Call(new { settingName, settingValue });
        /// <summary>
        /// No argument; returns the whole dictionary.
        /// </summary>
        public Task<IDictionary<string, string>> Settings_GetAllPreferencesAsync() => Call<IDictionary<string, string>>(null);
        /// <summary>
        /// Passes null, like the preference version.
        /// </summary>
        public Task<IDictionary<string, string>> Settings_GetAllSettingsAsync() => Call<IDictionary<string, string>>(null);
        /// <summary>
        /// Returns IDictionary, but the save call below takes a concrete Dictionary, so the result
        /// must be copied, for example with new Dictionary&lt;string, string&gt;(result), before it
        /// can be sent back.
        /// </summary>
        public Task<IDictionary<string, string>> Settings_GetConfigureSettingsAsync() => Call<IDictionary<string, string>>(null);
        /// <summary>
        /// Keyed on preferenceName and read back as a string.
        /// </summary>
        public Task<string> Settings_GetPreferenceAsync(string preferenceName) => Call<string>(new { preferenceName });
        public Task<string> Settings_GetSettingAsync(string settingName) => Call<string>(new { settingName });
        /// <summary>
        /// Same settingName payload as the plain get.
        /// </summary>
        public Task<string> Settings_GetSettingWithDecryptAsync(string settingName) => Call<string>(new { settingName });
        /// <summary>
        /// Keyed on preferenceName only.
        /// </summary>
        public Task Settings_RemovePreferenceAsync(string preferenceName) => Call(new { preferenceName });
        public Task Settings_RemoveSettingAsync(string settingName) => Call(new { settingName });
        /// <summary>
        /// The member is named settingValue even though it carries a whole dictionary.
        /// </summary>
        public Task Settings_SaveConfigureSettingsAsync(Dictionary<string, string> settingValue) => Call(new { settingValue });
    }
}
