/*
 * Looks up outgoing email settings for a school by joining email servers that belong to that
 * school, or to no school, with their send-from addresses and skipping recycled servers and
 * addresses. Each method runs its own query on a new primary-connection context that is disposed
 * on return, so no state is shared and the methods can be called in any order. All four rank the
 * joined pairs the same way: the requested address id first, then by Default, then by Address.
 * They differ in their extra filters and in what they return.
 */
using Microsoft.EntityFrameworkCore;

using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;
using SelteRia.Model.Email;

namespace SelteRia.Email
{
    public class EmailServer
    {
        /// <summary>
        /// Returns the server half of the top-ranked pair, or null when no pair qualifies. A server
        /// with no send-from addresses is dropped by SelectMany and so is never returned. When
        /// sendFromAddressId is null or matches no address, every pair gets 1 on the first key and
        /// the later keys decide.
        /// </summary>
        public static async Task<TDS_EmailServer?> GetConfiguredEmailServer(int schoolId, int? sendFromAddressId)
        {
            TDS_EmailServer? emailServer = null;
            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                emailServer = await (
                    db.EmailServers
                    .Where(a => a.SchoolID == schoolId || !a.SchoolID.HasValue)
                    .SelectMany(a => a.SendFromAddresses, (a, b) => new { a, b })
                    .Where(c => !c.a.RecycledOn.HasValue && !c.b.RecycledOn.HasValue)
                    .OrderBy(c => (c.b.Id == sendFromAddressId) ? 0 : 1)
                    .ThenBy(c => c.b.Default)
                    .ThenBy(c => c.b.Address)
                    .Select(c => c.a)
                    .Select(a => new TDS_EmailServer(a))
                    .FirstOrDefaultAsync());
            }
            return emailServer;
        }
        /// <summary>
        /// Uses the same filter and ranking as GetConfiguredEmailServer but returns the address
        /// half. Calling both methods runs two separate queries, so together they describe one pair
        /// only if the data stays the same between the calls.
        /// </summary>
        public static async Task<TDS_SendFromAddress?> GetConfiguredSendAddress(int schoolId, int? sendFromAddressId)
        {
            TDS_SendFromAddress? sendFromAddress = null;
            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                sendFromAddress = await (
                    db.EmailServers
                    .Where(a => a.SchoolID == schoolId || !a.SchoolID.HasValue)
                    .SelectMany(a => a.SendFromAddresses, (a, b) => new { a, b })
                    .Where(c => !c.a.RecycledOn.HasValue && !c.b.RecycledOn.HasValue)
                    .OrderBy(c => (c.b.Id == sendFromAddressId) ? 0 : 1)
                    .ThenBy(c => c.b.Default)
                    .ThenBy(c => c.b.Address)
                    .Select(c => c.b)
                    .Select(a => new TDS_SendFromAddress(a))
                    .FirstOrDefaultAsync());
            }
            return sendFromAddress;
        }
        /// <summary>
        /// Returns the server and address of one ranked pair from a single query, or null when none
        /// qualifies. This method has stricter filters: an address on a school's own server must be
        /// Tested, while addresses on a shared server pass untested, and the server needs a
        /// non-empty Address and a Port above zero.
        /// </summary>
        public static async Task<Tuple<TDS_EmailServer?, TDS_SendFromAddress?>> GetConfiguredSendAddressAndServer(int schoolId, int? sendFromAddressId)
        {
            Tuple<TDS_EmailServer?, TDS_SendFromAddress?>? sendData = null;
            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                sendData = await (
                    db.EmailServers
                    .Where(a => a.SchoolID == schoolId || !a.SchoolID.HasValue)
                    .SelectMany(a => a.SendFromAddresses, (a, b) => new { a, b })
                    .Where(c => !c.a.RecycledOn.HasValue && !c.b.RecycledOn.HasValue && (c.b.Tested == true || !c.a.SchoolID.HasValue) && c.a.Address != null && c.a.Address.Length > 0 && c.a.Port > 0)
                    .OrderBy(c => (c.b.Id == sendFromAddressId) ? 0 : 1)
                    .ThenBy(c => c.b.Default)
                    .ThenBy(c => c.b.Address)
                    .Select(c => new Tuple<TDS_EmailServer, TDS_SendFromAddress>(new TDS_EmailServer(c.a), new TDS_SendFromAddress(c.b)))
                    .FirstOrDefaultAsync());
            }
            return sendData;
        }

        /// <summary>
        /// Returns every qualifying address in ranked order, or an empty array when none match. It
        /// uses the Tested rule but not the server Address or Port checks.
        /// </summary>
        public static async Task<IEnumerable<TDS_SendFromAddress>> GetConfiguredSendAddresses(int schoolId, int? sendFromAddressId)
        {
            TDS_SendFromAddress[] sendFromAddresses = new TDS_SendFromAddress[] { };
            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                sendFromAddresses = await (
                    db.EmailServers
                    .Where(a => a.SchoolID == schoolId || !a.SchoolID.HasValue)
                    .SelectMany(a => a.SendFromAddresses, (a, b) => new { a, b })
                    .Where(c => !c.a.RecycledOn.HasValue && !c.b.RecycledOn.HasValue && (c.b.Tested == true || !c.a.SchoolID.HasValue))
                        .OrderBy(c => (c.b.Id == sendFromAddressId) ? 0 : 1)
                    .ThenBy(c => c.b.Default)
                    .ThenBy(c => c.b.Address)
                    .Select(c => new TDS_SendFromAddress(c.b))
                    .ToArrayAsync());
            }

            return sendFromAddresses;
        }


    }
}
