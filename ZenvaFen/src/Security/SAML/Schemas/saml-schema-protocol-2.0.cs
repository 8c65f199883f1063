/*
 * Maps the SAML 2.0 protocol messages onto XmlSerializer classes. AuthnRequest and LogoutRequest
 * share RequestAbstractType's issuer, signature, ID, version, time and destination. Response and
 * LogoutResponse share StatusResponseType's issuer, signature, status and InResponseTo. Children
 * from the assertion namespace name it on the member so they can reuse the assertion types, and
 * optional value-type attributes are paired with ignored Specified flags that decide whether they
 * are written.
 */
namespace ZenvaFen.Security.SAML.Schemas {
    using System;
    using System.Xml.Serialization;

    // SAML 2.0 protocol types (urn:oasis:names:tc:SAML:2.0:protocol), written from their use in
    // SamlHelper and JwtHelper: only the members those read or set.

    [XmlInclude(typeof(AuthnRequestType))]
    [XmlInclude(typeof(LogoutRequestType))]
    [XmlType(Namespace="urn:oasis:names:tc:SAML:2.0:protocol")]
    public abstract class RequestAbstractType {
        /// <summary>
        /// Lives in the assertion namespace although the message is in the protocol one, so it is
        /// written as an assertion Issuer element.
        /// </summary>
        [XmlElement(Namespace="urn:oasis:names:tc:SAML:2.0:assertion")]
        public NameIDType Issuer { get; set; }

        [XmlElement(Namespace="http://www.w3.org/2000/09/xmldsig#")]
        public SignatureType Signature { get; set; }

        [XmlAttribute(DataType="ID")]
        public string ID { get; set; }

        [XmlAttribute]
        public string Version { get; set; }

        [XmlAttribute]
        public DateTime IssueInstant { get; set; }

        [XmlAttribute(DataType="anyURI")]
        public string Destination { get; set; }
    }

    [XmlType(Namespace="urn:oasis:names:tc:SAML:2.0:protocol")]
    [XmlRoot("AuthnRequest", Namespace="urn:oasis:names:tc:SAML:2.0:protocol", IsNullable=false)]
    public class AuthnRequestType : RequestAbstractType {
        public NameIDPolicyType NameIDPolicy { get; set; }

        public RequestedAuthnContextType RequestedAuthnContext { get; set; }

        /// <summary>
        /// Written only when ForceAuthnSpecified is true: ForceAuthn = true with the flag false
        /// writes nothing. Reading sets the flag when the attribute is present.
        /// </summary>
        [XmlAttribute]
        public bool ForceAuthn { get; set; }

        [XmlIgnore]
        public bool ForceAuthnSpecified { get; set; }

        [XmlAttribute(DataType="anyURI")]
        public string ProtocolBinding { get; set; }

        [XmlAttribute(DataType="anyURI")]
        public string AssertionConsumerServiceURL { get; set; }

        /// <summary>
        /// Picks a metadata AssertionConsumerService by its index, and is written only when
        /// AssertionConsumerServiceIndexSpecified is true. SAML core treats this index and the
        /// AssertionConsumerServiceURL/ProtocolBinding pair as alternatives.
        /// </summary>
        [XmlAttribute]
        public ushort AssertionConsumerServiceIndex { get; set; }

        [XmlIgnore]
        public bool AssertionConsumerServiceIndexSpecified { get; set; }

        [XmlAttribute]
        public string ProviderName { get; set; }
    }

    [XmlType(Namespace="urn:oasis:names:tc:SAML:2.0:protocol")]
    public class NameIDPolicyType {
        [XmlAttribute(DataType="anyURI")]
        public string Format { get; set; }

        [XmlAttribute]
        public bool AllowCreate { get; set; }
    }

