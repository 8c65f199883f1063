/*
 * Holds the parsed outcome of one SAML message, so callers can check success and read attribute
 * values without touching the XML schema types. SamlHelper fills it in two ways. Authentication
 * digests carry the assertion's subject NameID as ID plus its flattened attributes. Logout digests
 * carry the LogoutResponse's own ID and null Attributes. In both cases SamlHelper then calls
 * SetStatus with the message's top-level status code, and GetAttribute only works on digests whose
 * Attributes list is set.
 */
using System;
using System.Xml.Serialization;
using System.Collections.Generic;
using System.Linq;

namespace ZenvaFen.Security.SAML
{
    /// <summary>
    /// Holds a parsed sign-in response: its type, ID, status and attributes.
    /// </summary>
    public class ResponseDigest
    {
        /// <summary>
        /// One member per SAML 2.0 status code name handled by SetStatus; Success is first, so it
        /// is also the default value.
        /// </summary>
        public enum ResponseStatus {
            /// <summary>
            /// Success is member zero, so a new digest reports success until SetStatus runs.
            /// SetStatus maps each URN to a member by name, so reordering members changes only
            /// their numeric values, not the mapping.
            /// </summary>
            Success,
            Requester,
            Responder,
            VersionMismatch,
            AuthnFailed,
            InvalidAttrNameOrValue,
            InvalidNameIDPolicy,
            NoAuthnContext,
            NoAvailableIDP,
            NoPassive,
            NoSupportedIDP,
            PartialLogout,
            ProxyCountExceeded,
            RequestDenied,
            RequestUnsupported,
            RequestVersionDeprecated,
            RequestVersionTooHigh,
            RequestVersionTooLow,
            ResourceNotRecognized,
            TooManyResponses,
            UnknownAttrProfile,
            UnknownPrincipal,
            UnsupportedBinding
        }

        /// <summary>
        /// SamlHelper sets "Assertion" for authentication digests and "Logout" for logout digests.
        /// </summary>
        public string Type { get; set; }
        /// <summary>
        /// For assertion digests this is the subject NameID value, or an empty string when the
        /// subject has none. For logout digests it is the response ID. SamlHelper.GetNameID hashes
        /// this value for NameID formats it does not recognise.
        /// </summary>
        public string ID { get; set; }
        /// <summary>
        /// Left at Success, the default, until SetStatus is called, so code that builds a digest by
        /// hand must set it explicitly.
        /// </summary>
        public ResponseStatus Status { get; set; }
        /// <summary>
        /// Each entry holds one SAML attribute. When the attribute had several values,
        /// GetAssertionAttributes joins them with commas into the single Value. Logout digests
        /// leave this null.
        /// </summary>
        public ICollection<Attribute> Attributes { get; set; }

        /// <summary>
        /// Matches by suffix, so "mail" finds "urn:x:mail" and also "email"; the first match in
        /// collection order wins. Returns null when nothing matches, and throws if Attributes is
        /// null.
        /// </summary>
        public string GetAttribute(string name) {
            // EndsWith here is culture-sensitive and case-sensitive, so "Mail" does not find
            // "urn:x:mail". An attribute whose Name is null makes the lambda throw
            // NullReferenceException.
            return Attributes.Where(a => a.Name.EndsWith(name)).Select(a => a.Value).FirstOrDefault();
        }

        /// <summary>
        /// Compares the full status URN exactly and case-sensitively. An unknown, null or
        /// differently cased code sets Status to Responder, a failure status.
        /// </summary>
        public void SetStatus(string statusCode) {
            // SamlHelper passes only the top-level StatusCode value, so second-level codes in the
            // list reach this method only when a caller passes them in directly.
            switch (statusCode) {
                case "urn:oasis:names:tc:SAML:2.0:status:Success":
                    Status = ResponseStatus.Success;
                    break;
                case "urn:oasis:names:tc:SAML:2.0:status:Requester":
                    Status = ResponseStatus.Requester;
                    break;
                case "urn:oasis:names:tc:SAML:2.0:status:Responder":
                    Status = ResponseStatus.Responder;
                    break;
                case "urn:oasis:names:tc:SAML:2.0:status:VersionMismatch":
                    Status = ResponseStatus.VersionMismatch;
                    break;
                case "urn:oasis:names:tc:SAML:2.0:status:AuthnFailed":
                    Status = ResponseStatus.AuthnFailed;
                    break;
                case "urn:oasis:names:tc:SAML:2.0:status:InvalidAttrNameOrValue":
                    Status = ResponseStatus.InvalidAttrNameOrValue;
                    break;
                case "urn:oasis:names:tc:SAML:2.0:status:InvalidNameIDPolicy":
                    Status = ResponseStatus.InvalidNameIDPolicy;
                    break;
                case "urn:oasis:names:tc:SAML:2.0:status:NoAuthnContext":
                    Status = ResponseStatus.NoAuthnContext;
                    break;
                case "urn:oasis:names:tc:SAML:2.0:status:NoAvailableIDP":
                    Status = ResponseStatus.NoAvailableIDP;
                    break;
                case "urn:oasis:names:tc:SAML:2.0:status:NoPassive":
                    Status = ResponseStatus.NoPassive;
                    break;
                case "urn:oasis:names:tc:SAML:2.0:status:NoSupportedIDP":
                    Status = ResponseStatus.NoSupportedIDP;
                    break;
                case "urn:oasis:names:tc:SAML:2.0:status:PartialLogout":
                    Status = ResponseStatus.PartialLogout;
                    break;
                case "urn:oasis:names:tc:SAML:2.0:status:ProxyCountExceeded":
                    Status = ResponseStatus.ProxyCountExceeded;
                    break;
                case "urn:oasis:names:tc:SAML:2.0:status:RequestDenied":
                    Status = ResponseStatus.RequestDenied;
                    break;
                case "urn:oasis:names:tc:SAML:2.0:status:RequestUnsupported":
                    Status = ResponseStatus.RequestUnsupported;
                    break;
                case "urn:oasis:names:tc:SAML:2.0:status:RequestVersionDeprecated":
                    Status = ResponseStatus.RequestVersionDeprecated;
                    break;
                case "urn:oasis:names:tc:SAML:2.0:status:RequestVersionTooHigh":
                    Status = ResponseStatus.RequestVersionTooHigh;
                    break;
                case "urn:oasis:names:tc:SAML:2.0:status:RequestVersionTooLow":
                    Status = ResponseStatus.RequestVersionTooLow;
                    break;
                case "urn:oasis:names:tc:SAML:2.0:status:ResourceNotRecognized":
                    Status = ResponseStatus.ResourceNotRecognized;
                    break;
                case "urn:oasis:names:tc:SAML:2.0:status:TooManyResponses":
                    Status = ResponseStatus.TooManyResponses;
                    break;
                case "urn:oasis:names:tc:SAML:2.0:status:UnknownAttrProfile":
                    Status = ResponseStatus.UnknownAttrProfile;
                    break;
                case "urn:oasis:names:tc:SAML:2.0:status:UnknownPrincipal":
                    Status = ResponseStatus.UnknownPrincipal;
                    break;
                case "urn:oasis:names:tc:SAML:2.0:status:UnsupportedBinding":
                    Status = ResponseStatus.UnsupportedBinding;
                    break;
                // Falling back to Responder, not Success, means any digest with an unexpected code
                // reads as failed.
                default:
                    Status = ResponseStatus.Responder;
                    break;
            }
        }

    }
}
