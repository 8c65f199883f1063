/*
 * Supplies fixed relative paths to default template files, plus a default archive name, each
 * returned by a read-only static property.
 */
using ZenvaFen;
namespace SelteRia
{
    public class Path
    {
        /// <summary>
        /// Verbatim strings keep the backslash separators literal in these Windows-style relative
        /// paths.
        /// </summary>
        public static string defaultISOX
        {
            get
            {
                return @"iForum\Default\iForum.isox";
            }
        }

        public static string defaultSSOX
        {
            get
            {
                return @"TabletReader\Default\TabletReader.ssox";
            }
        }

        public static string defaultMLTestUpload
        {
            get
            {
                return @"SmartDistractor\Default\SmartDistractor.mltest";
            }
        }

        public static string defaultZip
        {
            get
            {
                return "Default.zip";
            }
        }
    }
}
