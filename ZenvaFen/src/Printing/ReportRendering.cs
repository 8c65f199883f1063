/*
 * Sends report HTML for PDF rendering: it wraps the arguments in a RenderPackage, serializes it to
 * JSON and posts it to a configured renderer endpoint, then returns the response as a string.
 */
using Newtonsoft.Json;
using System;
using System.Text;
using System.Threading.Tasks;
using ZenvaFen.Communication;
using ZenvaFen.HTML;
using ZenvaFen.Settings;

namespace ZenvaFen.Printing
{
    public class ReportRendering
    {
        public static async Task<string> RequestReportRender(string schoolName, string fileName, string customName, HtmlPackage html)
        {
            var args = new RenderPackage()
            {
                Content = html,
                SchoolName = schoolName,
                FileName = fileName,
                CustomName = customName
            };
            // If the Report_RendererPath setting is missing, the url is just "/render/PDF".
            var url = Settings.Settings.GetSetting("Report_RendererPath", "") + "/render/PDF";
            var verb = "POST";
            // ASCIIEncoding.UTF8 is the inherited Encoding.UTF8, so non-ASCII text in the JSON is
            // kept.
            var data = ASCIIEncoding.UTF8.GetBytes(JsonConvert.SerializeObject(args));
            var headers = new System.Collections.Specialized.NameValueCollection()
            {
                {
                    "x-functions-key",
                    Settings.Settings.GetSetting("Report_RendererKey","")
                }
            };
            return await HttpRequest.Send(url, verb, data, null, "application/json", headers);
        }
    }
}
