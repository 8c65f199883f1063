using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json.Linq;
using SelteRia.Business.DailyOrganiser;
using SelteRia.Model.Daily;

namespace SelteRia.Services
{
    public class OrganisersController : ServiceController
    {
        public Task<IEnumerable<Calendar>> Calendar_List() => CalendarData.GetCalendar_List(SchoolId, true, RequestorId);

        public Task<IEnumerable<Calendar>> Calendar_Add([FromBody] JObject body) =>
            CalendarData.AddCalendars(body.Arg<Calendar[]>("items"), SchoolId, null, null, RequestorId, Logger);
    }
}
