/*
 * Maps the SAML identity provider actions onto SAMLData. Adds, counts and lists are scoped by
 * SchoolId, while get, delete and update work from an id or from the sent items, with RequestorId.
 */
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json.Linq;
using SelteRia.Business;
using SelteRia.Model;

namespace SelteRia.Services
{
    public class SSOController : ServiceController
    {
        public Task<IEnumerable<TDS_SAMLIdentityProvider>> SAMLIPDAdd([FromBody] JObject body) =>
            SAMLData.AddSAMLIdentityProviders(body.Arg<TDS_SAMLIdentityProvider[]>("samlIdentityProviders"), SchoolId, RequestorId);

        public Task<int> SAMLIPDCount() => SAMLData.CountSAMLIdentityProvider(SchoolId, RequestorId);

        /// <summary>
        /// The single "id" is wrapped in a one-element collection, so the batch method
        /// DeleteSAMLIdentityProviders also serves this one-item action.
        /// </summary>
        public Task SAMLIPDDelete([FromBody] JObject body) => SAMLData.DeleteSAMLIdentityProviders([body.Arg<int>("id")], RequestorId);

        public Task<TDS_SAMLIdentityProvider> SAMLIPDGet([FromBody] JObject body) => SAMLData.GetSAMLIdentityProvider(body.Arg<int>("id"), RequestorId);

        public Task<IEnumerable<TDS_SAMLIdentityProvider>> SAMLIPDList() => SAMLData.ListSAMLIdentityProvider(SchoolId, RequestorId);

        public TDS_SAMLIdentityProvider SAMLIPDNew() => SAMLData.GetNewSAMLIdentityProvider(RequestorId);

        /// <summary>
        /// SAMLData takes SchoolId, then pageIndex and pageSize, with RequestorId last, which is a
        /// different argument order from the SIF paged lists.
        /// </summary>
        public Task<IEnumerable<TDS_SAMLIdentityProvider>> SAMLIPDPagedList([FromBody] JObject body) =>
            SAMLData.PagedSAMLIdentityProvider(SchoolId, body.Arg<int>("pageIndex"), body.Arg<int>("pageSize"), RequestorId);

        public Task<IEnumerable<TDS_SAMLIdentityProvider>> SAMLIPDUpdate([FromBody] JObject body) =>
            SAMLData.UpdateSAMLIdentityProviders(body.Arg<TDS_SAMLIdentityProvider[]>("samlIdentityProviders"), RequestorId);
    }
}
