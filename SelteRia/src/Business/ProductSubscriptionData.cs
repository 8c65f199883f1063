/*
 * Reads and writes product subscription rows in the primary database: counting, listing, fetching,
 * creating, updating, recycling, restoring and hard-deleting them. Most public methods first await
 * a DataAccessSecurity or AuthenticationData check, then open a short-lived TDSContext and wrap
 * each entity row in a NORLAVEX_ProductSubscription. Recycling is a soft delete that sets
 * RecycledOn and RecycledBy; list and count queries skip such rows, but lookups by ID do not.
 * Writes are followed by audit calls into Log, and the ID-array operations work in pages of 2000
 * IDs with one save at the end.
 */
using SelteRia.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;
using SelteRia.Logging;
using ZenvaFen;

namespace SelteRia.Business
{
    public partial class ProductSubscriptionData
    {
        /// <summary>
        /// Counts in the database through CountAsync, so no rows are loaded; only rows with a null
        /// RecycledOn are counted, and a school with none gives 0.
        /// </summary>
        public static async Task<int> GetProductSubscriptionCount(int schoolId, int requestorId)
        {

            int productSubscriptionCount = 0;
            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                productSubscriptionCount = await db.ProductSubscriptions.Where(p => p.SchoolID.Equals(schoolId) && p.RecycledOn.HasValue == false).CountAsync();
            }
            return productSubscriptionCount;
        }
        /// <summary>
        /// Runs CheckSchoolAccess before any query, then loads the school's rows that are not
        /// recycled and wraps each one; if none match, an empty list is returned.
        /// </summary>
        public static async Task<IEnumerable<NORLAVEX_ProductSubscription>> GetProductSubscriptionList(int schoolId, int requestorId)
        {
            await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);
            List<NORLAVEX_ProductSubscription> results = new List<NORLAVEX_ProductSubscription>();

            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                var data = await db.ProductSubscriptions.Where(p => p.SchoolID.Equals(schoolId) && p.RecycledOn.HasValue == false).ToArrayAsync();
                foreach (ProductSubscription d in data)
                    results.Add(new NORLAVEX_ProductSubscription(d));
            }

            return results;
        }
        
        public static async Task<IEnumerable<NORLAVEX_ProductSubscription>> GetExpiringProductSubscriptionList(int requestorId)
        {
            // A caller passes if it has either support or admin rights; otherwise the method
            // throws before any database work.
            if (!(await AuthenticationData.CheckHasSupport(requestorId) || await AuthenticationData.CheckHasAdmin(requestorId)))
                throw new UnauthorizedAccessException("Unauthenticated: system admin access only");

            List<NORLAVEX_ProductSubscription> results = new List<NORLAVEX_ProductSubscription>();
      
            // Each result from SchoolData.RunEachDB is itself a collection, and SelectMany
            // flattens them into one list. Expiry order therefore holds only within each inner
            // collection, not across the whole list.
            results.AddRange((await SchoolData.RunEachDB(async () => (await GetExpiringProductSubscriptions()))).SelectMany(a => a));

            return results;
        }

        /// <summary>
        /// The subscriptions of the current database that are not recycled and expire within the
        /// next month (or have expired), soonest first.
        /// </summary>
        private static async Task<IEnumerable<NORLAVEX_ProductSubscription>> GetExpiringProductSubscriptions()
        {
            // Uses one calendar month from now as the cut-off, and the query keeps every expiry on
            // or before it. Subscriptions that have already expired are included too, since they
            // also fall below the limit.
            DateTime limit = DatesAndTimes.Now.AddMonths(1);
            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                var data = await db.ProductSubscriptions.Where(p => p.RecycledOn.HasValue == false && p.ExpiryDate <= limit).OrderBy(p => p.ExpiryDate).ToArrayAsync();
                // ToArray builds the wrappers while the context is still open; a lazy Select would
                // run after the using block had disposed it.
                return data.Select(d => new NORLAVEX_ProductSubscription(d)).ToArray();
            }
        }
        
        /// <summary>
        /// Runs the same school-scoped query as the two-argument overload, but the caller must pass
        /// CheckSupportAccess instead of CheckSchoolAccess.
        /// </summary>
        public static async Task<IEnumerable<NORLAVEX_ProductSubscription>> GetProductSubscriptionList(Guid systemToken, int schoolId, int requestorId)
        {
            await DataAccessSecurity.CheckSupportAccess(requestorId);

            List<NORLAVEX_ProductSubscription> results = new List<NORLAVEX_ProductSubscription>();

            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                var data = await db.ProductSubscriptions.Where(p => p.SchoolID.Equals(schoolId) && p.RecycledOn.HasValue == false).ToArrayAsync();
                foreach (ProductSubscription d in data)
                    results.Add(new NORLAVEX_ProductSubscription(d));
            }

            return results;
        }

        public static async Task<NORLAVEX_ProductSubscription> GetProductSubscription(int productSubscriptionId, int requestorId)
        {
            await DataAccessSecurity.CheckProductSubscriptionAccess(productSubscriptionId, requestorId);

            NORLAVEX_ProductSubscription result = new NORLAVEX_ProductSubscription();

            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                // FirstOrDefaultAsync yields null when no row has this ID, and the null check
                // below turns that into an exception. RecycledOn is not filtered here, so a
                // recycled subscription is still returned.
                result = await db.ProductSubscriptions.Where(p => p.ID.Equals(productSubscriptionId)).Select(p => new NORLAVEX_ProductSubscription(p)).FirstOrDefaultAsync();

                if (result == null)
                    throw new Exception("Error: product subscription not found.");
            }

            return result;
        }

        /// <summary>
        /// Builds an unsaved subscription in memory with no database access. Expiry is set twelve
        /// months from now, and both the created and the edited fields are stamped with the
        /// requestor and the current time.
        /// </summary>
        public static NORLAVEX_ProductSubscription GetNewProductSubscription(int schoolId, int requestorId, int clientSystemId)
        {
            return new NORLAVEX_ProductSubscription(new ProductSubscription
            {
                SchoolID = schoolId,
                ClientSystemID = clientSystemId,
                ExpiryDate = DatesAndTimes.Now.AddMonths(12),
                CreatedBy = requestorId,
                CreatedOn = DatesAndTimes.Now,
                EditedBy = requestorId,
                EditedOn = DatesAndTimes.Now
            });
        }

        public static async Task<NORLAVEX_ProductSubscription> AddProductSubscription(NORLAVEX_ProductSubscription productSubscription, int schoolId, int requestorId)
        {
            // Wraps the item in a one-element array for the batch overload and returns its single
            // result.
            return (await ProductSubscriptionData.AddProductSubscription(new NORLAVEX_ProductSubscription[] { productSubscription }, schoolId, requestorId)).FirstOrDefault();
        }

        public static async Task<IEnumerable<NORLAVEX_ProductSubscription>> AddProductSubscription(IEnumerable<NORLAVEX_ProductSubscription> productSubscriptions, int schoolId, int requestorId)
        {
            await DataAccessSecurity.CheckProductSubscriptionAccess(productSubscriptions.Select(p => p.ID).ToArray(), requestorId);

            {
                using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
                {
                    foreach (NORLAVEX_ProductSubscription productSubscription in productSubscriptions)
                    {
                        // A positive ID means the row already exists. Each earlier item is saved
                        // on its own pass, so rows inserted before the throw remain stored.
                        if (productSubscription.ID > 0)
                        {
                            throw new Exception("An existing subscriptions cannot be inserted, it must be updated");
                        }
                        else
                        {
                            // The schoolId argument replaces whatever school the incoming object
                            // carried.
                            productSubscription.SchoolID = schoolId;
                            
                            // The audit fields are stamped on the underlying entity, which is the
                            // object added to the context.
                            ProductSubscription productSubscriptionData = productSubscription.ProductSubscriptionData;

                            productSubscriptionData.CreatedBy = requestorId;
                            productSubscriptionData.EditedBy = requestorId;
                            productSubscriptionData.CreatedOn = DatesAndTimes.Now;
                            productSubscriptionData.EditedOn = DatesAndTimes.Now;

                            db.ProductSubscriptions.Add(productSubscriptionData);
                            // Saving inside the loop means each row is written before RefreshIds
                            // is called for it, so every item has its stored state before the
                            // audit log below records the batch by ID.
                            await db.SaveChangesAsync();

                            productSubscription.RefreshIds();
                        }
                    }

                    // All inserted items are logged in one MultiLog call. After the next save,
                    // RefreshIds runs again for every item.
                    await Log.MultiLog(Log.Operation.Add, Log.DataType.ProductSubscription, "ID", null, "ID", "ID", productSubscriptions.ToArray(), requestorId);
                    await db.SaveChangesAsync();

                    foreach (NORLAVEX_ProductSubscription productSubscription in productSubscriptions)
                    {
                        productSubscription.RefreshIds();
                    }
                }
            }
            
            return productSubscriptions;
        }

        public static async Task<NORLAVEX_ProductSubscription> UpdateProductSubscription(NORLAVEX_ProductSubscription productSubscription, int requestorId)
        {
            return (await ProductSubscriptionData.UpdateProductSubscription(new NORLAVEX_ProductSubscription[] { productSubscription }, requestorId)).FirstOrDefault();
        }

        public static async Task<IEnumerable<NORLAVEX_ProductSubscription>> UpdateProductSubscription(IEnumerable<NORLAVEX_ProductSubscription> productSubscriptions, int requestorId)
        {
            // The access check covers all IDs up front, so one failing ID stops the whole batch
            // before anything changes.
            await DataAccessSecurity.CheckProductSubscriptionAccess(productSubscriptions.Select(p => p.ID).ToArray(), requestorId);

            List<NORLAVEX_ProductSubscription> returnTDSProductSubscriptions = new List<NORLAVEX_ProductSubscription>();

            {
                using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
                {

                    TypedLogChangeSetCollection<NORLAVEX_ProductSubscription> logs = new TypedLogChangeSetCollection<NORLAVEX_ProductSubscription>();
                    foreach (NORLAVEX_ProductSubscription productSubscription in productSubscriptions)
                    {
                        //Check whether the product subscriptions table has this product subscription already
                        var result = db.ProductSubscriptions.Where(p => p.ID.Equals(productSubscription.ID));
                        // Any and then Single query the database twice. An unknown ID throws, but
                        // updates saved on earlier passes stay in place.
                        if (result.Any())
                        {
                            ProductSubscription currProductSubscription = result.Single();
                            // The change set for this item is keyed and labelled by its ID and
                            // holds the incoming object.
                            TypedLogChangeSet<NORLAVEX_ProductSubscription> changeSet = new TypedLogChangeSet<NORLAVEX_ProductSubscription>(productSubscription.ID, productSubscription.ID.ToString(), productSubscription.ID.ToString(), productSubscription);

                            // Only these eight properties are passed to LoggedChange. The tracked
                            // entity is then saved, and the returned wrapper is built from that
                            // entity, not from the caller's object.
                            changeSet.LoggedChange(currProductSubscription, productSubscription, nameof(productSubscription.OwnerID));
                            changeSet.LoggedChange(currProductSubscription, productSubscription, nameof(productSubscription.ClientSystemID));
                            changeSet.LoggedChange(currProductSubscription, productSubscription, nameof(productSubscription.ExpiryDate));
                            changeSet.LoggedChange(currProductSubscription, productSubscription, nameof(productSubscription.LicenceCode));
                            changeSet.LoggedChange(currProductSubscription, productSubscription, nameof(productSubscription.LicenceCount));
                            changeSet.LoggedChange(currProductSubscription, productSubscription, nameof(productSubscription.Username));
                            changeSet.LoggedChange(currProductSubscription, productSubscription, nameof(productSubscription.Password));
                            changeSet.LoggedChange(currProductSubscription, productSubscription, nameof(productSubscription.Version));
                            logs.Add(changeSet);

                            await db.SaveChangesAsync();
                            returnTDSProductSubscriptions.Add(new NORLAVEX_ProductSubscription(currProductSubscription));
                        }
                        else
                        {
                            throw new Exception("Error: subscriptions not found.");
                        }
                    }
                    // One typed change-set log covers every updated item. It receives the same
                    // context, and the save that follows writes whatever the log call added to it.
                    await Log.LogTypedChangeSet(Log.Operation.Edit, Log.DataType.ProductSubscription, null, null, logs, requestorId, db);
                    await db.SaveChangesAsync();

                    foreach (NORLAVEX_ProductSubscription productSubscription in returnTDSProductSubscriptions)
                    {
                        productSubscription.RefreshIds();
                    }
                }
            }
            
            return returnTDSProductSubscriptions;
        }

        public static async Task RecycleProductSubscription(int productSubscriptionId, int requestorId)
        {
            await DataAccessSecurity.CheckProductSubscriptionAccess(productSubscriptionId, requestorId);

            ProductSubscription productSubscription;

            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                // Take(1).Single() throws when no row has this ID. The entity is kept so the log
                // after the using block can still read its ID and expiry date.
                productSubscription = db.ProductSubscriptions.Where(p => p.ID.Equals(productSubscriptionId)).Take(1).Single();

                // Sets the recycle stamp on the matching row; an already recycled row just gets a
                // new time and requestor.
                foreach (ProductSubscription ps in db.ProductSubscriptions.Where(p => p.ID.Equals(productSubscriptionId)))
                {
                    ps.RecycledOn = DatesAndTimes.Now;
                    ps.RecycledBy = requestorId;
                }

                await db.SaveChangesAsync();
            }

            // Logs after the context is disposed, using values captured from the entity before the
            // change.
            await Log.AddLog(Log.Operation.Recycle, Log.DataType.ProductSubscription, productSubscriptionId, null, productSubscription.ID.ToString(), null, null, productSubscription.ExpiryDate, requestorId);
        }

        public static async Task RestoreProductSubscription(int productSubscriptionId, int requestorId)
        {
            await DataAccessSecurity.CheckProductSubscriptionAccess(productSubscriptionId, requestorId);

            ProductSubscription productSubscription;

            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                // Throws when the ID is missing. The row is restored whether or not it was
                // recycled, because the loop below does not check RecycledOn.
                productSubscription = db.ProductSubscriptions.Where(p => p.ID.Equals(productSubscriptionId)).Take(1).Single();

                foreach (ProductSubscription ps in db.ProductSubscriptions.Where(p => p.ID.Equals(productSubscriptionId)))
                {
                    ps.RecycledOn = null;
                    ps.RecycledBy = null;
                }

                await db.SaveChangesAsync();
            }

            await Log.AddLog(Log.Operation.Restore, Log.DataType.ProductSubscription, productSubscriptionId, null, productSubscription.ID.ToString(), null, null, productSubscription.ExpiryDate, requestorId);
        }

        /// <summary>
        /// IDs are taken in pages of 2000 and the count drops by 2000 each pass. For example, 4500
        /// IDs give pages of 2000, 2000 and 500, and the loop stops once the count reaches -1500.
        /// An empty array skips the loop, and the save and log then run with nothing to do.
        /// </summary>
        public static async Task RestoreProductSubscriptions(int[] productSubscriptionIds, int requestorId)
        {
            await DataAccessSecurity.CheckProductSubscriptionAccess(productSubscriptionIds, requestorId);

            Int32 count = productSubscriptionIds.Count();
            int page = 0;

            List<NORLAVEX_ProductSubscription> productSubscriptions = new List<NORLAVEX_ProductSubscription>();

            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                while (count > 0)
                {
                    var tempIds = productSubscriptionIds.Skip(page * 2000).Take(2000).ToArray();
                    // Only rows that are currently recycled match. IDs that are missing or not
                    // recycled are skipped without error and are left out of the log.
                    var data = db.ProductSubscriptions.Where(p => tempIds.Contains(p.ID) && p.RecycledOn.HasValue == true);

                    foreach (ProductSubscription dbProductSubscription in data)
                    {
                        // The wrapper is created before the recycle fields are cleared, so the
                        // logged item is built from the entity while it still holds its recycle
                        // stamp.
                        productSubscriptions.Add(new NORLAVEX_ProductSubscription(dbProductSubscription));
                        dbProductSubscription.RecycledBy = null;
                        dbProductSubscription.RecycledOn = null;
                    }

                    count -= 2000;
                    page += 1;
                }
                // One save covers every page, so all restores are written together.
                await db.SaveChangesAsync();
            }

            await Log.MultiLog(Log.Operation.Restore, Log.DataType.ProductSubscription, "ID", "ID", "ID", null, productSubscriptions.ToArray(), requestorId);
        }

        public static async Task DeleteProductSubscription(int productSubscriptionId, int requestorId)
        {
            // Delegates to the array overload with a single ID; a missing ID is simply skipped
            // there and does not throw.
            await DeleteProductSubscription(new int[] { productSubscriptionId }, requestorId);
        }

        /// <summary>
        /// A hard delete: rows are removed, not recycled, and recycled rows match as well.
        /// </summary>
        public static async Task DeleteProductSubscription(int[] productSubscriptionIds, int requestorId)
        {
            await DataAccessSecurity.CheckProductSubscriptionAccess(productSubscriptionIds, requestorId);

            Int32 count = productSubscriptionIds.Count();
            int page = 0;

            List<NORLAVEX_ProductSubscription> productSubscriptions = new List<NORLAVEX_ProductSubscription>();

            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                while (count > 0)
                {
                    var tempIds = productSubscriptionIds.Skip(page * 2000).Take(2000).ToArray();
                    var data = db.ProductSubscriptions.Where(p => tempIds.Contains(p.ID));

                    // The wrappers are built before the removal so the log still has each deleted
                    // row's data.
                    foreach (ProductSubscription dbProductSubscription in data)
                    {
                        productSubscriptions.Add(new NORLAVEX_ProductSubscription(dbProductSubscription));
                    }

                    // RemoveRange enumerates the same query a second time and marks the matched
                    // rows as deleted; nothing is removed until the single save after the loop.
                    db.ProductSubscriptions.RemoveRange(data);

                    count -= 2000;
                    page += 1;
                }
                await db.SaveChangesAsync();
            }

            await Log.MultiLog(Log.Operation.Delete, Log.DataType.ProductSubscription, "ID", null, "ID", "ID", productSubscriptions.ToArray(), requestorId);
        }

        public static async Task SchoolHasProductSubscription(int clientSystemId, int schoolId, int requestorId)
        {
            await SchoolHasProductSubscription(new int[] { clientSystemId }, schoolId, requestorId);
        }

        /// <summary>
        /// Returns normally when the school has at least one subscription for any of the given
        /// client systems, and throws otherwise. Recycled rows are not filtered out, so they still
        /// count. An empty ID list never matches and always throws.
        /// </summary>
        public static async Task SchoolHasProductSubscription(IEnumerable<int> clientSystemIds, int schoolId, int requestorId)
        {
            await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);

            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                bool hasProductSubscription = await db.ProductSubscriptions.AnyAsync(ps => ps.SchoolID.Equals(schoolId) && clientSystemIds.Contains(ps.ClientSystemID));
                if (!hasProductSubscription)
                    throw new Exception($"Error. School {schoolId} is not subscribed to system/s #{String.Join(", ", clientSystemIds)}.");
            }
        }
    }
}
