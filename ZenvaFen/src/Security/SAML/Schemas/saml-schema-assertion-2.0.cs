/*
 * Maps the SAML 2.0 assertion elements onto classes that XmlSerializer reads and writes. An
 * Assertion root carries an issuer, an XML signature, a subject, conditions and a list of
 * statements. Where the schema lets several element names share one slot, the property is an array
 * tagged with one XmlElement per name. The serializer picks the name from each item's runtime type
 * when writing, and the class from the name when reading. Abstract bases list their subclasses
 * with XmlInclude so the serializer knows them in advance.
 */
namespace ZenvaFen.Security.SAML.Schemas {
    using System;
    using System.Xml.Serialization;

    // SAML 2.0 assertion types (urn:oasis:names:tc:SAML:2.0:assertion), written from their use in
    // SamlHelper: only the members it reads or sets.

    [XmlType(Namespace="urn:oasis:names:tc:SAML:2.0:assertion")]
    [XmlRoot("NameID", Namespace="urn:oasis:names:tc:SAML:2.0:assertion", IsNullable=false)]
    public class NameIDType {
        [XmlAttribute]
        public string NameQualifier { get; set; }

        [XmlAttribute]
        public string SPNameQualifier { get; set; }

        [XmlAttribute(DataType="anyURI")]
        public string Format { get; set; }

        [XmlText]
        public string Value { get; set; }
    }

    [XmlType(Namespace="urn:oasis:names:tc:SAML:2.0:assertion")]
    [XmlRoot("Assertion", Namespace="urn:oasis:names:tc:SAML:2.0:assertion", IsNullable=false)]
    public class AssertionType {
        public NameIDType Issuer { get; set; }

        [XmlElement(Namespace="http://www.w3.org/2000/09/xmldsig#")]
        public SignatureType Signature { get; set; }

        public SubjectType Subject { get; set; }

        public ConditionsType Conditions { get; set; }

        /// <summary>
        /// Statements may come in any mix and order. Reading builds the subclass that matches each
        /// element name. Writing names each element by its item's runtime type, and an item of any
        /// other subclass makes serialization throw.
        /// </summary>
        [XmlElement("AuthnStatement", typeof(AuthnStatementType))]
        [XmlElement("AttributeStatement", typeof(AttributeStatementType))]
        public StatementAbstractType[] Items { get; set; }

        [XmlAttribute]
        public string Version { get; set; }

        /// <summary>
        /// Typed xs:ID so that an XML Signature Reference can point at this element with the URI
        /// "#" followed by this value.
        /// </summary>
        [XmlAttribute(DataType="ID")]
        public string ID { get; set; }

        /// <summary>
        /// Written as xs:dateTime according to the DateTime Kind: Utc gets a trailing Z, as SAML
        /// expects, and Unspecified gets no zone. There is no Specified flag, so it is always
        /// written, as DateTime.MinValue when unset.
        /// </summary>
        [XmlAttribute]
        public DateTime IssueInstant { get; set; }
    }

    [XmlType(Namespace="urn:oasis:names:tc:SAML:2.0:assertion")]
    public class SubjectType {
        [XmlElement("NameID", typeof(NameIDType))]
        [XmlElement("SubjectConfirmation", typeof(SubjectConfirmationType))]
        public object[] Items { get; set; }
    }

    [XmlType(Namespace="urn:oasis:names:tc:SAML:2.0:assertion")]
    public class SubjectConfirmationType {
        public SubjectConfirmationDataType SubjectConfirmationData { get; set; }

        [XmlAttribute(DataType="anyURI")]
        public string Method { get; set; }
    }

    [XmlType(Namespace="urn:oasis:names:tc:SAML:2.0:assertion")]
    public class SubjectConfirmationDataType {
        /// <summary>
        /// A plain string, unlike the DateTime on ConditionsType. It is written exactly as set and
        /// read without parsing, so the caller owns its format.
        /// </summary>
        [XmlAttribute]
        public string NotOnOrAfter { get; set; }

        [XmlAttribute(DataType="anyURI")]
        public string Recipient { get; set; }

