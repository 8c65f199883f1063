/*
 * Base for all reports. GenerateReport fills the subclass's _template with the data, wraps the
 * result with styles, header and print settings, and returns the rendered file as bytes.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using ZenvaFen;
using static JalmeTo.AngularJsReports;
using static ZenvaFen.Printing.ReportRendering;

namespace TordaLio {
    public abstract class ReportBase {
        protected string _template;
        protected Dictionary<string, string> _jsFunctions;
        public async Task<byte[]> GenerateReport(object data, string fileName, string schoolName, string reportName) {
            string reportContent = ParseReportTemplate(_template, data, _jsFunctions);
            ZenvaFen.Printing.PrintConfiguration config = Resources.ConfigManager.GetPrintConfig();
            // RequestReportRender returns base64 text, which Convert.FromBase64String decodes;
            // malformed text makes it throw FormatException.
            return Convert.FromBase64String(await RequestReportRender(schoolName, fileName, null, new ZenvaFen.HTML.HtmlPackage {
                Body = reportContent,
                Styles = Resources.StyleManager.GetReportStyles(),
                Configuration = config,
                Header = Resources.HeaderManager.GetReportHeader(schoolName, reportName),
                Footer = ""
            }));
        }
    }
}
