using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

// Data types of the TDS services that BrataZo uses and that stand nowhere else, written from their use in
// BrataZo.Client. Those whose members BrataZo never reads (it only hands them on) keep every JSON field as is.
namespace BrataZo.Services
{
    /// <summary>A Tuple&lt;DateTime, DateTime?&gt; as the services send it (TimetablesPublished.GetArchiveRanges).</summary>
    public class DateTimeDateTimeNullableTuple
    {
        [JsonProperty("item1")]
        public DateTimeOffset Item1 { get; set; }

        [JsonProperty("item2")]
        public DateTimeOffset? Item2 { get; set; }
    }

    /// <summary>Handed on by Authentication.ValidatePassword/UpdatePassword.</summary>
    public class PasswordValidationPackage
    {
        [JsonExtensionData]
        public IDictionary<string, JToken> Fields { get; set; } = new Dictionary<string, JToken>();
    }

    /// <summary>Returned by Authentication.PasswordlessChallenge.</summary>
    public class Fido2Challenge
    {
        [JsonExtensionData]
        public IDictionary<string, JToken> Fields { get; set; } = new Dictionary<string, JToken>();
    }

    /// <summary>Handed on by Authentication.PasswordlessValidate.</summary>
    public class Fido2Response
    {
        [JsonExtensionData]
        public IDictionary<string, JToken> Fields { get; set; } = new Dictionary<string, JToken>();
    }

    /// <summary>Returned by Authentication.PasswordlessValidate.</summary>
    public class CredentialMakeResult
    {
        [JsonExtensionData]
        public IDictionary<string, JToken> Fields { get; set; } = new Dictionary<string, JToken>();
    }
}
