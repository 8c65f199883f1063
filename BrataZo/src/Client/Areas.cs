/*
 * Wraps the area operations of the service: checking whether a code is taken, counting, listing
 * live and archived areas, adding, updating, deleting, archiving and importing. Each method opens
 * a new service client for one awaited call and disposes it afterwards, so the methods share no
 * state. Add and Update reuse their areas parameter to hold the service's reply and return that
 * reply, not the input.
 */
using BrataZo.Services;

namespace BrataZo.Client 
{
    public class Areas
    {
        public static async Task<bool> AreaCodeInUse(string code, int areaId)
        {
            bool codeIsInUse;
            using (var client = new ServicesClient<AreasClient>())
            {
                // The wrapper takes code first, but the service call takes areaId first. Because
                // the types differ, a wrong argument order fails to compile instead of passing
                // silently.
                codeIsInUse = await client.GetClient().Areas_AreaCodeInUseAsync(areaId,code);
            }

            return codeIsInUse;
        }

        public static async Task<int> Count()
        {
            int count = 0;
            using (var client = new ServicesClient<AreasClient>())
            {
                count = await client.GetClient().Areas_CountAsync();
            }

            return count;
        }

        public static async Task<IEnumerable<Area>> List()
        {
            IEnumerable<Area> areas;

            using (var client = new ServicesClient<AreasClient>())
            {
                areas = await client.GetClient().Areas_ListAsync();
            }

            return areas;
        }

        public static async Task<IEnumerable<Area>> Archives()
        {
            IEnumerable<Area> archives;

            using (var client = new ServicesClient<AreasClient>())
            {
                archives = await client.GetClient().Areas_ArchivesAsync();
            }

            return archives;
        }


        public static async Task<IEnumerable<Area>> Add(IEnumerable<Area> areas)
        {
            using (var client = new ServicesClient<AreasClient>())
            {
                areas = await client.GetClient().Areas_AddAsync(areas);
            }

            return areas;
        }
        public static async Task<IEnumerable<Area>> Update(IEnumerable<Area> areas)
        {
            using (var client = new ServicesClient<AreasClient>())
            {
                areas = await client.GetClient().Areas_UpdateAsync(areas);
            }

            return areas;
        }

        /// <summary>
        /// Delete and Archive send a whole batch of ids in one call; an empty sequence is sent as
        /// it is.
        /// </summary>
        public static async Task Delete(IEnumerable<int> areaIds)
        {
            using (var client = new ServicesClient<AreasClient>())
            {
                await client.GetClient().Areas_DeleteAsync(areaIds);
            }
        }

        public static async Task Archive(IEnumerable<int> areaIds)
        {
            using (var client = new ServicesClient<AreasClient>())
            {
                await client.GetClient().Areas_ArchiveAsync(areaIds);
            }
        }

        /// <summary>
        /// Returns the import log object that the service produces for the given tdfId.
        /// </summary>
        public static async Task<TDS_ImportLog> ImportFromTDF(int tdfId)
        {
            using (var client = new ServicesClient<AreasClient>())
            {
                return await client.GetClient().Areas_ImportFromTDFAsync(tdfId);
            }
        }
    }
}
