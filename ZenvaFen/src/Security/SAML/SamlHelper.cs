/*
 * Builds, encodes, signs, decodes and checks SAML 2.0 messages for both sides of a sign-in:
 * service-provider requests and response parsing, identity-provider request parsing and signed
 * replies. Outgoing objects are serialized with fixed prefixes, optionally signed by SignNodes,
 * then Base64-encoded (optionally deflated) into URLs or form fields. Incoming text goes through
 * Base64Decode, XmlSerializer, then signature, fingerprint, version, age and path checks that
 * mostly throw on failure. Settings are read through Settings.Settings at call time. The class
 * holds no fields, but SignNodes removes the signing certificate from the machine store and
 * disposes it, so that object cannot be reused.
 */
using System;
using System.Xml;
using System.IO;
using System.Text;
using System.Linq;
using System.Web;
using System.Xml.Serialization;
using System.Xml.Linq;
using System.Threading.Tasks;
using System.IO.Compression;
using System.Net;
using System.Text.RegularExpressions;
using ZenvaFen.Security.SAML.Schemas;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using ZenvaFen.Extensions;
using ZenvaFen.Settings;
using System.Security;
using System.Collections.Generic;
using System.Security.Principal;
using System.Net.Http;
using System.Security.Cryptography.Xml;
using ZenvaFen.Security.Errors;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

namespace ZenvaFen.Security.SAML {
    public static class SamlHelper {
        /// <summary>
        /// Produces service-provider metadata whose entityID is appPath and whose single HTTP-POST
        /// consumer is appPath + "/saml", so appPath "X" gives the consumer "X/saml". The
        /// organisation and contact values are fixed, and all four requested attributes are marked
        /// required.
        /// </summary>
        public static string GetSPMetadataInfo(string appPath) {
            var descriptor = new EntityDescriptorType {
                entityID = appPath,
                Organization = new OrganizationType {
                    OrganizationName = new localizedNameType[] { new localizedNameType { lang = "en", Value = "Sample Scheduling Company" } },
                    OrganizationDisplayName = new localizedNameType[] { new localizedNameType { lang = "en", Value = "Sample Scheduling Company" } },
                    OrganizationURL = new localizedURIType[] { new localizedURIType { lang = "en", Value = "http://www.scheduling-company.example" } }
                },
                ContactPerson = new ContactType[] { new ContactType { SurName = "SAML SP Support", EmailAddress = new string[] { "support@scheduling-company.example" } } },
                Items = new object[] {
                    new SPSSODescriptorType {
                        AuthnRequestsSigned = true, 
                        WantAssertionsSigned = true, 
                        protocolSupportEnumeration = new string[] { "urn:oasis:names:tc:SAML:2.0:protocol" }, 
                        NameIDFormat = new string[] { "urn:oasis:names:tc:SAML:2.0:nameid-format:emailAddress" }, 
                        AssertionConsumerService = new IndexedEndpointType[] { new IndexedEndpointType { Binding = "urn:oasis:names:tc:SAML:2.0:bindings:HTTP-POST", Location = appPath + "/saml", index = 0, isDefault = true } },
                        AttributeConsumingService = new AttributeConsumingServiceType[] { 
                            new AttributeConsumingServiceType {
                                index = 1, isDefault = true,
                                ServiceName = new localizedNameType[] { new localizedNameType { lang = "en", Value = "Timetabling Datastore" } },
                                RequestedAttribute = new RequestedAttributeType[] { 
                                    new RequestedAttributeType { FriendlyName = "Full Name", Name = "name", NameFormat = "urn:oasis:names:tc:SAML:2.0:attrname-format:basic", isRequired = true },
                                    new RequestedAttributeType { FriendlyName = "Given Name", Name = "givenname", NameFormat = "urn:oasis:names:tc:SAML:2.0:attrname-format:basic", isRequired = true },
                                    new RequestedAttributeType { FriendlyName = "Family Name", Name = "surname", NameFormat = "urn:oasis:names:tc:SAML:2.0:attrname-format:basic", isRequired = true },
                                    new RequestedAttributeType { FriendlyName = "Email Address", Name = "emailaddress", NameFormat = "urn:oasis:names:tc:SAML:2.0:attrname-format:basic", isRequired = true }
                                }
                            } 
                        }
                    }
                }
            };
            // Unlike SAMLTypeToXmlString, no XmlSerializerNamespaces are passed, so the prefixes
            // come from the schema types' own attributes.
            var serializer = new System.Xml.Serialization.XmlSerializer(typeof(EntityDescriptorType));

            using (var sww = new StringWriter()) {
                // Serialize response & write to output
                serializer.Serialize(sww, descriptor);
                // Closing the StringWriter does not clear its buffer, so ToString still returns
                // the text. The later Dispose from the using block has no further effect.
                sww.Close();
                return sww.ToString();
            }
        }
        /// <summary>
        /// Same shape as GetSPMetadataInfo, but the NameID format is persistent and the consumer is
        /// appPath + "/unsecuredpages/samlresponse.aspx". The descriptor item is also an
        /// SPSSODescriptorType.
        /// </summary>
        public static string GetIDPMetadataInfo(string appPath) {
            var descriptor = new EntityDescriptorType {
                entityID = appPath,
                Organization = new OrganizationType {
                    OrganizationName = new localizedNameType[] { new localizedNameType { lang = "en", Value = "Sample Scheduling Company" } },
                    OrganizationDisplayName = new localizedNameType[] { new localizedNameType { lang = "en", Value = "Sample Scheduling Company" } },
                    OrganizationURL = new localizedURIType[] { new localizedURIType { lang = "en", Value = "http://www.scheduling-company.example" } }
                },
                ContactPerson = new ContactType[] { new ContactType { SurName = "SAML IDP Support", EmailAddress = new string[] { "support@scheduling-company.example" } } },
                Items = new object[] {
                    new SPSSODescriptorType {
                        AuthnRequestsSigned = true,
                        WantAssertionsSigned = true, 
                        protocolSupportEnumeration = new string[] { "urn:oasis:names:tc:SAML:2.0:protocol" }, 
                        NameIDFormat = new string[] { "urn:oasis:names:tc:SAML:2.0:nameid-format:persistent" }, 
                        AssertionConsumerService = new IndexedEndpointType[] { new IndexedEndpointType { Binding = "urn:oasis:names:tc:SAML:2.0:bindings:HTTP-POST", Location = appPath + "/unsecuredpages/samlresponse.aspx", index = 0, isDefault = true } },
                        AttributeConsumingService = new AttributeConsumingServiceType[] { 
                            new AttributeConsumingServiceType {
                                index = 1, isDefault = true,
                                ServiceName = new localizedNameType[] { new localizedNameType { lang = "en", Value = "Timetable Datastore" } },
                                RequestedAttribute = new RequestedAttributeType[] { 
                                    new RequestedAttributeType { FriendlyName = "Full Name", Name = "name", NameFormat = "urn:oasis:names:tc:SAML:2.0:attrname-format:basic", isRequired = true },
                                    new RequestedAttributeType { FriendlyName = "Given Name", Name = "givenname", NameFormat = "urn:oasis:names:tc:SAML:2.0:attrname-format:basic", isRequired = true },
                                    new RequestedAttributeType { FriendlyName = "Family Name", Name = "surname", NameFormat = "urn:oasis:names:tc:SAML:2.0:attrname-format:basic", isRequired = true },
                                    new RequestedAttributeType { FriendlyName = "Email Address", Name = "emailaddress", NameFormat = "urn:oasis:names:tc:SAML:2.0:attrname-format:basic", isRequired = true }
                                }
                            } 
                        }
                    }
                }
            };
            var serializer = new System.Xml.Serialization.XmlSerializer(typeof(EntityDescriptorType));

            using (var sww = new StringWriter()) {
                // Serialize response & write to output
                serializer.Serialize(sww, descriptor);
                sww.Close();
                return sww.ToString();
            }
        }

