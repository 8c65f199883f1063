// Generated from the operations BrataZo.Client calls; route and wire format: ServiceClientBase.cs.
namespace BrataZo.Services
{
    /// <summary>
    /// Covers school records plus migration, subscription access, two-factor settings, setup and
    /// sync calls.
    /// </summary>
    public class SchoolsClient : ServiceClientBase
    {
        public SchoolsClient() : base("Schools") { }

        public Task<ICollection<NORLAVEX_School>> Schools_AddAsync(IEnumerable<NORLAVEX_School> schools) => Call<ICollection<NORLAVEX_School>>(new { schools });
        /// <summary>
        /// Passes null, so no particular migration is named by the caller.
        /// </summary>
        public Task Schools_CancelMigrationAsync() => Call(null);
        /// <summary>
        /// No argument is sent.
        /// </summary>
        public Task<int> Schools_CountAsync() => Call<int>(null);
        public Task Schools_DeleteAsync(int schoolId) => Call(new { schoolId });
        /// <summary>
        /// Keyed on an int schoolId.
        /// </summary>
        public Task<NORLAVEX_School> Schools_GetByIDAsync(int schoolId) => Call<NORLAVEX_School>(new { schoolId });
        /// <summary>
        /// Passes null and reads back a SchoolAppAccessResponse.
        /// </summary>
        public Task<SchoolAppAccessResponse> Schools_GetSchoolSubscriptionAccessAsync() => Call<SchoolAppAccessResponse>(null);
        /// <summary>
        /// Same schoolId payload as the get above, but returns SchoolStats.
        /// </summary>
        public Task<SchoolStats> Schools_GetStatsByIDAsync(int schoolId) => Call<SchoolStats>(new { schoolId });
        public Task<ICollection<NORLAVEX_School>> Schools_ListAsync() => Call<ICollection<NORLAVEX_School>>(null);
        /// <summary>
        /// Returns NORLAVEX_UserSchool items rather than NORLAVEX_School, with no user id sent.
        /// </summary>
        public Task<ICollection<NORLAVEX_UserSchool>> Schools_ListForUserAsync() => Call<ICollection<NORLAVEX_UserSchool>>(null);
        /// <summary>
        /// Sends an options object and returns no result; the argument-free call below returns a
        /// DatabaseMigration.
        /// </summary>
        public Task Schools_MigrateAsync(MigrationOptions options) => Call(new { options });
        public Task<DatabaseMigration> Schools_MigrationAsync() => Call<DatabaseMigration>(null);
        /// <summary>
        /// Paging values are forwarded unchanged.
        /// </summary>
        public Task<ICollection<NORLAVEX_School>> Schools_PagedListAsync(int pageIndex, int pageSize) => Call<ICollection<NORLAVEX_School>>(new { pageIndex, pageSize });
        public Task Schools_RecycleAsync(int schoolId) => Call(new { schoolId });
        public Task Schools_RestoreAsync(int schoolId) => Call(new { schoolId });
        /// <summary>
        /// The payload member is factors.
        /// </summary>
        public Task Schools_SetSchoolTwoFactorSettingsAsync(SchoolTwoFactor factors) => Call(new { factors });
        /// <summary>
        /// tdfId and options are sent together and a NORLAVEX_ImportLog comes back.
        /// </summary>
        public Task<NORLAVEX_ImportLog> Schools_SetupAsync(int tdfId, SchoolSetupOptions options) => Call<NORLAVEX_ImportLog>(new { tdfId, options });
        /// <summary>
        /// schoolId is a long here, while the other school calls take an int.
        /// </summary>
        public Task Schools_SyncAsync(string accountId, long schoolId) => Call(new { accountId, schoolId });
        /// <summary>
        /// Sends and returns school collections.
        /// </summary>
        public Task<ICollection<NORLAVEX_School>> Schools_UpdateAsync(IEnumerable<NORLAVEX_School> schools) => Call<ICollection<NORLAVEX_School>>(new { schools });
    }
}
