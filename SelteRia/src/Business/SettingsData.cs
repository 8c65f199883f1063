/*
 * Reads and writes name-value settings per school and name-value preferences per user, all stored
 * as strings and some encrypted. Settings for school 0 are kept in the primary database. Other
 * schools pass an access check and use the database named for them in the authentication store.
 * GetSettings, GetAllSettings and GetConfigureSettings read the primary database instead. Typed
 * overloads call the string readers and parse the result. Preferences are keyed by user ID and are
 * kept in the first database that AuthenticationData names for the user, or in the primary
 * database when it names none.
 */
using System;
using System.Net.NetworkInformation;
using System.Text;
using System.Threading.Tasks;
using System.Linq;
using Microsoft.EntityFrameworkCore;
using SelteRia.DBData.Primary;
using System.Collections.Generic;
using SelteRia.DBData.Authentication;
using SelteRia.DBData.Primary.Model;
using ZenvaFen.Settings;
using static SelteRia.DBData.Primary.TDSContext;
using ZenvaFen.Security;

namespace SelteRia.Business
{
    public class SettingsData
    {
        /// <summary>
        /// Returns the stored value, or an empty string when no row matches. It never returns null.
        /// </summary>
        public static async Task<string> GetSetting(int schoolId, string settingName, int requestorId)
        {
            string value = "";

            // School 0 means we're looking at the "last" record which are never updated. It's the Global Settings
            if (schoolId == 0)
            {
                using (TDSContext db = new TDSContext(ConnectionType.Primary, false, true))
                {
                    // If several rows share the school and name, FirstOrDefaultAsync takes just
                    // one of them.
                    value = (await db.NVPs
                                     .FirstOrDefaultAsync(a => a.SchoolID == schoolId && a.Name == settingName))?.Value ?? "";
                }
            }
            else
            {
                // The access check is awaited before the school's database is looked up or read.
                await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);

                using (TDSContext db = new TDSContext(await SchoolDatabase(schoolId), false, true))
                {
                    value = (await db.NVPs
                                     .FirstOrDefaultAsync(a => a.SchoolID == schoolId && a.Name == settingName))?.Value ?? "";
                }
            }

            return value;
        }
        /// <summary>
        /// A missing or empty value returns an empty string without decrypting. Any other value
        /// goes through Security.DecryptData with the fixed ASCII vector.
        /// </summary>
        public static async Task<string> GetSettingWithDecrypt(int schoolId, string settingName, int requestorId)
        {
            var value = await GetSetting(schoolId, settingName, requestorId);
            if (!string.IsNullOrEmpty(value))
                return await Security.DecryptData(value, Encoding.ASCII.GetBytes(Base.Utils.VECTORSTRINGCONST), false);
            else
                return string.Empty;
        }

        /// <summary>
        /// int.TryParse sets ret to 0 when parsing fails, so non-empty text that isn't a number
        /// returns 0 and not defaultValue. With default 5, stored "abc" gives 0, while a missing
        /// setting gives 5.
        /// </summary>
        public static async Task<int> GetSetting(int schoolId, string settingName, int requestorId, int defaultValue)
        {
            int ret = defaultValue;

            string temp = await GetSetting(schoolId, settingName, requestorId);
            if (!string.IsNullOrEmpty(temp))
                int.TryParse(temp, out ret);

            return ret;
        }

        /// <summary>
        /// bool.TryParse ignores letter case and surrounding white space, so " TRUE " reads as
        /// true. Text it can't parse sets ret to false rather than defaultValue.
        /// </summary>
        public static async Task<bool> GetSetting(int schoolId, string settingName, int requestorId, bool defaultValue)
        {
            bool ret = defaultValue;

            string temp = await GetSetting(schoolId, settingName, requestorId);
            if (!string.IsNullOrEmpty(temp))
                bool.TryParse(temp, out ret);

            return ret;
        }
        /// <summary>
        /// The global settings read here are school 1's rows in the primary database, and there is
        /// no access check. GetSetting with school 0 reads different rows.
        /// </summary>
        public static async Task<string> GetGlobalSetting(string settingName)
        {
            string value = "";

            using (TDSContext db = new TDSContext(ConnectionType.Primary, false, true))
            {
                value = (await db.NVPs
                                 .FirstOrDefaultAsync(a => a.SchoolID == 1 && a.Name == settingName))?.Value ?? "";
            }

            return value;
        }

