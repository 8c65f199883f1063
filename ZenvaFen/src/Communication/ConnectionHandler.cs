/*
 * Ties one SignalR connection to a client id. Subclasses implement OnOpen and OnClose and may
 * override OnMessage. Send pushes text to this one connection through the hub's caller clients,
 * and Dispose triggers OnClose.
 */
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.SignalR;

namespace ZenvaFen.Communication
{
    public abstract class ConnectionHandler : IDisposable
    {
        private readonly string _clientId;
        private readonly string _connectionId;
        private readonly IHubCallerClients _clients;

        public string ClientId
        {
            get
            {
                return _clientId;
            }
        }

        public string ConnectionId
        {
            get
            {
                return _connectionId;
            }
        }

        public ConnectionHandler(string clientId, string connectionId, IHubCallerClients clients)
        {
            _clientId = clientId;
            _connectionId = connectionId;
            _clients = clients;
        }

        protected internal abstract Task OnOpen();

        protected internal virtual Task OnMessage(string message) => Task.CompletedTask;

        protected abstract Task OnClose();

        public async Task Send(string message)
        {
            // Only the connection stored at construction receives the message, as a call to the
            // client-side method named Broadcast.
            await _clients.Client(_connectionId).SendAsync("Broadcast", message);
        }

        public void Dispose()
        {
            // The task returned by OnClose is not awaited, so its work may still be running after
            // Dispose returns.
            OnClose();
        }
    }
}