        /// <summary>
        /// Returns the AuthnRequest as plain XML text. AuthenticationPath and the redirect helpers
        /// Base64-encode it afterwards. The issuer is trimmed and lowercased, so " App.Example " is
        /// sent as "app.example". Because ForceAuthnSpecified follows forceAuthn, XmlSerializer
        /// writes the ForceAuthn attribute only when it is true.
        /// </summary>
        public static string GetAuthRequest(string issuer, string id, string responseUrl, string loginUrl, string userHint = null, bool forceAuthn = false) {
            // ItemsElementName is a one-element array holding the enum's zero value. XmlSerializer
            // uses it as the element name of the single Items entry, the "unspecified" class
            // reference.
            var authn = new AuthnRequestType {
                ID = id,
                Version = "2.0",
                ProviderName = "Timetable Datastore",
                IssueInstant = DateTime.Now.ToUniversalTime(),
                Destination = loginUrl,
                ProtocolBinding = "urn:oasis:names:tc:SAML:2.0:bindings:HTTP-POST",
                AssertionConsumerServiceURL = responseUrl,
                AssertionConsumerServiceIndex = 1,
                ForceAuthn = forceAuthn,
                ForceAuthnSpecified = forceAuthn,
                Issuer = new NameIDType { Value = issuer.Trim().ToLower() },
                NameIDPolicy = new NameIDPolicyType { Format = "urn:oasis:names:tc:SAML:1.1:nameid-format:emailAddress", AllowCreate = true },
                RequestedAuthnContext = new RequestedAuthnContextType { Comparison = AuthnContextComparisonType.exact, ItemsElementName = 
                                                                           new ItemsChoiceType7[1], Items = 
                                                                           new string[] { @"urn:oasis:names:tc:SAML:2.0:ac:classes:unspecified" } }
            };

            // No node path or certificate is given, so SAMLTypeToString only serializes.
            return SAMLTypeToString<AuthnRequestType>(authn);
        }

        /// <summary>
        /// Passes a null certificate, and SAMLTypeToString skips signing when the certificate is
        /// null.
        /// </summary>
        public static string GetLogoutRequest(string issuer, string id, string logoutUrl, string logoutIdentifier) {
            return GetLogoutRequest(issuer, id, logoutUrl, logoutIdentifier, (X509Certificate2)null);
        }
        
        /// <summary>
        /// The certificate is loaded from Base64 text by Certificates.LoadCertificate. When signing
        /// happens, SignNodes disposes that certificate afterwards.
        /// </summary>
        public static string GetLogoutRequest(string issuer, string id, string logoutUrl, string logoutIdentifier, string base64SigningCertificate) {
            return GetLogoutRequest(issuer, id, logoutUrl, logoutIdentifier, Certificates.LoadCertificate(base64SigningCertificate));
        }

        /// <summary>
        /// The NameID format is fixed to transient and the Reason to user logout. When a
        /// certificate is given, the //samlp:LogoutRequest path makes SignNodes put an enveloped
        /// signature inside the request's root element.
        /// </summary>
        public static string GetLogoutRequest(string issuer, string id, string logoutUrl, string logoutIdentifier, X509Certificate2 signingCertificate) {
            // Create the identity provider response
            var response = new LogoutRequestType {
                ID = id,
                Version = "2.0",
                IssueInstant = DateTime.Now.ToUniversalTime(),
                Destination = logoutUrl,
                Reason = "urn:oasis:names:tc:SAML:2.0:logout:user",
                Issuer = new NameIDType { Value = issuer.Trim() },
                Item = new NameIDType { Format = "urn:oasis:names:tc:SAML:2.0:nameid-format:transient", Value = logoutIdentifier }
            };

            return SAMLTypeToString<LogoutRequestType>(response, "//samlp:LogoutRequest", signingCertificate);
        }
        
        /// <summary>
        /// Acts only when the request is a POST, the AuthenticationMode setting (default "Forms")
        /// equals "TDS" and the form has a SAMLRequest field; otherwise it returns an empty string.
        /// The request is read uncompressed, with the SAMLFingerprint setting (default empty). The
        /// string overload catches its own failures, so a malformed request still gets an unsigned
        /// LogoutResponse, addressed to an empty destination and answering a random ID.
        /// </summary>
        public static string ProcessLogoutRequest(HttpContext context, string issuer, bool success) {
            if (context.Request.Method == "POST" && Settings.Settings.GetSetting("AuthenticationMode", "Forms") == "TDS" && context.Request.Form.Keys.Contains("SAMLRequest")) {
                return GetLogoutResponse(issuer, ProcessLogoutRequest((string)context.Request.Form["SAMLRequest"], Settings.Settings.GetSetting("SAMLFingerprint", ""), false), success);
            } else
                return string.Empty;
        }
        /// <summary>
        /// Returns the same text as HTML content, which is an empty body whenever the conditions
        /// above are not met.
        /// </summary>
        public static IActionResult OverrideProcessLogoutResponse(HttpContext context, string issuer, bool success) {
            return new ContentResult { ContentType = "text/html", Content = ProcessLogoutRequest(context, issuer, success) };
        }

        /// <summary>
        /// Decodes without decompression and drops the first character of InResponseTo before
        /// parsing the rest as a Guid. For "a" followed by 32 hex digits, only the digits are
        /// parsed. An empty InResponseTo throws ArgumentOutOfRangeException, and text that is not a
        /// Guid throws FormatException.
        /// </summary>
        public static Guid GetResponseRequestID(string sAMLResponse) {
            var response = DeserializeXmlObject<ResponseType>(Encoding.UTF8.GetString(Convert.FromBase64String(sAMLResponse)));
            return new Guid(response.InResponseTo.Substring(1, response.InResponseTo.Length - 1));
        }
        /// <summary>
        /// Delegates to the fuller overload with identityField set to null.
        /// </summary>
        public static ResponseDigest GetAuthenticationResponseDigest(string sAMLResponse, string fingerprint, bool compressed = false) {
            return GetAuthenticationResponseDigest(sAMLResponse, null, fingerprint, compressed);
        }
        /// <summary>
        /// The steps run in this order: decode, deserialize, verify every assertion signature on
        /// the raw text, require at least one assertion, match the first assertion's embedded
        /// certificate to fingerprint, and require an unexpired Conditions element. Only after all
        /// of these does it extract the NameID and attributes and set Status from the top-level
        /// status code.
        /// </summary>
        public static ResponseDigest GetAuthenticationResponseDigest(string sAMLResponse, string identityField, string fingerprint, bool compressed = false) {
            var samlString = Base64Decode(sAMLResponse, compressed);
            var response = DeserializeXmlObject<ResponseType>(samlString);
            // Verification works on the original text, loaded with whitespace preserved, because
            // the deserialized object does not keep the exact markup the signature digests.
            var certificate = ValidateAssertionSignatures(samlString);
            var assertions = GetAssertions(response);
            if (!assertions.Any())
                throw new Exception("No assertions were found in the SAML response");
            // Only the first assertion feeds the fingerprint, expiry and content steps. Every
            // assertion was signature-checked above, and all of them had to share one certificate.
            var assertion = assertions.FirstOrDefault();

            if (!ValidateCertificateFingerprint(assertion, fingerprint))
                throw new SAMLCertException("The SAML assertion certificate fingerprint does not match the one registered");

            // An assertion with no Conditions element counts as expired. Otherwise NotOnOrAfter is
            // compared with the current UTC time.
            if (assertion.Conditions == null || assertion.Conditions.NotOnOrAfter <= DateTime.Now.ToUniversalTime())
                throw new Exception("The SAML assertion has expired");

            var digest = GetAssertionDigest(assertion);
            // A response without a Status or StatusCode element throws NullReferenceException
            // here, after all the checks above have passed.
            digest.SetStatus(response.Status.StatusCode.Value);

            return digest;
        }
        /// <summary>
        /// The fingerprint is used for a full signature check only when it is non-empty.
        /// Compression must match how the sender encoded the message.
        /// </summary>
        public static ResponseDigest GetLogoutResponseDigest(string sAMLResponse, string fingerprint, bool compressed = false) {
            var samlString = Base64Decode(sAMLResponse, compressed);
            var response = DeserializeXmlObject<LogoutResponseType>(samlString);

            if (!string.IsNullOrEmpty(fingerprint) && !ValidateMessageSignature(samlString, fingerprint))
                throw new SAMLCertException("The SAML LogoutResponse signature is invalid or its certificate fingerprint does not match the one registered");

            // Attributes is null, so calling GetAttribute on this digest throws.
            var digest = new ResponseDigest { Type = "Logout", ID = response.ID, Attributes = null };
            digest.SetStatus(response.Status.StatusCode.Value);

            return digest;
        }
        /// <summary>
        /// Builds a GET URL to loginUrl that carries the compression flag, RelayState "token", the
        /// domain with dots removed and the encoded AuthnRequest. For domain "corp.example" it
        /// sends Domain=corpexample. When ssoReauth is true, forceReauth and ssoReauth query flags
        /// are added.
        /// </summary>
        public static string AuthenticationPath(string issuer, string id, string responseUrl, string loginUrl, string domain = "", bool ssoReauth = false) {
            // Removes a "SAMLResponse=" parameter whose value is padded Base64, so an earlier
            // response is not copied into the new consumer URL. "page?a=1&SAMLResponse=QUI=&b=2"
            // becomes "page?a=1&&b=2". An unpadded value such as "QUJD" does not match this
            // pattern.
            responseUrl = Regex.Replace(responseUrl, @"SAMLResponse\=(?:[A-Za-z0-9+/]{4})*(?:[A-Za-z0-9+/]{2}==|[A-Za-z0-9+/]{3}=)", "");
            // Handles the URL-encoded form. The bracket is a character class of single characters
            // (letters, digits, %, parentheses), so "x%3FSAMLResponse%3DQUI%3D" becomes "x%3F".
            responseUrl = Regex.Replace(responseUrl, @"SAMLResponse%3D[A-Za-z0-9(%2B)(%2F)(%3D)]*", "");
            // Defaults to true when the setting is absent. The same flag is sent as Compressed=
            // and used to deflate the request, so the receiver can undo it.
            var compressed = Settings.Settings.GetSetting<bool>("CompressedAuthentication", true);
            string SSOForcedReauth = ssoReauth ? "&forceReauth=true&ssoReauth=true" : "";
            // The encoding order is serialize, optionally deflate, Base64, then URL-encode. The
            // receiver reverses it with Base64Decode using the same compressed flag.
            return $"{loginUrl}?Compressed={compressed.ToString().ToLower()}{SSOForcedReauth}&RelayState=token&Domain={WebUtility.UrlEncode(domain.Replace(".", ""))}&SAMLRequest={WebUtility.UrlEncode(Base64Encode(GetAuthRequest(issuer, id.ToString(), responseUrl, loginUrl), compressed))}";
        }