        /// <summary>
        /// Same parsing rule as the int GetSetting: unparseable text gives 0 and missing text gives
        /// defaultValue.
        /// </summary>
        public static async Task<int> GetGlobalSetting(string settingName, int defaultValue)
        {
            int ret = defaultValue;

            string temp = await GetGlobalSetting(settingName);
            if (!string.IsNullOrEmpty(temp))
                int.TryParse(temp, out ret);

            return ret;
        }

        /// <summary>
        /// Same rule for bool: unparseable text gives false and missing text gives defaultValue.
        /// </summary>
        public static async Task<bool> GetGlobalSetting(string settingName, bool defaultValue)
        {
            bool ret = defaultValue;

            string temp = await GetGlobalSetting(settingName);
            if (!string.IsNullOrEmpty(temp))
                bool.TryParse(temp, out ret);

            return ret;
        }

        /// <summary>
        /// The school's own database, where its settings are kept, or the primary database where
        /// the school names none.
        /// </summary>
        private static async Task<string> SchoolDatabase(int schoolId)
        {
            using (AuthContext ctx = await AuthContext.GetContext(false))
            {
                // The fallback also covers a school ID with no row, because FirstOrDefaultAsync
                // then returns null.
                return await ctx.Schools.Where(a => a.SchoolID == schoolId)
                                        .Select(a => a.Database)
                                        .FirstOrDefaultAsync() ?? Settings.GetSetting("PrimaryDatabaseName", "");
            }
        }

        /// <summary>
        /// Returns the time since the setting was last edited, or a zero TimeSpan when it doesn't
        /// exist. A setting edited 30 minutes ago returns 30 minutes.
        /// </summary>
        public static async Task<TimeSpan> GetSettingAge(int schoolId, string settingName, int requestorId)
        {
            await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);

            TimeSpan value = new TimeSpan();
            using (TDSContext db = new TDSContext(await SchoolDatabase(schoolId), false, true))
            {
                var temp = await db.NVPs
                                   .FirstOrDefaultAsync(a => a.SchoolID == schoolId && a.Name == settingName);

                if (temp != null)
                    value = ZenvaFen.DatesAndTimes.Now - temp.EditedOn;
            }

