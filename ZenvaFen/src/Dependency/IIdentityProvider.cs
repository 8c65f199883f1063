/*
 * Contract for a pluggable identity scheme. It adds its services to an IServiceCollection, signs a
 * user in from claims, adds, removes or replaces claims, signs the user out, and reads the current
 * principal or a single claim.
 */
using System.Collections;
using System.Collections.Generic;
using System.Security.Claims;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;

namespace ZenvaFen.Dependency
{
    public interface IIdentityProvider
    {
        void ConfigureProvider(IServiceCollection services);
        Task AuthenticateIdentity(IEnumerable<Claim> claims);
        Task AddClaimToIdentity(string type, string value);
        Task RemoveClaimFromIdentity(string type);
        Task UpdateIdentity(IEnumerable<Claim> newClaims);
        Task DeauthenticateIdentity();
        ClaimsPrincipal GetIdentity();
        string GetClaim(string claimName);
    }
}
