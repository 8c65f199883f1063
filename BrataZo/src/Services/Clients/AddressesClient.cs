// Generated from the operations BrataZo.Client calls; route and wire format: ServiceClientBase.cs.
namespace BrataZo.Services
{
    /// <summary>
    /// The person and school variants mirror each other: the person methods key on personId, the
    /// school methods on schoolId, and the methods for a single address key on addressId.
    /// </summary>
    public class AddressesClient : ServiceClientBase
    {
        public AddressesClient() : base("Addresses") { }

        /// <summary>
        /// Sends the owner id together with the collection; Addresses_UpdateAsync sends only the
        /// collection, with no separate owner id.
        /// </summary>
        public Task<ICollection<TDS_Address>> Addresses_AddAsync(int personId, IEnumerable<TDS_Address> addresses) => Call<ICollection<TDS_Address>>(new { personId, addresses });
        /// <summary>
        /// The New variants send only the owner id and return one TDS_Address; Addresses_NewAsync
        /// sends no argument object.
        /// </summary>
        public Task<TDS_Address> Addresses_AddNewAsync(int personId) => Call<TDS_Address>(new { personId });
        public Task<ICollection<TDS_Address>> Addresses_AddSchoolAsync(int schoolId, IEnumerable<TDS_Address> addresses) => Call<ICollection<TDS_Address>>(new { schoolId, addresses });
        public Task<TDS_Address> Addresses_AddSchoolNewAsync(int schoolId) => Call<TDS_Address>(new { schoolId });
        public Task Addresses_DeleteAsync(int addressId) => Call(new { addressId });
        public Task<TDS_Address> Addresses_GetAsync(int addressId) => Call<TDS_Address>(new { addressId });
        public Task<ICollection<TDS_Address>> Addresses_ListAsync(int personId) => Call<ICollection<TDS_Address>>(new { personId });
        public Task<ICollection<TDS_Address>> Addresses_ListRecycledAsync(int personId) => Call<ICollection<TDS_Address>>(new { personId });
        public Task<ICollection<TDS_Address>> Addresses_ListSchoolRecycledAsync(int schoolId) => Call<ICollection<TDS_Address>>(new { schoolId });
        public Task<TDS_Address> Addresses_NewAsync() => Call<TDS_Address>(null);
        /// <summary>
        /// Recycle and Restore each take a single addressId and return a plain Task with no result
        /// value.
        /// </summary>
        public Task Addresses_RecycleAsync(int addressId) => Call(new { addressId });
        public Task Addresses_RestoreAsync(int addressId) => Call(new { addressId });
        /// <summary>
        /// The only call here that returns a dictionary, keyed by string; it sends no argument
        /// object.
        /// </summary>
        public Task<IDictionary<string, TDS_Address>> Addresses_SchoolListAllAsync() => Call<IDictionary<string, TDS_Address>>(null);
        public Task<ICollection<TDS_Address>> Addresses_SchoolListAsync(int schoolId) => Call<ICollection<TDS_Address>>(new { schoolId });
        public Task<ICollection<TDS_Address>> Addresses_UpdateAsync(IEnumerable<TDS_Address> addresses) => Call<ICollection<TDS_Address>>(new { addresses });
    }
}