    [XmlType(Namespace="urn:oasis:names:tc:SAML:2.0:protocol")]
    public class RequestedAuthnContextType {
        /// <summary>
        /// Both choices are assertion-namespace strings, so ItemsElementName at the same index
        /// names each one, and the two arrays must be equal in length.
        /// </summary>
        [XmlElement("AuthnContextClassRef", typeof(string), Namespace="urn:oasis:names:tc:SAML:2.0:assertion", DataType="anyURI")]
        [XmlElement("AuthnContextDeclRef", typeof(string), Namespace="urn:oasis:names:tc:SAML:2.0:assertion", DataType="anyURI")]
        [XmlChoiceIdentifier("ItemsElementName")]
        public string[] Items { get; set; }

        [XmlElement("ItemsElementName")]
        [XmlIgnore]
        public ItemsChoiceType7[] ItemsElementName { get; set; }

        /// <summary>
        /// Written only when ComparisonSpecified is true; SAML reads an absent Comparison as exact.
        /// </summary>
        [XmlAttribute]
        public AuthnContextComparisonType Comparison { get; set; }

        [XmlIgnore]
        public bool ComparisonSpecified { get; set; }
    }

    [XmlType(Namespace="urn:oasis:names:tc:SAML:2.0:protocol")]
    [XmlRoot("LogoutRequest", Namespace="urn:oasis:names:tc:SAML:2.0:protocol", IsNullable=false)]
    public class LogoutRequestType : RequestAbstractType {
        /// <summary>
        /// Typed as object but mapped only to NameIDType. A NameID that is read comes back as a
        /// NameIDType, and any other value throws on writing.
        /// </summary>
        [XmlElement("NameID", typeof(NameIDType), Namespace="urn:oasis:names:tc:SAML:2.0:assertion")]
        public object Item { get; set; }

        [XmlAttribute]
        public string Reason { get; set; }
    }

    /// <summary>
    /// Concrete and tagged with XmlInclude so that one serializer for this base can handle both
    /// Response and LogoutResponse.
    /// </summary>
    [XmlInclude(typeof(ResponseType))]
    [XmlInclude(typeof(LogoutResponseType))]
    [XmlType(Namespace="urn:oasis:names:tc:SAML:2.0:protocol")]
    public class StatusResponseType {
        [XmlElement(Namespace="urn:oasis:names:tc:SAML:2.0:assertion")]
        public NameIDType Issuer { get; set; }

        [XmlElement(Namespace="http://www.w3.org/2000/09/xmldsig#")]
        public SignatureType Signature { get; set; }

        public StatusType Status { get; set; }

        [XmlAttribute(DataType="ID")]
        public string ID { get; set; }

        /// <summary>
        /// Echoes the ID of the request being answered; it is null for an unsolicited response and
        /// is then omitted.
        /// </summary>
        [XmlAttribute(DataType="NCName")]
        public string InResponseTo { get; set; }

        [XmlAttribute]
        public string Version { get; set; }

        [XmlAttribute]
        public DateTime IssueInstant { get; set; }

        [XmlAttribute(DataType="anyURI")]
        public string Destination { get; set; }
    }

    [XmlType(Namespace="urn:oasis:names:tc:SAML:2.0:protocol")]
    [XmlRoot("Response", Namespace="urn:oasis:names:tc:SAML:2.0:protocol", IsNullable=false)]
    public class ResponseType : StatusResponseType {
        /// <summary>
        /// Each Assertion element is read into an AssertionType, and other elements in this slot
        /// are skipped as unknown.
        /// </summary>
        [XmlElement("Assertion", typeof(AssertionType), Namespace="urn:oasis:names:tc:SAML:2.0:assertion")]
        public object[] Items { get; set; }
    }

    [XmlType(Namespace="urn:oasis:names:tc:SAML:2.0:protocol")]
    [XmlRoot("LogoutResponse", Namespace="urn:oasis:names:tc:SAML:2.0:protocol", IsNullable=false)]
    public class LogoutResponseType : StatusResponseType {
    }

    [XmlType(Namespace="urn:oasis:names:tc:SAML:2.0:protocol")]
    public class StatusType {
        public StatusCodeType StatusCode { get; set; }
    }

    [XmlType(Namespace="urn:oasis:names:tc:SAML:2.0:protocol")]
    public class StatusCodeType {
        [XmlAttribute(DataType="anyURI")]
        public string Value { get; set; }
    }
}
