using System.Collections.Generic;
using System.Linq;

namespace ActivateSoftware.SAML
{
    public class ResponseDigest
    {
        /// <summary>
        /// The Type of response
        /// Should always be "response"
        /// </summary>
        public string Type { get; set; }

        /// <summary>
        /// The ID of the response that has been generated
        /// </summary>
        public string ID { get; set; }

        /// <summary>
        /// The Status of the log in attempt
        /// </summary>
        public ResponseStatus Status { get; set; }

        /// <summary>
        /// The array of claims returned from the log in attempt
        /// </summary>
        public ICollection<Attribute> Attributes { get; set; }

        /// <summary>
        /// Gets an attribute from the Response's claims array [if it exists]
        /// </summary>
        /// <param name="name">The name of the attribute to retrieve, the array will be filtered to retrieve all Attributes ending with this.</param>
        /// <returns></returns>
        public string GetAttribute(string name)
        {
            // Suffix match, so a full claim URI ending in the name also matches. The first match
            // wins when several share the suffix. Throws if Attributes is null or any Name is
            // null.
            return this.Attributes.Where(a => a.Name.EndsWith(name)).Select(a => a.Value).FirstOrDefault();
        }
        /// <summary>
        /// An enumeration of the Statuses that a Response's Status is allowed to be.
        /// </summary>
        public enum ResponseStatus
        {
            /// <summary>
            /// The response was a success, a user has been logged in.
            /// </summary>
            Success = 0,

            /// <summary>
            /// The service provider did not give the correct information for the log in attempt ot complete.
            /// </summary>
            Requester = 1,

            /// <summary>
            /// The service provider did not respond in an expected manner.
            /// </summary>
            Responder = 2,

            /// <summary>
            /// There was a miss match of versions between the service and receipient
            /// </summary>
            VersionMismatch = 3,

            /// <summary>
            /// Values 4 to 22 are the SAML 2.0 second-level status codes; SetStatus maps each URN
            /// to the member of the same name.
            /// </summary>
            AuthnFailed = 4,

            InvalidAttrNameOrValue = 5,

            InvalidNameIDPolicy = 6,

            NoAuthnContext = 7,

            NoAvailableIDP = 8,

            NoPassive = 9,

            NoSupportedIDP = 10,

            PartialLogout = 11,

            ProxyCountExceeded = 12,

            RequestDenied = 13,

            RequestUnsupported = 14,

            RequestVersionDeprecated = 15,

            RequestVersionTooHigh = 16,

            RequestVersionTooLow = 17,

            ResourceNotRecognized = 18,

            TooManyResponses = 19,

            UnknownAttrProfile = 20,

            UnknownPrincipal = 21,

            UnsupportedBinding = 22,
        }

        /// <summary>
        /// Method to set the status on the digest based off the StatusCode string value
        /// </summary>
        /// <param name="statusCode">The Status code returned from the AoTH service as part of the response.</param>
        public void SetStatus(string statusCode)
        {
            // Matching is exact and case-sensitive. An unknown or null code sets Status to
            // Responder, a failure status.
            switch (statusCode)
            {
                case "urn:oasis:names:tc:SAML:2.0:status:Success":
                    this.Status = ResponseStatus.Success;
                    break;
                case "urn:oasis:names:tc:SAML:2.0:status:Requester":
                    this.Status = ResponseStatus.Requester;
                    break;
                case "urn:oasis:names:tc:SAML:2.0:status:Responder":
                    this.Status = ResponseStatus.Responder;
                    break;
                case "urn:oasis:names:tc:SAML:2.0:status:VersionMismatch":
                    this.Status = ResponseStatus.VersionMismatch;
                    break;
                case "urn:oasis:names:tc:SAML:2.0:status:AuthnFailed":
                    this.Status = ResponseStatus.AuthnFailed;
                    break;
                case "urn:oasis:names:tc:SAML:2.0:status:InvalidAttrNameOrValue":
                    this.Status = ResponseStatus.InvalidAttrNameOrValue;
                    break;
                case "urn:oasis:names:tc:SAML:2.0:status:InvalidNameIDPolicy":
                    this.Status = ResponseStatus.InvalidNameIDPolicy;
                    break;
                case "urn:oasis:names:tc:SAML:2.0:status:NoAuthnContext":
                    this.Status = ResponseStatus.NoAuthnContext;
                    break;
                case "urn:oasis:names:tc:SAML:2.0:status:NoAvailableIDP":
                    this.Status = ResponseStatus.NoAvailableIDP;
                    break;
                case "urn:oasis:names:tc:SAML:2.0:status:NoPassive":
                    this.Status = ResponseStatus.NoPassive;
                    break;
                case "urn:oasis:names:tc:SAML:2.0:status:NoSupportedIDP":
                    this.Status = ResponseStatus.NoSupportedIDP;
                    break;
                case "urn:oasis:names:tc:SAML:2.0:status:PartialLogout":
                    this.Status = ResponseStatus.PartialLogout;
                    break;
                case "urn:oasis:names:tc:SAML:2.0:status:ProxyCountExceeded":
                    this.Status = ResponseStatus.ProxyCountExceeded;
                    break;
                case "urn:oasis:names:tc:SAML:2.0:status:RequestDenied":
                    this.Status = ResponseStatus.RequestDenied;
                    break;
                case "urn:oasis:names:tc:SAML:2.0:status:RequestUnsupported":
                    this.Status = ResponseStatus.RequestUnsupported;
                    break;
                case "urn:oasis:names:tc:SAML:2.0:status:RequestVersionDeprecated":
                    this.Status = ResponseStatus.RequestVersionDeprecated;
                    break;
                case "urn:oasis:names:tc:SAML:2.0:status:RequestVersionTooHigh":
                    this.Status = ResponseStatus.RequestVersionTooHigh;
                    break;
                case "urn:oasis:names:tc:SAML:2.0:status:RequestVersionTooLow":
                    this.Status = ResponseStatus.RequestVersionTooLow;
                    break;
                case "urn:oasis:names:tc:SAML:2.0:status:ResourceNotRecognized":
                    this.Status = ResponseStatus.ResourceNotRecognized;
                    break;
                case "urn:oasis:names:tc:SAML:2.0:status:TooManyResponses":
                    this.Status = ResponseStatus.TooManyResponses;
                    break;
                case "urn:oasis:names:tc:SAML:2.0:status:UnknownAttrProfile":
                    this.Status = ResponseStatus.UnknownAttrProfile;
                    break;
                case "urn:oasis:names:tc:SAML:2.0:status:UnknownPrincipal":
                    this.Status = ResponseStatus.UnknownPrincipal;
                    break;
                case "urn:oasis:names:tc:SAML:2.0:status:UnsupportedBinding":
                    this.Status = ResponseStatus.UnsupportedBinding;
                    break;
                default:
                    this.Status = ResponseStatus.Responder;
                    break;
            }
        }
    }
}
