// Stands in for the outside PDF renderer service that ZenvaFen.Printing.ReportRendering posts to
// (settings CALLANIX:Report_RendererPath and CALLANIX:Report_RendererKey). It listens on 127.0.0.1,
// takes POST /render/PDF with the x-functions-key header and a JSON RenderPackage
// {SchoolName, FileName, CustomName, Content: {Styles, Body, Header, Footer, Configuration}},
// and answers with the base64 text of a PDF. The PDF is plain: the text of Header, Body and Footer,
// line by line in Helvetica, on A4 pages in the configured orientation and margins (mm). Styles are not applied.
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using UglyToad.PdfPig.Content;
using UglyToad.PdfPig.Core;
using UglyToad.PdfPig.Fonts.Standard14Fonts;
using UglyToad.PdfPig.Writer;

namespace PdfRenderer;

public sealed class RendererService : IDisposable
{
    private const double FontSize = 9, Leading = 11, MmToPoints = 72 / 25.4;
    private readonly LoopbackHttp _http;
    private readonly string _key;

    public string Url { get; }

    /// <summary>Starts listening on 127.0.0.1:port (port 0 takes a free one). Requests must carry the key.</summary>
    public RendererService(string key, int port = 0)
    {
        _key = key ?? "";
        _http = new LoopbackHttp(port, Answer);
        Url = _http.Url;
    }

    private void Answer(HttpListenerContext context)
    {
        var response = context.Response;
        string body;
        if (context.Request.HttpMethod != "POST" || context.Request.Url!.AbsolutePath != "/render/PDF")
            (response.StatusCode, body) = (404, "");
        else if (context.Request.Headers["x-functions-key"] != _key)
            (response.StatusCode, body) = (401, "The renderer key is not valid.");
        else
        {
            try
            {
                using var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8);
                body = Convert.ToBase64String(Render(JsonDocument.Parse(reader.ReadToEnd()).RootElement));
                response.StatusCode = 200;
            }
            catch (Exception e) when (e is JsonException or InvalidOperationException or KeyNotFoundException)
            {
                (response.StatusCode, body) = (400, e.Message);
            }
        }
        var bytes = Encoding.UTF8.GetBytes(body);
        response.ContentType = "text/plain; charset=utf-8";
        response.ContentLength64 = bytes.Length;
        response.OutputStream.Write(bytes);
        response.Close();
    }

    /// <summary>Lays out the package's header, body and footer text on pages and returns the PDF bytes.</summary>
    public static byte[] Render(JsonElement package)
    {
        var content = package.GetProperty("Content");
        var config = content.TryGetProperty("Configuration", out var c) && c.ValueKind == JsonValueKind.Object ? c : default;
        var hasConfig = config.ValueKind == JsonValueKind.Object;
        var portrait = !hasConfig || config.GetProperty("PageOrientation").GetInt32() == 0;
        var margins = hasConfig && config.TryGetProperty("Margin", out var m) && m.ValueKind == JsonValueKind.Object ? m : default;
        double Margin(string side) => (margins.ValueKind == JsonValueKind.Object ? margins.GetProperty(side).GetDouble() : 10) * MmToPoints;

        var lines = new[] { "Header", "Body", "Footer" }
            .SelectMany(part => TextLines(content.TryGetProperty(part, out var p) && p.ValueKind == JsonValueKind.String ? p.GetString() : ""))
            .ToList();

        var builder = new PdfDocumentBuilder();
        var font = builder.AddStandard14Font(Standard14Font.Helvetica);
        PdfPageBuilder page = null;
        double y = 0, left = Margin("Left"), bottom = Margin("Bottom");
        int width = 0;
        foreach (var line in lines.DefaultIfEmpty(""))
            foreach (var piece in Wrap(line, width == 0 ? 200 : width))
            {
                if (page == null || y < bottom)
                {
                    page = builder.AddPage(PageSize.A4, portrait);
                    y = page.PageSize.Height - Margin("Top") - FontSize;
                    width = (int)((page.PageSize.Width - left - Margin("Right")) / (FontSize * 0.5));
                }
                page.AddText(piece, FontSize, new PdfPoint(left, y), font);
                y -= Leading;
            }
        return builder.Build();
    }

    /// <summary>The visible text of an HTML fragment, one entry per block (row, paragraph, heading, break).</summary>
    private static IEnumerable<string> TextLines(string html)
    {
        html = Regex.Replace(html ?? "", @"<(style|script)\b.*?</\1\s*>", "", RegexOptions.Singleline | RegexOptions.IgnoreCase);
        html = Regex.Replace(html, @"\s+", " ");
        // Attribute values may hold '>' (ng-if="a.length>0"), so a tag's end is the first '>' outside quotes.
        const string rest = @"(?:[^>""']|""[^""]*""|'[^']*')*>";
        html = Regex.Replace(html, @"<(br|hr|/p|/div|/tr|/h\d|/li|/table)\b" + rest, "\n", RegexOptions.IgnoreCase);
        html = Regex.Replace(html, @"</t[dh]\s*>", " ", RegexOptions.IgnoreCase);
        html = WebUtility.HtmlDecode(Regex.Replace(html, "<" + rest, ""));
        // Helvetica here carries Latin-1 text only.
        html = new string(html.Select(ch => ch == '\n' || (ch >= ' ' && ch < '\u007f') || (ch >= '\u00a0' && ch <= '\u00ff') ? ch : char.IsWhiteSpace(ch) ? ' ' : '?').ToArray());
        return html.Split('\n').Select(l => Regex.Replace(l, " +", " ").Trim()).Where(l => l.Length > 0);
    }

    private static IEnumerable<string> Wrap(string line, int width)
    {
        while (line.Length > width)
        {
            var cut = line.LastIndexOf(' ', width);
            if (cut <= 0) cut = width;
            yield return line[..cut];
            line = line[cut..].TrimStart();
        }
        yield return line;
    }

    public void Dispose() => _http.Dispose();
}
