using System.Security.Claims;
using SelteRia.Business;

namespace SelteRia.Services
{
    /// <summary>
    /// Resolves the Authorization: Bearer &lt;TDSAuthorization&gt; token of each call, the session token that sign-in
    /// hands out (AuthenticationResponse.SessionIdentifier), to its authentication token (AuthID) and through it to the
    /// session's user, school and database (AuthenticationData.GetSessionDetails), and sets the claims that SessionAccess
    /// hands the business layer. A token without a user session (the client system's own token, before sign-in) is
    /// looked up as it stands and keeps TDSAuthorization, AuthID and the primary database only.
    /// </summary>
    public class SessionClaimsMiddleware(RequestDelegate next)
    {
        public async Task InvokeAsync(HttpContext context)
        {
            string authorization = context.Request.Headers.Authorization.ToString();
            if (authorization.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase) && Guid.TryParse(authorization.Substring(7), out Guid token))
            {
                Guid authenticationId = (await AuthenticationData.GetUserSession(token))?.AuthenticationID ?? token;
                var session = await AuthenticationData.GetSessionDetails(authenticationId, true);
                var claims = new List<Claim>
                {
                    new Claim("TDSAuthorization", token.ToString()),
                    new Claim("AuthID", authenticationId.ToString()),
                    new Claim("Database", session?.Database ?? ZenvaFen.Settings.Settings.GetSetting("PrimaryDatabaseName", ""))
                };
                if (session?.UserID != null) claims.Add(new Claim("UserID", session.UserID.ToString()));
                if (session?.SchoolID != null) claims.Add(new Claim("SchoolID", session.SchoolID.ToString()));
                if (session != null) claims.Add(new Claim("ClientSystemID", session.ClientSystemID.ToString()));
                context.User = new ClaimsPrincipal(new ClaimsIdentity(claims, "TDSAuthorization"));
            }
            await next(context);
        }
    }
}
