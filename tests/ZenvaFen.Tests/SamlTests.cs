/*
 * Runs one SAML exchange end to end. The service provider's authentication request is Base64
 * encoded, and the identity provider reads it back into a digest. That digest and a user's
 * attributes then go into a response signed with a freshly generated self-signed certificate. The
 * receiving side verifies the response against the certificate's fingerprint. The test then
 * expects refusals for another certificate's fingerprint, for an edited response and for the same
 * response read after its validity window.
 */
using System.Security.Cryptography.X509Certificates;
using ZenvaFen.Security;
using ZenvaFen.Security.SAML;

namespace ZenvaFen.Tests;

public class SamlTests
{
    [Fact]
    public void AuthRequestIsReadBack_AndASignedResponseVerifiesAgainstItsFingerprint()
    {
        // TestHost builds its services once per process through Lazy, so calling Start here and in
        // other tests registers them only once.
        TestHost.Start();
        const string sp = "https://school.example", login = "https://auth.example/login", acs = "https://school.example/saml";

        // The service provider asks, the identity provider reads the request back.
        var id = "_" + Guid.NewGuid();
        var request = SamlHelper.Base64Encode(SamlHelper.GetAuthRequest(sp, id, acs, login), true);
        // The digest must give back the ID and issuer that went into the request, with the
        // email-address NameID format.
        var digest = SamlHelper.ProcessAuthRequest(request, acs, login, true, null, true);
        Assert.Equal(id, digest.ID);
        Assert.Equal(sp, digest.Issuer);
        Assert.Equal("urn:oasis:names:tc:SAML:1.1:nameid-format:emailAddress", digest.NameIDFormat);

        // The identity provider answers with an assertion signed by a self-signed certificate.
        var certificate = Certificates.GenerateSelfSignedCertificate("CN=idp.example", "CN=idp-ca.example");
        // The signing side takes the certificate as Base64 text of its exported bytes.
        var pfx = Convert.ToBase64String(Certificates.GetCertificateBytes(certificate));
        var fingerprint = Certificates.GetLongCertificateFingerprint(certificate);
        var user = new ResponseDigest
        {
            ID = "user-7",
            Attributes = new List<ZenvaFen.Security.Attribute>
            {
                new() { Name = "userId", FriendlyName = "User", Value = "7" },
                new() { Name = "email", FriendlyName = "Email", Value = "ava@school.example" }
            }
        };
        // The response is built from the request digest, the user, a session id and the signing
        // certificate.
        var response = SamlHelper.GetAuthReponse("https://auth.example", digest, user, "session-1", pfx);

        var received = SamlHelper.GetAuthenticationResponseDigest(SamlHelper.Base64Encode(response), fingerprint);
        Assert.Equal(ResponseDigest.ResponseStatus.Success, received.Status);
        // The received ID is the email attribute's value, not the "user-7" set on the outgoing
        // digest.
        Assert.Equal("ava@school.example", received.ID);
        Assert.Equal("7", received.GetAttribute("userId"));
        // The session id passed in comes back upper-cased under the "TDS_SessionID" attribute.
        Assert.Equal("SESSION-1", received.GetAttribute("TDS_SessionID"));

        // Another certificate's fingerprint, or an edited assertion, is refused.
        var other = Certificates.GetCertificateFingerprint(Certificates.GenerateSelfSignedCertificate("CN=other.example", "CN=other-ca.example"));
        Assert.ThrowsAny<Exception>(() => SamlHelper.GetAuthenticationResponseDigest(SamlHelper.Base64Encode(response), other));
        // Swapping the email changes the signed content, so the signature no longer matches even
        // with the right fingerprint.
        var edited = response.Replace("ava@school.example", "eve@school.example");
        Assert.ThrowsAny<Exception>(() => SamlHelper.GetAuthenticationResponseDigest(SamlHelper.Base64Encode(edited), fingerprint));

        // The same response read again once its assertion's window (31 seconds from issue) has closed is refused.
        Thread.Sleep(TimeSpan.FromSeconds(32));
        Assert.Contains("expired", Assert.ThrowsAny<Exception>(() => SamlHelper.GetAuthenticationResponseDigest(SamlHelper.Base64Encode(response), fingerprint)).Message);
    }
}
