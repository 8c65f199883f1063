/*
 * Forwards activity queries to the service: summaries and login aggregates, each in a
 * school-filtered form and an admin form, plus the publishing entries and a restart of one
 * publishing item. Every method opens a fresh service client, awaits exactly one call and returns
 * its result, so the methods share no state and need no calling order.
 */
using BrataZo.Services;

namespace BrataZo.Client
{
    public class Activity
    {
        /// <summary>
        /// schoolId defaults to null and is forwarded exactly as given, null included; nothing here
        /// gives null a meaning of its own.
        /// </summary>
        public static async Task<IEnumerable<ActivitySummaryEntry>> GetActivitySummary(int? schoolId = null)
        {
            using (var client = new ServicesClient<ActivityClient>())
            {
                // The await sits inside the using block; returning the task without awaiting it
                // would dispose the client before the call finished.
                return await client.GetClient().Activity_GetActivitySummaryAsync(schoolId);
            }
        }

        /// <summary>
        /// Returns the Activity Summary entries for Admin
        /// </summary>
        /// <returns></returns>
        public static async Task<IEnumerable<ActivitySummaryEntry>> GetActivitySummary_Admin()
        {
            using (var client = new ServicesClient<ActivityClient>())
            {
                return await client.GetClient().Activity_GetActivitySummary_AdminAsync();
            }
        }
        public static async Task<ActivitySummaryEntry_Aggregate> GetActivityLogins(int? schoolId=null)
        {
            using (var client = new ServicesClient<ActivityClient>())
            {
                return await client.GetClient().Activity_GetActivityLoginsAsync(schoolId);
            }
        }

        /// <summary>
        /// Returns an aggregated list of the summary of logins for Admin
        /// </summary>
        /// <returns></returns>
        public static async Task<ActivitySummaryEntry_Aggregate> GetActivityLogins_Admin( )
        {
            using (var client = new ServicesClient<ActivityClient>())
            {
                return await client.GetClient().Activity_GetActivityLogins_AdminAsync();
            }
        }

        public static async Task<IEnumerable<ActivitySummaryEntry_Publishing>> GetActivityPublishing()
        {
            using (var client = new ServicesClient<ActivityClient>())
            {
                return await client.GetClient().Activity_GetActivityPublishingAsync();
            }
        }

        /// <summary>
        /// All three arguments together pick the item to restart; they pass through unchecked, and
        /// the method returns nothing from the service.
        /// </summary>
        public static async Task RestartActivityPublishing(int schoolId, SystemFileType fileType, long id)
        {
            using (var client = new ServicesClient<ActivityClient>())
            {
                await client.GetClient().Activity_RestartActivityPublishingAsync(schoolId, fileType, id);
            }
        }


    }
}
