/*
 * Reads and writes the app's per-user settings under HKEY_CURRENT_USER. The constructor opens or
 * creates three keys and then loads their values into private fields. Two of the keys, Settings
 * and activation, sit under a path chosen by OS bitness, and the third is an older version's
 * settings key. Properties change only those fields; nothing reaches the registry until a Save
 * method runs, and each Save method writes its own subset. Missing or unreadable values fall back
 * to defaults and are logged, and save errors are logged and not rethrown.
 */
using System;
using System.Runtime.Versioning;
using ActivateSoftware.Logger;
using Microsoft.Extensions.Logging;
using Microsoft.Win32;
using System.IO;

namespace ActivateSoftware.Tools
{
    [SupportedOSPlatform("windows")]
    public class Registry
    {
        #region "Fields"
        /// <summary>
        /// Backing fields filled by LoadingRegistrySettings and LoadingRegistryActivation. Changes
        /// stay in memory until a Save method writes them.
        /// </summary>
        private string _sessionId;
        private string _firstName;
        private string _lastName;
        private string _emailAddress;
        private string _school;
        private string _serialNumber;
        private string _isWebDo;
        private string _softwareMaintenance;
        private string _publishMode;
        private int _publishGroup;
        private int _publishCampus;
        private int _publishTerm;
        private string? _publishedVersion9DailyOrganiserFolder;
        private string? _publishedVersion9DailyOrganiserFolderNew;
        private bool _savePublishedVersion9DailyOrganiserFolder;
        private string _defaultFolder;
        private int _currentSchool;
        private string _tdsSelectCloudEnvironment;
        private string _tdsAuthenticationUrl;
        private string _tdsTimetableDatastoreUrl;
        /// <summary>
        /// Kept as the raw text that was read or set, and LastTimetablePublishDate converts it to
        /// and from a date.
        /// </summary>
        private string _lastTimetablePublishDate;

        public string FirstName
        {
            get => _firstName;
            set => _firstName = value;
        }

        public string LastName
        {
            get => _lastName;
            set => _lastName = value;
        }

        public string EmailAddress
        {
            get => _emailAddress;
            set => _emailAddress = value;
        }

        public string School
        {
            get => _school;
            set => _school = value;
        }

        public string SerialNumber
        {
            get => _serialNumber;
            set => _serialNumber = value;
        }

        public string IsWebDo
        {
            get => _isWebDo;
            set => _isWebDo = value;
        }

        public string SoftwareMaintenance
        {
            get => _softwareMaintenance;
            set => _softwareMaintenance = value;
        }

        public string PublishMode
        {
            get => _publishMode;
            set => _publishMode = value;
        }
        public int PublishGroup
        {
            get => _publishGroup;
            set => _publishGroup = value;
        }
        public int PublishCampus
        {
            get => _publishCampus;
            set => _publishCampus = value;
        }
        public int PublishTerm
        {
            get => _publishTerm;
            set => _publishTerm = value;
        }

        public string? PublishedVersion9DailyOrganiserFolder
        {
            get => _publishedVersion9DailyOrganiserFolder;
            set => _publishedVersion9DailyOrganiserFolder = value;
        }

        public string? PublishedVersion9DailyOrganiserFolderNew
        {
            get => _publishedVersion9DailyOrganiserFolderNew;
            set => _publishedVersion9DailyOrganiserFolderNew = value;
        }
        /// <summary>
        /// Uses the folder stored under this app's Settings key, and falls back to the older
        /// version's value when that one is null or empty.
        /// </summary>
        public string? PublishedVersion9DailyOrganiserFolderUse => string.IsNullOrEmpty(_publishedVersion9DailyOrganiserFolderNew) ? _publishedVersion9DailyOrganiserFolder : _publishedVersion9DailyOrganiserFolderNew;

