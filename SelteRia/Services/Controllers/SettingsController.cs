/*
 * Forwards school settings and per-user preferences to SettingsData. Settings are scoped by
 * SchoolId, while preferences pass no SchoolId, only RequestorId. Writes and removals also pass
 * AuthenticationId; reads do not. Encrypted values have their own pair of calls,
 * AddSettingWithEncrypt and GetSettingWithDecrypt, beside the plain ones.
 */
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json.Linq;
using SelteRia.Business;

namespace SelteRia.Services
{
    public class SettingsController : ServiceController
    {
        public Task<string> GetSetting([FromBody] JObject body) => SettingsData.GetSetting(SchoolId, body.Arg<string>("settingName"), RequestorId);

        /// <summary>
        /// The setting name alone picks the setting; whether the value comes back decrypted depends
        /// only on whether the client calls GetSetting or this action.
        /// </summary>
        public Task<string> GetSettingWithDecrypt([FromBody] JObject body) => SettingsData.GetSettingWithDecrypt(SchoolId, body.Arg<string>("settingName"), RequestorId);

        public Task<Dictionary<string, string>> GetAllSettings() => SettingsData.GetAllSettings(SchoolId, RequestorId);

        public Task<Dictionary<string, string>> GetConfigureSettings() => SettingsData.GetConfigureSettings(SchoolId, RequestorId);

        public Task AddSetting([FromBody] JObject body) =>
            SettingsData.AddSetting(SchoolId, body.Arg<string>("settingName"), body.Arg<string>("settingValue"), RequestorId, AuthenticationId);

        public Task AddSettingWithEncrypt([FromBody] JObject body) =>
            SettingsData.AddSettingWithEncrypt(SchoolId, body.Arg<string>("settingName"), body.Arg<string>("settingValue"), RequestorId, AuthenticationId);

        /// <summary>
        /// Each setting is added as AddSetting adds one (SaveConfigureSettings does that for a set).
        /// </summary>
        public Task AddAllSettings([FromBody] JObject body) =>
            SettingsData.SaveConfigureSettings(SchoolId, body.Arg<Dictionary<string, string>>("settings"), RequestorId, AuthenticationId);

        /// <summary>
        /// This calls the same SettingsData.SaveConfigureSettings as AddAllSettings, but reads the
        /// dictionary from "settingValue" instead of "settings", so each action needs its own key
        /// in the body.
        /// </summary>
        public Task SaveConfigureSettings([FromBody] JObject body) =>
            SettingsData.SaveConfigureSettings(SchoolId, body.Arg<Dictionary<string, string>>("settingValue"), RequestorId, AuthenticationId);

        public Task RemoveSetting([FromBody] JObject body) => SettingsData.RemoveSetting(SchoolId, body.Arg<string>("settingName"), RequestorId, AuthenticationId);

        public Task<string> GetPreference([FromBody] JObject body) => SettingsData.GetPreference(body.Arg<string>("preferenceName"), RequestorId);

        public Task<Dictionary<string, string>> GetAllPreferences() => SettingsData.GetAllPreferences(RequestorId);

        public Task AddPreference([FromBody] JObject body) =>
            SettingsData.AddPreference(body.Arg<string>("preferenceName"), body.Arg<string>("preferenceValue"), RequestorId, AuthenticationId);

        /// <summary>
        /// 005 adds a preference at a time: one call per entry, in order.
        /// </summary>
        public async Task AddAllPreferences([FromBody] JObject body)
        {
            // Each await finishes before the next entry is sent. If one AddPreference call fails,
            // the remaining entries are skipped and those already added stay. An empty dictionary
            // makes no calls. The dictionary is read from "settings", the same key AddAllSettings
            // uses.
            foreach (var preference in body.Arg<Dictionary<string, string>>("settings"))
                await SettingsData.AddPreference(preference.Key, preference.Value, RequestorId, AuthenticationId);
        }

        public Task RemovePreference([FromBody] JObject body) => SettingsData.RemovePreference(body.Arg<string>("preferenceName"), RequestorId, AuthenticationId);
    }
}
