using Fido2NetLib.Objects;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace SelteRia.Authentication
{
    /// <summary>
    /// Reads a passkey's credential descriptor (the AllowCredentials of a sign-in's AssertionOptions) from the JSON
    /// the services' Newtonsoft serialisers write: Fido2's descriptor takes its values through its constructor only.
    /// </summary>
    public class CredentialDescriptorConverter : JsonConverter<PublicKeyCredentialDescriptor>
    {
        public override bool CanWrite => false;

        public override PublicKeyCredentialDescriptor ReadJson(JsonReader reader, Type objectType, PublicKeyCredentialDescriptor existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            var descriptor = JObject.Load(reader);
            JToken Value(string name) => descriptor.GetValue(name, StringComparison.OrdinalIgnoreCase);
            return new PublicKeyCredentialDescriptor(Value("type").ToObject<PublicKeyCredentialType>(serializer), Value("id").ToObject<byte[]>(serializer),
                Value("transports")?.ToObject<AuthenticatorTransport[]>(serializer));
        }

        public override void WriteJson(JsonWriter writer, PublicKeyCredentialDescriptor value, JsonSerializer serializer) => throw new NotSupportedException();
    }
}
