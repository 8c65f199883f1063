/*
 * Holds settings shared across the whole process as static properties, plus an AppState that
 * SchoolList checks for DesktopActivation. InitialAppSettings resets State to Default.
 */
using ActivateSoftware.Logger;
using Microsoft.Extensions.Logging;

namespace ActivateSoftware.Tools
{
    public static class AppSettings
    {
        public enum AppState
        {
            DesktopActivation = 0,
            PublishDailyOrganiser = 1,
            PublishTimetable = 2,
            Office365 = 3,
            CourseManagerImport = 4,
            CourseManagerExport = 5,
            Default = 6
        }

        public static string? WorkingFile { get; set; }

        /// <summary>
        /// null! only silences nullable warnings. These strings start out null and stay null until
        /// they are assigned.
        /// </summary>
        public static string SystemToken { get; set; } = null!;

        public static string LoginUrl { get; set; }= null!;

        public static string ServicesUrl { get; set; }= null!;

        public static string CertFingerprint { get; set; }= null!;

        public static AppState State { get; set; }

        public static string ClientId { get; set; } = null!;

        public static string Tenant { get; set; } = null!;

        public static string Instance { get; set; } = null!;

        public static void InitialAppSettings()
        {
            State = AppState.Default;
        }

    }
}
