/*
 * Builds outgoing SAML 2.0 authentication requests as Base64 XML and checks incoming SAML
 * responses, turning the first assertion into a ResponseDigest. On the way out, GetAuthRequest
 * fills an AuthnRequestType, and SAMLTypeToString serializes it through SAMLTypeToXmlString and
 * XmlToString, can sign chosen nodes through SignNodes and SignNode, and then Base64-encodes the
 * UTF-8 bytes. On the way in, GetAuthResponse deserializes the response and verifies each
 * assertion's XML signature against the certificate in its own KeyInfo. It then checks the
 * fingerprint, InResponseTo, expiry and audience before GetAssertionDigest copies the NameID and
 * attributes. Signature work runs on raw XML loaded with whitespace preserved, while content
 * checks run on XmlSerializer objects, and every failed check throws a plain Exception.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Security.Cryptography.Xml;
using ITfoxtec.Identity.Saml2;
using ITfoxtec.Identity.Saml2.Schemas.Metadata;
using ITfoxtec.Identity.Saml2.Schemas;
using ITfoxtec.Identity.Saml2.Cryptography;
using ZenvaFen.Security.SAML.Schemas;
using System.Security.Policy;

namespace ActivateSoftware.SAML
{
    public class SAMLHelper
    {
        public static string GetAuthRequest(string issuer, string id, string responseUrl, string loginUrl)
        {
            AuthnRequestType authRequest = new AuthnRequestType();

            authRequest.ID = id;
            authRequest.Version = "2.0";
            authRequest.ProviderName = "Timetable Datastore";

            // IssueInstant is stamped in UTC at the moment the request is built.
            authRequest.IssueInstant = System.DateTime.Now.ToUniversalTime();

            authRequest.Destination = loginUrl; 

            authRequest.ProtocolBinding = "urn:oasis:names:tc:SAML:2.0:bindings:HTTP-POST";
            authRequest.AssertionConsumerServiceURL = responseUrl;
            authRequest.AssertionConsumerServiceIndex = 1;

            NameIDType authRequestNameID = new NameIDType();
            // The issuer is trimmed and lowercased, so " MyApp " becomes "myapp". GetAuthResponse
            // lowercases the same way when matching the Audience, so the two must stay in step.
            authRequestNameID.Value = issuer.Trim().ToLower();
            authRequest.Issuer = authRequestNameID;

            NameIDPolicyType nameIDpolicy = new NameIDPolicyType();
            nameIDpolicy.Format = "urn:oasis:names:tc:SAML:1.1:nameid-format:emailAddress";
            nameIDpolicy.AllowCreate = true;
            authRequest.NameIDPolicy = nameIDpolicy;

            // Auth Context
            RequestedAuthnContextType authnContext = new RequestedAuthnContextType();
            authnContext.Comparison = AuthnContextComparisonType.exact;

            // ItemsElementName and Items are parallel arrays, where index 0 of one names the
            // element for index 0 of the other, so both need the same length.
            authnContext.ItemsElementName = new ItemsChoiceType7[] { ItemsChoiceType7.AuthnContextClassRef };
            authnContext.Items = new string[] { "urn:oasis:names:tc:SAML:2.0:ac:classes:unspecified" };

            authRequest.RequestedAuthnContext = authnContext;

            // The one-argument overload passes no signing path or certificate, so the request goes
            // out unsigned.
            return SAMLTypeToString<AuthnRequestType>(authRequest);
        }

        public static ResponseDigest GetAuthResponse(string sAMLResponse, string fingerprint, string issuer, string requestId)
        {
            // Get and deserialize the SAML response
            var responseXMLString = sAMLResponse;

            // The deserialized object is used for the field checks, while the raw string is parsed
            // again separately for signature checks.
            var response = DeserializeXmlObject<ResponseType>(responseXMLString);

            #pragma warning disable 0219
            // This runs before any content check and throws if any assertion lacks a valid
            // signature or if the assertions were signed by different certificates.
            var assertionCertificate = ValidateAssertionSignatures(responseXMLString);

            var assertions = GetAssertions(response);
            if(!assertions.Any()) throw new Exception("No assertions were found in the SAML response");
            // Only the first assertion feeds the content checks and the digest, although every
            // assertion's signature was checked above.
            var assertion = assertions.FirstOrDefault();

            if (!ValidateCertificateFingerprint(assertion, fingerprint)) throw new Exception("The SAML assertion certificate fingerprint does not match the one resgitered");
            // InResponseTo must equal the id the caller passed to GetAuthRequest, which ties this
            // response to that request.
            if (response.InResponseTo != requestId) throw new Exception("The SAML response does not answer the authentication request sent");
            // A missing Conditions element counts as expired, and NotOnOrAfter is compared with
            // the current UTC time.
            if (assertion.Conditions == null || assertion.Conditions.NotOnOrAfter <= DateTime.Now.ToUniversalTime()) throw new Exception("The SAML assertion has expired");
            // At least one AudienceRestriction must contain the trimmed, lowercased issuer.
            // Audience values are not lowercased, so their case must already match.
            if (assertion.Conditions.Items == null || !assertion.Conditions.Items.OfType<AudienceRestrictionType>().Any(restriction => restriction.Audience != null && restriction.Audience.Contains(issuer.Trim().ToLower()))) throw new Exception("The SAML assertion was not issued for this client");

            var digest = GetAssertionDigest(assertion);
            // Status comes from the response's top-level StatusCode and is set after the digest is
            // built, so until then the digest holds the default, Success.
            digest.SetStatus(response.Status.StatusCode.Value);

            return digest;
        }

        private static string SAMLTypeToString<T>(T element)
        {
            return SAMLTypeToString<T>(element, null, null);
        }

        private static string SAMLTypeToString<T>(T element, string signingNodePath, X509Certificate2 signingCertificate)
        {
            var responseXMLString = SAMLTypeToXmlString<T>(element);

            // Signing happens only when both a node path and a certificate are given, and
            // otherwise the plain serialized XML is encoded.
            if (signingNodePath != null && signingCertificate != null)
            {
                responseXMLString = SignNodes(responseXMLString, signingNodePath, signingCertificate);
            }

            // The XML is encoded as UTF-8 and then Base64, the form the HTTP-POST binding carries.
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(responseXMLString));
        }

        private static string SAMLTypeToXmlString<T>(T element)
        {
            var responseSerializer = new XmlSerializer(typeof(T));

            // Fixed prefixes make the output use samlp:, saml:, xsi: and xs: instead of generated
            // ones.
            var namespaces = new XmlSerializerNamespaces();
            namespaces.Add("samlp", "urn:oasis:names:tc:SAML:2.0:protocol");
            namespaces.Add("saml", "urn:oasis:names:tc:SAML:2.0:assertion");
            namespaces.Add("xsi", "http://www.w3.org/2001/XMLSchema-instance");
            namespaces.Add("xs", "http://www.w3.org/2001/XMLSchema");

            return XmlToString(
              responseWriter => {
                  responseSerializer.Serialize(responseWriter, element, namespaces);
              });
        }

        private static string SignNodes(string samlString, string nodePath, X509Certificate2 signingCertificate)
        {
            var samlDocument = new XmlDocument();
            // Whitespace is preserved because any whitespace change after signing would alter the
            // digest.
            samlDocument.PreserveWhitespace = true;
            samlDocument.LoadXml(samlString);

            var nameSpaceManager = new XmlNamespaceManager(samlDocument.NameTable);
            nameSpaceManager.AddNamespace("samlp", "urn:oasis:names:tc:SAML:2.0:protocol");
            nameSpaceManager.AddNamespace("saml", "urn:oasis:names:tc:SAML:2.0:assertion");
            nameSpaceManager.AddNamespace("ds", "http://www.w3.org/2000/09/xmldsig#");

            // The nodePath XPath may use only the samlp, saml and ds prefixes registered above.
            var signNodes = samlDocument.SelectNodes(nodePath, nameSpaceManager);
            foreach (XmlElement signNode in signNodes)
            {
                // Each node is signed in a document of its own, and the signed copy is imported
                // back to replace the original in place.
                signNode.ParentNode.ReplaceChild(samlDocument.ImportNode(SignNode(signNode, signingCertificate), true), signNode);
            }

            samlString = XmlDocumentToXmlString(samlDocument);

            return samlString;
        }

        private static XmlElement SignNode(XmlElement node, X509Certificate2 signingCertificate)
        {
            var document = new XmlDocument();
            document.PreserveWhitespace = true;
            // Copying the node into its own document makes the empty-URI reference below cover
            // just this element.
            document.LoadXml(node.OuterXml);

            var signedXml = new SignedXml(document);
            signedXml.SigningKey = signingCertificate.GetRSAPrivateKey();

            // An empty Uri references the whole document, that is, the copied element. The
            // enveloped transform leaves the Signature element out of the digest, so appending the
            // signature afterwards does not change the digest.
            var reference = new Reference { Uri = "" };
            var envelope = new XmlDsigEnvelopedSignatureTransform(true);
            reference.AddTransform(envelope);

            var keyInfo = new KeyInfo();
            var keyClause = new KeyInfoX509Data(signingCertificate);
            keyInfo.AddClause(keyClause);
            signedXml.KeyInfo = keyInfo;

            signedXml.AddReference(reference);
            signedXml.ComputeSignature();

            var signElement = signedXml.GetXml();
            // The signature becomes the last child of the signed element.
            document.DocumentElement.AppendChild(document.ImportNode(signElement, true));

            return document.DocumentElement;
        }

        private static string XmlDocumentToXmlString(XmlDocument document)
        {
            return XmlToString(document.WriteTo);
        }

        private static string XmlToString(XmlWrite handleWrite)
        {
            string XmlizedString = null;
            using (var memoryStream = new StringWriter())
            {
                var xmlSetting = new XmlWriterSettings
                {
                    OmitXmlDeclaration = true,
                    Indent = true,
                    NewLineHandling = NewLineHandling.Replace,
                    Encoding = Encoding.UTF8
                };

                using (var xmlWriter = XmlWriter.Create(memoryStream, xmlSetting))
                {
                    handleWrite(xmlWriter);
                    // Closing the writer flushes it, and without the flush the StringWriter read
                    // next could hold incomplete XML.
                    xmlWriter.Close();

                    XmlizedString = memoryStream.ToString();
                    memoryStream.Close();
                }
            }
            return XmlizedString;
        }

        public static T DeserializeXmlObject<T>(string xml)
        {
            var xmlser = new XmlSerializer(typeof(T));
            var stringReader = new StringReader(xml);
            var settings = new XmlReaderSettings();
            var reader = XmlReader.Create(stringReader, settings);

            return (T)xmlser.Deserialize(reader);
        }

        private static X509Certificate2 ValidateAssertionSignatures(string samlString)
        {
            var samlDocument = new XmlDocument();
            samlDocument.PreserveWhitespace = true;
            samlDocument.LoadXml(samlString);

            var nameSpaceManager = new XmlNamespaceManager(samlDocument.NameTable);
            nameSpaceManager.AddNamespace("samlp", "urn:oasis:names:tc:SAML:2.0:protocol");
            nameSpaceManager.AddNamespace("saml", "urn:oasis:names:tc:SAML:2.0:assertion");
            nameSpaceManager.AddNamespace("ds", "http://www.w3.org/2000/09/xmldsig#");

            X509Certificate2 assertionCertificate = null;
            // Only Assertion elements that are direct children of the root samlp:Response are
            // checked. If the root is not samlp:Response, SelectSingleNode returns null and the
            // chained call throws. With no assertions the method returns null.
            var assertions = samlDocument.SelectSingleNode("/samlp:Response", nameSpaceManager).SelectNodes("saml:Assertion", nameSpaceManager);
            foreach (XmlElement assertion in assertions)
            {
                var certificate = ValidateAssertionSignature(assertion);
                // Every assertion must share one thumbprint, so that the fingerprint check made
                // later on the first assertion speaks for all of them.
                if (assertionCertificate != null && certificate.Thumbprint != assertionCertificate.Thumbprint)
                {
                    throw new Exception("The saml response received had multiple assertions signed with different certificates, " +
                    "in order to ensure fingerprints validation all assertions must be signed using the same certificate");
                }
                assertionCertificate = certificate;
            }

            return assertionCertificate;
        }

        private static X509Certificate2 ValidateAssertionSignature(XmlElement assertionNode)
        {
            var assertionDocument = new XmlDocument();
            assertionDocument.PreserveWhitespace = true;
            // The assertion is reloaded on its own, so the signature is checked against this
            // element's XML alone.
            assertionDocument.LoadXml(assertionNode.OuterXml);

            var assertion = DeserializeXmlObject<AssertionType>(assertionNode.OuterXml);

            var nameSpaceManager = new XmlNamespaceManager(assertionDocument.NameTable);
            nameSpaceManager.AddNamespace("saml", "urn:oasis:names:tc:SAML:2.0:assertion");
            nameSpaceManager.AddNamespace("ds", "http://www.w3.org/2000/09/xmldsig#");

            // Only a ds:Signature that is a direct child of the Assertion is considered.
            var signatureNode = assertionDocument.SelectSingleNode("/saml:Assertion", nameSpaceManager).SelectSingleNode("ds:Signature", nameSpaceManager);

            if(signatureNode == null)
            {
                throw new Exception("No signature was found in the received SAML message for assertion " + assertion.ID + ", signatures are required in all SAML messages");
            }

            // Building SignedXml on the assertion element lets an empty reference or a "#ID"
            // reference resolve inside it.
            var signedXml = new SignedXml(assertionDocument.DocumentElement);
            signedXml.LoadXml(signatureNode as XmlElement);

            // Without this check a valid signature over some other element could pass for this
            // assertion.
            if (!ReferencesAssertion(signedXml, assertion.ID))
            {
                throw new Exception("The signature for the assertion " + assertion.ID + " in the SAML package does not reference the assertion itself");
            }

            var certificate = GetSAMLCertificate(assertion);
            // The rsa-sha256 URI is registered with CryptoConfig on each call before
            // CheckSignature needs to resolve it.
            CryptoConfig.AddAlgorithm(typeof(RSAPKCS1SHA256SignatureDescription), "http://www.w3.org/2001/04/xmldsig-more#rsa-sha256");

            // Passing true checks the signature with the certificate's key only and does not build
            // or validate a certificate chain. Trust in the certificate rests on the fingerprint
            // check in GetAuthResponse.
            if (!signedXml.CheckSignature(certificate, true))
            {
                throw new Exception("The signature for the assertion " + assertion.ID + " in the SAML package is invalid");
            }

            return certificate;
        }

        private static bool ReferencesAssertion(SignedXml signedXml, string assertionId)
        {
            // Exactly one reference is required, so a signature that lists several references is
            // rejected.
            if (signedXml.SignedInfo == null || signedXml.SignedInfo.References.Count != 1)
            {
                return false;
            }

            var reference = signedXml.SignedInfo.References[0] as Reference;
            if (reference == null)
            {
                return false;
            }

            // An empty Uri or "#" plus the assertion ID is accepted, so ID "_a1" requires "#_a1".
            // An empty ID allows only the empty Uri.
            return reference.Uri == "" || (!string.IsNullOrEmpty(assertionId) && reference.Uri == "#" + assertionId);
        }

        private static X509Certificate2 GetSAMLCertificate(AssertionType assertion)
        {
            // This takes the first X509Data in KeyInfo and returns null when there is no
            // Signature, KeyInfo or X509Data.
            if(assertion.Signature != null && assertion.Signature.KeyInfo != null && assertion.Signature.KeyInfo.Items != null)
            {
                foreach(var keyInfoItem in assertion.Signature.KeyInfo.Items)
                {
                    var type = keyInfoItem.GetType();
                    if (type == typeof(X509DataType))
                    {
                        var keyInfoX509Data = ((X509DataType)keyInfoItem);
                        // Only the first item of the X509Data is read, and it is taken as raw
                        // certificate bytes.
                        return Certificate.LoadCertificate((byte[])keyInfoX509Data.Items[0]);
                    }
                }
            }

            return null;
        }

        private static ICollection<AssertionType> GetAssertions(ResponseType response)
        {
            var assertions = new List<AssertionType>();
            foreach (var node in response.Items)
            {
                // The exact type is compared, so items of any other type, subclasses included, are
                // skipped.
                if (node.GetType() == typeof(AssertionType))
                {
                    assertions.Add((AssertionType)node);
                }
            }

            return assertions;
        }

        private static bool ValidateCertificateFingerprint(AssertionType assertion, string fingerprint) {
            var certificate = GetSAMLCertificate(assertion);
            // The registered fingerprint is normalised before comparison, so "ab-cd-12" becomes
            // "ABCD12".
            return Certificate.GetCertificateFingerprint(certificate) == fingerprint.Replace("-","").ToUpper();
        }

        public static ResponseDigest GetAssertionDigest(AssertionType assertion)
        {
            string nameID = string.Empty;
            // The first NameID in the Subject supplies the digest ID, which stays an empty string
            // if there is none or its value is null.
            if (assertion.Subject != null && assertion.Subject.Items.Where(node => node.GetType() == typeof(NameIDType)).Any())
            {
                var nameIDElement = (NameIDType)assertion.Subject.Items.Where(node => node.GetType() == typeof(NameIDType)).First();
                if (nameIDElement.Value != null)
                {
                    nameID = nameIDElement.Value;
                }
            }

            // Type is set to "Assertion" here, and Status is left for the caller to set with
            // SetStatus.
            return new ResponseDigest { Type = "Assertion", ID = nameID, Attributes = GetAssertionAttributes(assertion) };
        }

        public static ICollection<Attribute> GetAssertionAttributes(AssertionType assertion)
        {
            var attrs = new List<Attribute>();
            
            var attributeStatement = GetAttributeStatement(assertion);
            if (attributeStatement == null)
            {
                throw new Exception("No attribute statement was found in the assertion");
            }

            // Items other than AttributeType are skipped, and each attribute yields one Attribute
            // whose values are joined by commas.
            foreach (var node in attributeStatement.Items)
            {
                if (node.GetType() == typeof(AttributeType))
                {
                    var sep = "";
                    StringBuilder fullValue = new StringBuilder();
                    foreach (var value in ((AttributeType)node).AttributeValue)
                    {
                        // The separator goes in before each value once a non-null value has been
                        // seen, so ["a", null, "b"] gives "a,,b" while [null, "a"] gives "a". A
                        // non-null value of another type adds only the separator.
                        fullValue.Append(sep);
                        if (value != null)
                        {
                            if (value.GetType() == typeof(XmlNode[]))
                            {
                                // XmlSerializer gives XmlNode[] for values it could not map to a
                                // simple type, and only the first node's text is used.
                                fullValue.Append(((XmlNode[])value)[0].InnerText);
                            }
                            else if (value.GetType() == typeof(string))
                            {
                                fullValue.Append((string)value);
                            }
                            sep = ",";
                        }
                    }

                    attrs.Add(new Attribute { Name = ((AttributeType)node).Name, FriendlyName = ((AttributeType)node).FriendlyName, Value = fullValue.ToString() });
                }
            }

            return attrs;
        }

        public static AttributeStatementType GetAttributeStatement(AssertionType assertion)
        {
            // Only the first AttributeStatement is returned, and null tells GetAssertionAttributes
            // to throw.
            foreach (var node in assertion.Items)
            {
                if (node.GetType() == typeof(AttributeStatementType))
                {
                    return (AttributeStatementType)node;
                }
            }

            return null;
        }

        /// <summary>
        /// This delegate lets XmlToString run either an XmlSerializer call or XmlDocument.WriteTo
        /// against the same writer settings.
        /// </summary>
        private delegate void XmlWrite(XmlWriter responseWriter);
    }
}
