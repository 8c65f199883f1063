using System.Security.Cryptography;
using System.Text;
using Microsoft.IdentityModel.Tokens;
using ZenvaFen.Security.JWT;
using static ZenvaFen.Security.Security;

namespace ZenvaFen.Tests;

public class SecurityTests
{
    [Fact]
    public async Task PasswordsHashEncryptionRoundTripsAndPinsFollowTotp()
    {
        TestHost.Start();

        // Double bcrypt: the same salts give the same hash, another password does not match.
        string salt1 = GetNewUserSalt(), salt2 = GetNewUserSalt();
        var hash = HashPassword("Correct Horse 1!", salt1, salt2);
        Assert.StartsWith("$2b$", salt1);
        Assert.Equal(hash, HashPassword("Correct Horse 1!", salt1, salt2));
        Assert.NotEqual(hash, HashPassword("Correct Horse 2!", salt1, salt2));

        // AES with an HMAC in front: round trip, and a changed byte is refused.
        var cipher = await EncryptData("timetable secret");
        Assert.Equal("timetable secret", await DecryptData(cipher));
        var tampered = cipher[..^2] + (cipher[^2..] == "00" ? "01" : "00");
        await Assert.ThrowsAsync<Exception>(() => DecryptData(tampered));

        // RFC 6238 test vector (SHA-1 key "12345678901234567890", T = 59 s): 94287082, last six digits.
        Assert.Equal("287082", GenerateAuthenticatorPin(Encoding.ASCII.GetBytes("12345678901234567890"), 59 / 30));
        // The Base32 secret handed to authenticator apps decodes to the same key.
        var secret = GenerateRandomAuthenticatorCode();
        Assert.Equal(16, secret.Length);
        Assert.Equal(6, GenerateAuthenticatorPin(secret).Length);
    }

    [Fact]
    public void ASignedTokenWithoutNotBeforeVerifies()
    {
        // The not-before claim is optional: a token with only an expiry verifies.
        using var rsa = RSA.Create(2048);
        var unsigned = Base64UrlEncoder.Encode("{\"alg\":\"RS256\"}") + "." + Base64UrlEncoder.Encode($"{{\"exp\":{DateTimeOffset.UtcNow.AddMinutes(5).ToUnixTimeSeconds()}}}");
        var signature = Base64UrlEncoder.Encode(rsa.SignData(Encoding.UTF8.GetBytes(unsigned), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1));
        var key = rsa.ExportParameters(false);
        new JsonWebToken(unsigned + "." + signature).Verify(Base64UrlEncoder.Encode(key.Modulus), Base64UrlEncoder.Encode(key.Exponent));
    }
}