        public bool SavePublishedVersion9DailyOrganiserFolder
        {
            get => _savePublishedVersion9DailyOrganiserFolder;
            set => _savePublishedVersion9DailyOrganiserFolder = value;
        }
        public string DefaultFolder
        {
            get => _defaultFolder;
            set => _defaultFolder = value;
        }
        public int CurrentSchool
        {
            get => _currentSchool;
            set => _currentSchool = value;
        }
        public string TDSSelectCloudEnvironment
        {
            get => _tdsSelectCloudEnvironment;
            set => _tdsSelectCloudEnvironment = value;
        }
        public string TDSAuthenticationURL
        {
            get => _tdsAuthenticationUrl;
            set => _tdsAuthenticationUrl = value;
        }
        public string TDSTimetableDatastoreURL
        {
            get => _tdsTimetableDatastoreUrl;
            set => _tdsTimetableDatastoreUrl = value;
        }

        /// <summary>
        /// The text is parsed with the current culture's rules, so empty or unreadable text gives
        /// null.
        /// </summary>
        public DateTime? LastTimetablePublishDate
        {
            get
            {
                if (DateTime.TryParse(_lastTimetablePublishDate, out var date))
                    return date;
                return null;
            }
            set
            {
                // Setting null is ignored and the previous text is kept. The long date format has
                // no time part, so reading it back gives midnight of that day.
                if (value != null)
                    _lastTimetablePublishDate = value.Value.ToLongDateString();
            }
        }
        #endregion
        #region Control Strings

        public string SessionId
        {
            get
            {
                return this._sessionId;
            }
            set
            {
                this._sessionId = value;
            }
        }

        #endregion
        #region Constructor

        /// <summary>
        /// Used only when no Default Folder value is stored.
        /// </summary>
        private readonly string _defaultPath = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
        private readonly string _x64RegistryPath = @"Software\WOW6432NODE\DalriRia\DalriRia X";
        private readonly string _x32RegistryPath = @"Software\DalriRia\DalriRia X";
        private readonly string _x32v9RegistryPath = @"Software\DalriRia\The Timetabler";
        /// <summary>
        /// Opened writable by the constructor. EnsureKey either returns a key or throws, so after
        /// construction each of these is set.
        /// </summary>
        private readonly RegistryKey? _registrySettings;
        private readonly RegistryKey? _registryV9Settings;

        private readonly RegistryKey? _registryActivateSettings;
        public Registry()
        {
            // The bitness test chooses the path for the Settings and 10.0 keys. The older
            // version's key always uses the 32-bit path.
            if (Environment.Is64BitOperatingSystem)
            {
                _registrySettings = EnsureKey(_x64RegistryPath + "\\Settings");
                _registryActivateSettings = EnsureKey(_x64RegistryPath + "\\10.0");
            }
            else
            {
                _registrySettings = EnsureKey(_x32RegistryPath + "\\Settings");
                _registryActivateSettings = EnsureKey(_x32RegistryPath + "\\10.0");
            }

            _registryV9Settings = EnsureKey(_x32v9RegistryPath + "\\Settings");
            // Values are loaded only after all three keys are open, because the Read methods
            // depend on those keys.
            LoadingRegistryActivation();
            LoadingRegistrySettings();
        }

        /// <summary>
        /// Tries to open the key writable, creates it if it is missing, and then loops to open it
        /// again. At most four opens are tried before the fifth pass throws. For example, a missing
        /// key fails the first open, is created, and the second open returns it.
        /// </summary>
        private RegistryKey EnsureKey(string path)
        {
            int count = 0;
            RegistryKey? regKey;
            do
            {
                count++;
                if (count == 5)
                    throw new Exception("Could not read/write the registry");

                regKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(path, true);
                if (regKey == null)
                    Microsoft.Win32.Registry.CurrentUser.CreateSubKey(path, true);
            } while (regKey == null);

            return regKey;
        }

