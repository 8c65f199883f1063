// Generated from the operations BrataZo.Client calls; route and wire format: ServiceClientBase.cs.
namespace BrataZo.Services
{
    /// <summary>
    /// The typed getters all send a single name property and differ only in the result type given
    /// to Call, so the same name can be requested as bool, DateTimeOffset, double, int or string.
    /// </summary>
    public class AttributesClient : ServiceClientBase
    {
        public AttributesClient() : base("Attributes") { }

        public Task<bool> Attributes_GetSettingBooleanAsync(string name) => Call<bool>(new { name });
        public Task<DateTimeOffset> Attributes_GetSettingDateAsync(string name) => Call<DateTimeOffset>(new { name });
        public Task<double> Attributes_GetSettingDoubleAsync(string name) => Call<double>(new { name });
        public Task<int> Attributes_GetSettingIntegerAsync(string name) => Call<int>(new { name });
        public Task<string> Attributes_GetSettingStringAsync(string name) => Call<string>(new { name });
        public Task Attributes_RemoveSettingAsync(string name) => Call(new { name });
        /// <summary>
        /// value is typed object, so the argument object holds whatever runtime value the caller
        /// passes.
        /// </summary>
        public Task Attributes_SaveAttributeAsync(string name, object value) => Call(new { name, value });
    }
}
