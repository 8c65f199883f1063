/*
 * Reads five named configuration values once, in the constructor, and exposes them through
 * properties whose private setters keep them fixed for the life of the instance. Each lookup goes
 * through Settings.Settings.GetSetting, the Settings type inside the imported ZenvaFen.Settings
 * namespace, with string.Empty as the second argument.
 */
using ZenvaFen.Settings;

namespace ZenvaFen.Salesforce
{
    public class SalesforceSettings
    {
        public string TokenRequestEndpointUrl { get; private set; }
        public string ClientId { get; private set; }
        public string ClientSecret { get; private set; }
        public string Username { get; private set; }
        public string Password { get; private set; }

        /// <summary>
        /// These names are instance field initializers, which run before the constructor body, so
        /// they are already set when the lookups below use them.
        /// </summary>
        private readonly string tokenRequestEndpointUrlSettingName = "SFTokenRequestEndPointUrl";
        private readonly string clientIdSettingName = "SFClientId";
        private readonly string clientSecretSettingName = "SFClientSecret";
        private readonly string userNameSettingName = "SFUserName";
        private readonly string passwordSettingName = "SFPassword";

        public SalesforceSettings()
        {
            TokenRequestEndpointUrl = Settings.Settings.GetSetting(tokenRequestEndpointUrlSettingName, string.Empty);
            ClientId = Settings.Settings.GetSetting(clientIdSettingName, string.Empty);
            ClientSecret = Settings.Settings.GetSetting(clientSecretSettingName, string.Empty);
            Username = Settings.Settings.GetSetting(userNameSettingName, string.Empty);
            Password = Settings.Settings.GetSetting(passwordSettingName, string.Empty);
        }
    }
}
