// Stand-in for the outside SMTP server: runs SmtpServer on 127.0.0.1 and prints each mail it receives.
// usage: dotnet run --project stubs/Smtp -- <port>
// then point an email server row (EmailServers: Address 127.0.0.1, Port <port>, no SSL, no credentials) at it.
using SmtpStandIn;

var port = args.Length > 0 ? int.Parse(args[0]) : 2525;
using var server = new SmtpServer(port);
server.Received += mail => Console.WriteLine($"From {mail.From} to {string.Join(", ", mail.To)}\n{mail.Data}\n");
Console.WriteLine($"SMTP stand-in on 127.0.0.1:{server.Port}; Ctrl+C stops it.");
var stop = new TaskCompletionSource();
Console.CancelKeyPress += (_, e) => { e.Cancel = true; stop.TrySetResult(); };
await stop.Task;
