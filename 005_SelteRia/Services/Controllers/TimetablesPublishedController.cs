using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json.Linq;
using SelteRia.Business;
using SelteRia.DataManagers;
using SelteRia.Model.TDArchive;
using TDArchive = SelteRia.Model.TDArchive.TDArchive;

namespace SelteRia.Services
{
    public class TimetablesPublishedController : ServiceController
    {
        public Task<IEnumerable<TDArchive>> TDArchive_ListForGroup([FromBody] JObject body) =>
            TDArchiveData.TD_ListForGroup(body.Arg<int>("groupId"), body.Arg<int>("page"), body.Arg<int>("pageSize"), RequestorId);

        /// <summary>
        /// A start date is blocked while a blocking operation holds it or a published timetable of the group has it.
        /// </summary>
        public async Task<bool> TDArchive_Blocked([FromBody] JObject body) =>
            !string.IsNullOrEmpty(await TDArchiveData.TD_CheckOverlap(SchoolId, body.Arg<int>("archiveGroupId"), [body.Arg<DateTime>("startDate")], RequestorId));

        public Task<TDArchive> TDArchive_Publish([FromBody] JObject body) =>
            Publish(body.Arg<int>("archiveGroupId"), body.Arg<PublishedTimetableInfo>("publishedTimetableInfo"), null);

        public Task<TDArchive> TDArchive_PublishOverwrite([FromBody] JObject body) =>
            Publish(body.Arg<int>("archiveGroupId"), body.Arg<PublishedTimetableInfo>("publishedTimetableInfo"), body.Arg<string>("overwriteName"));

        /// <summary>
        /// Stores the (compressed) timetable file in the school's published timetables folder, over the file named
        /// overwriteName where one is given, and archives it in the group from its start date.
        /// </summary>
        private async Task<TDArchive> Publish(int archiveGroupId, PublishedTimetableInfo info, string overwriteName)
        {
            int folderId = int.Parse(await SettingsData.GetSetting(SchoolId, "publishedTimetablesFolder", RequestorId));
            var file = await TDFFileManager.AddCompressed(SchoolId, folderId, info.Data.Data, info.Data.Name, info.Data.Name, info.Version ?? default,
                RequestorId, AuthenticationId, Logger, overwriteName);
            var archive = new TDArchive { TDFID = file.ID, ArchiveGroupID = archiveGroupId, StartDate = info.StartDate, Comments = info.Comment };
            return (await TDArchiveData.TD_Add(SchoolId, [archive], RequestorId, overwriteName != null)).First();
        }
    }
}
