using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json.Linq;
using SelteRia.DataManagers;
using SelteRia.Model;
using static SelteRia.Model.TDS_SystemFileDetails;

namespace SelteRia.Services
{
    public class SystemIOController : ServiceController
    {
        public async Task<DOF> AddDOF([FromBody] JObject body)
        {
            var package = body.Arg<DataPackage>("dataPackage");
            return await DOFFileManager.Add(SchoolId, body.Arg<int>("folderId"), package.Data, null, null, package.Name, package.Name,
                body.Arg<FileVersion>("fileVersion"), RequestorId, AuthenticationId, Logger);
        }
    }
}
