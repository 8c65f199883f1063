#pragma warning disable 1591

namespace ActivateSoftware.SAML
{
    
    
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
}

#pragma warning restore 1591
