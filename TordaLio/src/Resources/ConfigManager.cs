/*
 * Supplies the fixed page setup for printed reports: a static factory builds a PrintConfiguration
 * with equal margins, portrait orientation, a print timestamp and three fonts for the school
 * heading, table headings and table body.
 */
using ZenvaFen;
using ZenvaFen.Printing;

namespace TordaLio.Resources
{
    public class ConfigManager
    {
        /// <summary>
        /// Builds a new object graph on every call, so PrintDate is read from DatesAndTimes.Now at
        /// call time and one caller's changes never reach another caller's copy.
        /// </summary>
        public static PrintConfiguration GetPrintConfig()
            => new()
            {
                Margin = new PrintConfigurationMargin()
                {
                    Top = 10,
                    Bottom = 10,
                    Left = 10,
                    Right = 10
                },
                PageOrientation = PrintConfiguration.Orientation.Portrait,
                PrintDate = DatesAndTimes.Now,
                SchoolFont = new PrintConfigurationFont()
                {
                    Name = "sans-serif",
                    Size = "14",
                    Weight = "500",
                    Decoration = "normal"
                },
                TableHeadFont = new PrintConfigurationFont()
                {
                    Name = "sans-serif",
                    Size = "12",
                    Weight = "700",
                    Decoration = "normal"
                },
                TableFont = new PrintConfigurationFont()
                {
                    Name = "sans-serif",
                    Size = "9",
                    Weight = "500",
                    Decoration = "normal"
                }
            };
    }
}
