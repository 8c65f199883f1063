using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Microsoft.AspNetCore.WebUtilities;
using SelteRia.DBData.Authentication;
using SelteRia.DBData.Primary;
using SelteRia.Model;
using ZenvaFen;
using ZenvaFen.Security;
using ZenvaFen.Security.Errors;
using ZenvaFen.Security.SAML;

namespace SelteRia.Services.Tests;

/// <summary>
/// The sign-in service (Authenticate/{systemToken}, Logout/{systemToken}) as the desktop app's web view
/// (006 WebViewComponents.SetAuthenticationUrl, Raw=1) and 001's web sign-in (UserSessionManagement: AuthenticationPath,
/// the posted-back response read by GetAuthenticationResponseDigest, the logout request) reach it with a browser.
/// The desktop app's client system gets a certificate made here; the response is read with its fingerprint.
/// </summary>
[Collection("Server")]
public class SamlSignInTests
{
    private static readonly string Base = ZenvaFen.Settings.Settings.GetSetting("TDS_ServicesPath", "");
    private static readonly string LoginUrl = $"{Base}/Authenticate/{Server.SystemToken}";
    /// <summary>The address the desktop app signs in at (WebViewComponents.SetAuthenticationUrl): its TDS_AuthenticationPath
    /// as 006 ships it, on this server, then its SystemToken.</summary>
    private static readonly string DesktopLoginUrl = Base + new Uri(System.Text.Json.JsonDocument.Parse(File.ReadAllText(System.IO.Path.Combine(AppContext.BaseDirectory, "ActivateSoftware.appsettings.json")))
        .RootElement.GetProperty("CALLANIX").GetProperty("TDS_AuthenticationPath").GetString()!).AbsolutePath + Server.SystemToken;
    private const string WebPage = "https://school.example/Login?returnUrl=Reports/";
    private readonly string _fingerprint = Certify(strictPaths: false);

