/*
 * Carries the outcome of an authentication attempt back to a caller: session and authentication
 * identifiers, the result code, the two-factor type and admin flags. The user and school entities
 * travel with it but are not data members. A legacy variant sends the result as plain integers,
 * and AuthenticationSet pairs a token with stored session details.
 */
using System;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using SelteRia.DBData.Authentication.Model;

namespace SelteRia.Model
{
    [DataContract]
    public class AuthenticationResponse
    {
        [DataMember]
        public Guid SessionIdentifier { set; get; }

        [DataMember]
        public Guid AuthenticationIdentifier { get; set; }

        [DataMember]
        public ResponseType Response { set; get; }

        [DataMember]
        public UserTwoFactor.TwoFactorTypes TwoFactorType { set; get; }

        [DataMember]
        public bool IsAdmin { set; get; }

        [DataMember]
        public bool IsSystemAdmin { set; get; }

        /// <summary>
        /// These have no [DataMember] and can be set only inside the assembly, so DataContract
        /// serialization leaves the user and school out.
        /// </summary>
        public DBData.Authentication.Model.User User { get; internal set; }
        public School School { get; internal set; }

        public AuthenticationResponse()
        {
            // The zero value of ResponseType is Success, so Response is set to Unset here; a
            // response that is never filled in does not read as a success.
            SessionIdentifier = Guid.Empty;
            AuthenticationIdentifier = Guid.Empty;
            Response = ResponseType.Unset;
            IsAdmin = false;
        }

        /// <summary>
        /// Newtonsoft writes these as names, so 7 goes out as "TwoFactorRequired"; renaming a
        /// member changes the JSON value, while renumbering does not.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public enum ResponseType
        {
            Success = 0,
            IncorrectUsernamePassword = 1,
            AccountDeactivated = 2,
            NoSystemAccess = 3,
            Unset = 4,
            Timeout = 5,
            Locked = 6,
            TwoFactorRequired = 7,
            TwoFactorIncorrect = 8,
            NoValidSubscription = 9,
            ResetPassword = 10,
            AddSecondFactor = 11,
            DatabaseMigration = 12
        }

        public enum RequestType
        {
            Internal = 0,
            Credentials = 1,
            Fido2 = 2
        }


    }

    [DataContract]
    public class AuthenticationResponseLegacy
    {
        [DataMember]
        public Guid SessionIdentifier { set; get; }

        [DataMember]
        public int Response { set; get; }

        [DataMember]
        public int TwoFactorType { set; get; }

        [DataMember]
        public bool IsAdmin { set; get; }

        [DataMember]
        public bool IsSystemAdmin { set; get; }

        public AuthenticationResponseLegacy()
        {
            SessionIdentifier = Guid.Empty;
            Response = 0;
            IsAdmin = false;
        }
    }

    public class AuthenticationSet
    {
        public Guid AuthenticationToken { set; get; }

        public DBData.Primary.SPModels.CORE_GetSessionDetails SessionInfo { set; get; }

        public AuthenticationSet()
        {

        }
    }
}
