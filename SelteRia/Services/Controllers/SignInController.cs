using System.Net;
using Microsoft.AspNetCore.Mvc;
using SelteRia.Business;
using ZenvaFen.Security.SAML;

namespace SelteRia.Services
{
    /// <summary>
    /// The sign-in service that the desktop app (006 WebViewComponents.SetAuthenticationUrl) and 001's web sign-in
    /// (UserSessionManagement.ProcessAuthenticationMode and Logout) reach with a client system's SAML request: the plain
    /// sign-in form (Views/SignIn/SignIn.cshtml), posted back to the same address with the request still in the query.
    /// The response goes back as the raw XML body where the request says Raw=1, else to the request's response path as
    /// 003's SamlHelper sends its messages (Compressed, RelayState and the base64 message in the query). The session
    /// signed in is kept in this service's own session for the logout to end.
    /// </summary>
    public class SignInController : Controller
    {
        private const string SessionKey = "TDS_AuthenticationID";
        private string Issuer => $"{Request.Scheme}://{Request.Host}{Request.PathBase}";
        private ILogger Logger => HttpContext.RequestServices.GetRequiredService<ILogger<SignInController>>();

        [HttpGet("Authenticate/{systemToken}")]
        public async Task<IActionResult> Authenticate(Guid systemToken, string samlRequest, bool compressed)
        {
            await AuthenticationData.ProcessSAMLRequest(systemToken, samlRequest, compressed, Request.Headers.Referer, Logger);
            return View("SignIn");
        }

        [HttpPost("Authenticate/{systemToken}")]
        public async Task<IActionResult> Authenticate(Guid systemToken, string samlRequest, bool compressed, string relayState, string raw, string username, string password, string secondFactor)
        {
            var (signIn, request, response) = await AuthenticationData.AuthenticateSAMLRequest(systemToken, Issuer, samlRequest, compressed, Request.Headers.Referer, username, password ?? "", secondFactor, Logger);
            if (response == null) return View("SignIn", signIn);
            HttpContext.Session.SetString(SessionKey, signIn.AuthenticationIdentifier.ToString());
            return Send(request.ResponsePath, response, compressed, relayState, raw);
        }

        [Route("Logout/{systemToken}")]
        public async Task<IActionResult> Logout(Guid systemToken, string samlRequest, bool compressed, string relayState, string raw)
        {
            Guid? session = Guid.TryParse(HttpContext.Session.GetString(SessionKey), out Guid id) ? id : null;
            HttpContext.Session.Remove(SessionKey);
            var (request, response) = await AuthenticationData.EndSAMLSession(systemToken, Issuer, samlRequest, compressed, session, Logger);
            return Send(request.ResponsePath, response, compressed, relayState, raw);
        }

        private IActionResult Send(string path, string message, bool compressed, string relayState, string raw) => raw == "1"
            ? Content(message, "text/xml")
            : Redirect($"{path}{(path.Contains('?') ? '&' : '?')}Compressed={compressed.ToString().ToLower()}&RelayState={WebUtility.UrlEncode(relayState)}&SAMLResponse={WebUtility.UrlEncode(SamlHelper.Base64Encode(message, compressed))}");
    }
}
