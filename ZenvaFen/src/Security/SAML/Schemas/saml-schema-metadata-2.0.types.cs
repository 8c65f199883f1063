/*
 * Maps a SAML 2.0 metadata EntityDescriptor for a service provider onto XmlSerializer classes. It
 * holds the entity ID, an SPSSODescriptor with name ID formats, assertion consumer endpoints and
 * requested attributes, then organization and contact details. Lower-case property names such as
 * entityID, index, isDefault and lang stay as they are because XmlSerializer uses the member name
 * as the XML name, so renaming one renames it in the document.
 */
namespace ZenvaFen.Security.SAML.Schemas {
    using System.Xml.Serialization;

    // SAML 2.0 metadata types (urn:oasis:names:tc:SAML:2.0:metadata), written from their use in
    // SamlHelper's metadata documents: only the members it sets.

    [XmlType(Namespace="urn:oasis:names:tc:SAML:2.0:metadata")]
    [XmlRoot("EntityDescriptor", Namespace="urn:oasis:names:tc:SAML:2.0:metadata", IsNullable=false)]
    public class EntityDescriptorType {
        /// <summary>
        /// Only SPSSODescriptor is mapped, so every item must be an SPSSODescriptorType or writing
        /// throws.
        /// </summary>
        [XmlElement("SPSSODescriptor", typeof(SPSSODescriptorType))]
        public object[] Items { get; set; }

        /// <summary>
        /// Declared after Items because the schema places Organization after the role descriptors,
        /// and the serializer writes members in declaration order.
        /// </summary>
        public OrganizationType Organization { get; set; }

        [XmlElement("ContactPerson")]
        public ContactType[] ContactPerson { get; set; }

        [XmlAttribute(DataType="anyURI")]
        public string entityID { get; set; }
    }

    [XmlType(Namespace="urn:oasis:names:tc:SAML:2.0:metadata")]
    public class OrganizationType {
        [XmlElement("OrganizationName")]
        public localizedNameType[] OrganizationName { get; set; }

        [XmlElement("OrganizationDisplayName")]
        public localizedNameType[] OrganizationDisplayName { get; set; }

        [XmlElement("OrganizationURL")]
        public localizedURIType[] OrganizationURL { get; set; }
    }

    [XmlType(Namespace="urn:oasis:names:tc:SAML:2.0:metadata")]
    public class localizedNameType {
        /// <summary>
        /// Qualified in the XML namespace, so it is written as xml:lang with the reserved xml
        /// prefix.
        /// </summary>
        [XmlAttribute(Form=System.Xml.Schema.XmlSchemaForm.Qualified, Namespace="http://www.w3.org/XML/1998/namespace")]
        public string lang { get; set; }

        [XmlText]
        public string Value { get; set; }
    }

    [XmlType(Namespace="urn:oasis:names:tc:SAML:2.0:metadata")]
    public class localizedURIType {
        [XmlAttribute(Form=System.Xml.Schema.XmlSchemaForm.Qualified, Namespace="http://www.w3.org/XML/1998/namespace")]
        public string lang { get; set; }

        [XmlText(DataType="anyURI")]
        public string Value { get; set; }
    }

    [XmlType(Namespace="urn:oasis:names:tc:SAML:2.0:metadata")]
    public class ContactType {
        public string SurName { get; set; }

        [XmlElement("EmailAddress", DataType="anyURI")]
        public string[] EmailAddress { get; set; }
    }

    [XmlType(Namespace="urn:oasis:names:tc:SAML:2.0:metadata")]
    public class SPSSODescriptorType {
        [XmlElement("NameIDFormat", DataType="anyURI")]
        public string[] NameIDFormat { get; set; }

        [XmlElement("AssertionConsumerService")]
        public IndexedEndpointType[] AssertionConsumerService { get; set; }

        [XmlElement("AttributeConsumingService")]
        public AttributeConsumingServiceType[] AttributeConsumingService { get; set; }

        /// <summary>
        /// An array attribute is written as one space-separated list: two URIs give
        /// protocolSupportEnumeration="uriA uriB".
        /// </summary>
        [XmlAttribute]
        public string[] protocolSupportEnumeration { get; set; }

        /// <summary>
        /// These bools have no Specified flag, so they are always written, false included.
        /// </summary>
        [XmlAttribute]
        public bool AuthnRequestsSigned { get; set; }

        [XmlAttribute]
        public bool WantAssertionsSigned { get; set; }
    }

    [XmlType(Namespace="urn:oasis:names:tc:SAML:2.0:metadata")]
    public class IndexedEndpointType {
        [XmlAttribute(DataType="anyURI")]
        public string Binding { get; set; }

        [XmlAttribute(DataType="anyURI")]
        public string Location { get; set; }

        /// <summary>
        /// Numbers this endpoint among its siblings, from 0 to 65535. An AuthnRequest's
        /// AssertionConsumerServiceIndex picks an endpoint by this value.
        /// </summary>
        [XmlAttribute]
        public ushort index { get; set; }

        [XmlAttribute]
        public bool isDefault { get; set; }
    }

    [XmlType(Namespace="urn:oasis:names:tc:SAML:2.0:metadata")]
    public class AttributeConsumingServiceType {
        [XmlElement("ServiceName")]
        public localizedNameType[] ServiceName { get; set; }

        [XmlElement("RequestedAttribute")]
        public RequestedAttributeType[] RequestedAttribute { get; set; }

        [XmlAttribute]
        public ushort index { get; set; }

        [XmlAttribute]
        public bool isDefault { get; set; }
    }

    [XmlType(Namespace="urn:oasis:names:tc:SAML:2.0:metadata")]
    public class RequestedAttributeType : AttributeType {
        [XmlAttribute]
        public bool isRequired { get; set; }
    }
}
