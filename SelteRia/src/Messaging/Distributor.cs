/*
 * Base for one delivery channel: it stores the logger given at construction, and subclasses
 * implement Distribute, which DistributionFactory calls with each message that still needs that
 * channel.
 */
using Microsoft.Extensions.Logging;
using SelteRia.Business;
using SelteRia.Model.Email;
using SelteRia.DBData.Authentication;
using SelteRia.DBData.Authentication.Model;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;
namespace SelteRia.Messaging
{
    public abstract class Distributor
    {
        protected ILogger _logger;

        public Distributor(ILogger logger)
        {
            _logger = logger;
        }

        public abstract Task Distribute(Message message);
    }
}
