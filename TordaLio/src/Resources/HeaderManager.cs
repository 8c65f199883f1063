/*
 * Builds an HTML heading fragment with the school name in one div and the report name in a
 * paragraph classed report-title and print-only; both values are inserted as given.
 */
namespace TordaLio.Resources
{
    public class HeaderManager
    {
        public static string GetReportHeader(
            string schoolName,
            string reportName)
            => $@"
                <div class=""school-title"">
                    {schoolName}<br>
                </div>
                <div class=""page-title"">
                    <p class=""report-title print-only"">
                        {reportName}
                    </p>
                </div>
            ";
    }
}