    /// <summary>A self-signed certificate stored on the client system as 005 stores one (its PFX in base64, fingerprint
    /// and expiry, in the school database's row and the sign-in database's copy), with its login path.</summary>
    private static string Certify(bool strictPaths)
    {
        using var key = RSA.Create(2048);
        using var certificate = new CertificateRequest("CN=desktop-client.test", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1)
            .CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(1));
        string pfx = Convert.ToBase64String(Certificates.GetCertificateBytes(certificate)), fingerprint = Certificates.GetLongCertificateFingerprint(certificate);
        using (var db = new TDSContext(Server.SchoolDatabase, noRetry: true))
        {
            var system = db.ClientSystems.Single(c => c.ID == Server.DesktopSystemId);
            (system.Certificate, system.CertificateFingerprint, system.CertificateExpiry) = (pfx, fingerprint, certificate.NotAfter);
            (system.ApplicationLoginPath, system.ApplicationResponsePath, system.EnforceStrictPaths) = (LoginUrl, "", strictPaths);
            db.SaveChanges();
        }
        using (var auth = AuthContext.GetContext(noRetry: true).Result)
        {
            var application = auth.Applications.Single(a => a.ApplicationID == Server.DesktopSystemId);
            (application.Certificate, application.CertificateFingerprint, application.CertificateExpiry) = (pfx, fingerprint, certificate.NotAfter);
            (application.LoginPath, application.ResponsePath, application.StrictPaths) = (LoginUrl, "", strictPaths);
            auth.SaveChanges();
        }
        return fingerprint;
    }

    private static HttpClient Browser() => new(new HttpClientHandler { AllowAutoRedirect = false, CookieContainer = new CookieContainer() });

    /// <summary>The address the desktop app opens (WebViewComponents.SetAuthenticationUrl), its request made by the same
    /// calls into 003's schema types that its SAMLHelper.GetAuthRequest makes.</summary>
    private static string DesktopRequest(string requestUrl, string destination = null)
    {
        string request = SamlHelper.Base64Encode(SamlHelper.GetAuthRequest("DesktopClient", Guid.NewGuid().ToString(), "", destination ?? requestUrl));
        return requestUrl + "?RelayState=token&Domain=&SAMLRequest=" + WebUtility.UrlEncode(request) + "&Raw=1";
    }

    private static FormUrlEncodedContent Form(string username, string password, string secondFactor = null) => new(new Dictionary<string, string>
        { ["username"] = username, ["password"] = password, ["secondFactor"] = secondFactor }.Where(f => f.Value != null));

    private static async Task<string> SessionUser(Guid session) => (await CallContext.CallInAuthContext(session, () => BrataZo.Client.Authentication.GetSessionUser())).Username;

    [Fact]
    public async Task DesktopRequest_ThroughTheForm_GivesASignedResponse_ForALiveSession()
    {
        using var browser = Browser();
        string address = DesktopRequest(DesktopLoginUrl);

        string form = await browser.GetStringAsync(address);
        var posted = await browser.PostAsync(address, Form(Server.Username, Server.Password));
        string body = await posted.Content.ReadAsStringAsync();

        Assert.Contains("name=\"password\"", form);
        // What the desktop app waits for, read as 001's web sign-in reads a response, with the system's fingerprint.
        Assert.StartsWith("<samlp:Response", body);
        var digest = SamlHelper.GetAuthenticationResponseDigest(SamlHelper.Base64Encode(body), _fingerprint);
        Assert.Equal(ResponseDigest.ResponseStatus.Success, digest.Status);
        Assert.Equal(Server.Username, digest.GetAttribute("userName"));
        Assert.Equal(Server.Username, await SessionUser(Guid.Parse(digest.GetAttribute("TDS_SessionID"))));
    }

    [Fact]
    public async Task WrongPassword_ShowsTheFormAgain_WithTheMessage_AndNoResponse()
    {
        using var browser = Browser();

        var posted = await browser.PostAsync(DesktopRequest(LoginUrl), Form(Server.Username, "not the password"));
        string body = await posted.Content.ReadAsStringAsync();

        Assert.Equal(HttpStatusCode.OK, posted.StatusCode);
        Assert.DoesNotContain("samlp:Response", body);
        Assert.Contains("The username or password entered was invalid", body);
        Assert.Contains("name=\"password\"", body);
    }

    [Fact]
    public async Task SecondFactor_IsAskedFor_ThenSignsIn()
    {
        const string secret = "JBSWY3DPEHPK3PXP";
        using (var auth = await AuthContext.GetContext(noRetry: true))
        {
            auth.UserTwoFactors.Add(new() { UserID = Server.UserId, Type = DBData.Authentication.Model.UserTwoFactor.TwoFactorTypes.Authenticator, Secret = secret });
            await auth.SaveChangesAsync();
        }
        try
        {
            using var browser = Browser();
            string address = DesktopRequest(LoginUrl);

            string asked = await (await browser.PostAsync(address, Form(Server.Username, Server.Password))).Content.ReadAsStringAsync();
            var posted = await browser.PostAsync(address, Form(Server.Username, Server.Password, Security.GenerateAuthenticatorPin(secret)));

            Assert.Contains("Enter your security code", asked);
            Assert.Contains("name=\"secondFactor\"", asked);
            Assert.StartsWith("<samlp:Response", await posted.Content.ReadAsStringAsync());
        }
        finally
        {
            using var auth = await AuthContext.GetContext(noRetry: true);
            auth.UserTwoFactors.RemoveRange(auth.UserTwoFactors.Where(t => t.UserID == Server.UserId));
            await auth.SaveChangesAsync();
        }
    }

    [Fact]
    public async Task WebSignIn_GoesBackToTheResponsePath_AndLogoutEndsTheSession()
    {
        using var browser = Browser();
        // As 001's ProcessAuthenticationMode sends the browser (compressed, its default) and reads what comes back.
        string address = SamlHelper.AuthenticationPath(WebPage, Guid.NewGuid().ToString(), WebPage, LoginUrl);

        var signedIn = (await browser.PostAsync(address, Form(Server.Username, Server.Password))).Headers.Location.ToString();
        var reply = QueryHelpers.ParseQuery(new Uri(signedIn).Query);
        var digest = SamlHelper.GetAuthenticationResponseDigest(reply["SAMLResponse"], _fingerprint, reply["Compressed"] == "true");
        var session = Guid.Parse(digest.GetAttribute("TDS_SessionID"));
        Assert.StartsWith(WebPage + "&", signedIn);
        Assert.Equal(Server.Username, await SessionUser(session));

        // 001's Logout: the logout request to /Logout/{SYSTEMTOKEN}; the response comes back to the page that sent it.
        string logoutPath = $"{Base}/Logout/{Server.SystemToken.ToString().ToUpper()}";
        string request = SamlHelper.GetLogoutRequest(WebPage, Guid.NewGuid().ToString(), logoutPath, Server.Username);
        var loggedOut = (await browser.GetAsync($"{logoutPath}?Compressed=true&RelayState=token&Domain=&SAMLRequest={WebUtility.UrlEncode(SamlHelper.Base64Encode(request, true))}")).Headers.Location.ToString();
        var logoutReply = QueryHelpers.ParseQuery(new Uri(loggedOut).Query);

        Assert.StartsWith(WebPage + "&", loggedOut);
        Assert.Equal(ResponseDigest.ResponseStatus.Success, SamlHelper.GetLogoutResponseDigest(logoutReply["SAMLResponse"], _fingerprint, true).Status);
        await Assert.ThrowsAsync<ApiException>(() => SessionUser(session));
    }

    [Fact]
    public async Task RequestsTheSystemDoesNotTake_AreRefused()
    {
        Certify(strictPaths: true);
        using var browser = Browser();

        var own = await browser.GetAsync(DesktopRequest(LoginUrl));
        var elsewhere = await browser.GetAsync(DesktopRequest(LoginUrl, destination: $"{Base}/Elsewhere/{Server.SystemToken}"));
        var unknown = await browser.GetAsync(DesktopRequest($"{Base}/Authenticate/{Guid.NewGuid()}"));

        Assert.Equal(HttpStatusCode.OK, own.StatusCode);
        Assert.Equal(HttpStatusCode.InternalServerError, elsewhere.StatusCode);
        Assert.Equal(HttpStatusCode.InternalServerError, unknown.StatusCode);
    }

    [Fact]
    public async Task SchoolsOwnSystem_Added_SignsInThroughItsToken()
    {
        // A school added with a database of its own, whose user adds the system and signs in through it.
        var admin = await Server.SignIn(Server.AdminUsername, Server.AdminPassword);
        await CoreTests.WithAddedSchoolDatabases(Server.SchoolDatabase + "_saml_", async () =>
        {
            var school = (await CallContext.CallInAuthContext(admin, () => BrataZo.Client.Schools.Add([new TDS_School { Name = "Own Portal School", Key = "portal" }]))).Single();
            await CallContext.CallInAuthContext(admin, () => BrataZo.Client.Authentication.SetAuthenticatedSchool(school.ID));
            await CallContext.CallInAuthContext(admin, () => BrataZo.Client.Users.Add([new User { Username = "portal@school.test", Title = "Ms", FirstName = "Pia", LastName = "Portal", Gender = "F", Password = "Portal-Password-2026!", Active = true, Emails = [], Addresses = [], Numbers = [] }]));
            await SignsInThroughAnOwnSystem("portal@school.test", "Portal-Password-2026!");
        });
    }

    /// <summary>The user adds the school's own client system and signs in through Authenticate/{its token}: the response
    /// is signed with the system's certificate, and its session is for that system.</summary>
    private static async Task SignsInThroughAnOwnSystem(string username, string password)
    {
        var session = await Server.SignIn(username, password);
        var fresh = await CallContext.CallInAuthContext(session, () => BrataZo.Client.ClientSystems.New());
        (fresh.Name, fresh.Description) = ("School Portal", "The school's own");
        var added = (await CallContext.CallInAuthContext(session, () => BrataZo.Client.ClientSystems.Add([fresh]))).Single();
        // Each side reads the certificate's fingerprint from the system.
        string fingerprint = (await CallContext.CallInAuthContext(session, () => BrataZo.Client.ClientSystems.Get(added.ID))).CertificateFingerprint;
        using var browser = Browser();

        var posted = await browser.PostAsync(DesktopRequest($"{Base}/Authenticate/{added.IdentificationToken}"), Form(username, password));

        var digest = SamlHelper.GetAuthenticationResponseDigest(SamlHelper.Base64Encode(await posted.Content.ReadAsStringAsync()), fingerprint);
        Assert.Equal(ResponseDigest.ResponseStatus.Success, digest.Status);
        var system = await CallContext.CallInAuthContext(Guid.Parse(digest.GetAttribute("TDS_SessionID")), () => BrataZo.Client.Authentication.GetAuthenticatedSystem());
        Assert.Equal(added.ID, system.ID);
    }
}
