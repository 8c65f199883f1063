// Stands in for Fido2NetLib.Development.StoredCredential of the Fido2 3.x package (its development
// credential store), which Fido2 4.x no longer ships. The business core keeps each user's FIDO2
// credential as this type serialised to JSON (UserFido2.PasswordlessPublicKey); only the members it
// reads and writes are here.
using Fido2NetLib.Objects;

namespace Fido2NetLib.Development
{
    public class StoredCredential
    {
        public PublicKeyCredentialDescriptor Descriptor { get; set; }
        public byte[] PublicKey { get; set; }
        public byte[] UserHandle { get; set; }
        public uint SignatureCounter { get; set; }
    }
}
