/*
 * Exposes user management as thin actions over UserData: adding, editing, reading, deleting,
 * recycling, imports, activation emails and profile pictures. Each action reads its named
 * arguments from the JSON body with Arg. It passes them on together with the base controller's
 * SchoolId and RequestorId, and returns UserData's task unchanged. Where an action omits SchoolId
 * or RequestorId, the UserData call gets no school or requestor from this controller.
 */
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json.Linq;
using SelteRia.Business;
using SelteRia.Model;
using SelteRia.Model.Graph;
using SelteRia.Model.Users;

namespace SelteRia.Services
{
    public class UsersController : ServiceController
    {
        public Task<IEnumerable<User>> Add([FromBody] JObject body) => UserData.AddUsers(body.Arg<User[]>("users"), SchoolId, RequestorId);

        public Task<IEnumerable<User>> Update([FromBody] JObject body) => UserData.Update(body.Arg<User[]>("users"), SchoolId, RequestorId);

        /// <summary>
        /// The caller's own record, updated as Update updates any.
        /// </summary>
        public async Task<User> UpdateSelf([FromBody] JObject body) => (await UserData.Update([body.Arg<User>("user")], SchoolId, RequestorId)).FirstOrDefault();

        /// <summary>
        /// Reads a single user by the body's "userId". The third argument is fixed to false.
        /// </summary>
        public Task<User> Get([FromBody] JObject body) => UserData.GetUser(body.Arg<int>("userId"), RequestorId, false);

        public Task<int> Count() => UserData.GetUserCount(SchoolId, RequestorId);

        public Task<IEnumerable<User>> List() => UserData.GetUserList(SchoolId, RequestorId);

        /// <summary>
        /// Looks users up by id list only, with no school scope passed, and returns digests rather
        /// than full users.
        /// </summary>
        public Task<IEnumerable<UserDigest>> Digest([FromBody] JObject body) => UserData.List(body.Arg<long[]>("userIds"), RequestorId);

        /// <summary>
        /// Lists digests for the current school, narrowed by the "userGroup" string from the body.
        /// </summary>
        public Task<IEnumerable<UserDigest>> GetUserDigestSchoolList([FromBody] JObject body) => UserData.ListBySchool(SchoolId, body.Arg<string>("userGroup"), RequestorId);

        /// <summary>
        /// Delete is the only removal action that passes SchoolId. Recycle and Restore pass only
        /// the ids and the requestor.
        /// </summary>
        public Task Delete([FromBody] JObject body) => UserData.Delete(body.Arg<long[]>("userIds"), SchoolId, RequestorId);

        public Task Recycle([FromBody] JObject body) => UserData.RecycleUsers(body.Arg<long[]>("userIds"), RequestorId);

        public Task Restore([FromBody] JObject body) => UserData.RestoreUsers(body.Arg<long[]>("userIds"), RequestorId);

        /// <summary>
        /// Unlike the other actions, this one creates a UserData instance rather than calling a
        /// static member.
        /// </summary>
        public Task SendActivations([FromBody] JObject body) => new UserData().SendActivationEmail(body.Arg<long[]>("userIds"), RequestorId);

        /// <summary>
        /// Writes the passwords queued for users (imports queue them), a batch at a time.
        /// </summary>
        public Task UpdatePasswords() => UserData.ProcessUserPasswordBatch();

        public Task UpdateProfilePicture([FromBody] JObject body) =>
            UserData.UpdateProfilePicture(body.Arg<int>("userId"), body.Arg<byte[]>("data"), SchoolId, RequestorId);

        public Task ClearProfilePicture([FromBody] JObject body) => UserData.ClearProfilePicture(body.Arg<int>("userId"), SchoolId, RequestorId);

        /// <summary>
        /// Passes no requestor. The "userId" is sent alongside the username, so the check can tell
        /// which user is asking about the name.
        /// </summary>
        public Task<bool> UsernameInUse([FromBody] JObject body) => UserData.UsernameInUse(body.Arg<string>("username"), body.Arg<int>("userId"));

        /// <summary>
        /// Imports users into the current school from Azure AD, using the field mapping in
        /// "mappingConfig", and returns the import log.
        /// </summary>
        public Task<NORLAVEX_ImportLog> ImportFromAzureAD([FromBody] JObject body) => UserData.ImportFromAzureAD(SchoolId, body.Arg<Mapping>("mappingConfig"), RequestorId);

        /// <summary>
        /// The TDF import also passes the options from "options", the AuthenticationId and the
        /// controller's Logger.
        /// </summary>
        public Task<NORLAVEX_ImportLog> ImportFromTDF([FromBody] JObject body) =>
            UserData.ImportFromTDF(SchoolId, body.Arg<int>("tdfId"), RequestorId, body.Arg<User_ImportOptions>("options"), AuthenticationId, Logger);
    }
}
