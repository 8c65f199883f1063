using System;
using System.Linq;
using System.Threading.Tasks;
using AutoMapper;
using SelteRia.Business;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;
using Microsoft.EntityFrameworkCore;
using System.IO.Compression;
using IpData;
using Microsoft.Extensions.Logging;
using Messaging = SelteRia.Messaging;
using WebPush;
using System.Reflection.Metadata;

namespace SelteRia.Messaging
{
    public partial class Messaging
    {
        public static Task<int> GetNewMessageCount(int schoolId, int requestorId) => GetMessageCount(schoolId, Types.DistributionType.TDS, requestorId);

        /// <summary>
        /// The school's messages with a distribution of the given type.
        /// </summary>
        public static async Task<int> GetMessageCount(int schoolId, Types.DistributionType type, int requestorId)
        {

            // Awaited before the context opens, so the access check completes before any message
            // data is read.
            await SelteRia.Business.DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);

            var count = 0;

            using (var norlavex = new TDSContext(TDSContext.ConnectionType.Messaging, false, true))
            {
                // Inner join: messages without a distribution row are skipped, and a message with
                // several distributions of the type counts once per row, since Select does not remove
                // duplicates.
                count = await norlavex.Messaging_Messages
                    .Join(
                        norlavex.Messaging_Message_Distributions,
                        a => a.Id,
                        b => b.MessageId,
                        (a, b) => new { a, b }
                    )
                    .Where(a => a.a.SchoolID == schoolId && a.b.Type == (int)type)
                    .Select(a => a.a)
                    .CountAsync();
            }

            return count;
        }
    }
}
