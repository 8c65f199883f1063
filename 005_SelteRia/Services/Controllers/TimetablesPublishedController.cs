using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json.Linq;
using SelteRia.Business;
using SelteRia.Model.TDArchive;
using TDArchive = SelteRia.Model.TDArchive.TDArchive;

namespace SelteRia.Services
{
    public class TimetablesPublishedController : ServiceController
    {
        public Task<IEnumerable<TDArchive>> TDArchive_ListForGroup([FromBody] JObject body) =>
            TDArchiveData.TD_ListForGroup(body.Arg<int>("groupId"), body.Arg<int>("page"), body.Arg<int>("pageSize"), RequestorId);

        public Task<bool> TDArchive_Blocked([FromBody] JObject body) =>
            TDArchiveData.TD_Blocked(SchoolId, body.Arg<int>("archiveGroupId"), body.Arg<DateTime>("startDate"), RequestorId);

        public Task<TDArchive> TDArchive_Publish([FromBody] JObject body) =>
            TDArchiveData.TD_Publish(SchoolId, body.Arg<int>("archiveGroupId"), body.Arg<PublishedTimetableInfo>("publishedTimetableInfo"), RequestorId, AuthenticationId, Logger);

        public Task<TDArchive> TDArchive_PublishOverwrite([FromBody] JObject body) =>
            TDArchiveData.TD_PublishOverwrite(SchoolId, body.Arg<int>("archiveGroupId"), body.Arg<string>("overwriteName"), body.Arg<PublishedTimetableInfo>("publishedTimetableInfo"), RequestorId, AuthenticationId, Logger);
    }
}
