/*
 * Exposes reading and disabling a user's two-factor configuration, and checking a password, with
 * the user id or password details taken from the body.
 */
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json.Linq;
using SelteRia.Business;
using SelteRia.Model;
using UserTwoFactor = SelteRia.DBData.Authentication.Model.UserTwoFactor;

namespace SelteRia.Services
{
    public class SecurityController : ServiceController
    {
        public Task<UserTwoFactor> GetUserTwoFactorConfig([FromBody] JObject body) => AuthenticationData.GetUserTwoFactor(body.Arg<int>("userId"), RequestorId);

        public Task DisableUserTwoFactorConfig([FromBody] JObject body) => AuthenticationData.DisableTwoFactor(body.Arg<int>("userId"), RequestorId);

        /// <summary>
        /// The public action only reads "passwordValidateSet". The private overload of the same
        /// name, chosen by its PasswordValidateSet parameter, unpacks it into
        /// UserData.ValidatePassword with SchoolId, and its list of ints is returned unchanged.
        /// </summary>
        public Task<IEnumerable<int>> ValidatePassword([FromBody] JObject body) => ValidatePassword(body.Arg<PasswordValidateSet>("passwordValidateSet"));

        private Task<IEnumerable<int>> ValidatePassword(PasswordValidateSet set) =>
            UserData.ValidatePassword(SchoolId, set.Password, set.Username, set.FirstName, set.LastName, RequestorId);
    }
}
