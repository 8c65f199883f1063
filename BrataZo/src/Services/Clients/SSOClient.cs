// Generated from the operations BrataZo.Client calls; route and wire format: ServiceClientBase.cs.
namespace BrataZo.Services
{
    /// <summary>
    /// Manages TDS_SAMLIdentityProvider records with collection-based add and update, single-id get
    /// and delete, and a paged list.
    /// </summary>
    public class SSOClient : ServiceClientBase
    {
        public SSOClient() : base("SSO") { }

        /// <summary>
        /// The payload member is samlIdentityProviders.
        /// </summary>
        public Task<ICollection<TDS_SAMLIdentityProvider>> SSO_SAMLIPDAddAsync(IEnumerable<TDS_SAMLIdentityProvider> samlIdentityProviders) => Call<ICollection<TDS_SAMLIdentityProvider>>(new { samlIdentityProviders });
        /// <summary>
        /// No argument is sent.
        /// </summary>
        public Task<int> SSO_SAMLIPDCountAsync() => Call<int>(null);
        /// <summary>
        /// Only single deletes exist here, each keyed on one int id.
        /// </summary>
        public Task SSO_SAMLIPDDeleteAsync(int id) => Call(new { id });
        public Task<TDS_SAMLIdentityProvider> SSO_SAMLIPDGetAsync(int id) => Call<TDS_SAMLIdentityProvider>(new { id });
        public Task<ICollection<TDS_SAMLIdentityProvider>> SSO_SAMLIPDListAsync() => Call<ICollection<TDS_SAMLIdentityProvider>>(null);
        /// <summary>
        /// Passes null and returns one provider.
        /// </summary>
        public Task<TDS_SAMLIdentityProvider> SSO_SAMLIPDNewAsync() => Call<TDS_SAMLIdentityProvider>(null);
        /// <summary>
        /// pageIndex and pageSize are forwarded unchanged.
        /// </summary>
        public Task<ICollection<TDS_SAMLIdentityProvider>> SSO_SAMLIPDPagedListAsync(int pageIndex, int pageSize) => Call<ICollection<TDS_SAMLIdentityProvider>>(new { pageIndex, pageSize });
        /// <summary>
        /// Same plural member name as the add call.
        /// </summary>
        public Task<ICollection<TDS_SAMLIdentityProvider>> SSO_SAMLIPDUpdateAsync(IEnumerable<TDS_SAMLIdentityProvider> samlIdentityProviders) => Call<ICollection<TDS_SAMLIdentityProvider>>(new { samlIdentityProviders });
    }
}