            return value;
        }

        /// <summary>
        /// Returns settings grouped by school ID from the primary database. School 0 skips the
        /// access check and returns every school's rows, while any other ID returns only that
        /// school's rows.
        /// </summary>
        public static async Task<Dictionary<int, Dictionary<string, string>>> GetSettings(int schoolId, int requestorId)
        {
            if (schoolId != 0)
                await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);

            Dictionary<int, Dictionary<string, string>> value = new Dictionary<int, Dictionary<string, string>>();

            using (TDSContext db = new TDSContext(ConnectionType.Primary, false, true))
            {
                var data = await db.NVPs
                                   .Where(a => a.SchoolID == schoolId || schoolId == 0)
                                   .ToArrayAsync();

                foreach(var a in data)
                {
                    if (!value.ContainsKey(a.SchoolID))
                        value.Add(a.SchoolID, new Dictionary<string, string>());

                    // Dictionary.Add throws if one school has two rows with the same name.
                    value[a.SchoolID].Add(a.Name, a.Value);
                }

            }

            //Ensure the current school has an entry in the dictionary
            if (!value.ContainsKey(schoolId))
                value.Add(schoolId, new Dictionary<string, string>());

            return value;

        }

        /// <summary>
        /// Upserts one setting. An existing row for the school and name gets the new value and
        /// EditedOn, otherwise a new row is added with both timestamps set.
        /// </summary>
        public static async Task AddSetting(int schoolId, string settingName, string settingValue, int requestorId, Guid? authenticationToken = null)
        {
            //authenticationToken is used because if you call this with the testing.Login token, the user's permissions are checked so we need to bypass that for now
            if (schoolId == 0)
            {
                // For school 0, only the write check on the setting name runs and there is no
                // school access check.
                await DataAccessSecurity.CheckSettingWriteAccess(settingName, authenticationToken);

                using (TDSContext db = new TDSContext(ConnectionType.Primary, false, true))
                {
                    var x = (await db.NVPs
                                     .FirstOrDefaultAsync(a => a.SchoolID == schoolId && a.Name == settingName));

                    if (x != null)
                    {
                        x.Name = settingName;
                        x.Value = settingValue;
                        x.EditedOn = ZenvaFen.DatesAndTimes.Now;
                    }
                    else
                    {
                        await db.NVPs.AddAsync(new NVP() { SchoolID = schoolId, Name = settingName, Value = settingValue, EditedOn = ZenvaFen.DatesAndTimes.Now, CreatedOn = ZenvaFen.DatesAndTimes.Now });
                    }
                    await db.SaveChangesAsync();
                }
            }
            else
            {
                await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);
                await DataAccessSecurity.CheckSettingWriteAccess(settingName, authenticationToken);

                using (AuthContext ctx = await AuthContext.GetContext(false))
                {
                    var school = await ctx.Schools.Where(a => a.SchoolID == schoolId)
                                                  .FirstOrDefaultAsync();

                    // Chooses the database the same way as SchoolDatabase, but keeps the school
                    // entity so SupportAccess can be changed on the same context below.
                    string dbName = school?.Database ?? Settings.GetSetting("PrimaryDatabaseName", "");

                    using (TDSContext db = new TDSContext(dbName, false, true))
                    {
                        var x = (await db.NVPs
                                         .FirstOrDefaultAsync(a => a.SchoolID == schoolId && a.Name == settingName));
                        if (x != null)
                        {
                            x.Value = settingValue;
                            x.EditedOn = ZenvaFen.DatesAndTimes.Now;
                        }
                        else
                        {
                            db.NVPs.Add(new NVP() { SchoolID = schoolId, Name = settingName, Value = settingValue, EditedOn = ZenvaFen.DatesAndTimes.Now, CreatedOn = ZenvaFen.DatesAndTimes.Now });
                        }

                        await db.SaveChangesAsync();
                    }

                    //Handle special settings which change the school
                    if ("AllowSupportAccess" == settingName && school != null)
                    {
                        school.SupportAccess = settingValue.ToLower() == "true";
                        await ctx.SaveChangesAsync();
                    }
                }

            }
        }

        /// <summary>
        /// Encrypts the value, then stores it through AddSetting. When settingName is null or
        /// empty, an empty string is stored instead.
        /// </summary>
        public static async Task AddSettingWithEncrypt(int schoolId, string settingName, string settingValue, int requestorId, Guid? authenticationToken = null)
        {
            var encryptedSettingValue = !string.IsNullOrEmpty(settingName) ? await Security.EncryptData(settingValue, Encoding.ASCII.GetBytes(Base.Utils.VECTORSTRINGCONST), false) : string.Empty;

            await AddSetting(schoolId, settingName, encryptedSettingValue, requestorId, authenticationToken);
        }

        /// <summary>
        /// Writes each pair through AddSetting in turn, each with its own checks and save. If one
        /// pair throws, the pairs before it stay saved.
        /// </summary>
        public static async Task SaveConfigureSettings(int schoolId, Dictionary<string,string> configValue, int requestorId, Guid? authenticationToken = null)
        {
            Dictionary<string,string> settingsObj = new Dictionary<string, string>();
            foreach (var item in configValue)
            {
                await AddSetting(schoolId, item.Key, item.Value, requestorId, authenticationToken);
            }
        }

        /// <summary>
        /// Reads one school's settings from the primary database, keyed by name. ToDictionaryAsync
        /// throws on a repeated name.
        /// </summary>
        public static async Task<Dictionary<string,string>> GetAllSettings(int schoolId, int requestorId)
        {
            await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);

            Dictionary<string,string> result = new Dictionary <string,string> ();

            using (TDSContext db = new TDSContext(ConnectionType.Primary, false, true))
            {
                result = await db.NVPs
                                  .Where(a => a.SchoolID == schoolId)
                                  .ToDictionaryAsync(a => a.Name, b => b.Value);
            }

            return result;
        }

        /// <summary>
        /// These overloads use the caller's context and make no access check. Unlike the other
        /// readers, they return null for a missing setting.
        /// </summary>
        public static async Task<string> GetSetting(long schoolId, string name, TDSContext ctx)
        {
            var n = await ctx.NVPs.FirstOrDefaultAsync(a => a.SchoolID == schoolId && a.Name == name);

            return n?.Value;
        }

        /// <summary>
        /// Here a failed parse puts defaultValue back, so stored "abc" with default 5 returns 5. A
        /// missing setting also returns 5.
        /// </summary>
        public static async Task<int> GetSetting(long schoolId, string name, TDSContext ctx, int defaultValue)
        {
            int retVal = defaultValue;

            string sval = await GetSetting(schoolId, name, ctx);

            if (null != sval)
            {
                if (!int.TryParse(sval, out retVal))
                    retVal = defaultValue;
            }

            return retVal;
        }

        /// <summary>
        /// A failed bool parse also puts defaultValue back instead of leaving false.
        /// </summary>
        public static async Task<bool> GetSetting(long schoolId, string name, TDSContext ctx, bool defaultValue)
        {
            bool retVal = defaultValue;

            string sval = await GetSetting(schoolId, name, ctx);

            if (null != sval)
            {
                if (!bool.TryParse(sval, out retVal))
                    retVal = defaultValue;
            }

            return retVal;
        }

        /// <summary>
        /// Starts from fixed defaults for six name-display keys and replaces each one with the
        /// school's stored value when there is one. Stored names outside these six are ignored.
        /// </summary>
        public static async Task<Dictionary<string, string>> GetConfigureSettings(int schoolId, int requestorId)
        {
            await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);

            Dictionary<string, string> configureSettingsObj = new Dictionary<string, string>
            {
                { "StudentNames", "2" },
                { "StudentMiddleName", "3" },
                { "TeacherFirstName", "1" },
                { "TeacherMiddleName", "3" },
                { "TeacherNames", "2" },
                { "TeacherTitle", "2" },
            };

            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary, false, true))
            {
                var values = await db.NVPs
                                     .Where(a => a.SchoolID == schoolId)
                                     .ToArrayAsync();
                foreach (NVP a in values)
                {
                    if (configureSettingsObj.ContainsKey(a.Name))
                        configureSettingsObj[a.Name] = a.Value;
                }
            }

            return configureSettingsObj;
        }

        /// <summary>
        /// The write check on the name runs first, for every school ID.
        /// </summary>
        public static async Task RemoveSetting(int schoolId, string settingName, int requestorId, Guid? authenticationToken = null)
        {
            await DataAccessSecurity.CheckSettingWriteAccess(settingName, authenticationToken);

            //Same as above. 0 means I'm removing a "last" seting that's not tied to a school. It's the Global Setting
            if (schoolId == 0)
            {
                using (TDSContext db = new TDSContext(ConnectionType.Primary, false, true))
                {
                    // For school 0 the filter matches this name for every school in the primary
                    // database, so every such row is removed, not only the global one.
                    var dataToRemove = await db.NVPs
                                               .Where(a => (a.SchoolID == schoolId || schoolId == 0) && a.Name == settingName)
                                               .ToArrayAsync();

                    db.NVPs.RemoveRange(dataToRemove);
                    await db.SaveChangesAsync();
                }
            }
            else
            {
                //Same as above. Not needed normally but exists to maintain backwards compatibility so all APIs have them available
                await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);

                using (AuthContext ctx = await AuthContext.GetContext(false))
                {
                    var school = await ctx.Schools.Where(a => a.SchoolID == schoolId)
                                               .FirstOrDefaultAsync();

                    string dbName = school?.Database ?? Settings.GetSetting("PrimaryDatabaseName", "");

                    using (TDSContext db = new TDSContext(dbName, false, true))
                    {
                        // With a nonzero schoolId, the second condition is false, so only this
                        // school's rows match.
                        var dataToRemove = await db.NVPs
                                          .Where(a => (a.SchoolID == schoolId || schoolId == 0) && a.Name == settingName)
                                          .ToArrayAsync();

                        db.NVPs.RemoveRange(dataToRemove);
                        await db.SaveChangesAsync();
                    }

                    //Handle special settings which change the school
                    if ("AllowSupportAccess" == settingName && school != null)
                    {
                        // Removing AllowSupportAccess always clears SupportAccess, just as
                        // AddSetting does for any value other than true.
                        school.SupportAccess = false;
                        await ctx.SaveChangesAsync();
                    }
                }
            }
        }

        /// <summary>
        /// Returns the address of the first network interface that is up, as hex digits with no
        /// separators, or null when no interface is up.
        /// </summary>
        public static string GetMACAddress()
        {
            return NetworkInterface.GetAllNetworkInterfaces()
                                                  .Where(nic => nic.OperationalStatus == OperationalStatus.Up)
                                                  .Select(nic => nic.GetPhysicalAddress().ToString())
                                                  .FirstOrDefault();
        }

        /// <summary>
        /// Returns the user's preferences keyed by name. ToDictionaryAsync throws if two rows share
        /// a name.
        /// </summary>
        public static async Task<Dictionary<string, string>> GetAllPreferences(int requestorId)
        {
            Dictionary<string, string> result = new Dictionary<string, string>();

            string dbName = await AuthenticationData.GetFirstDbName(requestorId);

            // An empty or null database name from AuthenticationData means the primary database is
            // used.
            using (TDSContext db = String.IsNullOrEmpty(dbName) ? new TDSContext(ConnectionType.Primary, false, true) : new TDSContext(dbName, false, true))
            {
                result = await db.UserPreferences
                                  .Where(a => a.UserID == requestorId)
                                  .ToDictionaryAsync(a => a.Name, b => b.Value);
            }

            return result;
        }

        /// <summary>
        /// Returns an empty string for a missing preference and never null.
        /// </summary>
        public static async Task<string> GetPreference(string preferenceName, int requestorId)
        {
            string value = "";

            string dbName = await AuthenticationData.GetFirstDbName(requestorId);

            using (TDSContext db = String.IsNullOrEmpty(dbName) ? new TDSContext(ConnectionType.Primary, false, true) : new TDSContext(dbName, false, true))
            {
                value = (await db.UserPreferences
                                 .FirstOrDefaultAsync(a => a.UserID == requestorId && a.Name == preferenceName))?.Value ?? "";
            }

            return value;
        }

        /// <summary>
        /// Reads from the named database directly, with no lookup of the user's database.
        /// </summary>
        public static async Task<string> GetPreference(string preferenceName, string databaseName, int requestorId)
        {
            string value = "";

            using (TDSContext db = new TDSContext(databaseName, false, true))
            {
                value = (await db.UserPreferences
                                 .FirstOrDefaultAsync(a => a.UserID == requestorId && a.Name == preferenceName))?.Value ?? "";
            }

            return value;
        }

        /// <summary>
        /// Empty or missing preferences return an empty string without decrypting.
        /// </summary>
        public static async Task<string> GetPreferenceWithDecrypt(string settingName, int requestorId)
        {
            var value = await GetPreference(settingName, requestorId);

            if (!string.IsNullOrEmpty(value))
                return await Security.DecryptData(value, Encoding.ASCII.GetBytes(Base.Utils.VECTORSTRINGCONST), false);
            else
                return string.Empty;
        }

        /// <summary>
        /// Same parsing rule as the settings overloads: unparseable text gives 0 and missing text
        /// gives defaultValue.
        /// </summary>
        public static async Task<int> GetPreference(string preferenceName, int requestorId, int defaultValue)
        {

            int ret = defaultValue;

            string temp = await GetPreference(preferenceName, requestorId);
            if (!string.IsNullOrEmpty(temp))
                int.TryParse(temp, out ret);

            return ret;
        }

        /// <summary>
        /// For bool, unparseable text gives false and missing text gives defaultValue.
        /// </summary>
        public static async Task<bool> GetPreference(string preferenceName, int requestorId, bool defaultValue)
        {
            bool ret = defaultValue;

            string temp = await GetPreference(preferenceName, requestorId);
            if (!string.IsNullOrEmpty(temp))
                bool.TryParse(temp, out ret);

            return ret;
        }

        /// <summary>
        /// Returns the same name-to-value map as GetAllPreferences, from the same database.
        /// </summary>
        public static async Task<Dictionary<string, string>> GetPreferences(int requestorId)
        {
            Dictionary<string, string> tempValue;

            string dbName = await AuthenticationData.GetFirstDbName(requestorId);

            using (TDSContext db = String.IsNullOrEmpty(dbName) ? new TDSContext(ConnectionType.Primary, false, true) : new TDSContext(dbName, false, true))
            {
                tempValue = await db.UserPreferences
                                    .Where(a => a.UserID == requestorId)
                                    .ToDictionaryAsync(a => a.Name, b => b.Value);
            }

            return tempValue;
        }

        /// <summary>
        /// Upserts the preference keyed by user ID and name. A new row gets both timestamps, while
        /// an existing row only updates its value and EditedOn.
        /// </summary>
        public static async Task AddPreference(string preferenceName, string preferenceValue, int requestorId, Guid? authenticationToken = null)
        {
            string dbName = await AuthenticationData.GetFirstDbName(requestorId);

            using (TDSContext db = String.IsNullOrEmpty(dbName) ? new TDSContext(ConnectionType.Primary, false, true) : new TDSContext(dbName, false, true))
            {
                var x = await db.UserPreferences
                                .FirstOrDefaultAsync(a => a.UserID == requestorId && a.Name == preferenceName);

                if (null != x)
                {
                    x.Value = preferenceValue;
                    x.EditedOn = ZenvaFen.DatesAndTimes.Now;
                }
                else
                {
                    db.UserPreferences.Add(new UserPreference() { UserID = requestorId, Name = preferenceName, Value = preferenceValue, CreatedOn = ZenvaFen.DatesAndTimes.Now, EditedOn = ZenvaFen.DatesAndTimes.Now });
                }

                await db.SaveChangesAsync();
            }

        }

        /// <summary>
        /// Encrypts the value before storing it. When preferenceName is null or empty, an empty
        /// string is stored instead.
        /// </summary>
        public static async Task AddPreferenceWithEncrypt(string preferenceName, string preferenceValue, int requestorId, Guid? authenticationToken = null)
        {
            var encryptedSettingValue = !string.IsNullOrEmpty(preferenceName) ? await Security.EncryptData(preferenceValue, Encoding.ASCII.GetBytes(Base.Utils.VECTORSTRINGCONST), false) : string.Empty;

            await AddPreference(preferenceName, encryptedSettingValue, requestorId, authenticationToken);
        }

        /// <summary>
        /// Removes every row for this user and name. When none match, SaveChangesAsync has nothing
        /// to write.
        /// </summary>
        public static async Task RemovePreference(string preferenceName, int requestorId, Guid? authenticationToken = null)
        {
            string dbName = await AuthenticationData.GetFirstDbName(requestorId);

            using (TDSContext db = String.IsNullOrEmpty(dbName) ? new TDSContext(ConnectionType.Primary, false, true) : new TDSContext(dbName, false, true))
            {
                var dataToRemove = await db.UserPreferences
                                           .Where(a => a.UserID == requestorId && a.Name == preferenceName)
                                           .ToArrayAsync();

                db.UserPreferences.RemoveRange(dataToRemove);
                await db.SaveChangesAsync();
            }
        }
    }
}
