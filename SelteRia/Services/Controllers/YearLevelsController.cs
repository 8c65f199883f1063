/*
 * Exposes year level maintenance for the current school: add, update, list, count, archive, list
 * archives, delete and import from a TDF file. Each action reads items or ids from the JSON body
 * and forwards them with SchoolId and RequestorId to the matching static YearLevelData method.
 */
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json.Linq;
using SelteRia.Business;
using SelteRia.DBData.Primary.Model;
using SelteRia.Model;

namespace SelteRia.Services
{
    public class YearLevelsController : ServiceController
    {
        public Task<IEnumerable<YearLevel>> Add([FromBody] JObject body) => YearLevelData.AddYearLevels(body.Arg<YearLevel[]>("items"), SchoolId, RequestorId);

        /// <summary>
        /// Archiving and deleting take the same "ids" array of integer ids but call different
        /// YearLevelData methods.
        /// </summary>
        public Task Archive([FromBody] JObject body) => YearLevelData.ArchiveYearLevels(body.Arg<int[]>("ids"), SchoolId, RequestorId);

        public Task<IEnumerable<YearLevel>> Archives() => YearLevelData.GetYearLevelArchives(SchoolId, RequestorId);

        public Task<int> Count() => YearLevelData.GetYearLevelCount(SchoolId, RequestorId);

        public Task Delete([FromBody] JObject body) => YearLevelData.DeleteYearLevels(body.Arg<int[]>("ids"), SchoolId, RequestorId);

        /// <summary>
        /// The import also passes AuthenticationId and the Logger, and returns the import log.
        /// </summary>
        public Task<NORLAVEX_ImportLog> ImportFromTDF([FromBody] JObject body) =>
            YearLevelData.ImportFromTDF(SchoolId, body.Arg<int>("tdfId"), RequestorId, AuthenticationId, Logger);

        public Task<IEnumerable<YearLevel>> List() => YearLevelData.GetYearLevelList(SchoolId, RequestorId);

        public Task<IEnumerable<YearLevel>> Update([FromBody] JObject body) => YearLevelData.UpdateYearLevels(body.Arg<YearLevel[]>("items"), SchoolId, RequestorId);
    }
}
