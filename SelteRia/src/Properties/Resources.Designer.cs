using System.Globalization;
using System.Resources;

namespace SelteRia.Properties
{
    /// <summary>
    /// Strongly typed access to the project resources (Properties/Resources.resx: the daily
    /// organiser e-mail templates), in the form the resource generator writes. The
    /// .resx itself ships nowhere in this repository.
    /// </summary>
    internal class Resources
    {
        private static ResourceManager resourceMan;

        internal static ResourceManager ResourceManager => resourceMan ??= new ResourceManager("SelteRia.Properties.Resources", typeof(Resources).Assembly);

        internal static CultureInfo Culture { get; set; }

        internal static string OrgTDK_AbsenceTemplate => ResourceManager.GetString("OrgTDK_AbsenceTemplate", Culture);

        internal static string OrgTDK_AnyoneThereTemplate => ResourceManager.GetString("OrgTDK_AnyoneThereTemplate", Culture);

        internal static string OrgTDK_StartOfDayAfternoonTemplate => ResourceManager.GetString("OrgTDK_StartOfDayAfternoonTemplate", Culture);

        internal static string OrgTDK_StartOfDayForenoonTemplate => ResourceManager.GetString("OrgTDK_StartOfDayForenoonTemplate", Culture);

        internal static string OrgTDK_SupervisionTemplate => ResourceManager.GetString("OrgTDK_SupervisionTemplate", Culture);

        internal static string OrgTK_LessonDigestTemplate => ResourceManager.GetString("OrgTK_LessonDigestTemplate", Culture);

    }
}