        private void LoadingRegistrySettings()
        {
            // The type of each default decides T, so Convert.ChangeType turns the stored value
            // into a string or an int. A missing or unconvertible value is logged and gives the
            // default.
            _sessionId = ReadRegistry("TDS Session ID", "");
            _firstName = ReadRegistry("TDS FirstName", "");
            _lastName = ReadRegistry("TDS LastName", "");
            _emailAddress = ReadRegistry("TDS EmailAddress", "");
            _currentSchool = ReadRegistry("TDS Current School", 0);
            _publishMode = ReadRegistry("TDS Publish Mode", "Campus");
            _publishGroup = ReadRegistry("TDS Published Group", 0);
            _publishCampus = ReadRegistry("TDS Published Campus", 0);
            _publishTerm = ReadRegistry("TDS Published Term Range", 0);
            // The same value name is read from the older version's key and from this app's key.
            // PublishedVersion9DailyOrganiserFolderUse chooses between the two.
            _publishedVersion9DailyOrganiserFolder = ReadV9Registry<string>("DO Timetable Archive Folder", "");
            _publishedVersion9DailyOrganiserFolderNew = ReadRegistry<string>("DO Timetable Archive Folder", "");
            // SavePublishWebDoSettings writes this value with bool.ToString, so it reads back as
            // "True" or "False". bool.Parse ignores case, but any other text makes it throw out of
            // the constructor.
            _savePublishedVersion9DailyOrganiserFolder = bool.Parse(ReadRegistry("DO Timetable Archive Retain", "false"));
            _tdsSelectCloudEnvironment = ReadRegistry("TDS Select Could Environment", "https://cloud.example/");
            _tdsAuthenticationUrl = ReadRegistry("TDS Authentication URL", "");
            _tdsTimetableDatastoreUrl = ReadRegistry("TDS Timetable Datastore URL", "");

            _defaultFolder = ReadRegistry("Default Folder", "");
            _lastTimetablePublishDate = ReadRegistry("Last Timetable Start Date", "");

            // With no stored folder, the default is a subfolder of Documents. Only the Documents
            // path itself is checked and created here.
            if (string.IsNullOrEmpty(_defaultFolder))
            {
                _defaultFolder = _defaultPath + "\\" + "Timetable Data";
                if (!Directory.Exists(_defaultPath))
                {
                    Directory.CreateDirectory(_defaultPath);
                }
            }
        }

        private void LoadingRegistryActivation()
        {
            _school = ReadActivateRegistry("School", "");
            _serialNumber = ReadActivateRegistry("SerialNumber", "");
            _softwareMaintenance = ReadActivateRegistry("SoftwareMaintenance", "");
            _isWebDo = ReadActivateRegistry("IsWebDo", "");
        }

        public void SaveSessionId()
        {
            // Writes straight to the Settings key with no try/catch, so a registry error here goes
            // to the caller unless the call comes through SaveSettings.
            _registrySettings!.SetValue("TDS Session ID", _sessionId);
        }

        public void SaveSettings()
        {
            try
            {
                if (_registrySettings != null)
                {
                    SaveSessionId();

                    _registrySettings!.SetValue("TDS FirstName", _firstName);
                    _registrySettings!.SetValue("TDS LastName", _lastName);
                    _registrySettings!.SetValue("TDS EmailAddress", _emailAddress);

                    // IsWebDo goes to the activation key, while the other values go to the
                    // Settings key.
                    _registryActivateSettings!.SetValue("IsWebDo", _isWebDo);
                }
            }
            catch (Exception ex)
            {
                Log.Write($"Could not access mandatory registry entries, {ex.Message}", LogLevel.Error);
            }
        }

        public void SaveRegisteredSchoolSettings()
        {
            try
            {
                if (_registrySettings != null)
                {
                    // School, serial number and maintenance date are written only here, which
                    // SchoolList calls from the licence dialog's confirm action.
                    _registryActivateSettings!.SetValue("School", _school);

                    _registryActivateSettings!.SetValue("SerialNumber", _serialNumber);
                    _registryActivateSettings!.SetValue("SoftwareMaintenance", _softwareMaintenance);
                }
            }
            catch (Exception ex)
            {
                Log.Write($"Could not access mandatory registry entries, {ex.Message}", LogLevel.Error);
            }
        }

