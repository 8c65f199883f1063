/*
 * Starts an immediate full integration sync and reads the pending sync count, each through a
 * short-lived ServicesClient for IntegrationsClient.
 */
using System.Threading.Tasks;
using BrataZo.Services;

namespace BrataZo.Client
{
    public class Integrations
    {
        public static async Task FullImmediateSync()
        {
            using (var client = new ServicesClient<IntegrationsClient>())
            {
                await client.GetClient().Integrations_FullImmediateSyncAsync();
            }
        }
        public static async Task<int> PendingSyncCount()
        {
            using (var client = new ServicesClient<IntegrationsClient>())
            {
                // Returning from inside the using block still disposes the client, and it does so
                // after the awaited count has arrived.
                return await client.GetClient().Integrations_PendingSyncCountAsync();
            }
        }
    }
}
