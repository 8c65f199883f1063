/*
 * Adds no claims: returns a completed task holding an empty list.
 */
using System.Collections.Generic;
using System.Security.Claims;

namespace ZenvaFen.Dependency
{
    public class DefaultSessionInitialiser : ISessionInitialiser
    {
        public Task<IEnumerable<Claim>> InitialiseSession() => Task.FromResult<IEnumerable<Claim>>(new List<Claim>());
    }
}