        [XmlAttribute]
        public string InResponseTo { get; set; }
    }

    [XmlType(Namespace="urn:oasis:names:tc:SAML:2.0:assertion")]
    public class ConditionsType {
        /// <summary>
        /// Only AudienceRestriction is mapped, so any other condition element in incoming XML is
        /// skipped as unknown rather than read.
        /// </summary>
        [XmlElement("AudienceRestriction", typeof(AudienceRestrictionType))]
        public ConditionAbstractType[] Items { get; set; }

        [XmlAttribute]
        public DateTime NotBefore { get; set; }

        [XmlAttribute]
        public DateTime NotOnOrAfter { get; set; }
    }

    [XmlInclude(typeof(AudienceRestrictionType))]
    [XmlType(Namespace="urn:oasis:names:tc:SAML:2.0:assertion")]
    public abstract class ConditionAbstractType {
    }

    [XmlType(Namespace="urn:oasis:names:tc:SAML:2.0:assertion")]
    public class AudienceRestrictionType : ConditionAbstractType {
        [XmlElement("Audience", DataType="anyURI")]
        public string[] Audience { get; set; }
    }

    [XmlInclude(typeof(AuthnStatementType))]
    [XmlInclude(typeof(AttributeStatementType))]
    [XmlType(Namespace="urn:oasis:names:tc:SAML:2.0:assertion")]
    public abstract class StatementAbstractType {
    }

    [XmlType(Namespace="urn:oasis:names:tc:SAML:2.0:assertion")]
    public class AuthnStatementType : StatementAbstractType {
        public AuthnContextType AuthnContext { get; set; }

        [XmlAttribute]
        public DateTime AuthnInstant { get; set; }

        [XmlAttribute]
        public string SessionIndex { get; set; }
    }

    [XmlType(Namespace="urn:oasis:names:tc:SAML:2.0:assertion")]
    public class AuthnContextType {
        /// <summary>
        /// AuthnContextClassRef and AuthnContextDeclRef are both strings, so the item's type cannot
        /// choose the element name; ItemsElementName at the same index does. For example, Items = {
        /// uri } with ItemsElementName = { AuthnContextClassRef } writes
        /// &lt;AuthnContextClassRef&gt;uri&lt;/AuthnContextClassRef&gt;. The two arrays must be the
        /// same length, or writing throws.
        /// </summary>
        [XmlElement("AuthnContextClassRef", typeof(string), DataType="anyURI")]
        [XmlElement("AuthnContextDecl", typeof(object))]
        [XmlElement("AuthnContextDeclRef", typeof(string), DataType="anyURI")]
        [XmlChoiceIdentifier("ItemsElementName")]
        public object[] Items { get; set; }

        [XmlElement("ItemsElementName")]
        [XmlIgnore]
        public ItemsChoiceType5[] ItemsElementName { get; set; }
    }

    [XmlType(Namespace="urn:oasis:names:tc:SAML:2.0:assertion", IncludeInSchema=false)]
    public enum ItemsChoiceType5 {
        AuthnContextClassRef,
        AuthnContextDecl,
        AuthnContextDeclRef,
    }

    [XmlType(Namespace="urn:oasis:names:tc:SAML:2.0:assertion")]
    public class AttributeStatementType : StatementAbstractType {
        [XmlElement("Attribute", typeof(AttributeType))]
        public object[] Items { get; set; }
    }

    [XmlInclude(typeof(RequestedAttributeType))]
    [XmlType(Namespace="urn:oasis:names:tc:SAML:2.0:assertion")]
    public class AttributeType {
        /// <summary>
        /// Null entries are written as AttributeValue with xsi:nil="true" rather than dropped.
        /// Because the type is object, a string value carries xsi:type="xsd:string".
        /// </summary>
        [XmlElement("AttributeValue", IsNullable=true)]
        public object[] AttributeValue { get; set; }

        [XmlAttribute]
        public string Name { get; set; }

        [XmlAttribute(DataType="anyURI")]
        public string NameFormat { get; set; }

        [XmlAttribute]
        public string FriendlyName { get; set; }
    }
}
