/*
 * Forwards query filter endpoints to QueryData and runs alert actions by actionId.
 */
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json.Linq;
using SelteRia.Business;
using SelteRia.Model;

namespace SelteRia.Services
{
    public class QueryFiltersController : ServiceController
    {
        /// <summary>
        /// The filter is read from the body key query, and Get below reads the filter id from
        /// queryId.
        /// </summary>
        public Task<NORLAVEX_QueryFilter> Add([FromBody] JObject body) => QueryData.AddQueryFilter(body.Arg<NORLAVEX_QueryFilter>("query"), RequestorId);

        public Task<NORLAVEX_QueryFilter> Get([FromBody] JObject body) => QueryData.GetQueryFilter(body.Arg<int>("queryId"));

        public NORLAVEX_QueryFilter GetNew() => QueryData.GetNewQueryFilter(RequestorId);

        public Task<IEnumerable<IEnumerable<string>>> GetQueryTagList() => QueryData.GetQueryTags();

        public Task<IEnumerable<NORLAVEX_QueryFilter>> List() => QueryData.GetQueryFilterList();

        /// <summary>
        /// This is the only endpoint here that passes SchoolId and ClientSystemId as well as
        /// RequestorId.
        /// </summary>
        public Task ProcessAlertAction([FromBody] JObject body) =>
            QueryData.ProcessAlertAction(body.Arg<int>("actionId"), SchoolId, ClientSystemId, RequestorId);
    }
}
