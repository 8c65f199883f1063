// Generated from the operations BrataZo.Client calls; route and wire format: ServiceClientBase.cs.
namespace BrataZo.Services
{
    public class IntegrationsClient : ServiceClientBase
    {
        public IntegrationsClient() : base("Integrations") { }

        public Task Integrations_FullImmediateSyncAsync() => Call(null);
        public Task<int> Integrations_PendingSyncCountAsync() => Call<int>(null);
    }
}
