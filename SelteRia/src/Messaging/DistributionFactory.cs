/*
 * Sends pending messages through each channel they still need. DistributeMessages picks active
 * messages, either one by id or those from the last day, and passes each to DistributeMessage.
 * DistributeMessage builds the shared distributors once, loads the message's school and calls
 * Distribute for every unsent channel, logging a channel's failure without stopping the rest.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using SelteRia.DBData.Authentication;
using SelteRia.DBData.Authentication.Model;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;

namespace SelteRia.Messaging
{
    public class DistributionFactory
    {
        private static readonly SemaphoreSlim DistributionLock = new(1, 1);
        /// <summary>
        /// Once set, Initialize does nothing, so the distributors keep the logger from the first
        /// call.
        /// </summary>
        private static bool Initialized = false;
        private static readonly Dictionary<Types.DistributionType, Distributor> Distributors = [];

        private DistributionFactory()
        {
        }

        private static void Initialize(ILogger logger)
        {
            if (!Initialized)
            {
                // Manage distribution methods

                foreach (KeyValuePair<Types.DistributionType, Type> distribution in Types.DistributorManifest)
                {
                    // Each manifest type needs a public constructor taking an ILogger; a repeated
                    // key makes Add throw.
                    Distributors.Add(distribution.Key, (Distributor)Activator.CreateInstance(distribution.Value, logger)!);
                }

                Initialized = true;
            }
        }

        public static async Task DistributeMessages(ILogger logger, Guid? messageId = null, bool fromWorker = false)
        {
            Message[] active;


            if (messageId != null)
            {
                // DateTime.MinValue includes messages of any age; the filter then keeps only the
                // given id, leaving the array empty for an unknown one.
                active = await Message.RetrieveAllActiveSince(DateTime.MinValue);
                active = active.Where(a => a.Id == messageId).ToArray();
            }
            else
            {
                active = await Message.RetrieveAllActiveSince(DateTime.Now.AddDays(-1));
            }

            if (active.Length == 0)
            {
                logger.LogInformation($"No current messages present");
            }
            else
            {
                if(fromWorker)
                {
                    using TDSContext db = new();
                    await db.Attachments.ToListAsync();

                }

                foreach (Message message in active)
                {
                    await DistributeMessage(message, logger, fromWorker);
                }
            }
        }

        public static async Task DistributeMessage(Message message, ILogger logger, bool fromWorker = false)
        {
            Initialize(logger);

            School school;
            using (AuthContext ctx = await AuthContext.GetContext())
            {
                // FirstAsync throws if no school matches; this is outside the try, so the
                // exception also ends the loop in DistributeMessages.
                school = await ctx.Schools.FirstAsync(a => a.SchoolID == message.SchoolID);
            }

            // Only channels still marked false are attempted, so a channel already sent is skipped
            // on later runs.
            foreach (Types.DistributionType distribution in message.DistributionStatus.Where(a => a.Value == false).Select(a => a.Key))
            {
                try
                {
                    // From the worker, Distribute runs directly; otherwise it runs through
                    // TDSContext.SingleDatabaseContext with the school's database, which is why
                    // the school is loaded first.
                    if (fromWorker)
                    {
                        await Distributors[distribution].Distribute(message);
                    }
                    else
                    {
                        await TDSContext.SingleDatabaseContext(school.Database, () => Distributors[distribution].Distribute(message), logger);
                    }

                }
                catch (Exception ex)
                {
                    logger.LogError("An error occurred during send of message {0} to distribution {1}: {2}\n{3}", message.Id, distribution.ToString(), ex.Message.ToString(), ex.StackTrace);
                }
            }
        }
    }
}
