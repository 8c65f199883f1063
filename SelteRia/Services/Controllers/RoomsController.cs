/*
 * Maps room endpoints onto RoomData and scopes every call by SchoolId. Add and update take arrays
 * of Room, while archive and delete take arrays of ids.
 */
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json.Linq;
using SelteRia.Business;
using SelteRia.DBData.Primary.Model;
using SelteRia.Model;

namespace SelteRia.Services
{
    public class RoomsController : ServiceController
    {
        public Task<IEnumerable<Room>> Add([FromBody] JObject body) => RoomData.AddRoom(body.Arg<Room[]>("rooms"), SchoolId, RequestorId);

        /// <summary>
        /// Archive and Delete both read the room ids from the body key subjectIds, so clients must
        /// send them under that name.
        /// </summary>
        public Task Archive([FromBody] JObject body) => RoomData.ArchiveRooms(body.Arg<int[]>("subjectIds"), SchoolId, RequestorId);

        public Task<IEnumerable<Room>> Archives() => RoomData.GetRoomArchives(SchoolId, RequestorId);

        public Task<int> Count() => RoomData.CountRoom(SchoolId, RequestorId);

        public Task Delete([FromBody] JObject body) => RoomData.DeleteRooms(body.Arg<int[]>("subjectIds"), SchoolId, RequestorId);

        /// <summary>
        /// This passes tdfId with AuthenticationId and Logger, and returns the NORLAVEX_ImportLog
        /// that RoomData.ImportFromTDF gives back.
        /// </summary>
        public Task<NORLAVEX_ImportLog> ImportFromTDF([FromBody] JObject body) =>
            RoomData.ImportFromTDF(SchoolId, body.Arg<int>("tdfId"), RequestorId, AuthenticationId, Logger);

        public Task<IEnumerable<Room>> List() => RoomData.GetRoomList(SchoolId, RequestorId);

        /// <summary>The client names the room's id userId.</summary>
        public Task<bool> RoomCodeInUse([FromBody] JObject body) => RoomData.CodeInUse(body.Arg<string>("code"), body.Arg<int>("userId"), SchoolId);

        public Task<IEnumerable<Room>> Update([FromBody] JObject body) => RoomData.UpdateRoom(body.Arg<Room[]>("rooms"), SchoolId, RequestorId);
    }
}