        /// <summary>
        /// Builds the same URL as AuthenticationPath without the reauthentication flags and returns
        /// it as a redirect.
        /// </summary>
        public static IActionResult OverrideAuthenticationResponse(string issuer, string id, string responseUrl, string loginUrl, string domain = "") {
            responseUrl = Regex.Replace(responseUrl, @"SAMLResponse\=(?:[A-Za-z0-9+/]{4})*(?:[A-Za-z0-9+/]{2}==|[A-Za-z0-9+/]{3}=)", "");
            responseUrl = Regex.Replace(responseUrl, @"SAMLResponse%3D[A-Za-z0-9(%2B)(%2F)(%3D)]*", "");
            var compressed = Settings.Settings.GetSetting<bool>("CompressedAuthentication", true);
            return new RedirectResult($"{loginUrl}?Compressed={compressed.ToString().ToLower()}&RelayState=token&Domain={WebUtility.UrlEncode(domain.Replace(".", ""))}&SAMLRequest={WebUtility.UrlEncode(Base64Encode(GetAuthRequest(issuer, id.ToString(), responseUrl, loginUrl), compressed))}");
        }
        
        /// <summary>
        /// The cleaned logoutUrl is both the redirect target and the unsigned LogoutRequest's
        /// Destination.
        /// </summary>
        public static IActionResult OverrideLogoutResponse(string issuer, string id, string logoutUrl, string logoutIdentifier, string domain = "") {
            logoutUrl = Regex.Replace(logoutUrl, @"SAMLResponse\=(?:[A-Za-z0-9+/]{4})*(?:[A-Za-z0-9+/]{2}==|[A-Za-z0-9+/]{3}=)", "");
            logoutUrl = Regex.Replace(logoutUrl, @"SAMLResponse%3D[A-Za-z0-9(%2B)(%2F)(%3D)]*", "");
            var compressed = Settings.Settings.GetSetting<bool>("CompressedAuthentication", true);
            return new RedirectResult($"{logoutUrl}?Compressed={compressed.ToString().ToLower()}&RelayState=token&Domain={WebUtility.UrlEncode(domain.Replace(".", ""))}&SAMLRequest={WebUtility.UrlEncode(Base64Encode(GetLogoutRequest(issuer, id.ToString(), logoutUrl, logoutIdentifier), compressed))}");
        }

