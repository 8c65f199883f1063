/*
 * Sets up Identity rules and a "Cookies" authentication scheme, then manages the signed-in user's
 * claims for the current request. AuthenticateIdentity signs a principal in. UpdateIdentity,
 * AddClaimToIdentity and RemoveClaimFromIdentity rebuild the claim set from
 * SessionAccess.CurrentContext and sign in again, so each claim change reissues the cookie.
 * GetIdentity and GetClaim only read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Claims;
using System.Threading.Tasks;
using ZenvaFen.Dependency;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authentication.Cookies;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Identity;
using Microsoft.Extensions.DependencyInjection;
using ZenvaFen.Session;

namespace ZenvaFen.Security.ApplicationAuthentication
{
	public class IdentityProvider : IIdentityProvider
	{
		public IdentityProvider()
		{
		}

		/// <summary>
		/// Setup the Identity provider
		/// </summary>
		/// <param name="services">Service Provider</param>
		public void ConfigureProvider(IServiceCollection services)
		{
			services.Configure<IdentityOptions>(options =>
			{
				// Password settings.
				options.Password.RequireDigit = true;
				options.Password.RequireLowercase = true;
				options.Password.RequireNonAlphanumeric = true;
				options.Password.RequireUppercase = true;
				// With RequiredUniqueChars at 1, a six-character password such as "Ab1!xy" passes
				// because it has a digit, a lower case letter, an upper case letter and a symbol.
				options.Password.RequiredLength = 6;
				options.Password.RequiredUniqueChars = 1;

				// Lockout settings.
				options.Lockout.DefaultLockoutTimeSpan = TimeSpan.FromMinutes(5);
				// Five failed attempts lock the user out for five minutes, and AllowedForNewUsers
				// applies this to newly created accounts too.
				options.Lockout.MaxFailedAccessAttempts = 5;
				options.Lockout.AllowedForNewUsers = true;

				// User settings.
				options.User.AllowedUserNameCharacters =
				"abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789-._@+";
				options.User.RequireUniqueEmail = true;
			});
			
			//Identity setup
			services.AddAuthentication("Cookies")
				.AddCookie(options =>
				{
					options.Cookie.Name = DependencyResolver.Resolve<IAppInfo>().AssemblyName + ".Identity";
					// AuthenticateIdentity sets ExpiresUtc on every sign-in, and that value
					// overrides this 24-hour default for those tickets.
					options.ExpireTimeSpan = TimeSpan.FromHours(24);
					options.LoginPath = (PathString)"/Login";
					options.AccessDeniedPath = (PathString)"/AccessDenied";
					options.Cookie.HttpOnly = true;
					options.Cookie.IsEssential = true;
					options.Cookie.SecurePolicy = CookieSecurePolicy.Always;
					options.Cookie.SameSite = SameSiteMode.Lax;

					options.Events.OnRedirectToLogin = ctx =>
					{
						// API requests get a 401 instead of a redirect, but only while the status
						// is still 200; all other requests, and API calls with a different status
						// already set, are redirected to the login path.
						if (ctx.Request.Path.StartsWithSegments("/api") && ctx.Response.StatusCode == 200)
							ctx.Response.StatusCode = 401; //Unauthorised
						else
							ctx.Response.Redirect(ctx.RedirectUri);
						return Task.CompletedTask;
					};
				});
		}
		
		//Login identity
		public async Task AuthenticateIdentity(IEnumerable<Claim> claims)
		{
			var context = SessionAccess.CurrentContext;
			var authenticationScheme = "Cookies";
			
			var principal = new ClaimsPrincipal(new AuthenticationSignInManager().ValidateCredentials(claims));
			// The ticket lasts for the SessionTimeout claim in minutes, or 30 if that claim is
			// missing; for example "60" gives UtcNow plus one hour, and a non-numeric value makes
			// int.Parse throw.
			var authenticationProperties = new Microsoft.AspNetCore.Authentication.AuthenticationProperties() { IsPersistent = true, ExpiresUtc = DateTime.UtcNow.AddMinutes(int.Parse(claims.FirstOrDefault(a => a.Type == "SessionTimeout")?.Value ?? "30")) };
			
			await context.SignInAsync(authenticationScheme, principal, authenticationProperties);
		}
		
		//Add claim to Identity claims
		public async Task AddClaimToIdentity(string type, string value)
		{
			await UpdateIdentity(new List<Claim>() { new Claim(type, value) });
		}
		
		//Update claim for Identity claims
		public async Task UpdateIdentity(IEnumerable<Claim> newClaims)
		{
			var claims = SessionAccess.CurrentContext?.User?.Claims;
			if (claims is null) return;
			// Existing claims whose type matches any new claim are dropped before the union, so
			// old Role=A with new Role=B leaves only Role=B.
			var matchClaims = claims.Where(a => newClaims.Any(b => b.Type == a.Type));
			if (matchClaims is not null) claims = claims.Except(matchClaims);
			claims = claims.Union(newClaims);
			await AuthenticateIdentity(claims);
		}
		
		//Remove claim from Identity claims
		public async Task RemoveClaimFromIdentity(string type)
		{
			var claims = SessionAccess.CurrentContext?.User?.Claims;
			if (claims is null) return;
			var matchClaims = claims.Where(a => a.Type == type);
			if (matchClaims is not null) claims = claims.Except(matchClaims);
			await AuthenticateIdentity(claims);
		}
		
		//Sign out the Identity
		public async Task DeauthenticateIdentity()
		{
			await SessionAccess.CurrentContext.SignOutAsync("Cookies");
		}
		
		//Get current principal
		public ClaimsPrincipal GetIdentity()
		{
			return SessionAccess.CurrentContext?.User;
		}
		
		//Get claim from current principal
		public string GetClaim(string claimName)
		{
			// Returns an empty string instead of null when there is no user or no matching claim;
			// if several claims share the type, the first one wins.
			return GetIdentity()?.Claims?.FirstOrDefault(a => a.Type == claimName)?.Value ?? "";
		}
	}
}
