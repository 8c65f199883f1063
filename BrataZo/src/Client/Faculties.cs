/*
 * Forwards faculty operations to the faculty service: counting, listing current and archived
 * faculties, batch add and update, delete and archive by id, and ImportFromTDF with an id. Every
 * method opens its own ServicesClient for FacultiesClient and awaits exactly one call inside a
 * using block.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Web;
using BrataZo.Services;

namespace BrataZo.Client
{
    public class Faculties
    {
        /// <summary>
        /// Starts at 0, but that value is never returned on its own: it is replaced by the service
        /// count, or an exception propagates.
        /// </summary>
        public static async Task<int> Count()
        {
            int result = 0;
            using (var client = new ServicesClient<FacultiesClient>())
            {
                result = await client.GetClient().Faculties_CountAsync();
            }
            return result;
        }
        public static async Task<IEnumerable<Faculty>> List()
        {
            IEnumerable<Faculty> faculties;
            using (var client = new ServicesClient<FacultiesClient>())
            {
                faculties = await client.GetClient().Faculties_ListAsync();
            }

            return faculties;
        }
        public static async Task<IEnumerable<Faculty>> Archives()
        {
            IEnumerable<Faculty> faculties;
            using (var client = new ServicesClient<FacultiesClient>())
            {
                faculties = await client.GetClient().Faculties_ArchivesAsync();
            }

            return faculties;
        }
        /// <summary>
        /// Unlike EmailTemplates, the collection is passed to the service as given, without
        /// ToArray, and the reply replaces the parameter.
        /// </summary>
        public static async Task<IEnumerable<Faculty>> Add(IEnumerable<Faculty> items)
        {
            using (var client = new ServicesClient<FacultiesClient>())
            {
                items = await client.GetClient().Faculties_AddAsync(items);
            }

            return items;
        }
        public static async Task<IEnumerable<Faculty>> Update(IEnumerable<Faculty> items)
        {
            using (var client = new ServicesClient<FacultiesClient>())
            {
                items = await client.GetClient().Faculties_UpdateAsync(items);
            }

            return items;
        }
        /// <summary>
        /// Delete and Archive take a batch of ids and return nothing, and an empty batch is passed
        /// to the service unchanged.
        /// </summary>
        public static async Task Delete(IEnumerable<int> ids)
        {
            using (var client = new ServicesClient<FacultiesClient>())
            {
                await client.GetClient().Faculties_DeleteAsync(ids);
            }
        }
        public static async Task Archive(IEnumerable<int> ids)
        {
            using (var client = new ServicesClient<FacultiesClient>())
            {
                await client.GetClient().Faculties_ArchiveAsync(ids);
            }
        }

        /// <summary>
        /// Returns the awaited log directly from inside the using block, so the client is disposed
        /// after the log arrives.
        /// </summary>
        public static async Task<NORLAVEX_ImportLog> ImportFromTDF(int tdfId)
        {
            using (var client = new ServicesClient<FacultiesClient>())
            {
                return await client.GetClient().Faculties_ImportFromTDFAsync(tdfId);
            }
        }
    }
}