        /// <summary>
        /// Identity-provider check of an incoming AuthnRequest; it returns what GetAuthReponse
        /// needs. A failed age check throws SAMLExpiredException with the issuer; every other
        /// failed check throws a plain Exception.
        /// </summary>
        public static RequestDigest ProcessAuthRequest(string sAMLRequest, string expectedResponseUrl, string expectedLoginUrl, bool enforceStrictPaths, string referer, bool compressed = false) {
            var samlString = Base64Decode(sAMLRequest, compressed);
            var request = DeserializeXmlObject<AuthnRequestType>(samlString);

            //ensure that the schema can be used as a url
            if (request.AssertionConsumerServiceURL.StartsWith("./"))
            {
                if(string.IsNullOrEmpty(referer))
                    throw new Exception("Unable to determine response path");

                // A referer that is not an absolute URI throws UriFormatException.
                var refererUri = new Uri(referer);
                request.AssertionConsumerServiceURL = $"{refererUri.Scheme}://{refererUri.Host}:{refererUri.Port}/{request.AssertionConsumerServiceURL.Substring(2)}";
            }

            // An exact string comparison: "2.0" is the only version accepted.
            if (request.Version != "2.0")
                throw new Exception("The Timetable Datastore IdP only supports SAML version 2.0");

            // TotalMinutes must not exceed 10, so an IssueInstant 10.5 minutes before the current
            // UTC time fails.
            if ((DateTime.Now.ToUniversalTime() - request.IssueInstant).TotalMinutes > 10)
                throw new SAMLExpiredException("The Timetable Datastore requires authetication request to be no older than 10 minutes", request.Issuer.Value);

            // Destination only has to appear inside expectedLoginUrl, ignoring case, rather than
            // equal it. With expectedLoginUrl ".../idp/login", a Destination of "/idp/login"
            // passes.
            if (enforceStrictPaths && !expectedLoginUrl.ToLower().Contains(request.Destination.ToLower()))
                throw new Exception("The Destination in the passed authentication request is invalid");

            // Compared with expectedResponseUrl ignoring case after StripQuerystring. This check
            // runs only when enforceStrictPaths is set.
            if (enforceStrictPaths && String.Compare(request.AssertionConsumerServiceURL.StripQuerystring(), expectedResponseUrl, true) != 0)
                throw new Exception("The AssertionConsumerServiceURL for this authentication request is invalid");

            // An absent Comparison attribute passes, and so does exact. RequestedAuthnContext
            // itself must be present, or this line throws NullReferenceException.
            if (request.RequestedAuthnContext.ComparisonSpecified && request.RequestedAuthnContext.Comparison != AuthnContextComparisonType.exact)
                throw new Exception("The Timetable Datastore only support exact authentication context matching");

            // Requires an AuthnContextClassRef element name, and the index of the first one must
            // equal the index of the Password or the unspecified class in Items. Names
            // [AuthnContextClassRef] with Items ["…:unspecified"] give 0 and 0 and pass. Items
            // ["…:X509"] give 0 against -1 twice and throw.
            if (!request.RequestedAuthnContext.ItemsElementName.Contains(ItemsChoiceType7.AuthnContextClassRef) || (Array.IndexOf(request.RequestedAuthnContext.ItemsElementName, ItemsChoiceType7.AuthnContextClassRef) != Array.IndexOf(request.RequestedAuthnContext.Items, @"urn:oasis:names:tc:SAML:2.0:ac:classes:Password") && Array.IndexOf(request.RequestedAuthnContext.ItemsElementName, ItemsChoiceType7.AuthnContextClassRef) != Array.IndexOf(request.RequestedAuthnContext.Items, @"urn:oasis:names:tc:SAML:2.0:ac:classes:unspecified")))
                throw new Exception("The Timetable Datastore only supports password type authentication class matching");

            // ResponsePath holds the consumer URL, rebuilt if it was relative. GetAuthReponse
            // later uses it as the Response Destination and the assertion Recipient.
            return new RequestDigest {
                ID = request.ID,
                Issuer = request.Issuer.Value,
                NameIDFormat = request.NameIDPolicy.Format,
                ResponsePath = request.AssertionConsumerServiceURL
            };
        }
        public static RequestDigest ProcessLogoutRequest(string sAMLRequest, bool compressed = false) {
            return ProcessLogoutRequest(sAMLRequest, null, compressed);
        }
        /// <summary>
        /// Any failure in decoding, parsing or the checks is caught. The catch returns a digest
        /// with a fresh random ID and empty strings, and callers can tell it apart from a parsed
        /// request only by those empty fields.
        /// </summary>
        public static RequestDigest ProcessLogoutRequest(string sAMLRequest, string fingerprint, bool compressed = false) {
            try {
                var samlString = Base64Decode(sAMLRequest, compressed);
                var request = DeserializeXmlObject<LogoutRequestType>(samlString);

                if (request.Version != "2.0")
                    throw new Exception("The Timetable Datastore IdP only supports SAML version 2.0");

                if ((DateTime.Now.ToUniversalTime() - request.IssueInstant).TotalMinutes > 10)
                    throw new Exception("The Timetable Datastore requires authetication request to be no older than 10 minutes");

                // A null fingerprint skips both certificate checks. An empty one still runs this
                // embedded-certificate comparison but skips the full signature check below.
                if (fingerprint != null && !ValidateCertificateFingerprint(request, fingerprint))
                    throw new Exception("The SAML LogoutRequest certificate fingerprint does not match the one registered");

                if (!string.IsNullOrEmpty(fingerprint) && !ValidateMessageSignature(samlString, fingerprint))
                    throw new Exception("The SAML LogoutRequest signature is invalid");

                // The subject Item is cast to NameIDType, and any other identifier type throws
                // InvalidCastException, which lands in the catch. ResponsePath is set to the
                // issuer value, so the LogoutResponse goes to that issuer string.
                return new RequestDigest {
                    ID = request.ID,
                    Issuer = request.Issuer.Value,
                    NameIDFormat = ((NameIDType)request.Item).Format,
                    NameID = ((NameIDType)request.Item).Value,
                    ResponsePath = request.Issuer.Value
                };
            } catch (Exception) {
                return new RequestDigest {
                    ID = Guid.NewGuid().ToString(),
                    Issuer = "",
                    NameIDFormat = "",
                    NameID = "",
                    ResponsePath = ""
                };
            }
        }

        /// <summary>
        /// Loads the signing certificate from Base64 text; SignNodes disposes it after signing.
        /// </summary>
        public static string GetAuthReponse(string issuer, RequestDigest requestData, ResponseDigest responseData, string sessionId, string base64SigningCertificate) {
            return GetAuthReponse(issuer, requestData, responseData, sessionId, Certificates.LoadCertificate(base64SigningCertificate));
        }
        
        /// <summary>
        /// Builds a Success Response addressed to requestData.ResponsePath and builds the assertion
        /// as a separate document. It then inserts the assertion under the samlp:Response root and
        /// signs only the saml:Assertion elements. The response ID is reused as the assertion ID
        /// and as its SessionIndex.
        /// </summary>
        public static string GetAuthReponse(string issuer, RequestDigest requestData, ResponseDigest responseData, string sessionId, X509Certificate2 signingCertificate) {
            var responseTime = DateTime.Now.ToUniversalTime();
            // Create the identity provider response
            var response = new ResponseType {
                ID = Guid.NewGuid().ToString(),
                InResponseTo = requestData.ID,
                Version = "2.0",
                IssueInstant = responseTime,
                Destination = requestData.ResponsePath,
                Issuer = new NameIDType { Value = issuer.Trim().ToLower() },
                Status = new StatusType {
                    StatusCode = new StatusCodeType { Value = "urn:oasis:names:tc:SAML:2.0:status:Success" }
                }
            };

            // Create the identity provider response assertion
            var assertion = GetAssertionDocument(response.ID, issuer, responseTime, response.Issuer, requestData, responseData, sessionId);

            // Merge the identity provide response and assertion to create the final response
            var responseDoc = SAMLTypeToXmlDocument<ResponseType>(response);
            // Declaring xsi and xs on the assertion root makes them travel with the element when
            // MergeDocuments imports it, so they stay inside the signed subtree.
            assertion.DocumentElement.SetAttribute("xmlns:xsi", "http://www.w3.org/2001/XMLSchema-instance");
            assertion.DocumentElement.SetAttribute("xmlns:xs", "http://www.w3.org/2001/XMLSchema");
            // Signing happens after the merge, so the signature covers the assertion as it sits in
            // the final response. XmlDocumentToString signs whenever a node path is given, so
            // signingCertificate must not be null here.
            return XmlDocumentToString(MergeDocuments(assertion, responseDoc, @"/samlp:Response"), "//saml:Assertion", signingCertificate);
        }

        /// <summary>
        /// Validity runs from responseTime to 31 seconds after this method starts. Called at
        /// 14:00:00 UTC, the window ends at 14:00:31 UTC. That end is written twice: as a DateTime
        /// in Conditions and as "yyyy-MM-ddTHH:mm:ssZ" text in SubjectConfirmationData.
        /// </summary>
        private static XmlDocument GetAssertionDocument(string id, string issuer, DateTime responseTime, NameIDType issuerForResponse, RequestDigest requestData, ResponseDigest responseData, string sessionId) {
            // Create the assertion statement
            var validFrom = DateTime.Now;
            validFrom = validFrom.AddSeconds(31);
            // The 31 seconds are added to local time before the conversion to UTC, so the result
            // is an absolute instant either way.
            var then = validFrom.ToUniversalTime();

            // Items for the assertion statement
            var items = new List<StatementAbstractType>();

            // Authentication Statement
            items.Add(new AuthnStatementType {
                AuthnInstant = responseTime,
                SessionIndex = id,
                AuthnContext = new AuthnContextType {
                    ItemsElementName = new ItemsChoiceType5[1],
                    Items = new object[] { "urn:oasis:names:tc:SAML:2.0:ac:classes:Password" }
                }
            });

            // Attribute Statement
            var attributes = new List<AttributeType>();
            
            // Copies each attribute with a single value, which may already hold several values
            // joined by commas. A null Attributes collection makes this loop throw.
            foreach (var attr in responseData.Attributes)
                attributes.Add(new AttributeType {
                    Name = attr.Name,
                    FriendlyName = attr.FriendlyName,
                    AttributeValue = new object[] { attr.Value }
                });
            // TDS_SessionID, with the session ID in upper case, is appended after the copied
            // attributes. A null sessionId throws here.
            attributes.Add(new AttributeType {
                Name = "TDS_SessionID",
                FriendlyName = "TDS Clients SessionID",
                AttributeValue = new object[] { sessionId.ToUpper() }
            });

            items.Add(new AttributeStatementType {
                Items = attributes.ToArray()
            });

            // Create the SAML assertion
            var assertionToSign = new AssertionType {
                ID = id,
                Version = "2.0",
                IssueInstant = responseTime,
                Issuer = issuerForResponse,
                Subject = new SubjectType {
                    Items = new object[] {
                        new NameIDType {
                            // The qualifiers are trimmed and lowercased like the Issuer values,
                            // while the Audience below uses requestData.Issuer exactly as
                            // received.
                            NameQualifier = issuer.Trim().ToLower(),
                            SPNameQualifier = requestData.Issuer.Trim().ToLower(),
                            Format = requestData.NameIDFormat,
                            Value = GetNameID(requestData, responseData, sessionId) },
                        new SubjectConfirmationType {
                            Method = "urn:oasis:names:tc:SAML:2.0:cm:bearer",
                            SubjectConfirmationData = new SubjectConfirmationDataType {
                                NotOnOrAfter = then.ToString("yyyy-MM-ddTHH:mm:ssZ"),
                                InResponseTo = requestData.Issuer.Trim().ToLower(),
                                Recipient = requestData.ResponsePath
                            }
                        }
                    }
                },
                Conditions = new ConditionsType {
                    NotBefore = responseTime,
                    NotOnOrAfter = then,
                    Items = new ConditionAbstractType[] {
                        new AudienceRestrictionType {
                            // The audience is the requesting issuer's raw text, so a service
                            // provider comparing against its own entity ID sees exactly what it
                            // sent.
                            Audience = new string[] {
                                requestData.Issuer
                            }
                        }
                    }
                },
                //required for class
                Items = items.ToArray()
            };

            // Serialized with the fixed prefixes; the signing comes later, in GetAuthReponse,
            // after the merge.
            return SAMLTypeToXmlDocument<AssertionType>(assertionToSign);
        }

