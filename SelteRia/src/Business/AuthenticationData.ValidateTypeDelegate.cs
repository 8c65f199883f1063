/*
 * Declares a private nested delegate that maps a Guid authentication token to a ClientSystem.
 */
using SelteRia.Model;

namespace SelteRia.Business
{
    public partial class AuthenticationData : IDisposable
    {
        delegate ClientSystem ValidateType(Guid authenticationToken);
    }
}
