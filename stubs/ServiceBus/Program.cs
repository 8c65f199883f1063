// Stand-in for Azure Service Bus: runs ServiceBusStandIn on 127.0.0.1.
// usage: dotnet run --project stubs/ServiceBus -- <port>
// then set CALLANIX:ServiceBusConnection to the connection string it prints.
using ServiceBusStandIn;

var port = args.Length > 0 ? int.Parse(args[0]) : 5672;
using var bus = new ServiceBus(port);
Console.WriteLine($"Service Bus stand-in: {bus.ConnectionString}; Ctrl+C stops it.");
var stop = new TaskCompletionSource();
Console.CancelKeyPress += (_, e) => { e.Cancel = true; stop.TrySetResult(); };
await stop.Task;
