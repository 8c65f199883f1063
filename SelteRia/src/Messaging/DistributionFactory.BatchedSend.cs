/*
 * Sends queued messages out over their delivery channels. DistributeMessages reads a batch of
 * messages that still have an unsent non-TDS channel, oldest first. It hands each message to
 * DistributeMessage in turn while holding a process-wide lock. DistributeMessage builds the shared
 * distributor table once from Types.DistributorManifest and finds the message's school. It then
 * calls the distributor for every channel still marked unsent, running it inside the school's
 * database context unless the call comes from the worker.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using SelteRia.DBData.Authentication;
using SelteRia.DBData.Authentication.Model;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;
using ZenvaFen.Settings;

namespace SelteRia.Messaging
{
    public class DistributionFactory
    {
        /// <summary>
        /// One slot, so only one batch run proceeds at a time; other callers wait in WaitAsync.
        /// </summary>
        private static readonly SemaphoreSlim DistributionLock = new SemaphoreSlim(1, 1);
        private static bool Initialized = false;

        private static readonly Dictionary<Types.DistributionType, Distributor> Distributors = new Dictionary<Types.DistributionType, Distributor>();

        private DistributionFactory()
        {
        }

        /// <summary>
        /// Initializes the distribution engine by creating distributors
        /// </summary>
        /// <param name="logger">Logger to be used during initialization</param>
        private static void Initialize(ILogger logger)
        {
            // The flag stops a second call from re-adding manifest keys, which Dictionary.Add
            // would reject with an exception.
            if (!Initialized)
            {
                foreach (KeyValuePair<Types.DistributionType, Type> entry in Types.DistributorManifest)
                    Distributors.Add(entry.Key, (Distributor)Activator.CreateInstance(entry.Value, new object[] { logger }));
                Initialized = true;
            }
        }

        public static async Task DistributeMessages(ILogger logger, Guid? messageId = null, bool fromWorker = false)
        {
            await DistributionLock.WaitAsync();
            try
            {
                // Batch size comes from the SendBlockSize setting, falling back to 10 messages.
                int limit = Settings.GetSetting<int>("SendBlockSize", 10);
                Message[] toDistribute = [];
                using (TDSContext ctx = new TDSContext(TDSContext.ConnectionType.Messaging, false, false))
                {
                    // Rows are messages with at least one pending channel, oldest first, so the
                    // limit counts messages.
                    toDistribute = await ctx.Messaging_Messages
                .Where(a => (a.Messaging_Message_Distributions.Any(b => !b.Sent.HasValue && b.Type != (int)Types.DistributionType.TDS) && (messageId == null || a.Id == messageId)))
                .OrderBy((a => a.CreateOn))
                .Take(limit)
                .Select((a) => new Message(a))
                .ToArrayAsync();

                }

                // Messages are sent one after another; an exception from the school lookup ends
                // the loop, and the finally block still frees the lock.
                foreach (var message in toDistribute)
                    await DistributeMessage(message, logger, fromWorker);
            }
            finally { DistributionLock.Release(); }
        }

        public static async Task DistributeMessage(Message message, ILogger logger, bool fromWorker = false)
        {
            Initialize(logger);

            DBData.Authentication.Model.School school;
            using (AuthContext ctx = await AuthContext.GetContext())
            {
                school = await ctx.Schools.FirstAsync(a => a.SchoolID == message.SchoolID);
            }

            // A false status value marks a channel not yet sent, so only those channels are
            // dispatched.
            foreach (Types.DistributionType distribution in message.DistributionStatus.Where(a => !a.Value).Select(a => a.Key))
            {
                try
                {
                    // The worker path calls the distributor directly; other callers wrap it in a
                    // context bound to the school's database.
                    if (fromWorker)
                        await Distributors[distribution].Distribute(message);
                    else
                        await TDSContext.SingleDatabaseContext(school.Database, () => Distributors[distribution].Distribute(message), logger);
                }
                catch (Exception e)
                {
                    // A failing channel is logged and skipped, so the remaining channels of the
                    // message are still tried.
                    logger.LogError("An error occurred during send of message {0} to distribution {1}: {2}\n{3}", message.Id, distribution.ToString(), e.Message.ToString(), e.StackTrace);
                }
            }
        }
    }
}
