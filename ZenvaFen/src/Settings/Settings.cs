/*
 * Static configuration access for the library. ConfigureProvider stores an IConfiguration in a
 * static field, and each getter reads from it, the typed ones from the "CALLANIX" section. Values
 * are converted to the requested type, falling back to a caller-supplied default. Because the
 * field is static, configuring any instance serves every static call. Two helpers move a time of
 * day to its next occurrence, in local time or in UTC.
 */
using Microsoft.Extensions.Configuration;
using ZenvaFen.Dependency;

namespace ZenvaFen.Settings
{
    public class Settings : ISettingsProvider
    {
        private static IConfiguration? _configuration;
    
        /// <summary>
        /// Called from AddCALLANIXSettings. Getters that run before it return defaults or null,
        /// except GetConnString, which dereferences the field directly.
        /// </summary>
        public void ConfigureProvider(IConfiguration configuration)
        {
            _configuration = configuration;
        }
        
        public static IConfigurationSection? GetSection(string sectionName)
        {
            try
            {
                // With no configuration the null dereference throws and is caught, giving null. A
                // missing section is not null: IConfiguration returns an empty section whose keys
                // read as null.
                return _configuration!.GetSection(sectionName);
            }
            catch (Exception)
            {
                return null;
            }
        }
    
        public static string? GetConnString(string connStringName)
        {
            return _configuration!.GetConnectionString(connStringName);
        }
    
        /// <summary>
        /// All typed getters read the "CALLANIX" section. A missing key or missing configuration
        /// yields defaultValue.
        /// </summary>
        public static string GetSetting(string settingName, string defaultValue)
        {
            var value = defaultValue;
            if (GetSection("CALLANIX")?[settingName] != null)
            {
                value = GetSection("CALLANIX")![settingName].ToString();
            }
    
            return value!;
        }
    
        /// <summary>
        /// The value of a "CALLANIX" key, or null when the key or the configuration is missing.
        /// </summary>
        public static string? GetSetting(string settingName)
        {
            return GetSection("CALLANIX")?[settingName];
        }

        /// <summary>
        /// A typed lookup for any type the configuration binder converts; defaultValue when the key
        /// is missing or does not convert.
        /// </summary>
        public static T GetSetting<T>(string settingName, T defaultValue)
        {
            try
            {
                var section = GetSection("CALLANIX");
                // The indexer check returns defaultValue directly for a missing key. GetValue
                // throws InvalidOperationException when the text does not convert to T.
                return section?[settingName] != null ? section.GetValue<T>(settingName, defaultValue)! : defaultValue;
            }
            catch (InvalidOperationException)
            {
                return defaultValue;
            }
        }

        /// <summary>
        /// Calls with a double, int, bool, DateTime or Guid default bind to these exact overloads
        /// rather than the generic one, and they parse with TryParse.
        /// </summary>
        public static double GetSetting(string settingName, double defaultValue)
        {
            var value = defaultValue;
            if (GetSection("CALLANIX")?[settingName] != null)
            {
                if (!double.TryParse(GetSection("CALLANIX")![settingName].ToString(), out value))
                {
                    // TryParse sets value to 0 on failure, so the default must be restored. For
                    // example, "abc" with default 1.5 returns 1.5. Parsing uses the current
                    // culture.
                    value = defaultValue;
                }
            }
    
            return value;
        }
    
        public static int GetSetting(string settingName, int defaultValue)
        {
            var value = defaultValue;
            if (GetSection("CALLANIX")?[settingName] != null)
            {
                if (!int.TryParse(GetSection("CALLANIX")![settingName].ToString(), out value))
                {
                    value = defaultValue;
                }
            }
    
            return value;
        }
    
        public static bool GetSetting(string settingName, bool defaultValue)
        {
            var value = defaultValue;
            if (GetSection("CALLANIX")?[settingName] != null)
            {
                if (!bool.TryParse(GetSection("CALLANIX")![settingName].ToString(), out value))
                {
                    // bool.TryParse accepts only "true" or "false", ignoring case and surrounding
                    // white space, so "1" or "yes" return the default.
                    value = defaultValue;
                }
            }
    
            return value;
        }
    
        public static DateTime GetSetting(string settingName, DateTime defaultValue)
        {
            var value = defaultValue;
            if (GetSection("CALLANIX")?[settingName] != null)
            {
                if (!DateTime.TryParse(GetSection("CALLANIX")![settingName].ToString(), out value))
                {
                    // DateTime.TryParse leaves DateTime.MinValue on failure and reads the text
                    // with the current culture.
                    value = defaultValue;
                }
            }
    
            return value;
        }

        public static Guid GetSetting(string settingName, Guid defaultValue)
        {
            var value = defaultValue;
            if (GetSection("CALLANIX")?[settingName] != null)
            {
                if (!Guid.TryParse(GetSection("CALLANIX")![settingName].ToString(), out value))
                {
                    value = defaultValue;
                }
            }

            return value;
        }
    
        /// <summary>
        /// Keeps only the hours, minutes and seconds of value and places them on today's local
        /// date; a time already past moves to tomorrow. For example, 08:30:00 with the clock at
        /// 10:00 gives tomorrow at 08:30:00, and with the clock at 07:00 gives today at 08:30:00.
        /// Milliseconds, the original date and the original Kind are dropped.
        /// </summary>
        public static DateTime SetDateTimeToTodayTime(DateTime value)
        {
            var hour = value.Hour;
            var minute = value.Minute;
            var second = value.Second;
            var today = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, hour, minute, second);
            if(today < DateTime.Now)
            {
                today = today.AddDays(1);
            }
    
            return today;
        }
    
        public static DateTime SetDateTimeToTodayTimeUTC(DateTime value)
        {
            var hour = value.Hour;
            var minute = value.Minute;
            var second = value.Second;
            // Same rule against the UTC clock, with the result marked DateTimeKind.Utc. The
            // components of value are used as given, without first converting value to UTC.
            var today = new DateTime(DateTime.UtcNow.Year, DateTime.UtcNow.Month, DateTime.UtcNow.Day, hour, minute, second, DateTimeKind.Utc);
            if(today < DateTime.UtcNow)
            {
                today = today.AddDays(1);
            }
    
            return today;
        }
    }
}
