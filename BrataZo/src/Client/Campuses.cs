/*
 * Forwards campus list, add, update and delete requests to the campuses service, each through its
 * own ServicesClient<CampusesClient> that is disposed once the awaited call ends.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using BrataZo.Services;

namespace BrataZo.Client
{
    public class Campuses
    {
        public static async Task<IEnumerable<Campus>> List()
        {
            IEnumerable<Campus> result;
            using (var client = new ServicesClient<CampusesClient>())
            {
                result = await client.GetClient().Campuses_ListAsync();
            }
            return result;
        }

        public static async Task<IEnumerable<Campus>> Add(IEnumerable<Campus> campuses)
        {
            IEnumerable<Campus> result;
            using (var client = new ServicesClient<CampusesClient>())
            {
                // Add and Update send the whole collection in one call and return the collection
                // the service sends back rather than the input.
                result = await client.GetClient().Campuses_AddAsync(campuses);
            }
            return result;
        }

        public static async Task<IEnumerable<Campus>> Update(IEnumerable<Campus> campuses)
        {
            IEnumerable<Campus> result;
            using (var client = new ServicesClient<CampusesClient>())
            {
                result = await client.GetClient().Campuses_UpdateAsync(campuses);
            }
            return result;
        }

        public static async Task Delete(int id)
        {
            using (var client = new ServicesClient<CampusesClient>())
            {
                // Delete returns no result, so a thrown exception is the only sign of failure.
                await client.GetClient().Campuses_DeleteAsync(id);
            }
        }
    }
}
