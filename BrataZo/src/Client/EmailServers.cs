/*
 * Reads and maintains the email server record, fetched without any id, through the email server
 * service, and lists the addresses mail can be sent from. Each method opens a ServicesClient for
 * EmailServersClient and awaits one call inside a using block. Where there is a result, it is
 * returned after the client is disposed.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Web;
using BrataZo.Services;

namespace BrataZo.Client
{
    public class EmailServers
    {
        public static async Task<NORLAVEX_EmailServer> Get()
        {
            NORLAVEX_EmailServer server;
            using (var client = new ServicesClient<EmailServersClient>())
            {
                server = await client.GetClient().EmailServers_GetAsync();
            }

            return server;
        }
        /// <summary>
        /// Add and Update send the whole server object and return the service's version in its
        /// place by reassigning the parameter.
        /// </summary>
        public static async Task<NORLAVEX_EmailServer> Add(NORLAVEX_EmailServer server)
        {
            using (var client = new ServicesClient<EmailServersClient>())
            {
                server = await client.GetClient().EmailServers_AddAsync(server);
            }

            return server;
        }
        public static async Task<NORLAVEX_EmailServer> Update(NORLAVEX_EmailServer server)
        {
            using (var client = new ServicesClient<EmailServersClient>())
            {
                server = await client.GetClient().EmailServers_UpdateAsync(server);
            }

            return server;
        }
        public static async Task Recycle()
        {
            using (var client = new ServicesClient<EmailServersClient>())
            {
                await client.GetClient().EmailServers_RecycleAsync();
            }
        }
        /// <summary>
        /// Has no result value, so the caller learns of a problem only through an exception from
        /// the awaited call.
        /// </summary>
        public static async Task TestConnection()
        {
            using (var client = new ServicesClient<EmailServersClient>())
            {
                await client.GetClient().EmailServers_TestConnectionAsync();
            }
        }
        public static async Task<ICollection<NORLAVEX_SendFromAddress>> GetFromEmailAddress()
        {
            ICollection<NORLAVEX_SendFromAddress> senders;
            using (var client = new ServicesClient<EmailServersClient>())
            {
                senders = await client.GetClient().EmailServers_GetFromEmailAddressesAsync();
            }

            return senders;
        }
    }
}
