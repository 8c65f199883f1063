// Shared by the HTTP stand-ins in stubs/ (compiled into each): an HttpListener on 127.0.0.1 that hands every request to
// the stand-in's handler on its own task.
using System.Net;
using System.Net.Sockets;

internal sealed class LoopbackHttp : IDisposable
{
    private readonly HttpListener _listener = new();
    private readonly Action<HttpListenerContext> _handle;

    public string Url { get; }

    /// <summary>Starts listening on 127.0.0.1:port (port 0 takes a free one).</summary>
    public LoopbackHttp(int port, Action<HttpListenerContext> handle)
    {
        _handle = handle;
        if (port == 0)
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
        }
        Url = $"http://127.0.0.1:{port}";
        _listener.Prefixes.Add(Url + "/");
        _listener.Start();
        _ = Task.Run(Serve);
    }

    private async Task Serve()
    {
        while (_listener.IsListening)
        {
            HttpListenerContext context;
            try { context = await _listener.GetContextAsync(); }
            catch (Exception) { return; }
            _ = Task.Run(() => _handle(context));
        }
    }

    public void Dispose() => _listener.Close();
}
