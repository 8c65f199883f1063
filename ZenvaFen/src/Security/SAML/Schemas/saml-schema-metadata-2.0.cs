namespace ZenvaFen.Security.SAML.Schemas {
    using System.Xml.Serialization;
    


    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:oasis:names:tc:SAML:2.0:metadata")]
    public enum ContactTypeType {
        
        /// <remarks/>
        technical,
        
        /// <remarks/>
        support,
        
        /// <remarks/>
        administrative,
        
        /// <remarks/>
        billing,
        
        /// <remarks/>
        other,
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:oasis:names:tc:SAML:2.0:metadata")]
    public enum KeyTypes {
        
        /// <remarks/>
        encryption,
        
        /// <remarks/>
        signing,
    }
}