        public static string GetLogoutResponse(string issuer, RequestDigest requestData, bool success) {
            return GetLogoutResponse(issuer, requestData, success, (X509Certificate2)null);
        }

        public static string GetLogoutResponse(string issuer, RequestDigest requestData, bool success, string base64SigningCertificate) {
            return GetLogoutResponse(issuer, requestData, success, Certificates.LoadCertificate(base64SigningCertificate));
        }

        /// <summary>
        /// The success flag picks the top-level code: Success when true, PartialLogout when false.
        /// The reply answers requestData.ID at requestData.ResponsePath, and it is signed only when
        /// a certificate is given.
        /// </summary>
        public static string GetLogoutResponse(string issuer, RequestDigest requestData, bool success, X509Certificate2 signingCertificate) {
            var responseTime = DateTime.Now.ToUniversalTime();
            var validFrom = DateTime.Now;
            validFrom = validFrom.AddSeconds(31);
            var then = validFrom.ToUniversalTime();

            // Create the identity provider response
            var response = new LogoutResponseType {
                ID = Guid.NewGuid().ToString(),
                InResponseTo = requestData.ID,
                Version = "2.0",
                IssueInstant = responseTime,
                Destination = requestData.ResponsePath,
                Issuer = new NameIDType { Value = issuer.Trim().ToLower() },
                Status = new StatusType {
                },
            };

            response.Status.StatusCode = new StatusCodeType { Value = success ? "urn:oasis:names:tc:SAML:2.0:status:Success" : "urn:oasis:names:tc:SAML:2.0:status:PartialLogout" };


            // Merge the identity provide response and assertion to create the final response
            return SAMLTypeToString(response, "//samlp:LogoutResponse", signingCertificate);
        }
        
        /// <summary>
        /// Picks the NameID by the requested format. emailAddress uses the "email" attribute, or
        /// else firstName.lastName lowercased at a fixed domain. transient uses sessionId. Any
        /// other format, null included, uses the 32-digit uppercase hex MD5 of responseData.ID,
        /// which is the same for the same ID. With no request data, sessionId is returned.
        /// </summary>
        public static string GetNameID(RequestDigest requestData, ResponseDigest responseData, string sessionId) {
            var NameID = "";
            if (requestData != null) {
                switch (requestData.NameIDFormat) {
                    case "urn:oasis:names:tc:SAML:1.1:nameid-format:emailAddress":
                        // An exact, case-sensitive name match, unlike the suffix match in
                        // ResponseDigest.GetAttribute. firstName "Ann" with lastName "Lee" gives
                        // "ann.lee" at the fixed domain. If email and either name attribute are
                        // missing, ToLower throws NullReferenceException.
                        var email = responseData.Attributes.Where(p => p.Name.Equals("email")).Select(p => p.Value).FirstOrDefault();
                        if (!string.IsNullOrEmpty(email)) {
                            NameID = email;
                        } else {
                            var first = responseData.Attributes.Where(p => p.Name.Equals("firstName")).Select(p => p.Value).FirstOrDefault();
                            var last = responseData.Attributes.Where(p => p.Name.Equals("lastName")).Select(p => p.Value).FirstOrDefault();
                            NameID = first.ToLower() + "." + last.ToLower() + "@tds.example";
                        }
                        break;
                    case "urn:oasis:names:tc:SAML:2.0:nameid-format:transient":
                        NameID = sessionId;
                        break;
                    default:
                        using (MD5 md5Hash = MD5.Create()) {
                            // BitConverter produces dash-separated pairs such as "0A-1B". Removing
                            // the dashes leaves 32 hex digits. A null responseData.ID throws
                            // ArgumentNullException inside GetBytes.
                            NameID = BitConverter.ToString(md5Hash.ComputeHash(Encoding.UTF8.GetBytes(responseData.ID))).Replace("-", "").ToUpper();
                        }
                        break;
                }
            } else {
                NameID = sessionId;
            }
            return NameID;
        }
        
        /// <summary>
        /// Sends the LogoutRequest XML, URL-encoded but not Base64-encoded, as a form body. It
        /// expects the reply body itself to be a Base64 LogoutResponse, passed on with an empty
        /// fingerprint and the given compressed flag.
        /// </summary>
        public static async Task<ResponseDigest> SendLogoutRequest(string issuer, string id, string logoutUrl, string logoutIdentifier, string base64SigningCertificate, bool compressed = false) {
            var requestMessage = "RelayState=token&SAMLRequest=" + HttpUtility.UrlEncode(GetLogoutRequest(issuer, id, logoutUrl, logoutIdentifier, base64SigningCertificate));

            // A new HttpClient is created for each call and disposed when the reply has been read.
            using (var client = new HttpClient()) {
                var response = await client.PostAsync(new Uri(logoutUrl), new StringContent(requestMessage, Encoding.UTF8, "application/x-www-form-urlencoded"));
                var responseMessage = await response.Content.ReadAsStringAsync();

                return GetLogoutResponseDigest(responseMessage, "", compressed);
            }
        }

        /// <summary>
        /// Uses default XmlReaderSettings, which reject DTDs with XmlException. A root element that
        /// does not match T throws InvalidOperationException.
        /// </summary>
        public static T DeserializeXmlObject<T>(string xml) {
            XmlSerializer xmlSerializer = new XmlSerializer(typeof(T));
            StringReader stringReader = new StringReader(xml);
            XmlReaderSettings xmlReaderSettings = new XmlReaderSettings();
            XmlReader xmlReader = XmlReader.Create(stringReader, xmlReaderSettings);
            return (T)xmlSerializer.Deserialize(xmlReader);
        }

        /// <summary>
        /// Returns the value of the first NameID among the subject items and throws when there is
        /// none or its value is null.
        /// </summary>
        public static string GetAccountIdentifierValue(AssertionType assertion) {
            var nameIDs = assertion.Subject.Items.Where(p => p.GetType() == typeof(NameIDType));
            if (assertion.Subject != null && nameIDs.Any()) {
                var nameID = (NameIDType)nameIDs.First();

                if (nameID.Value != null) {
                    return nameID.Value;
                }
                else {
                    throw new Exception("No NameID was returned from the authentication provider");
                }
            }
            else {
                throw new Exception("No NameID was returned from the authentication provider");
            }
        }

