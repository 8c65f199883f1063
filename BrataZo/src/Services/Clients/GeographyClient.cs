// Generated from the operations BrataZo.Client calls; route and wire format: ServiceClientBase.cs.
namespace BrataZo.Services
{
    /// <summary>
    /// Country and state lookups keyed by int ids. The name lookups return plain strings, and
    /// GetCountryCode returns an int rather than a string.
    /// </summary>
    public class GeographyClient : ServiceClientBase
    {
        public GeographyClient() : base("Geography") { }

        public Task<int> Geography_GetCountryCodeAsync(int countryId) => Call<int>(new { countryId });
        public Task<ICollection<TDS_Country>> Geography_GetCountryListAsync() => Call<ICollection<TDS_Country>>(null);
        public Task<string> Geography_GetCountryNameAsync(int countryId) => Call<string>(new { countryId });
        /// <summary>
        /// GetStateListAll passes null and returns state collections grouped in one dictionary
        /// keyed by string. GetStateList instead needs a countryId for each call.
        /// </summary>
        public Task<IDictionary<string, ICollection<TDS_State>>> Geography_GetStateListAllAsync() => Call<IDictionary<string, ICollection<TDS_State>>>(null);
        public Task<ICollection<TDS_State>> Geography_GetStateListAsync(int countryId) => Call<ICollection<TDS_State>>(new { countryId });
        public Task<string> Geography_GetStateNameAsync(int stateId) => Call<string>(new { stateId });
    }
}
