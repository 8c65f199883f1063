/*
 * Starts an immediate sync of all the school's integrations on request.
 */
using SelteRia.Business;

namespace SelteRia.Services
{
    public class IntegrationsController : ServiceController
    {
        public Task FullImmediateSync() => IntegrationData.IntiateImmediateSyncAllIntegrations(SchoolId, RequestorId);
    }
}
