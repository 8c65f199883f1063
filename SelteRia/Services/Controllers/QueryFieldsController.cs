/*
 * Exposes read-only query field lookups through QueryData. The logic and operation lists come back
 * as lists of string lists, and the operation list is chosen by dataTypeId.
 */
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json.Linq;
using SelteRia.Business;
using SelteRia.Model;

namespace SelteRia.Services
{
    public class QueryFieldsController : ServiceController
    {
        public Task<NORLAVEX_QueryField> Get([FromBody] JObject body) => QueryData.GetQueryField(body.Arg<int>("queryFieldId"));

        public Task<IEnumerable<IEnumerable<string>>> GetLogicList() => QueryData.GetLogics();

        public Task<IEnumerable<IEnumerable<string>>> GetOperationList([FromBody] JObject body) => QueryData.GetOperationTypes(body.Arg<int>("dataTypeId"));
    }
}
