/*
 * Static async wrappers forward school operations to a remote schools service and return its
 * replies unchanged. Each method opens its own ServicesClient for SchoolsClient in a using block,
 * gets the generated client with GetClient, and awaits a single Schools_ call. The wrapper is
 * disposed once that await finishes. Nothing is shared between calls, so this code needs no call
 * order, and service exceptions reach the caller.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace BrataZo.Client
{
    public class Schools
    {
        public static async Task<int> Count()
        {
            // The awaited service count replaces this zero; if the call throws, the exception
            // leaves the method and the zero is never returned.
            var result = 0;

            // The call is awaited inside the block so the wrapper is disposed only after the reply
            // arrives; returning the bare task would dispose it while the request might still be
            // running.
            using (var client = new BrataZo.Services.ServicesClient<BrataZo.Services.SchoolsClient>())
            {
                result = await client.GetClient().Schools_CountAsync();
            }

            return result;
        }

        public static async Task<ICollection<NORLAVEX_School>> List()
        {
            ICollection<NORLAVEX_School> result;

            using (var client = new BrataZo.Services.ServicesClient<BrataZo.Services.SchoolsClient>())
            {
                result = await client.GetClient().Schools_ListAsync();
            }

            return result;
        }

        public static async Task<ICollection<NORLAVEX_School>> PagedList(int pageIndex, int pageSize)
        {
            ICollection<NORLAVEX_School> result;

            using (var client = new BrataZo.Services.ServicesClient<BrataZo.Services.SchoolsClient>())
            {
                // Both paging values go through unchecked, so their bounds and index base are left
                // to the service.
                result = await client.GetClient().Schools_PagedListAsync(pageIndex, pageSize);
            }

            return result;
        }

        public static async Task<ICollection<NORLAVEX_UserSchool>> ListForUser()
        {
            ICollection<NORLAVEX_UserSchool> result;

            using (var client = new BrataZo.Services.ServicesClient<BrataZo.Services.SchoolsClient>())
            {
                // Takes no user argument, so which user the results describe is settled outside
                // this method; the elements are NORLAVEX_UserSchool, not NORLAVEX_School.
                result = await client.GetClient().Schools_ListForUserAsync();
            }

            return result;
        }

        public static async Task<NORLAVEX_School> GetByID(int schoolId)
        {
            NORLAVEX_School result;

            using (var client = new BrataZo.Services.ServicesClient<BrataZo.Services.SchoolsClient>())
            {
                result = await client.GetClient().Schools_GetByIDAsync(schoolId);
            }

            return result;
        }

        public static async Task<SchoolStats> GetStatsByID(int schoolId)
        {
            using (var client = new BrataZo.Services.ServicesClient<BrataZo.Services.SchoolsClient>())
            {
                return await client.GetClient().Schools_GetStatsByIDAsync(schoolId);
            }
        }

        public static async Task<SchoolAppAccessResponse> GetSchoolSubscriptionAccess(int schoolId)
        {
            // NoAccess is only the starting value; the service response replaces it, and a failed
            // call throws instead of falling back to it.
            var result = SchoolAppAccessResponse.NoAccess;

            using (var client = new BrataZo.Services.ServicesClient<BrataZo.Services.SchoolsClient>())
            {
                result = await client.GetClient().Schools_GetSchoolSubscriptionAccessAsync();
            }

            return result;
        }

        public static async Task<IEnumerable<NORLAVEX_School>> Add(IEnumerable<NORLAVEX_School> schools)
        {
            IEnumerable<NORLAVEX_School> result;

            using (var client = new BrataZo.Services.ServicesClient<BrataZo.Services.SchoolsClient>())
            {
                // The whole sequence goes out in one service call, and the caller gets back the
                // sequence the service returns, not the input enumerable.
                result = await client.GetClient().Schools_AddAsync(schools);
            }

            return result;
        }

        public static async Task<IEnumerable<NORLAVEX_School>> Update(IEnumerable<NORLAVEX_School> schools)
        {
            IEnumerable<NORLAVEX_School> result;

            using (var client = new BrataZo.Services.ServicesClient<BrataZo.Services.SchoolsClient>())
            {
                result = await client.GetClient().Schools_UpdateAsync(schools);
            }

            return result;
        }

        public static async Task Recycle(int schoolId)
        {
            using (var client = new BrataZo.Services.ServicesClient<BrataZo.Services.SchoolsClient>())
            {
                // Recycle, Restore and Delete each send only the id and return no value; success
                // shows only as the task completing without an exception.
                await client.GetClient().Schools_RecycleAsync(schoolId);
            }
        }

        public static async Task Restore(int schoolId)
        {
            using (var client = new BrataZo.Services.ServicesClient<BrataZo.Services.SchoolsClient>())
            {
                await client.GetClient().Schools_RestoreAsync(schoolId);
            }
        }

        public static async Task Delete(int schoolId)
        {
            using (var client = new BrataZo.Services.ServicesClient<BrataZo.Services.SchoolsClient>())
            {
                await client.GetClient().Schools_DeleteAsync(schoolId);
            }
        }

        public static async Task Migrate(MigrationOptions options)
        {
            using (var client = new BrataZo.Services.ServicesClient<BrataZo.Services.SchoolsClient>())
            {
                // Migrate, GetMigration and CancelMigration each use their own client and share no
                // state here, so migration progress is visible only by calling GetMigration.
                await client.GetClient().Schools_MigrateAsync(options);
            }
        }

        public static async Task<DatabaseMigration> GetMigration()
        {
            using (var client = new BrataZo.Services.ServicesClient<BrataZo.Services.SchoolsClient>())
            {
                return await client.GetClient().Schools_MigrationAsync();
            }
        }

        public static async Task CancelMigration()
        {
            using (var client = new BrataZo.Services.ServicesClient<BrataZo.Services.SchoolsClient>())
            {
                await client.GetClient().Schools_CancelMigrationAsync();
            }
        }

        public static async Task<NORLAVEX_ImportLog> SetupFromTDF(int tdfId, SchoolSetupOptions options)
        {
            using (var client = new BrataZo.Services.ServicesClient<BrataZo.Services.SchoolsClient>())
            {
                // The tdfId and options pass through unchanged, and the NORLAVEX_ImportLog from
                // the service is handed straight back to the caller.
                return await client.GetClient().Schools_SetupAsync(tdfId, options);
            }
        }

        public static async Task Sync(string accountId, long schoolId)
        {
            using (var client = new BrataZo.Services.ServicesClient<BrataZo.Services.SchoolsClient>())
            {
                // Here schoolId is a long, while the other methods take an int; it is passed on
                // together with accountId exactly as given.
                await client.GetClient().Schools_SyncAsync(accountId, schoolId);
            }
        }

        public static async Task SetSchoolTwoFactorSettings(SchoolTwoFactor factors)
        {
            using (var client = new BrataZo.Services.ServicesClient<BrataZo.Services.SchoolsClient>())
            {
                await client.GetClient().Schools_SetSchoolTwoFactorSettingsAsync(factors);
            }
        }

    }
}
