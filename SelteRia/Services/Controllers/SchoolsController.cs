/*
 * Forwards school administration actions, mostly to SchoolData. Most actions work on a "schoolId"
 * read from the body. The migration, setup and two-factor actions instead use the SchoolId of the
 * current request from ServiceController. Count and List pass only RequestorId, so this controller
 * does not narrow them to one school.
 */
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json.Linq;
using SelteRia.Authentication;
using SelteRia.Business;
using SelteRia.DBData.Authentication.Model;
using SelteRia.Model;

namespace SelteRia.Services
{
    public class SchoolsController : ServiceController
    {
        /// <summary>
        /// Adds the schools, each with its own database (SchoolData.AddSchools makes and initialises it).
        /// </summary>
        public Task<IEnumerable<TDS_School>> Add([FromBody] JObject body) => SchoolData.AddSchools(body.Arg<TDS_School[]>("schools"), RequestorId, Logger);

        public Task<IEnumerable<TDS_School>> Update([FromBody] JObject body) => SchoolData.UpdateSchools(body.Arg<TDS_School[]>("schools"), RequestorId);

        public Task<int> Count() => SchoolData.GetSchoolCount(RequestorId);

        public Task<IEnumerable<TDS_School>> List() => SchoolData.GetSchoolList(RequestorId);

        /// <summary>
        /// The paged list goes to SchoolGetList, not to GetSchoolList, which serves the unpaged
        /// List.
        /// </summary>
        public Task<IEnumerable<TDS_School>> PagedList([FromBody] JObject body) => SchoolData.SchoolGetList(RequestorId, body.Arg<int>("pageIndex"), body.Arg<int>("pageSize"));

        public Task<IEnumerable<TDS_UserSchool>> ListForUser() => SchoolData.GetUserSchoolList(RequestorId);

        public Task<TDS_School> GetByID([FromBody] JObject body) => SchoolData.GetSchool(body.Arg<int>("schoolId"), RequestorId);

        public Task<SchoolStats> GetStatsByID([FromBody] JObject body) => SchoolData.GetSchoolStats(body.Arg<int>("schoolId"), RequestorId);

        public Task Delete([FromBody] JObject body) => SchoolData.DeleteSchoolDetails(body.Arg<int>("schoolId"), RequestorId);

        public Task Recycle([FromBody] JObject body) => SchoolData.RecycleSchool(body.Arg<int>("schoolId"), RequestorId);

        public Task Restore([FromBody] JObject body) => SchoolData.RestoreSchool(body.Arg<int>("schoolId"), RequestorId);

        /// <summary>
        /// The caller's access to the client system it signed in through, at its school (by product subscription).
        /// </summary>
        public Task<ClientSystemData.SchoolAppAccessResponse> GetSchoolSubscriptionAccess() =>
            ClientSystemData.GetSchoolAppAccess(RequestorId, ClientSystemId, SchoolId);

        /// <summary>
        /// The SchoolTwoFactor read from "factors" is passed with the request's SchoolId to its
        /// Store extension; SchoolData is not involved.
        /// </summary>
        public Task SetSchoolTwoFactorSettings([FromBody] JObject body) => body.Arg<SchoolTwoFactor>("factors").Store(SchoolId);

        /// <summary>
        /// Migrate, Migration and CancelMigration all use the request's SchoolId, so a migration is
        /// started, read and cancelled for the same school without the body naming it.
        /// </summary>
        public Task Migrate([FromBody] JObject body) => SchoolData.MigrateSchool(SchoolId, body.Arg<MigrationOptions>("options"), RequestorId);

        public Task<DatabaseMigration> Migration() => SchoolData.GetSchoolMigration(SchoolId, RequestorId);

        public Task CancelMigration() => SchoolData.CancelSchoolMigration(SchoolId, RequestorId);

        /// <summary>
        /// Setup reads a "tdfId" and SchoolSetupOptions, and passes AuthenticationId and Logger as
        /// well as RequestorId, with SchoolId first.
        /// </summary>
        public Task<NORLAVEX_ImportLog> Setup([FromBody] JObject body) =>
            SchoolData.SetupFromTimetableFile(SchoolId, body.Arg<int>("tdfId"), body.Arg<SchoolSetupOptions>("options"), RequestorId, AuthenticationId, Logger);

        /// <summary>
        /// Sync reads "schoolId" as a long, unlike the int schoolId of the other actions, and
        /// passes null as the third argument of SyncWithSalesforce.
        /// </summary>
        public Task Sync([FromBody] JObject body) => Salesforce.SyncWithSalesforce(RequestorId, body.Arg<string>("accountId"), null, body.Arg<long>("schoolId"));
    }
}
