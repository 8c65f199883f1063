/*
 * Organisation unit kinds; the converter makes JSON carry each member's name rather than its
 * number.
 */
using Newtonsoft.Json.Converters;
using Newtonsoft.Json;

namespace SelteRia.DBData.Primary.Model
{
    [JsonConverter(typeof(StringEnumConverter))]
    public enum OrganisationUnitType
    {
        School,
        Campus,
        YearLevel,
        Faculty,
        Department
    }
}
