namespace ZenvaFen.Security.SAML.Schemas {
    using System.Xml.Serialization;
    


    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1590.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:oasis:names:tc:SAML:2.0:protocol")]
    public enum AuthnContextComparisonType {
        
        /// <remarks/>
        exact,
        
        /// <remarks/>
        minimum,
        
        /// <remarks/>
        maximum,
        
        /// <remarks/>
        better,
    }
}
