namespace ZenvaFen.Security.SAML.Schemas {
    using System.Xml.Serialization;

    // XML Signature types (http://www.w3.org/2000/09/xmldsig#) as SamlHelper reads them: the
    // signing certificate in KeyInfo/X509Data. Signatures themselves are made and checked
    // through System.Security.Cryptography.Xml.

    [XmlType(Namespace="http://www.w3.org/2000/09/xmldsig#")]
    [XmlRoot("Signature", Namespace="http://www.w3.org/2000/09/xmldsig#", IsNullable=false)]
    public class SignatureType {
        public KeyInfoType KeyInfo { get; set; }
    }

    [XmlType(Namespace="http://www.w3.org/2000/09/xmldsig#")]
    public class KeyInfoType {
        [XmlElement("KeyName", typeof(string))]
        [XmlElement("X509Data", typeof(X509DataType))]
        public object[] Items { get; set; }
    }

    [XmlType(Namespace="http://www.w3.org/2000/09/xmldsig#")]
    public class X509DataType {
        [XmlElement("X509Certificate", typeof(byte[]), DataType="base64Binary")]
        [XmlElement("X509SubjectName", typeof(string))]
        public object[] Items { get; set; }
    }
}
