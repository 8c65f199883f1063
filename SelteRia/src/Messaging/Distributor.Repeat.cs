/*
 * Base for channel senders: each subclass takes the logger in its constructor, which the factory
 * fills through reflection, and implements Distribute for one message.
 */
using HtmlAgilityPack;
using Microsoft.Extensions.Logging;
using System.Net.Http;
using System.Reflection.Metadata;
using System.Threading.Tasks;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;
using ZenvaFen.Settings;
using static SelteRia.Messaging.Types;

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