        /// <summary>
        /// Joins with ", " every value of every attribute whose name ends with identityField,
        /// ignoring case. For "urn:x:Email" with values ["a","b"] and identityField "email" the
        /// result is "a, b". It returns null when nothing is appended, and a value of another type
        /// appends only the delimiter.
        /// </summary>
        public static string GetAccountIdentifierValue(AssertionType assertion, string identityField) {
            var attributeStatement = GetAttributeStatement(assertion);
            if (attributeStatement == null)
                throw new Exception("No attribute statement was found in the assertion");

            var delimiter = "";
            var value = new StringBuilder();
            foreach (var item in attributeStatement.Items) {
                if (item.GetType() == typeof(AttributeType) && ((AttributeType)item).Name.ToLower().EndsWith(identityField.ToLower())) {
                    foreach (var attributeValue in ((AttributeType)item).AttributeValue) {
                        value.Append(delimiter);
                        // XmlSerializer gives a string for xs:string-typed values and an XmlNode[]
                        // for untyped ones; only the first node's text is used.
                        if (attributeValue.GetType() == typeof(XmlNode[]))
                            value.Append(((XmlNode[])attributeValue)[0].InnerText);
                        else if (attributeValue.GetType() == typeof(string))
                            value.Append((string)attributeValue);
                        delimiter = ", ";
                    }
                }
            }

            return value.Length > 0 ? value.ToString() : null;
        }

        /// <summary>
        /// ID becomes the subject's first NameID value, or an empty string. Status stays at Success
        /// until the caller runs SetStatus.
        /// </summary>
        public static ResponseDigest GetAssertionDigest(AssertionType assertion) {
            var nameID = String.Empty;
            var nameIDs = assertion.Subject.Items.Where(p => p.GetType() == typeof(NameIDType));
            if (assertion.Subject != null && nameIDs.Any()) {
                var nameIDItem = (NameIDType)nameIDs.First();

                if (nameIDItem.Value != null) {
                    nameID = nameIDItem.Value;
                }
            }

            return new ResponseDigest {
                Type = "Assertion",
                ID = nameID,
                Attributes = GetAssertionAttributes(assertion)
            };
        }

        /// <summary>
        /// Produces one Attribute per AttributeType, in document order, with the values joined by
        /// "," (no space). A null before the first real value adds nothing, so [null,"a","b"] gives
        /// "a,b". A null after one appends a delimiter, so ["a",null,"b"] gives "a,,b". With no
        /// attribute statement it throws.
        /// </summary>
        public static ICollection<Attribute> GetAssertionAttributes(AssertionType assertion) {
            var attributes = new List<Attribute>();

            var attributeStatement = GetAttributeStatement(assertion);
            if (attributeStatement == null)
                throw new Exception("No attribute statement was found in the assertion");

            string delim = "";
            foreach (var item in attributeStatement.Items) {
                if (item.GetType() == typeof(AttributeType)) {
                    var values = new StringBuilder();
                    // Reset for each attribute so the first value of the next attribute gets no
                    // leading comma.
                    delim = "";
                    foreach (var attributeValue in ((AttributeType)item).AttributeValue) {
                        values.Append(delim);
                        if (attributeValue != null) {
                            if (attributeValue.GetType() == typeof(XmlNode[]))
                                values.Append(((XmlNode[])attributeValue)[0].InnerText);
                            else if (attributeValue.GetType() == typeof(string))
                                values.Append((string)attributeValue);
                            delim = ",";
                        }
                    }

                    attributes.Add(new Attribute {
                        Name = ((AttributeType)item).Name,
                        FriendlyName = ((AttributeType)item).FriendlyName,
                        Value = values.ToString()
                    });
                }
            }

            return attributes;
        }

        /// <summary>
        /// An assertion without an attribute statement throws NullReferenceException here instead
        /// of the message thrown by GetAssertionAttributes.
        /// </summary>
        public static List<string> GetAssertionStatementAttributeNames(AssertionType assertion) {
            var names = new List<string>();
            var attributeStatements = GetAttributeStatement(assertion);

            foreach (var item in attributeStatements.Items) {
                if (item.GetType() == typeof(AttributeType))
                    names.Add(((AttributeType)item).Name);
            }

            return names;
        }

        /// <summary>
        /// Uses an exact type match, so only an item whose type is exactly AttributeStatementType
        /// counts, and the first such item wins.
        /// </summary>
        public static AttributeStatementType GetAttributeStatement(AssertionType assertion) {
            foreach (var item in assertion.Items) {
                if (item.GetType() == typeof(AttributeStatementType))
                    return (AttributeStatementType)item;
            }

            return null;
        }

        /// <summary>
        /// Keeps only items whose type is exactly AssertionType, so other item kinds in the
        /// response are not returned.
        /// </summary>
        private static ICollection<AssertionType> GetAssertions(ResponseType response) {
            var assertions = new List<AssertionType>();

            foreach (var item in response.Items) {
                if (item.GetType() == typeof(AssertionType))
                    assertions.Add((AssertionType)item);
            }

            return assertions;
        }

