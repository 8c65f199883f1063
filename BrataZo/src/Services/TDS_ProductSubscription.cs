using Newtonsoft.Json;
using System;

namespace BrataZo.Services
{
    #pragma warning disable // Disable all warnings

    /// <summary>
    /// Stores the school's product subscription details.
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("NJsonSchema", "13.20.0.0 (NJsonSchema v10.9.0.0 (Newtonsoft.Json v13.0.0.0))")]
    public class TDS_ProductSubscription 
    {
        [JsonProperty("id", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public int Id { get; set; }
        
        [JsonProperty("schoolID", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public int SchoolID { get; set; }
        
        [JsonProperty("ownerID", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public int? OwnerID { get; set; }
        
        [JsonProperty("clientSystemName", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public string ClientSystemName { get; set; }
        
        [JsonProperty("clientSystemID", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public int ClientSystemID { get; set; }
        
        [JsonProperty("expiryDate", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public System.DateTimeOffset ExpiryDate { get; set; }
        
        [JsonProperty("licenceCode", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public string LicenceCode { get; set; }
        
        [JsonProperty("licenceName", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public string LicenceName { get; set; }
        
        [JsonProperty("username", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public string Username { get; set; }
        
        [JsonProperty("password", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public string Password { get; set; }
        
        [JsonProperty("version", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public string Version { get; set; }
        
        [JsonProperty("licenceCount", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public int? LicenceCount { get; set; }
        
        [JsonProperty("contact", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public TDS_Contact Contact { get; set; }
        
        [JsonProperty("createdBy", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public int CreatedBy { get; set; }
        
        [JsonProperty("createdOn", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public System.DateTimeOffset CreatedOn { get; set; }
        
        [JsonProperty("editedBy", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public int EditedBy { get; set; }
        
        [JsonProperty("editedOn", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public System.DateTimeOffset EditedOn { get; set; }
        
        [JsonProperty("recycledBy", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public int? RecycledBy { get; set; }
        
        [JsonProperty("recycledOn", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public System.DateTimeOffset? RecycledOn { get; set; }
    }
}
