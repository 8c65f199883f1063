// Stands in for the outside SMTP server that 005's email distribution sends through (System.Net.Mail.SmtpClient,
// made by SmtpEmail.GetSMTPServerClient from an EmailServers row: Address and Port point here). It listens on
// 127.0.0.1, speaks plain SMTP (HELO/EHLO, MAIL, RCPT, DATA, RSET, NOOP, QUIT; no TLS, no AUTH) and keeps every mail it
// accepts: the envelope sender and recipients and the message text as sent.
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace SmtpStandIn;

/// <summary>
/// DATA is accepted even when no MAIL or RCPT came before it, which stores a Mail with a null From
/// or with no recipients. RFC 5321 instead answers 503 to commands sent out of sequence.
/// </summary>
public sealed record Mail(string From, IReadOnlyList<string> To, string Data);

public sealed class SmtpServer : IDisposable
{
    private readonly TcpListener _listener;

    public int Port { get; }
    public ConcurrentQueue<Mail> Mails { get; } = new();
    public event Action<Mail> Received;

    /// <summary>Starts listening on 127.0.0.1:port (port 0 takes a free one).</summary>
    public SmtpServer(int port = 0)
    {
        _listener = new TcpListener(IPAddress.Loopback, port);
        _listener.Start();
        Port = ((IPEndPoint)_listener.LocalEndpoint).Port;
        _ = Accept();
    }

    private async Task Accept()
    {
        while (true)
        {
            TcpClient client;
            try { client = await _listener.AcceptTcpClientAsync(); }
            catch (ObjectDisposedException) { return; }
            catch (SocketException) { return; }
            _ = Serve(client);
        }
    }

    private async Task Serve(TcpClient client)
    {
        using (client)
        {
            var stream = client.GetStream();
            var reader = new StreamReader(stream, Encoding.ASCII);
            var writer = new StreamWriter(stream, Encoding.ASCII) { NewLine = "\r\n", AutoFlush = true };
            string from = null;
            var to = new List<string>();
            await writer.WriteLineAsync("220 127.0.0.1 SMTP stand-in");
            string line;
            while ((line = await reader.ReadLineAsync()) != null)
            {
                string command = line.Length >= 4 ? line[..4].ToUpperInvariant() : line.ToUpperInvariant();
                switch (command)
                {
                    case "HELO":
                    case "EHLO":
                        // EHLO gets a single 250 line that lists no extensions, so a client sees
                        // no SIZE, STARTTLS or AUTH on offer. RFC 5321 servers list the extensions
                        // they support here.
                        await writer.WriteLineAsync("250 127.0.0.1");
                        break;
                    case "MAIL":
                        from = Address(line);
                        to.Clear();
                        await writer.WriteLineAsync("250 OK");
                        break;
                    case "RCPT":
                        to.Add(Address(line));
                        await writer.WriteLineAsync("250 OK");
                        break;
                    case "DATA":
                        await writer.WriteLineAsync("354 End data with <CR><LF>.<CR><LF>");
                        var data = new StringBuilder();
                        while ((line = await reader.ReadLineAsync()) != null && line != ".")
                            data.Append(line.StartsWith("..") ? line[1..] : line).Append("\r\n");
                        var mail = new Mail(from, to.ToArray(), data.ToString());
                        Mails.Enqueue(mail);
                        Received?.Invoke(mail);
                        await writer.WriteLineAsync("250 OK");
                        break;
                    case "RSET":
                        from = null;
                        to.Clear();
                        await writer.WriteLineAsync("250 OK");
                        break;
                    case "NOOP":
                        await writer.WriteLineAsync("250 OK");
                        break;
                    case "QUIT":
                        await writer.WriteLineAsync("221 Bye");
                        return;
                    default:
                        await writer.WriteLineAsync("502 Command not implemented");
                        break;
                }
            }
        }
    }

    // "MAIL FROM:<a@b>" or "RCPT TO:<a@b>" gives a@b.
    private static string Address(string line)
    {
        string value = line[(line.IndexOf(':') + 1)..].Trim();
        int end = value.IndexOf('>');
        return end > 0 ? value[1..end] : value;
    }

    public void Dispose() => _listener.Stop();
}
