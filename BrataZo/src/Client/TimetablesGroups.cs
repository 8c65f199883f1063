/*
 * Wraps a remote timetable-group service as static async methods for archive groups: listing,
 * fetching, creating, updating, recycling and counting linked files. Each method opens its own
 * ServicesClient around TimetablesGroupsClient, awaits one call on the client from GetClient(),
 * and disposes the wrapper when the using block ends. The methods share no state, so they can be
 * called in any order.
 */
using BrataZo.Services;

namespace BrataZo.Client
{
    public class TimetablesGroups
    {

        public static async Task<ICollection<TDS_ArchiveGroup>> ArchiveGroup_List()
        {
            ICollection<TDS_ArchiveGroup> result = new List<TDS_ArchiveGroup>();
            // The wrapper is disposed when this block exits, after the awaited call completes or
            // throws; an exception from the service reaches the caller.
            using (var client = new ServicesClient<TimetablesGroupsClient>())
            {
                result = await client.GetClient().TimetablesGroups_ArchiveGroup_ListAsync();
            }
            return result;
        }
        public static async Task<TDS_ArchiveGroup> ArchiveGroup_Get(int archiveGroupId)
        {
            var result = new TDS_ArchiveGroup();
            using (var client = new ServicesClient<TimetablesGroupsClient>())
            {
                result = await client.GetClient().TimetablesGroups_ArchiveGroup_GetAsync(archiveGroupId);
            }
            return result;
        }
        public static async Task<TDS_ArchiveGroup> ArchiveGroup_New()
        {
            var result = new TDS_ArchiveGroup();
            using (var client = new ServicesClient<TimetablesGroupsClient>())
            {
                result = await client.GetClient().TimetablesGroups_ArchiveGroup_NewAsync();
            }
            return result;
        }
        /// <summary>
        /// The caller receives the object sent back by the service rather than the argument passed
        /// in, so use the returned instance from here on.
        /// </summary>
        public static async Task<TDS_ArchiveGroup> ArchiveGroup_Add(TDS_ArchiveGroup archiveGroup)
        {
            var result = new TDS_ArchiveGroup();
            using (var client = new ServicesClient<TimetablesGroupsClient>())
            {
                result = await client.GetClient().TimetablesGroups_ArchiveGroup_AddAsync(archiveGroup);
            }
            return result;
        }
        /// <summary>
        /// No value comes back, so the finished task is the only sign that the call succeeded.
        /// </summary>
        public static async Task ArchiveGroup_Update(TDS_ArchiveGroup archiveGroup)
        {
            using (var client = new ServicesClient<TimetablesGroupsClient>())
            {
                await client.GetClient().TimetablesGroups_ArchiveGroup_UpdateAsync(archiveGroup);
            }
        }

        public static async Task ArchiveGroup_Recycle(int archiveGroupId)
        {
            using (var client = new ServicesClient<TimetablesGroupsClient>())
            {
                await client.GetClient().TimetablesGroups_ArchiveGroup_RecycleAsync(archiveGroupId);
            }
        }
        /// <summary>
        /// The count is whatever the service reports for this group id.
        /// </summary>
        public static async Task<int> ArchiveGroup_LinkedTdfFileCounts(int archiveGroupId)
        {
            var result = 0;
            using (var client = new ServicesClient<TimetablesGroupsClient>())
            {
                result = await client.GetClient().TimetablesGroups_ArchiveGroup_LinkedTdfFileCountsAsync(archiveGroupId);
            }
            return result;
        }
    }
}
