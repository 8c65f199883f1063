/*
 * Converts SAML identity provider settings between three forms: the primary store's entity, an
 * authentication-model record, and this flat object. GetData reuses the entity kept by the entity
 * constructor, or creates one, then writes all six properties into it and returns it. UpdateID
 * copies that entity's Id back. The authentication-model constructor keeps no entity.
 */
using SelteRia.DBData.Primary.Model;
using AuthModel = SelteRia.DBData.Authentication.Model;

namespace SelteRia.Model
{
    public class TDS_SAMLIdentityProvider
    {
        private SAMLIdentityProvider provider;

        public SAMLIdentityProvider GetData()
        {
            if (provider == null)
            {
                provider = new SAMLIdentityProvider();
            }

            provider.Id = ID;
            provider.SchoolID = SchoolID;
            provider.Login = Login;
            provider.Logout = Logout;
            provider.Fingerprint = Fingerprint;
            // The enum is stored as its integer value.
            provider.MatchOn = (int) MatchOn;
            return provider;
        }

        public int ID { get; set; }
        public int SchoolID { get; set; }
        public string Login { get; set; }
        public string Logout { get; set; }
        public string Fingerprint { get; set; }
        public AuthModel.SAMLIdentityProvider.MatchTypes MatchOn { get; set; }

        public TDS_SAMLIdentityProvider()
        {

        }

        public TDS_SAMLIdentityProvider(SAMLIdentityProvider provider)
        {
            ID = provider.Id;
            SchoolID = provider.SchoolID;
            Login = provider.Login;
            Logout = provider.Logout;
            Fingerprint = provider.Fingerprint;
            MatchOn = (AuthModel.SAMLIdentityProvider.MatchTypes)provider.MatchOn;

            this.provider = provider;
        }

        public TDS_SAMLIdentityProvider(AuthModel.SAMLIdentityProvider provider)
        {
            ID = (int)provider.ProviderID;
            SchoolID = provider.SchoolID;
            Login = provider.Login;
            Logout = provider.Logout;
            Fingerprint = provider.Fingerprint;
            MatchOn = provider.MatchOn;
        }

        /// <summary>
        /// Does nothing while no entity exists, so calling it after the auth-model constructor
        /// without first calling GetData leaves ID unchanged.
        /// </summary>
        public void UpdateID()
        {
            if (provider != null) ID = provider.Id;
        }
    }
}
