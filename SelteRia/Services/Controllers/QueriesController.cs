/*
 * Forwards query endpoints to QueryData. Add and GetNew pass RequestorId, while Get and List pass
 * neither RequestorId nor SchoolId.
 */
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json.Linq;
using SelteRia.Business;
using SelteRia.Model;

namespace SelteRia.Services
{
    public class QueriesController : ServiceController
    {
        public Task<NORLAVEX_Query> Add([FromBody] JObject body) => QueryData.AddQuery(body.Arg<NORLAVEX_Query>("query"), RequestorId);

        public Task<NORLAVEX_Query> Get([FromBody] JObject body) => QueryData.GetQuery(body.Arg<int>("queryId"));

        public NORLAVEX_Query GetNew() => QueryData.GetNewQuery(RequestorId);

        public Task<IEnumerable<NORLAVEX_Query>> List() => QueryData.GetQueryList();
    }
}
