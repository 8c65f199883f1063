// Generated from the operations BrataZo.Client calls; route and wire format: ServiceClientBase.cs.
namespace BrataZo.Services
{
    /// <summary>
    /// Each method forwards straight to the inherited Call and returns its task without awaiting
    /// it, so an exception Call throws before handing back a task surfaces at the call site rather
    /// than on await. Arguments travel as an anonymous object whose member names are copied from
    /// the parameter names, so renaming a parameter also renames the member Call receives.
    /// </summary>
    public class PhoneNumbersClient : ServiceClientBase
    {
        /// <summary>
        /// The name string given to the base constructor is the only per-class value; every method
        /// below shares it.
        /// </summary>
        public PhoneNumbersClient() : base("PhoneNumbers") { }

        public Task<ICollection<NORLAVEX_Number>> PhoneNumbers_AddAsync(int personId, IEnumerable<NORLAVEX_Number> numbers) => Call<ICollection<NORLAVEX_Number>>(new { personId, numbers });
        /// <summary>
        /// The result is declared nullable, so callers must be ready for a null number instead of
        /// assuming one came back.
        /// </summary>
        public Task<NORLAVEX_Number?> PhoneNumbers_AddNewAsync(int personId) => Call<NORLAVEX_Number?>(new { personId });
        public Task PhoneNumbers_DeleteAsync(int numberId) => Call(new { numberId });
        /// <summary>
        /// Nullable like the add-new result above, whereas the no-argument variant below declares a
        /// non-null number.
        /// </summary>
        public Task<NORLAVEX_Number?> PhoneNumbers_GetAsync(int numberId) => Call<NORLAVEX_Number?>(new { numberId });
        public Task<ICollection<NORLAVEX_Number>> PhoneNumbers_ListAsync(int personId) => Call<ICollection<NORLAVEX_Number>>(new { personId });
        public Task<ICollection<NORLAVEX_Number>> PhoneNumbers_ListRecycledAsync(int personId) => Call<ICollection<NORLAVEX_Number>>(new { personId });
        /// <summary>
        /// No argument object is sent: Call gets null rather than an empty anonymous object.
        /// </summary>
        public Task<NORLAVEX_Number> PhoneNumbers_NewAsync() => Call<NORLAVEX_Number>(null);
        public Task PhoneNumbers_RecycleAsync(int numberId) => Call(new { numberId });
        public Task PhoneNumbers_RestoreAsync(int numberId) => Call(new { numberId });
        public Task<ICollection<NORLAVEX_Number>> PhoneNumbers_UpdateAsync(IEnumerable<NORLAVEX_Number> numbers) => Call<ICollection<NORLAVEX_Number>>(new { numbers });
    }
}
