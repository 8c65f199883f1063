/*
 * Widget kinds, written to and read from JSON by name through Newtonsoft's string enum converter.
 */
using Newtonsoft.Json.Converters;
using Newtonsoft.Json;

namespace SelteRia.DBData.Primary.Model
{
    [JsonConverter(typeof(StringEnumConverter))]
    public enum WidgetType
    {
        Contacts,
        Urls,
        Files,
        Activities
    }
}
