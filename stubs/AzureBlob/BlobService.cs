// Stands in for Azure Blob storage as ZenvaFen.Azure.BlobStorageConnection uses it through the WindowsAzure.Storage
// client, reached by a school's own storage connection string (the school settings EnableCustomAzureStorage and
// CustomAzureStorageConStr, which AzureStorage.GetConnString hands to StorageManagement). It listens on 127.0.0.1 with
// path-style addresses /{account}/{container}[/{blob}] and keeps each blob as a file under {folder}/{container}/.
// Calls served: create container (PUT ?restype=container; 409 ContainerAlreadyExists when it is there), put block blob
// (PUT), get blob (GET; 404 BlobNotFound), delete blob (DELETE), list blobs (GET ?restype=container&comp=list, one page).
// An error carries Azure's code and message, the message also as the reason phrase ("The specified blob does not exist.").
// Requests are not authenticated: the shared key the client signs with is not checked.
using System.Net;
using System.Net.Sockets;
using System.Security;
using System.Text;

namespace AzureBlob;

public sealed class BlobService : IDisposable
{
    public const string Account = "devstoreaccount1";
    private readonly LoopbackHttp _http;
    private readonly string _folder;

    public string BlobEndpoint { get; }
    /// <summary>The storage connection string that points the WindowsAzure.Storage client here.</summary>
    public string ConnectionString => $"DefaultEndpointsProtocol=http;AccountName={Account};AccountKey={Convert.ToBase64String(Encoding.UTF8.GetBytes("stand-in key"))};BlobEndpoint={BlobEndpoint};";

    /// <summary>Starts listening on 127.0.0.1:port (port 0 takes a free one), keeping blobs under folder.</summary>
    public BlobService(string folder, int port = 0)
    {
        _folder = folder;
        _http = new LoopbackHttp(port, context => _ = Handle(context));
        BlobEndpoint = $"{_http.Url}/{Account}";
    }

    private async Task Handle(HttpListenerContext context)
    {
        var request = context.Request;
        var response = context.Response;
        try
        {
            response.Headers["x-ms-request-id"] = Guid.NewGuid().ToString();
            response.Headers["x-ms-version"] = request.Headers["x-ms-version"] ?? "2017-07-29";
            string[] parts = request.Url!.AbsolutePath.Trim('/').Split('/', 3);
            if (parts.Length < 2 || parts[0] != Account || !IsName(parts[1]))
            {
                await Error(response, 400, "InvalidUri", "The requested URI does not represent any resource on the server.");
                return;
            }
            string container = Path.Combine(_folder, parts[1]);
            string? blob = parts.Length > 2 ? Path.Combine(container, Uri.UnescapeDataString(parts[2]).Replace('/', '_')) : null;
            string? restype = request.QueryString["restype"], comp = request.QueryString["comp"];

            if (blob == null && restype == "container" && request.HttpMethod == "PUT")
            {
                if (Directory.Exists(container)) { await Error(response, 409, "ContainerAlreadyExists", "The specified container already exists."); return; }
                Directory.CreateDirectory(container);
                Stamp(response, DateTime.UtcNow);
                response.StatusCode = 201;
            }
            else if (blob == null && restype == "container" && comp == "list" && request.HttpMethod == "GET")
            {
                if (!Directory.Exists(container)) { await Error(response, 404, "ContainerNotFound", "The specified container does not exist."); return; }
                var list = new StringBuilder($"<?xml version=\"1.0\" encoding=\"utf-8\"?><EnumerationResults ServiceEndpoint=\"{BlobEndpoint}/\" ContainerName=\"{parts[1]}\"><Blobs>");
                foreach (var file in new DirectoryInfo(container).GetFiles().OrderBy(f => f.Name, StringComparer.Ordinal))
                    list.Append($"<Blob><Name>{SecurityElement.Escape(file.Name)}</Name><Properties><Creation-Time>{file.CreationTimeUtc:R}</Creation-Time><Last-Modified>{file.LastWriteTimeUtc:R}</Last-Modified><Etag>{ETag(file)}</Etag><Content-Length>{file.Length}</Content-Length><Content-Type>application/octet-stream</Content-Type><BlobType>BlockBlob</BlobType><LeaseStatus>unlocked</LeaseStatus><LeaseState>available</LeaseState></Properties></Blob>");
                list.Append("</Blobs><NextMarker /></EnumerationResults>");
                await Write(response, 200, "application/xml", Encoding.UTF8.GetBytes(list.ToString()));
            }
            else if (blob != null && request.HttpMethod == "PUT" && restype == null && comp == null)
            {
                if (!Directory.Exists(container)) { await Error(response, 404, "ContainerNotFound", "The specified container does not exist."); return; }
                using (var file = File.Create(blob))
                    await request.InputStream.CopyToAsync(file);
                var info = new FileInfo(blob);
                Stamp(response, info.LastWriteTimeUtc, ETag(info));
                response.StatusCode = 201;
            }
            else if (blob != null && (request.HttpMethod == "GET" || request.HttpMethod == "HEAD") && comp == null)
            {
                if (!File.Exists(blob)) { await Error(response, 404, "BlobNotFound", "The specified blob does not exist."); return; }
                var info = new FileInfo(blob);
                Stamp(response, info.LastWriteTimeUtc, ETag(info));
                response.Headers["x-ms-creation-time"] = info.CreationTimeUtc.ToString("R");
                response.Headers["x-ms-blob-type"] = "BlockBlob";
                await Write(response, 200, "application/octet-stream", request.HttpMethod == "GET" ? await File.ReadAllBytesAsync(blob) : null, info.Length);
            }
            else if (blob != null && request.HttpMethod == "DELETE")
            {
                if (!File.Exists(blob)) { await Error(response, 404, "BlobNotFound", "The specified blob does not exist."); return; }
                File.Delete(blob);
                response.StatusCode = 202;
            }
            else
                await Error(response, 400, "UnsupportedHttpVerb", "The resource doesn't support specified Http Verb.");
        }
        finally
        {
            response.Close();
        }
    }

    private static bool IsName(string name) => name.Length is >= 3 and <= 63 && name.All(c => char.IsAsciiLetterLower(c) || char.IsAsciiDigit(c) || c == '-');

    private static string ETag(FileInfo file) => $"\"0x{file.LastWriteTimeUtc.Ticks:X}{file.Length:X}\"";

    private static void Stamp(HttpListenerResponse response, DateTime modified, string? etag = null)
    {
        response.Headers["Last-Modified"] = modified.ToString("R");
        if (etag != null) response.Headers["ETag"] = etag;
    }

    private static async Task Write(HttpListenerResponse response, int status, string contentType, byte[]? body, long? length = null)
    {
        response.StatusCode = status;
        response.ContentType = contentType;
        response.ContentLength64 = length ?? body?.Length ?? 0;
        if (body != null) await response.OutputStream.WriteAsync(body);
    }

    /// <summary>An error as Azure answers it: the message is the reason phrase and the body's Message.</summary>
    private static Task Error(HttpListenerResponse response, int status, string code, string message)
    {
        response.Headers["x-ms-error-code"] = code;
        response.StatusDescription = message;
        return Write(response, status, "application/xml", Encoding.UTF8.GetBytes($"<?xml version=\"1.0\" encoding=\"utf-8\"?><Error><Code>{code}</Code><Message>{SecurityElement.Escape(message)}</Message></Error>"));
    }

    public void Dispose() => _http.Dispose();
}
