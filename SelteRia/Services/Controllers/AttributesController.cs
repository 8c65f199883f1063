using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json.Linq;

namespace SelteRia.Services
{
    /// <summary>
    /// The school's attributes (SchoolAttribute rows), read as the type asked for; a missing one reads as the type's
    /// default.
    /// </summary>
    public class AttributesController : ServiceController
    {
        public Task<bool> GetSettingBoolean([FromBody] JObject body) => SchoolAttributeData.GetAttribute(SchoolId, body.Arg<string>("name"), RequestorId, false);

        public Task<DateTime> GetSettingDate([FromBody] JObject body) => SchoolAttributeData.GetAttribute(SchoolId, body.Arg<string>("name"), RequestorId, DateTime.MinValue);

        public Task<double> GetSettingDouble([FromBody] JObject body) => SchoolAttributeData.GetAttribute(SchoolId, body.Arg<string>("name"), RequestorId, 0d);

        public Task<int> GetSettingInteger([FromBody] JObject body) => SchoolAttributeData.GetAttribute(SchoolId, body.Arg<string>("name"), RequestorId, 0);

        public Task<string> GetSettingString([FromBody] JObject body) => SchoolAttributeData.GetAttribute<string>(SchoolId, body.Arg<string>("name"), RequestorId, null);
    }
}
