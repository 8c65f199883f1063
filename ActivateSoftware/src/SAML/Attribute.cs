namespace ActivateSoftware.SAML
{
    /// <summary>
    /// Response Attribute
    /// </summary>
    public class Attribute
    {
        /// <summary>
        /// XMLv2: Attribute
        /// (https://docs.oasis-open.org/security/saml/Post2.0/sstc-saml-tech-overview-2.0.html#2.8.1.2)
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// XMLv2: FriendlyName
        /// (https://docs.oasis-open.org/security/saml/Post2.0/sstc-saml-tech-overview-2.0.html#2.8.1.2)
        /// </summary>
        public string FriendlyName { get; set; }

        /// <summary>
        /// XMLv2: AttributeValue
        /// (https://docs.oasis-open.org/security/saml/Post2.0/sstc-saml-tech-overview-2.0.html#2.8.1.2)
        /// </summary>
        public string Value { get; set; }
    }
}
