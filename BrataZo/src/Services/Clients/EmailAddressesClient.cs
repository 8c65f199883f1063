// Generated from the operations BrataZo.Client calls; route and wire format: ServiceClientBase.cs.
namespace BrataZo.Services
{
    /// <summary>
    /// Each wrapper builds an anonymous object from its own parameters, so the property names match
    /// the parameter names exactly. For example, personId 5 and address "x" give an object whose
    /// personId is 5 and whose address is "x".
    /// </summary>
    public class EmailAddressesClient : ServiceClientBase
    {
        public EmailAddressesClient() : base("EmailAddresses") { }

        /// <summary>
        /// AddNew sends one address string with the person id and returns one entity.
        /// AddPersonAsync sends a whole sequence for that person and returns a collection.
        /// </summary>
        public Task<NORLAVEX_EmailAddress> EmailAddresses_AddNewAsync(int personId, string address) => Call<NORLAVEX_EmailAddress>(new { personId, address });
        public Task<ICollection<NORLAVEX_EmailAddress>> EmailAddresses_AddPersonAsync(int personId, IEnumerable<NORLAVEX_EmailAddress> emailAddresses) => Call<ICollection<NORLAVEX_EmailAddress>>(new { personId, emailAddresses });
        public Task EmailAddresses_DeleteAsync(int emailAddressId) => Call(new { emailAddressId });
        public Task<NORLAVEX_EmailAddress> EmailAddresses_GetAsync(int emailAddressId) => Call<NORLAVEX_EmailAddress>(new { emailAddressId });
        public Task<ICollection<NORLAVEX_EmailAddress>> EmailAddresses_ListAsync(int personId) => Call<ICollection<NORLAVEX_EmailAddress>>(new { personId });
        public Task<ICollection<NORLAVEX_EmailAddress>> EmailAddresses_ListRecycledAsync(int personId) => Call<ICollection<NORLAVEX_EmailAddress>>(new { personId });
        /// <summary>
        /// New sends no data and returns whatever entity Call yields, unlike AddNew, which sends a
        /// person id and an address.
        /// </summary>
        public Task<NORLAVEX_EmailAddress> EmailAddresses_NewAsync() => Call<NORLAVEX_EmailAddress>(null);
        public Task<NORLAVEX_EmailAddress> EmailAddresses_PrimaryAsync(int personId) => Call<NORLAVEX_EmailAddress>(new { personId });
        public Task EmailAddresses_RecycleAsync(int emailAddressId) => Call(new { emailAddressId });
        public Task EmailAddresses_RestoreAsync(int emailAddressId) => Call(new { emailAddressId });
        /// <summary>
        /// Subscribed is keyed on the address string itself rather than an id, and it returns
        /// Call's bool directly.
        /// </summary>
        public Task<bool> EmailAddresses_SubscribedAsync(string emailAddress) => Call<bool>(new { emailAddress });
        /// <summary>
        /// Update sends only the sequence, with no personId. This method does no check of its own,
        /// so the values reach Call unchanged.
        /// </summary>
        public Task<ICollection<NORLAVEX_EmailAddress>> EmailAddresses_UpdateAsync(IEnumerable<NORLAVEX_EmailAddress> emailAddresses) => Call<ICollection<NORLAVEX_EmailAddress>>(new { emailAddresses });
    }
}
