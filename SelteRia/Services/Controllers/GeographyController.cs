/*
 * Serves country and state lookups through GeographicData. No action passes the school or
 * requestor, so every caller gets the same answers.
 */
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json.Linq;
using SelteRia.Business;
using SelteRia.Model;

namespace SelteRia.Services
{
    public class GeographyController : ServiceController
    {
        public Task<int> GetCountryCode([FromBody] JObject body) => GeographicData.GetCountryCode(body.Arg<int>("countryId"));

        public Task<IEnumerable<TDS_Country>> GetCountryList() => GeographicData.GetCountryList();

        public Task<string> GetCountryName([FromBody] JObject body) => GeographicData.GetCountryName(body.Arg<int>("countryId"));

        /// <summary>
        /// GetStateListAll answers every state in one call, as lists under int keys, whereas
        /// GetStateList answers only the states for one "countryId".
        /// </summary>
        public Task<Dictionary<int, List<TDS_State>>> GetStateListAll() => GeographicData.GetStateListAll();

        public Task<IEnumerable<TDS_State>> GetStateList([FromBody] JObject body) => GeographicData.GetStateList(body.Arg<int>("countryId"));

        public Task<string> GetStateName([FromBody] JObject body) => GeographicData.GetStateName(body.Arg<int>("stateId"));
    }
}
