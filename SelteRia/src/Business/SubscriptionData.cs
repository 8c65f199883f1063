/*
 * Reads and writes subscription rows in the primary database for the user making the request. Each
 * method opens and disposes its own context, so no state is shared between calls. Reads and
 * deletes match only rows whose UserID equals requestorId. Add and Update apply a whole batch and
 * then save once, so an exception part way through the loop leaves the database unchanged.
 */
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;
using SelteRia.Model;
using ZenvaFen;

namespace SelteRia.Business
{
    public partial class SubscriptionData
    {
        /// <summary>
        /// Counts only the requestor's rows for the school, and gives 0 when none match.
        /// </summary>
        public static async Task<int> Count(int schoolId, int requestorId)
        {
            int result = 0;

            using (TDSContext db = new(TDSContext.ConnectionType.Primary))
            {
                result = await db.Subscriptions.Where(a =>
                    a.SchoolID.Equals(schoolId) &&
                    a.UserID.Equals(requestorId))
                    .CountAsync();
            }

            return result;
        }

        public static async Task<Subscription> Get(int itemId, int requestorId)
        {
            Subscription result;
            using (TDSContext db = new(TDSContext.ConnectionType.Primary))
            {
                // FirstOrDefaultAsync gives null when the ID is missing or the row belongs to
                // another user, and that null is passed to the constructor as it is.
                result = new(await db.Subscriptions.Where(a =>
                    a.Id.Equals(itemId) &&
                    a.UserID.Equals(requestorId))
                    .FirstOrDefaultAsync());
            }

            return result;
        }

        public static async Task<IEnumerable<Subscription>> List(int schoolId, int requestorId)
        {
            List<Subscription> result = [];

            using (TDSContext db = new(TDSContext.ConnectionType.Primary))
            {
                // The query runs once with ToArrayAsync, and then each row is wrapped in its own
                // model object.
                foreach (var item in await db.Subscriptions.Where(a =>
                    a.SchoolID.Equals(schoolId) &&
                    a.UserID.Equals(requestorId))
                    .ToArrayAsync())
                {
                    result.Add(new(item));
                }
            }

            return result;
        }

        public static async Task<IEnumerable<Subscription>> Add(int schoolId, IEnumerable<Subscription> items, int requestorId)
        {
            // School access is checked before the context is opened, so a failed check leaves the
            // database untouched.
            await DataAccessSecurity.CheckSchoolAccess([schoolId], requestorId);

            using (TDSContext db = new(TDSContext.ConnectionType.Primary))
            {
                foreach (Subscription item in items)
                {
                    // A positive ID marks an item that is already stored, and it is rejected
                    // before anything is saved.
                    if (item.ID > 0) throw new Exception("An existing subscription must be updated, it cannot be added");

                    item.SchoolID = schoolId;
                    item.UserID = requestorId;
                    // Stamps the ID of the SystemLogs row with the latest ActionDate, which is the
                    // default 0 when the table is empty.
                    item.LogID = db.SystemLogs.OrderByDescending(a => a.ActionDate).Select(a => a.ID).FirstOrDefault();
                    item.LastRequest = DatesAndTimes.Now;
                    db.Subscriptions.Add(item.Data);
                }
                await db.SaveChangesAsync();

                //Fetch any remaining ids
                foreach (Subscription item in items)
                {
                    // Runs only after SaveChangesAsync, once the database has assigned keys to the
                    // rows that were added.
                    item.RefreshIds();
                }
            }

            return items;
        }

        public static async Task<IEnumerable<Subscription>> Update(IEnumerable<Subscription> items, int requestorId)
        {
            using (TDSContext db = new(TDSContext.ConnectionType.Primary))
            {
                foreach (Subscription item in items)
                {
                    if (item.ID <= 0) throw new Exception("A new subscription must be added, it cannot be updated");

                    // Each item costs one query; because the search is by ID alone, the ownership
                    // check below is needed.
                    var dbItem = db.Subscriptions.Where(a => a.Id.Equals(item.ID)).FirstOrDefault();
                    if (dbItem == null) throw new Exception($"A subscription with the ID {item.ID} could not be found");

                    if (dbItem.UserID != requestorId) throw new Exception($"The subscription with ID {item.ID} does not belong to you and so cannot be updated");

                    // Only DataType and LogID are copied; every other field on the incoming item
                    // is ignored.
                    dbItem.DataType = item.DataType;
                    dbItem.LogID = item.LogID;
                }
                await db.SaveChangesAsync();
            }

            return items;
        }

        public static async Task Delete(IEnumerable<int> itemIds, int requestorId)
        {
            using (TDSContext db = new(TDSContext.ConnectionType.Primary))
            {
                // IDs that do not exist or belong to another user are skipped without an error.
                var rows = await db.Subscriptions.Where(a =>
                    itemIds.ToArray().Contains(a.Id) &&
                    a.UserID.Equals(requestorId))
                    .ToArrayAsync();
                db.Subscriptions.RemoveRange(rows);
                await db.SaveChangesAsync();
            }
        }

        public static async Task<Model.Subscriptions> ReadAll(IEnumerable<int> itemIds, int requestorId)
        {
            var result = new Model.Subscriptions();

            foreach(int itemId in itemIds)
            {
                // Each Read is awaited in turn, so the items are fetched one after another rather
                // than in parallel.
                result.Add(itemId, await Read(itemId, 200, requestorId));
            }

            return result;
        }
    }
}
