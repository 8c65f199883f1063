/*
 * Exposes static async wrappers that forward each ClientSystems operation to the matching call on
 * the ClientSystemsClient obtained from a ServicesClient. Every method opens its own
 * ServicesClient in a using block, awaits exactly one remote call, and lets the wrapper be
 * disposed before handing back the reply. No connection state is shared between calls, so they
 * need no set order and may run side by side.
 */
using BrataZo.Services;

namespace BrataZo.Client
{
    /// <summary>
    /// The class holds no fields, so nothing carries over from one call to the next and each method
    /// can be used on its own.
    /// </summary>
    public class ClientSystems
	{
        //COUNT
        public static async System.Threading.Tasks.Task<System.Int32> Count()
        {
            // The zero start value is replaced by the service reply; it is only there so the
            // variable is assigned before the using block.
            System.Int32 result = 0;
            using (var client = new ServicesClient<ClientSystemsClient>())
            {
                // Awaiting inside the using block keeps the ServicesClient alive until the reply
                // arrives; returning the task unawaited would dispose the wrapper while the call
                // is still running.
                result = await client.GetClient().ClientSystems_CountAsync();
            }
            return result;
        }

        //LIST
        public static async System.Threading.Tasks.Task<System.Collections.Generic.IEnumerable<ClientSystem>> List()
        {
            System.Collections.Generic.IEnumerable<ClientSystem> result;
            using (var client = new ServicesClient<ClientSystemsClient>())
            {
                result = await client.GetClient().ClientSystems_ListAsync();
            }
            return result;
        }

        //LIST (IsLive)
        public static async System.Threading.Tasks.Task<System.Collections.Generic.IEnumerable<ClientSystem>> Live()
        {
            System.Collections.Generic.IEnumerable<ClientSystem> result;
            using (var client = new ServicesClient<ClientSystemsClient>())
            {
                result = await client.GetClient().ClientSystems_LiveAsync();
            }
            return result;
        }

        //LIST (All)
        public static async System.Threading.Tasks.Task<System.Collections.Generic.IEnumerable<ClientSystem>> All()
        {
            // Returning the awaited value from inside the using block has the same effect as the
            // result variable used elsewhere: disposal still runs only after the call completes.
            using (var client = new ServicesClient<ClientSystemsClient>())
            {
                return await client.GetClient().ClientSystems_AllAsync();
            }
        }

        //LIST (Versions)
        public static async System.Threading.Tasks.Task<System.Collections.Generic.IEnumerable<ClientSystemVersion>> Versions()
        {
            System.Collections.Generic.IEnumerable<ClientSystemVersion> result;
            using (var client = new ServicesClient<ClientSystemsClient>())
            {
                // Unlike the other list calls, this one yields ClientSystemVersion items rather
                // than ClientSystem.
                result = await client.GetClient().ClientSystems_VersionListAsync();
            }
            return result;
        }

        //GET
        public static async System.Threading.Tasks.Task<ClientSystem> Get(System.Int32 id)
        {
            ClientSystem result;
            using (var client = new ServicesClient<ClientSystemsClient>())
            {
                // The id is passed through without any local check, so what an unknown id returns
                // is decided by the service.
                result = await client.GetClient().ClientSystems_GetAsync(id);
            }
            return result;
        }

        //NEW
        public static async System.Threading.Tasks.Task<ClientSystem> New()
        {
            ClientSystem result;
            using (var client = new ServicesClient<ClientSystemsClient>())
            {
                // The new ClientSystem comes from the service rather than being built locally, so
                // any defaults it carries are set there.
                result = await client.GetClient().ClientSystems_NewAsync();
            }
            return result;
        }

        //ADD
        public static async System.Threading.Tasks.Task<System.Collections.Generic.IEnumerable<ClientSystem>> Add(System.Collections.Generic.IEnumerable<ClientSystem> applications)
        {
            System.Collections.Generic.IEnumerable<ClientSystem> result;
            using (var client = new ServicesClient<ClientSystemsClient>())
            {
                // The whole batch goes out in one call, and the method returns the sequence the
                // service sends back, not the one passed in.
                result = await client.GetClient().ClientSystems_AddAsync(applications);
            }
            return result;
        }

        public static async System.Threading.Tasks.Task<ClientSystem> ReissueCertificate(int id)
        {
            ClientSystem result;
            using (var client = new ServicesClient<ClientSystemsClient>())
            {
                // Takes a single id and returns the ClientSystem the service sends back after the
                // reissue operation.
                result = await client.GetClient().ClientSystems_ReissueCertificateAsync(id);
            }
            return result;
        }

        //UPDATE
        public static async System.Threading.Tasks.Task<System.Collections.Generic.IEnumerable<ClientSystem>> Update(System.Collections.Generic.IEnumerable<ClientSystem> applications)
        {
            System.Collections.Generic.IEnumerable<ClientSystem> result;
            using (var client = new ServicesClient<ClientSystemsClient>())
            {
                // Works like Add: one call for the whole batch, returning the service's copy of
                // the records.
                result = await client.GetClient().ClientSystems_UpdateAsync(applications);
            }
            return result;
        }

        // DELETE
        public static async System.Threading.Tasks.Task Delete(System.Collections.Generic.IEnumerable<int> ids)
        {
            using (var client = new ServicesClient<ClientSystemsClient>())
            {
                // No data comes back; if the awaited call throws, the using block still disposes
                // the wrapper before the exception leaves Delete.
                await client.GetClient().ClientSystems_DeleteAsync(ids);
            }
        }

        //users contacts by client id
        public static async System.Threading.Tasks.Task<System.Collections.Generic.IEnumerable<int>> GetClientSystemMemberships(int id)
        {
            System.Collections.Generic.IEnumerable<int> result;
            using (var client = new ServicesClient<ClientSystemsClient>())
            {
                // One ClientSystem id goes in and a sequence of int ids comes back.
                result = await client.GetClient().ClientSystems_GetClientSystemMembershipsAsync(id);
            }
            return result;
        }

        public static async System.Threading.Tasks.Task<System.Collections.Generic.IDictionary<string, System.Collections.Generic.ICollection<int>>> GetSelectClientSystemMemberships(System.Collections.Generic.IEnumerable<int> ids)
        {
            System.Collections.Generic.IDictionary<string, System.Collections.Generic.ICollection<int>> result;
            using (var client = new ServicesClient<ClientSystemsClient>())
            {
                // Takes several ids and returns a dictionary whose string keys map to collections
                // of int ids; how those keys are formed is left to the service.
                result = await client.GetClient().ClientSystems_GetSelectClientSystemMembershipsAsync(ids);
            }
            return result;
        }

        public static async System.Threading.Tasks.Task SetClientSystemMemberships(int id, System.Collections.Generic.IEnumerable<int> userIds)
        {
            using (var client = new ServicesClient<ClientSystemsClient>())
            {
                // Sends the id together with the full set of user ids in one call.
                await client.GetClient().ClientSystems_SetClientSystemMembershipsAsync(id, userIds);
            }
        }

        public static async System.Threading.Tasks.Task SetAppAccessMemberships(int id, System.Collections.Generic.IEnumerable<int> userIds)
        {
            using (var client = new ServicesClient<ClientSystemsClient>())
            {
                // Same argument shape as SetClientSystemMemberships, but it calls a separate
                // service operation.
                await client.GetClient().ClientSystems_SetAppAccessMembershipsAsync(id, userIds);
            }
        }
    }
}
