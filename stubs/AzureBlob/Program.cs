// Stand-in for Azure Blob storage: runs BlobService on 127.0.0.1.
// usage: dotnet run --project stubs/AzureBlob -- <port> <folder>
// then give a school the connection string it prints (see BlobService.cs).
using AzureBlob;

var port = args.Length > 0 ? int.Parse(args[0]) : 10000;
var folder = args.Length > 1 ? args[1] : Path.Combine(Path.GetTempPath(), "timetabling-blobs");
using var service = new BlobService(folder, port);
Console.WriteLine($"Azure Blob stand-in on {service.BlobEndpoint}, blobs in {folder}; connection string: {service.ConnectionString}; Ctrl+C stops it.");
var stop = new TaskCompletionSource();
Console.CancelKeyPress += (_, e) => { e.Cancel = true; stop.TrySetResult(); };
await stop.Task;
