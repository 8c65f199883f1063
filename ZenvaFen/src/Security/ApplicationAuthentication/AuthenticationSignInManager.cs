/*
 * Builds a "Login" claims identity, adding a new GUID-valued AuthID claim when the supplied claims
 * lack one.
 */
namespace ZenvaFen.Security.ApplicationAuthentication
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Security.Claims;
	public class AuthenticationSignInManager
	{
		public ClaimsIdentity ValidateCredentials(IEnumerable<Claim> claims)
		{
			//For a new sesssion we need a new AuthID
			if (!claims.Any(a => a.Type == "AuthID"))
				claims = claims.Union(new List<Claim>() { new Claim("AuthID", Guid.NewGuid().ToString()) });
			
			// An existing AuthID is kept as given, so only sessions without one get a fresh
			// identifier.
			return new ClaimsIdentity(claims, "Login");
		}
	}
}
