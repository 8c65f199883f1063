using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json.Linq;
using SelteRia.Business;

namespace SelteRia.Services
{
    public class SettingsController : ServiceController
    {
        public Task<string> GetSetting([FromBody] JObject body) => SettingsData.GetSetting(SchoolId, body.Arg<string>("settingName"), RequestorId);
    }
}
