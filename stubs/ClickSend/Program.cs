// Stand-in for the outside ClickSend SMS gateway: runs SmsGateway on 127.0.0.1 and prints each SMS it accepts.
// usage: dotnet run --project stubs/ClickSend -- <port>
// then set CALLANIX:ClickSendUrl = http://127.0.0.1:<port> (the school's SMSAccountSID and SMSAuthToken settings are the
// credentials it is sent).
using ClickSendStandIn;

var port = args.Length > 0 ? int.Parse(args[0]) : 7072;
using var gateway = new SmsGateway(port);
gateway.Received += sms => Console.WriteLine($"{sms.Username}: from {sms.From ?? "(shared number)"} to {sms.To}\n{sms.Body}\n");
Console.WriteLine($"ClickSend stand-in on {gateway.Url}/v3/sms/send; Ctrl+C stops it.");
var stop = new TaskCompletionSource();
Console.CancelKeyPress += (_, e) => { e.Cancel = true; stop.TrySetResult(); };
await stop.Task;
