// Generated from the operations BrataZo.Client calls; route and wire format: ServiceClientBase.cs.
namespace BrataZo.Services
{
    /// <summary>
    /// None of the server operations takes an identifier. Get, Recycle and TestConnection pass
    /// null, and Add and Update send only the server object under the property name server.
    /// </summary>
    public class EmailServersClient : ServiceClientBase
    {
        public EmailServersClient() : base("EmailServers") { }

        public Task<NORLAVEX_EmailServer> EmailServers_AddAsync(NORLAVEX_EmailServer server) => Call<NORLAVEX_EmailServer>(new { server });
        public Task<NORLAVEX_EmailServer> EmailServers_GetAsync() => Call<NORLAVEX_EmailServer>(null);
        public Task<ICollection<NORLAVEX_SendFromAddress>> EmailServers_GetFromEmailAddressesAsync() => Call<ICollection<NORLAVEX_SendFromAddress>>(null);
        public Task EmailServers_RecycleAsync() => Call(null);
        /// <summary>
        /// TestConnection returns a Task with no result, so the caller learns the outcome only from
        /// that task finishing or throwing when awaited.
        /// </summary>
        public Task EmailServers_TestConnectionAsync() => Call(null);
        public Task<NORLAVEX_EmailServer> EmailServers_UpdateAsync(NORLAVEX_EmailServer server) => Call<NORLAVEX_EmailServer>(new { server });
    }
}
