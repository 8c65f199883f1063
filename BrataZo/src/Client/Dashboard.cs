/*
 * Forwards dashboard reads and writes to the remote dashboard service, using one short-lived
 * client per call. Each static method opens a ServicesClient for DashboardClient and awaits a
 * single service operation inside a using block. It returns the service's result directly, so the
 * client is disposed only after the response has arrived, and no state is kept between calls.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Web;
using BrataZo.Services;

namespace BrataZo.Client
{
    public class Dashboard
    {
        /// <summary>
        /// Returning the awaited call from inside the using block keeps the client alive until the
        /// response arrives, and disposal runs as the method leaves the block.
        /// </summary>
        public static async Task<SelteRia.DBData.Primary.Model.Dashboard> Get()
        {
            using (var client = new ServicesClient<DashboardClient>())
            {
                return await client.GetClient().Dashboard_GetAsync();
            }
        }
        public static async Task<IEnumerable<MP_GetActivityResult>> Activities()
        {
            using (var client = new ServicesClient<DashboardClient>())
            {
                return await client.GetClient().Dashboard_ActivitiesAsync();
            }
        }

        public static async Task<IEnumerable<MP_GetContactResult>> Contacts()
        {
            using (var client = new ServicesClient<DashboardClient>())
            {
                return await client.GetClient().Dashboard_ContactsAsync();
            }
        }

        public static async Task<SelteRia.DBData.Primary.Model.Dashboard> Add(SelteRia.DBData.Primary.Model.Dashboard dashboard)
        {
            using (var client = new ServicesClient<DashboardClient>())
            {
                return await client.GetClient().Dashboard_AddAsync(dashboard);
            }
        }

        public static async Task<SelteRia.DBData.Primary.Model.Dashboard> Update(SelteRia.DBData.Primary.Model.Dashboard dashboard)
        {
            using (var client = new ServicesClient<DashboardClient>())
            {
                return await client.GetClient().Dashboard_UpdateAsync(dashboard);
            }
        }

        /// <summary>
        /// Takes no identifier, so the service operation alone determines what is deleted.
        /// </summary>
        public static async Task Delete()
        {
            using (var client = new ServicesClient<DashboardClient>())
            {
                await client.GetClient().Dashboard_DeleteAsync();
            }
        }
    }
}
