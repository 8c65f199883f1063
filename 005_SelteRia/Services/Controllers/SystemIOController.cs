using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json.Linq;
using SelteRia.Business;
using SelteRia.Model;
using static SelteRia.Model.TDS_SystemFileDetails;

namespace SelteRia.Services
{
    public class SystemIOController : ServiceController
    {
        public Task<DOF> AddDOF([FromBody] JObject body) =>
            SystemIO.AddDOF(SchoolId, body.Arg<int>("folderId"), body.Arg<FileVersion>("fileVersion"), body.Arg<DataPackage>("dataPackage"), RequestorId, AuthenticationId, Logger);
    }
}
