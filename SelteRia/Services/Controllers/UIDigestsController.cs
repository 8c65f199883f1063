using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json.Linq;
using SelteRia.Business;
using PreferenceFileData = SelteRia.Business.WebPreferences.FileData;

namespace SelteRia.Services
{
    /// <summary>
    /// Digests of the school's lists, for a client to tell whether a list changed since it last read it (001 UIDigestsClient).
    /// </summary>
    public class UIDigestsController : ServiceController
    {
        public Task<string> CMFiles() => PreferenceFileData.CMFileDigest(SchoolId, RequestorId, AuthenticationId);
        public Task<string> FolderDigest([FromBody] JObject body) => SystemIO.FolderDigest(SchoolId, body.Arg<int>("folderId"));
        public Task<string> OrganiserDigest() => SystemIO.OrganiserDigest(SchoolId);
        public Task<string> PMFiles() => PreferenceFileData.PMFileDigest(SchoolId, RequestorId, AuthenticationId);
        public Task<string> PublishedTimetableDigest() => SystemIO.PublishedTimetableDigest(SchoolId);
        public Task<string> TimetableDigest() => SystemIO.TimetableDigest(SchoolId);
        public Task<string> UsersDigest() => UserData.GetUserDigest(SchoolId, RequestorId);
    }
}
