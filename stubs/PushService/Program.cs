// Stand-in for a browser's web push service: runs PushService on 127.0.0.1, makes one subscription and prints each
// push delivered to it.
// usage: dotnet run --project stubs/PushService -- <port>
// then store a push target (Messaging_PushTargets: Endpoint, P256DH, Auth as printed) for a user.
using PushServiceStandIn;

var port = args.Length > 0 ? int.Parse(args[0]) : 7073;
using var service = new PushService(port);
service.Received += push => Console.WriteLine($"{push.Endpoint} (TTL {push.Ttl})\n{push.Text}\n");
var subscription = service.Subscribe();
Console.WriteLine($"Push service stand-in on {service.Url}; Ctrl+C stops it.\nEndpoint {subscription.Endpoint}\nP256DH {subscription.P256DH}\nAuth {subscription.Auth}");
var stop = new TaskCompletionSource();
Console.CancelKeyPress += (_, e) => { e.Cancel = true; stop.TrySetResult(); };
await stop.Task;
