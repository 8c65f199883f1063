// Stand-in for the outside Salesforce server: runs SalesforceServer on 127.0.0.1.
// usage: dotnet run --project stubs/SalesforceServer -- <port> <client id> <client secret> <username> <password> [records.json]
// records.json: {"Account": [{"Id": ..., "Name": ...}], "Contact": [...]}; then set CALLANIX:SFTokenRequestEndPointUrl =
// http://127.0.0.1:<port>/services/oauth2/token and SFClientId, SFClientSecret, SFUserName, SFPassword to the same values.
using System.Text.Json.Nodes;
using SalesforceStandIn;

var port = args.Length > 0 ? int.Parse(args[0]) : 7072;
using var server = new SalesforceServer(args.ElementAtOrDefault(1) ?? "", args.ElementAtOrDefault(2) ?? "",
    args.ElementAtOrDefault(3) ?? "", args.ElementAtOrDefault(4) ?? "", port);
if (args.Length > 5)
    foreach (var (type, records) in JsonNode.Parse(File.ReadAllText(args[5]))!.AsObject())
        foreach (var record in records!.AsArray())
            server.Add(type, record!.AsObject());
Console.WriteLine($"Salesforce stand-in on {server.TokenEndpointUrl}; Ctrl+C stops it.");
var stop = new TaskCompletionSource();
Console.CancelKeyPress += (_, e) => { e.Cancel = true; stop.TrySetResult(); };
await stop.Task;
