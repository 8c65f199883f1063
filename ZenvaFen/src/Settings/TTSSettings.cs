using System.Reflection;

namespace ZenvaFen
{
    /// <summary>
    /// System-wide values the database set-up reads: the create script and the running version.
    /// </summary>
    public static class TTSSettings
    {
        /// <summary>
        /// The text of the primary database's create script, run as one batch. The file is named by
        /// the "CreateQueriesPath" setting, by default CreateQueries.sql beside the application; a
        /// missing file throws FileNotFoundException.
        /// </summary>
        public static string LoadCreateQueries()
        {
            var path = Settings.Settings.GetSetting("CreateQueriesPath", Path.Combine(AppContext.BaseDirectory, "CreateQueries.sql"));
            return File.ReadAllText(path);
        }

        /// <summary>
        /// The running application's version: the entry assembly's informational version, else its
        /// assembly version.
        /// </summary>
        public static Task<string> GetSystemVersion()
        {
            var assembly = Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly();
            var version = assembly.GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion
                ?? assembly.GetName().Version?.ToString()
                ?? "";
            return Task.FromResult(version);
        }
    }
}
