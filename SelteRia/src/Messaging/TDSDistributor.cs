/*
 * Marks a message's TDS distribution as sent at once without transmitting anything, since those
 * messages are read directly from tables.
 */
using Microsoft.Extensions.Logging;
using System;
using System.Linq;
using System.Threading.Tasks;
using static SelteRia.Messaging.Types;

namespace SelteRia.Messaging
{
    public class TDSDistributor : Distributor
    {
        public TDSDistributor(ILogger logger) : base(logger) { }

        public override async Task Distribute(Message message)
        {
            _logger.LogInformation($"[{message.Id}]: Skipping TDS as they are read directly from tables");
            await message.SetDistributionSent(DistributionType.TDS);
        }
    }
}
