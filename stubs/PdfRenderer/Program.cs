// Stand-in for the outside PDF renderer service: runs RendererService on 127.0.0.1.
// usage: dotnet run --project stubs/PdfRenderer -- <port> <key>
// then set CALLANIX:Report_RendererPath = http://127.0.0.1:<port> and CALLANIX:Report_RendererKey = <key>.
using PdfRenderer;

var port = args.Length > 0 ? int.Parse(args[0]) : 7071;
var key = args.Length > 1 ? args[1] : "";
using var service = new RendererService(key, port);
Console.WriteLine($"PDF renderer stand-in on {service.Url}/render/PDF; Ctrl+C stops it.");
var stop = new TaskCompletionSource();
Console.CancelKeyPress += (_, e) => { e.Cancel = true; stop.TrySetResult(); };
await stop.Task;