        /// <summary>
        /// Takes the first item of the first X509Data clause, which the schema may deserialize as
        /// Base64 text or raw bytes, and loads it either way. It returns null when the signature or
        /// its KeyInfo is absent.
        /// </summary>
        private static X509Certificate2 GetSAMLCertificate(AssertionType assertion) {
            if (assertion.Signature != null && assertion.Signature.KeyInfo != null && assertion.Signature.KeyInfo.Items != null) {
                foreach (var item in assertion.Signature.KeyInfo.Items) {
                    if (item.GetType() == typeof(X509DataType)) {
                        var x509Cert = ((X509DataType)item).Items[0];
                        if (x509Cert.GetType() == typeof(string))
                            return Certificates.LoadCertificate((string)x509Cert);
                        else
                            return Certificates.LoadCertificate((byte[])x509Cert);
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Here the item is cast straight to byte[]. A string item throws InvalidCastException,
        /// which ProcessLogoutRequest catches.
        /// </summary>
        private static X509Certificate2 GetSAMLCertificate(RequestAbstractType request) {
            if (request.Signature != null && request.Signature.KeyInfo != null && request.Signature.KeyInfo.Items != null) {
                foreach (var item in request.Signature.KeyInfo.Items) {
                    if (item.GetType() == typeof(X509DataType)) {
                        return Certificates.LoadCertificate((byte[])((X509DataType)item).Items[0]);
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// The expected fingerprint is normalized by removing dashes and uppercasing, so "ab-cd" is
        /// compared as "ABCD".
        /// </summary>
        private static bool ValidateCertificateFingerprint(AssertionType assertion, string fingerprint) {
            X509Certificate2 cert = GetSAMLCertificate(assertion);
            return Certificates.GetCertificateFingerprint(cert) == fingerprint.Replace("-", "").ToUpper();
        }

        private static bool ValidateCertificateFingerprint(RequestAbstractType request, string fingerprint) {
            X509Certificate2 cert = GetSAMLCertificate(request);
            return Certificates.GetCertificateFingerprint(cert) == fingerprint.Replace("-", "").ToUpper();
        }

        /// <summary>
        /// Checks an enveloped signature on the message root. It needs a ds:Signature child of the
        /// root and one reference to the whole document or to the root's ID. The certificate
        /// embedded in KeyInfo must match the fingerprint, and the signature is then verified with
        /// that certificate's key.
        /// </summary>
        private static bool ValidateMessageSignature(string samlString, string fingerprint) {
            var doc = new XmlDocument() {
                PreserveWhitespace = true
            };
            doc.LoadXml(samlString);
            var nsps = new XmlNamespaceManager(doc.NameTable);
            nsps.AddNamespace("ds", "http://www.w3.org/2000/09/xmldsig#");
            var signature = doc.DocumentElement.SelectSingleNode(@"ds:Signature", nsps) as XmlElement;
            if (signature == null)
                return false;

            SignedXml signedXml = new SignedXml(doc.DocumentElement);
            signedXml.LoadXml(signature);

            var id = doc.DocumentElement.GetAttribute("ID");
            var references = signedXml.SignedInfo.References.OfType<Reference>().ToList();
            // Allowing only one reference, whose URI is "" or "#" + the root ID, ties the signed
            // content to this root element rather than to another element in the document.
            if (references.Count != 1 || (references[0].Uri != "" && references[0].Uri != "#" + id))
                return false;

            var cert = signedXml.KeyInfo.OfType<KeyInfoX509Data>()
                .Where(d => d.Certificates != null)
                .SelectMany(d => d.Certificates.Cast<X509Certificate>())
                .Select(c => c as X509Certificate2 ?? new X509Certificate2(c))
                .FirstOrDefault();
            // Passing true to CheckSignature below verifies only the signature value, not the
            // certificate chain, so acceptance rests on this fingerprint match.
            if (cert == null || Certificates.GetCertificateFingerprint(cert) != fingerprint.Replace("-", "").ToUpper())
                return false;

            // Registers the RSA-SHA256 signature description under its XML-DSig URI before
            // verifying, so messages signed with that algorithm can be checked.
            CryptoConfig.AddAlgorithm(typeof(ITfoxtec.Identity.Saml2.Cryptography.RSAPKCS1SHA256SignatureDescription), "http://www.w3.org/2001/04/xmldsig-more#rsa-sha256");
            return signedXml.CheckSignature(cert, true);
        }

        /// <summary>
        /// Verifies every saml:Assertion directly under the samlp:Response root and returns their
        /// shared certificate. A response with no assertions returns null. Assertions whose
        /// certificates differ in thumbprint throw.
        /// </summary>
        private static X509Certificate2 ValidateAssertionSignatures(string samlString) {
            var doc = new XmlDocument() {
                PreserveWhitespace = true
            };
            doc.LoadXml(samlString);
            var nsps = new XmlNamespaceManager(doc.NameTable);
            nsps.AddNamespace("samlp", "urn:oasis:names:tc:SAML:2.0:protocol");
            nsps.AddNamespace("saml", "urn:oasis:names:tc:SAML:2.0:assertion");
            nsps.AddNamespace("ds", "http://www.w3.org/2000/09/xmldsig#");

            X509Certificate2 signingCertificate = null;
            var assertions = doc.SelectSingleNode(@"/samlp:Response", nsps).SelectNodes(@"saml:Assertion", nsps);
            foreach (XmlElement assertion in assertions) {
                var localCertificate = ValidateAssertionSignature(assertion);
                // On the first assertion signingCertificate is still null, so the branch only
                // records that certificate.
                if (signingCertificate != null && localCertificate.Thumbprint != signingCertificate.Thumbprint) {
                    throw new Exception("The saml response received had multiple assertions signed with different certificates, in order to ensure fingerprints validation all assertions must be signed using the same certificate");
                } else {
                    signingCertificate = localCertificate;
                }
            }

            return signingCertificate;
        }

        /// <summary>
        /// Copies the assertion into its own document, so the enveloped signature and a ""
        /// reference resolve against the assertion alone. It throws when the signature is missing,
        /// does not reference this assertion, or fails verification.
        /// </summary>
        private static X509Certificate2 ValidateAssertionSignature(XmlElement assertionNode) {
            var doc = new XmlDocument() {
                PreserveWhitespace = true
            };
            doc.LoadXml(assertionNode.OuterXml);
            var assertion = DeserializeXmlObject<AssertionType>(assertionNode.OuterXml);
            var nsps = new XmlNamespaceManager(doc.NameTable);
            nsps.AddNamespace("saml", "urn:oasis:names:tc:SAML:2.0:assertion");
            nsps.AddNamespace("ds", "http://www.w3.org/2000/09/xmldsig#");
            var signatures = doc.SelectSingleNode(@"/saml:Assertion", nsps).SelectSingleNode(@"ds:Signature", nsps);
            if (signatures == null)
                throw new Exception("No signature was found in the received SAML message for assertion " + assertion.ID + ", signatures are required in all SAML messages");
            // you should have through some validation before this point
            SignedXml signedXml = new SignedXml(doc.DocumentElement);
            signedXml.LoadXml(signatures as XmlElement);

            var references = signedXml.SignedInfo.References.OfType<Reference>().ToList();
            if (references.Count != 1 || (references[0].Uri != "" && references[0].Uri != "#" + assertion.ID))
                throw new Exception("The signature for the assertion " + assertion.ID + " in the SAML package does not reference the assertion");

            // The key comes from the deserialized assertion's KeyInfo, which is the same
            // certificate that ValidateCertificateFingerprint later matches.
            X509Certificate2 cert = GetSAMLCertificate(assertion);
            CryptoConfig.AddAlgorithm(typeof(ITfoxtec.Identity.Saml2.Cryptography.RSAPKCS1SHA256SignatureDescription), "http://www.w3.org/2001/04/xmldsig-more#rsa-sha256");
            if (!signedXml.CheckSignature(cert, true))
                throw new Exception("The signature for the assertion " + assertion.ID + " in the SAML package is invalid");

            return cert;
        }
        #region Static Utility Functions
        /// <summary>
        /// Encodes the UTF-8 bytes, optionally as raw DEFLATE with no zlib header, then as Base64.
        /// Base64Decode reverses this only when given the same compressed flag.
        /// </summary>
        public static string Base64Encode(string value, bool compressed = false) {
            var bytesToEncode = Encoding.UTF8.GetBytes(value);
            byte[] bytes;
            if (compressed)
                bytes = Compress(bytesToEncode);
            else
                bytes = bytesToEncode;
            return Convert.ToBase64String(bytes);
        }

        public static string Base64Decode(string value, bool compressed = false) {
            var encodedBytes = Convert.FromBase64String(value);
            byte[] bytes;
            if (compressed)
                bytes = Decompress(encodedBytes);
            else
                bytes = encodedBytes;
            return Encoding.UTF8.GetString(bytes);
        }

        /// <summary>
        /// The DeflateStream must be disposed before ToArray, because disposing writes the final
        /// compressed block. ToArray still works after the MemoryStream is closed.
        /// </summary>
        public static byte[] Compress(byte[] data) {
            var ms = new MemoryStream();
            using (DeflateStream stream = new DeflateStream(ms, CompressionLevel.SmallestSize)) {
                stream.Write(data, 0, data.Length);
            }
            return ms.ToArray();
        }

        /// <summary>
        /// Input that is not valid DEFLATE data throws InvalidDataException.
        /// </summary>
        public static byte[] Decompress(byte[] data) {
            var output = new MemoryStream();
            var input = new MemoryStream(data);

            using (DeflateStream stream = new DeflateStream(input, CompressionMode.Decompress)) {
                stream.CopyTo(output);
            }
            return output.ToArray();
        }

        static string SAMLTypeToString<T>(T element) {
            return SAMLTypeToString(element, null, null);
        }

        /// <summary>
        /// Signs only when both a node path and a certificate are given; otherwise it returns the
        /// plain serialized XML.
        /// </summary>
        static string SAMLTypeToString<T>(T element, string signingNodePath, X509Certificate2 signingCertificate) {
            var samlResponse = SAMLTypeToXmlString(element);
            if (signingNodePath != null && signingCertificate != null) {
                samlResponse = SignNodes(samlResponse, signingNodePath, signingCertificate);
            }

			return samlResponse;
        }

        /// <summary>
        /// Serializes with fixed prefixes (samlp, saml, xsi, xs) instead of generated ones, then
        /// renders through XmlToString.
        /// </summary>
        static string SAMLTypeToXmlString<T>(T element) {
            // Setup the serializer for the identity provider response sa a SAML response type
            var responseSerializer = new System.Xml.Serialization.XmlSerializer(typeof(T));

            // Add appropriate namespaces for the saas system are required to read the repsonse
            var ns = new XmlSerializerNamespaces();
            ns.Add("samlp", "urn:oasis:names:tc:SAML:2.0:protocol");
            ns.Add("saml", "urn:oasis:names:tc:SAML:2.0:assertion");
            ns.Add("xsi", "http://www.w3.org/2001/XMLSchema-instance");
            ns.Add("xs", "http://www.w3.org/2001/XMLSchema");

            return XmlToString((responseWriter) => {
                // Serialize response & write to output
                responseSerializer.Serialize(responseWriter, element, ns);
            });
        }

        /// <summary>
        /// The document is loaded without PreserveWhitespace, so the indentation added by the
        /// writer is discarded on load.
        /// </summary>
        static XmlDocument SAMLTypeToXmlDocument<T>(T element) {
            // Setup the serializer for the identity provider response sa a SAML response type
            var responseSerializer = new System.Xml.Serialization.XmlSerializer(typeof(T));
            // Add appropriate namespaces for the saas system are required to read the repsonse
            var ns = new XmlSerializerNamespaces();
            ns.Add("samlp", "urn:oasis:names:tc:SAML:2.0:protocol");
            ns.Add("saml", "urn:oasis:names:tc:SAML:2.0:assertion");
            ns.Add("xsi", "http://www.w3.org/2001/XMLSchema-instance");
            ns.Add("xs", "http://www.w3.org/2001/XMLSchema");

            return XmlToDocument((responseWriter) => {
                // Serialize response & write to output
                responseSerializer.Serialize(responseWriter, element, ns);
            });
        }

        /// <summary>
        /// Replaces each element matching nodePath with a signed copy. It then removes
        /// signingCertificate from the LocalMachine My store and disposes it, ignoring any error
        /// from either step. The certificate object cannot be used again after this call.
        /// </summary>
        private static string SignNodes(string samlString, string nodePath, X509Certificate2 signingCertificate) {
            // Sign the created response
            var doc = new XmlDocument() {
                PreserveWhitespace = true
            };
            // Whitespace is preserved so the signed elements keep exactly the text that was
            // serialized.
            doc.LoadXml(samlString);

            // Add appropriate namespaces for the saas system are required to read the repsonse
            var nsps = new XmlNamespaceManager(doc.NameTable);
            nsps.AddNamespace("samlp", "urn:oasis:names:tc:SAML:2.0:protocol");
            nsps.AddNamespace("saml", "urn:oasis:names:tc:SAML:2.0:assertion");
            nsps.AddNamespace("ds", "http://www.w3.org/2000/09/xmldsig#");

            var nodes = doc.SelectNodes(nodePath, nsps);
            foreach (XmlElement node in nodes) {
                // Each match is signed in its own document by SignNode, then imported back in
                // place, so its "" reference covers exactly that element.
                node.ParentNode.ReplaceChild(doc.ImportNode(SignNode(node, signingCertificate), true), node);
            }

            try {
                var store = new X509Store(StoreName.My, StoreLocation.LocalMachine);
                store.Open(OpenFlags.ReadWrite | OpenFlags.IncludeArchived);
                store.Remove(signingCertificate);
            } catch (Exception) {
                
            }

            try {
                signingCertificate.Dispose();
            }catch (Exception) {
                
            }
            // Serialize the response to a string
            samlString = XmlDocumentToXmlString(doc);
            return samlString;
        }
        
        /// <summary>
        /// Signs a standalone copy of the element. The "" reference covers the copy's whole
        /// document, and the enveloped transform excludes the signature itself. The certificate's
        /// RSA private key signs, the certificate is embedded in KeyInfo, and the signature becomes
        /// the element's last child.
        /// </summary>
        private static XmlElement SignNode(XmlElement node, X509Certificate2 signingCertificate) {
            var doc = new XmlDocument() {
                PreserveWhitespace = true
            };
            doc.LoadXml(node.OuterXml);

            SignedXml signedXml = new SignedXml(doc);
            // GetRSAPrivateKey returns null for a certificate without an RSA private key, and
            // ComputeSignature then throws.
            signedXml.SigningKey = signingCertificate.GetRSAPrivateKey();

            // Reference the whole document.
            Reference reference = new Reference();

            reference.Uri = "";

            // Add the enveloped transform to the reference.
            XmlDsigEnvelopedSignatureTransform env = new XmlDsigEnvelopedSignatureTransform(true);
            // The true argument means comments in the element are included in the transformed
            // content.
            reference.AddTransform(env);

            // Add the key info with the signing certificate information.
            KeyInfo keyInfo = new KeyInfo();
            KeyInfoX509Data keyInfoData = new KeyInfoX509Data(signingCertificate);

            keyInfo.AddClause(keyInfoData);

            signedXml.KeyInfo = keyInfo;

            signedXml.AddReference(reference);

            signedXml.ComputeSignature();

            // Get the XML representation of the signature and save
            // it to an XmlElement object.
            XmlElement xmlDigitalSignature = signedXml.GetXml();

            // Append the element to the XML document.
            doc.DocumentElement.AppendChild(doc.ImportNode(xmlDigitalSignature, true));

            return doc.DocumentElement;
        }

        private static string XmlDocumentToString(XmlDocument document, string signingNodePath, X509Certificate2 signingCertificate) {
            string samlString = XmlToString((responseWriter) => {
                // Serialize the response to a string
                document.WriteTo(responseWriter);
            });

            // Signs whenever a node path is given, without checking the certificate first, unlike
            // SAMLTypeToString.
            if (signingNodePath != null) {
                samlString = SignNodes(samlString, signingNodePath, signingCertificate);
            }

			return samlString;
        }

        private static string XmlDocumentToXmlString(XmlDocument document) {
            string samlString = XmlToString((responseWriter) => {
                // Serialize the response to a string
                document.WriteTo(responseWriter);
            });

            return samlString;
        }
        delegate void XmlWrite(XmlWriter responseWriter);
        /// <summary>
        /// Runs the callback against an XmlWriter over a StringWriter; closing the writer flushes
        /// its output before the text is read. The output has no XML declaration and is indented.
        /// The Encoding setting has no effect on a StringWriter.
        /// </summary>
        private static string XmlToString(XmlWrite handleWrite) {
            string samlString = null;
            using (StringWriter stringWriter = new StringWriter()) {
                var settings = new XmlWriterSettings() { OmitXmlDeclaration = true, Indent = true, NewLineHandling = System.Xml.NewLineHandling.Replace, Encoding = Encoding.UTF8 };
                using (XmlWriter responseWriter = XmlWriter.Create(stringWriter, settings)) {
                    handleWrite(responseWriter);
                    responseWriter.Close();
                    samlString = stringWriter.ToString();
                    stringWriter.Close();
                }
            }

            return samlString;
        }

        /// <summary>
        /// Writes the same way as XmlToString, then loads the text into a new XmlDocument that
        /// keeps no insignificant whitespace.
        /// </summary>
        private static XmlDocument XmlToDocument(XmlWrite handleWrite) {
            string samlString = null;
            using (StringWriter stringWriter = new StringWriter()) {
                var settings = new XmlWriterSettings() { OmitXmlDeclaration = true, Indent = true, NewLineHandling = System.Xml.NewLineHandling.Replace, Encoding = Encoding.UTF8 };
                using (XmlWriter responseWriter = XmlWriter.Create(stringWriter, settings)) {
                    handleWrite(responseWriter);
                    responseWriter.Close();
                    samlString = stringWriter.ToString();
                    stringWriter.Close();
                }
            }
            var samlDocument = new XmlDocument();
            samlDocument.LoadXml(samlString);

            return samlDocument;
        }

        /// <summary>
        /// Deep-imports sourceDoc's root into targetDoc and appends it as the last child of the
        /// first node matching insertionParent. targetDoc is changed in place and returned. A path
        /// matching nothing throws NullReferenceException.
        /// </summary>
        private static XmlDocument MergeDocuments(XmlDocument sourceDoc, XmlDocument targetDoc, string insertionParent) {
            // Add appropriate namespaces for the saas system are required to read the repsonse
            var nsps = new XmlNamespaceManager(targetDoc.NameTable);
            nsps.AddNamespace("samlp", "urn:oasis:names:tc:SAML:2.0:protocol");
            nsps.AddNamespace("saml", "urn:oasis:names:tc:SAML:2.0:assertion");
            nsps.AddNamespace("ds", "http://www.w3.org/2000/09/xmldsig#");

            // Append the imported assertion document element to the response
            targetDoc.SelectSingleNode(insertionParent, nsps).AppendChild(targetDoc.ImportNode(sourceDoc.DocumentElement, true));
            return targetDoc;
        }
        #endregion Static Utility Functions
    }
}