        public void SaveCurrentSchoolSettings()
        {
            try
            {
                if (_registrySettings != null)
                {
                    // Int fields are written as DWORD values and strings as REG_SZ values, the
                    // types that ReadRegistry converts back.
                    _registrySettings!.SetValue("TDS Current School", _currentSchool);
                    _registrySettings!.SetValue("TDS Publish Mode", _publishMode);
                    _registrySettings!.SetValue("TDS Published Group", _publishGroup);
                    _registrySettings!.SetValue("TDS Published Campus", _publishCampus);
                    _registrySettings!.SetValue("TDS Published Term Range", _publishTerm);
                }
            }
            catch (Exception ex)
            {
                Log.Write($"Could not access mandatory registry entries, {ex.Message}", LogLevel.Error);
            }
        }

        public void SavePublishWebDoSettings()
        {
            try
            {
                if (_registrySettings != null)
                {
                    // Writes the publish choices and the archive settings. The folder goes only to
                    // this app's key and never to the older version's key.
                    _registrySettings!.SetValue("TDS Publish Mode", _publishMode);
                    _registrySettings!.SetValue("TDS Published Group", _publishGroup);
                    _registrySettings!.SetValue("TDS Published Campus", _publishCampus);
                    _registrySettings!.SetValue("TDS Published Term Range", _publishTerm);
                    _registrySettings!.SetValue("DO Timetable Archive Folder", _publishedVersion9DailyOrganiserFolderNew);
                    _registrySettings!.SetValue("DO Timetable Archive Retain", _savePublishedVersion9DailyOrganiserFolder.ToString());
                }
            }
            catch (Exception ex)
            {
                Log.Write($"Could not access mandatory registry entries, {ex.Message}", LogLevel.Error);
            }
        }

        public void SavePublishTTSettings()
        {
            try
            {
                if (_registrySettings != null)
                {
                    // Writes the long-date text from LastTimetablePublishDate's setter, or the
                    // text read at load if the date was never set.
                    _registrySettings!.SetValue("Last Timetable Start Date", _lastTimetablePublishDate);
                }
            }
            catch (Exception ex)
            {
                Log.Write($"Could not access mandatory registry entries, {ex.Message}", LogLevel.Error);
            }
        }
        public T ReadRegistry<T>(string name, T defaultValue)
        {
            try
            {
                if (_registrySettings != null)
                {
                    // A missing value throws here so that the catch logs it and returns the
                    // default. If the key itself is null, the default is returned without logging.
                    T returnValue = _registrySettings.GetValue(name) != null ?
                        (T)Convert.ChangeType(_registrySettings.GetValue(name), typeof(T)) : throw new Exception("Null registry value");
                    return returnValue;
                }
                return defaultValue;
            }
            catch (Exception ex)
            {
                Log.Write($"{ex.Message}", LogLevel.Error);
                return defaultValue;
            }
        }

        /// <summary>
        /// Works like ReadRegistry but reads the older version's Settings key.
        /// </summary>
        public T ReadV9Registry<T>(string name, T defaultValue)
        {
            try
            {
                if (_registryV9Settings != null)
                {
                    T returnValue = _registryV9Settings.GetValue(name) != null ?
                        (T)Convert.ChangeType(_registryV9Settings.GetValue(name), typeof(T)) : throw new Exception("Null registry value");
                    return returnValue;
                }
                return defaultValue;
            }
            catch (Exception ex)
            {
                Log.Write($"{ex.Message}", LogLevel.Error);
                return defaultValue;
            }
        }

        public T ReadActivateRegistry<T>(string name, T defaultValue)
        {
            try
            {
                // Reads from the activation key. A missing value or a failed conversion is logged
                // and gives the default.
                T returnValue = _registryActivateSettings!.GetValue(name) != null ?
                    (T)Convert.ChangeType(_registryActivateSettings.GetValue(name), typeof(T)) : throw new Exception("Null registry value");
                return returnValue;
            }
            catch (Exception ex)
            {
                Log.Write($"{ex.Message}", LogLevel.Error);
                return defaultValue;
            }
        }
        #endregion
    }
}
