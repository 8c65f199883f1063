using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json.Linq;
using SelteRia.Business;
using SelteRia.Model;

namespace SelteRia.Services
{
    public class TimetablesGroupsController : ServiceController
    {
        public Task<IEnumerable<TDS_ArchiveGroup>> ArchiveGroup_List() => FolderData.GetArchiveGroupList(SchoolId, RequestorId);

        public Task<TDS_ArchiveGroup> ArchiveGroup_Add([FromBody] JObject body) => FolderData.AddArchiveGroup(body.Arg<TDS_ArchiveGroup>("archiveGroup"), SchoolId, RequestorId);
    }
}
