/*
 * Manages the school's archive groups through FolderData: add, get, count linked TDF files, list,
 * build a new one, recycle and update. Each action reads its id or group from the JSON body with
 * Arg and passes RequestorId and, where the call is school-wide, SchoolId.
 */
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json.Linq;
using SelteRia.Business;
using SelteRia.Model;

namespace SelteRia.Services
{
    public class TimetablesGroupsController : ServiceController
    {
        /// <summary>
        /// Add and Update take one TDS_ArchiveGroup under "archiveGroup", not an array.
        /// </summary>
        public Task<TDS_ArchiveGroup> ArchiveGroup_Add([FromBody] JObject body) =>
            FolderData.AddArchiveGroup(body.Arg<TDS_ArchiveGroup>("archiveGroup"), SchoolId, RequestorId);

        public Task<TDS_ArchiveGroup> ArchiveGroup_Get([FromBody] JObject body) =>
            FolderData.GetArchiveGroup(body.Arg<int>("archiveGroupId"), RequestorId);

        /// <summary>
        /// Returns one int for the group in "archiveGroupId", scoped by SchoolId.
        /// </summary>
        public Task<int> ArchiveGroup_LinkedTdfFileCounts([FromBody] JObject body) =>
            FolderData.GetArchiveGroupLinkedTdfFileCounts(body.Arg<int>("archiveGroupId"), SchoolId);

        public Task<IEnumerable<TDS_ArchiveGroup>> ArchiveGroup_List() =>
            FolderData.GetArchiveGroupList(SchoolId, RequestorId);

        /// <summary>
        /// Reads no body; the new group is built synchronously from SchoolId and RequestorId.
        /// </summary>
        public TDS_ArchiveGroup ArchiveGroup_New() =>
            FolderData.GetNewArchiveGroup(SchoolId, RequestorId);

        /// <summary>
        /// Recycles a single group by "archiveGroupId".
        /// </summary>
        public Task ArchiveGroup_Recycle([FromBody] JObject body) =>
            FolderData.RecycleArchiveGroup(body.Arg<int>("archiveGroupId"), RequestorId);

        public Task ArchiveGroup_Update([FromBody] JObject body) =>
            FolderData.UpdateArchiveGroup(body.Arg<TDS_ArchiveGroup>("archiveGroup"), RequestorId);
    }
}
