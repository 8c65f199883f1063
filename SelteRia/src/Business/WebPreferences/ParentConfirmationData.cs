/*
 * Reads, creates, updates and deletes parent confirmation rows tied to a receipt in the primary
 * database, wrapping each stored row in the model type returned to callers. Every method opens its
 * own short-lived context, so nothing is shared between calls. Most methods run the file and
 * receipt access checks before any query. The single-item add, update and delete methods forward
 * to their batch forms, which write audit log entries alongside the changes.
 */
using System;
using System.Collections.Generic;
using Microsoft.EntityFrameworkCore;
using System.Linq;
using System.Threading.Tasks;
using SelteRia.DBData.Primary;
using SelteRia.Logging;
using ZenvaFen.Security.Errors;
using SelteRia.Model;
using SelteRia.Model.WebPreferences;

namespace SelteRia.Business.WebPreferences
{
    public class ParentConfirmationData
    {
        /// <summary>
        /// Counts the confirmations stored for one receipt; fileId is used only by the access
        /// check, not by the query.
        /// </summary>
        public static async Task<int> GetWP_ConfirmationCount(int fileId, long receiptId, int requestorId)
        {
            // Both checks are awaited before the context is opened, so no data is read for a
            // requestor who fails either one.
            await DataAccessSecurity.CheckWPFileAccess(fileId, requestorId);
            await DataAccessSecurity.CheckWPReceiptAccess(receiptId, requestorId);

            int result = 0;

            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary, false, false))
            {
                result = await db.WP_ParentConfirmations
                        .Where(p => p.WP_ReceiptID.Equals(receiptId))
                        .CountAsync();
            }
            return result;
        }

        public static async Task<IEnumerable<WP_ParentConfirmation>> GetWP_Confirmation_List(int fileId, long receiptId, int requestorId)
        {
            await DataAccessSecurity.CheckWPFileAccess(fileId, requestorId);
            await DataAccessSecurity.CheckWPReceiptAccess(receiptId, requestorId);

            List<WP_ParentConfirmation> result = new List<WP_ParentConfirmation>();
           
            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary, false, false))
            {
                // The rows are loaded into an array first, then each one is wrapped in the model
                // type; a receipt with no rows gives an empty array.
                DBData.Primary.Model.WP_ParentConfirmation[] tempConfirmation = await db.WP_ParentConfirmations
                    .Where(a => a.WP_ReceiptID.Equals(receiptId)).
                    ToArrayAsync();
                foreach (DBData.Primary.Model.WP_ParentConfirmation item in tempConfirmation)
                {
                    result.Add(new WP_ParentConfirmation(item)) ;
                }
            }

            return result.ToArray();
        }

        /// <summary>
        /// Looks up the confirmation for one receipt and contact pair, returning null when none
        /// exists; if several match, the first row is returned.
        /// </summary>
        public static async Task<WP_ParentConfirmation> GetWP_Confirmation(long receiptId, int contactId, int requestorId)
        {
            await DataAccessSecurity.CheckWPReceiptAccess(receiptId, requestorId);
            
            WP_ParentConfirmation result = null;
            
            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary, false, false))
            {
                // FirstOrDefaultAsync is used without ordering, so which row comes back is not
                // fixed.
                DBData.Primary.Model.WP_ParentConfirmation query = await db.WP_ParentConfirmations
                    .Where(a => a.WP_ReceiptID.Equals(receiptId) && a.ContactID.Equals(contactId))
                    .FirstOrDefaultAsync();

                if (query != null)
                {
                    result = new WP_ParentConfirmation(query);
                }
            }

            return result;
        }

        /// <summary>
        /// Finds a confirmation by its ResponseID alone, so the receipt is not known until the row
        /// has been read.
        /// </summary>
        public static async Task<WP_ParentConfirmation> GetWP_Confirmation(Guid responseId, int requestorId)
        {
            WP_ParentConfirmation result = null;

            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary, false, false))
            {
                DBData.Primary.Model.WP_ParentConfirmation query = await db.WP_ParentConfirmations
                    .Where(a => a.ResponseID.Equals(responseId))
                    .FirstOrDefaultAsync();

                if (query != null)
                {
                    result = new WP_ParentConfirmation(query);
                }
            }

            // The receipt access check runs only after a row is found; a ResponseID with no match
            // returns null without any check.
            if (result != null)
            {
                await DataAccessSecurity.CheckWPReceiptAccess(result.ReceiptID, requestorId);
            }
            return result;
        }

        /// <summary>
        /// Builds an unsaved confirmation in memory: it gets a fresh ResponseID, an Approval of
        /// NotSet and null dates, and no access check or database call is made.
        /// </summary>
        public static WP_ParentConfirmation GetNewWP_Confirmation(long receiptId, int contactId, int requestorId)
        {
            WP_ParentConfirmation newItem = new WP_ParentConfirmation();

            newItem.ReceiptID = receiptId;
            newItem.ContactID = contactId;
            newItem.ResponseID = Guid.NewGuid(); ;
            newItem.Approval = (WP_ParentConfirmation.ApprovalTypes.NotSet);
            newItem.ResponseDate = null;
            newItem.SetOn = null;

            return newItem;
        }

        /// <summary>
        /// Adds a single item through the batch method and returns the first result, or null if the
        /// batch returns nothing.
        /// </summary>
        public static async Task<WP_ParentConfirmation> AddWP_Confirmation(WP_ParentConfirmation item, int fileId, int schoolId, int requestorId)
        {
            return (await AddWP_Confirmations(new WP_ParentConfirmation[] { item }, fileId, requestorId)).FirstOrDefault();
        }

        public static async Task<IEnumerable<WP_ParentConfirmation>> AddWP_Confirmations(IEnumerable<WP_ParentConfirmation> items, int fileId, int requestorId)
        {
            List<WP_ParentConfirmation> result = new List<WP_ParentConfirmation>();

            // An empty sequence returns an empty list at once, skipping the access check and the
            // database.
            if (items.Any())
            {
                await DataAccessSecurity.CheckWPFileAccess(fileId, requestorId);

                using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary, false, false))
                {
                    // The timeout is given in seconds, so each command may run for up to ten
                    // minutes.
                    db.Database.SetCommandTimeout(600);

                    foreach (WP_ParentConfirmation item in items)
                    {
                        // ResponseID identifies a confirmation, so one already in the table is
                        // rejected; any throw happens before SaveChangesAsync, and nothing from
                        // the batch is saved.
                        if (db.WP_ParentConfirmations.Any(a => a.ResponseID.Equals(item.ResponseID)))
                        {
                            throw new InvalidInputException("An existing parent confirmation cannot be added, it must be updated");
                        }

                        DBData.Primary.Model.WP_ParentConfirmation data = item.Data;
                        db.WP_ParentConfirmations.Add(data);  
                    }

                    // The log entry is written through the same context before the save, keyed by
                    // ResponseID.
                    await Log.MultiLog(Log.Operation.Add, Log.DataType.WPParentConfirmation, null, null, "ResponseID", null, "{ResponseID}", null, items.ToArray(), requestorId, db);
                    await db.SaveChangesAsync();

                    // After the confirmations are saved, every group of this file is renumbered in
                    // its current order, so orders 3, 7 and 9 become 1, 2 and 3.
                    int index = 1;
                    foreach (DBData.Primary.Model.WP_Group tempItem in db.WP_Groups.Where(a => a.WP_FileID == fileId).OrderBy(a => a.Order))
                    {
                        tempItem.Order = index++;
                    }

                    await db.SaveChangesAsync();

                    // New model objects are built from each item's Data after saving, and
                    // RefreshIDs is called on each one.
                    foreach (WP_ParentConfirmation item in items)
                    {
                        result.Add(new WP_ParentConfirmation(item.Data));
                    }

                    foreach (WP_ParentConfirmation item in result)
                    {
                        item.RefreshIDs();
                    }
                }
            }

            return result;
        }

        public static async Task<WP_ParentConfirmation> UpdateWP_Confirmation(WP_ParentConfirmation item, int requestorId)
        {
            return (await UpdateWP_Confirmations(new WP_ParentConfirmation[] { item }, requestorId)).FirstOrDefault();
        }

        /// <summary>
        /// Returns the same items that were passed in, not rows reloaded from the database.
        /// </summary>
        public static async Task<IEnumerable<WP_ParentConfirmation>> UpdateWP_Confirmations(IEnumerable<WP_ParentConfirmation> items, int requestorId)
        {
            if (items.Any())
            {
                // All receipt IDs in the batch are checked in one call before the context is
                // opened.
                await DataAccessSecurity.CheckWPReceiptAccess(items.Select(p => p.ReceiptID).ToArray(), requestorId);

                using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary, false, false))
                {
                    db.Database.SetCommandTimeout(600);

                    var logs = new TypedLogChangeSetCollection<WP_ParentConfirmation>();

                    foreach (WP_ParentConfirmation item in items)
                    {
                        // The stored row is found by ResponseID, and its receipt must match the
                        // item's receipt, so a confirmation cannot be moved to another receipt.
                        DBData.Primary.Model.WP_ParentConfirmation dbData = db.WP_ParentConfirmations.Where(a => a.ResponseID.Equals(item.ResponseID)).FirstOrDefault();
                        if (dbData.WP_ReceiptID != item.ReceiptID)
                        {
                            throw new InvalidInputException("Parent confirmation does not belong to the given receipt");
                        }
                        
                       
                        // Counts the stored rows for this receipt and the stored row's contact;
                        // more than one such row stops the whole batch.
                        if (db.WP_ParentConfirmations.Where(a => a.WP_ReceiptID == item.ReceiptID && a.ContactID ==dbData.ContactID).Count() > 1)
                        {
                            throw new Exception("please enter unique combination of receiptid and contactid.");
                        }
                        // A receipt or contact ID of zero still passes; only negative values are
                        // rejected.
                        if (item.ReceiptID < 0)
                        {
                            throw new Exception("Parent confirmation must have a receipt id");
                        }
                        if (item.ContactID < 0)
                        {
                            throw new Exception("Parent confirmation must have a contact id");
                        }
                        


                        // The change set is keyed as receipt/contact, for example receipt 12 and
                        // contact 7 give "12/7", with the ResponseID as the second key.
                        var changeSet = new TypedLogChangeSet<WP_ParentConfirmation>(
                            0,
                            item.ReceiptID.ToString()+"/"+item.ContactID.ToString(),
                            item.ResponseID.ToString(),
                            item);
                        logs.Add(changeSet);

                        DBData.Primary.Model.WP_ParentConfirmation dataItem = item.Data;

                        // Only these three fields are passed between the stored row and the
                        // incoming data; no other field of the item is referenced here.
                        changeSet.LoggedChange(dbData, dataItem, "Approval");
                        changeSet.LoggedChange(dbData, dataItem, "SetON");
                        changeSet.LoggedChange(dbData, dataItem, "ResponseDate");

                    }

                    // The change sets are logged through the same context before SaveChangesAsync,
                    // so an exception in any item stops the batch before anything is saved.
                    await Log.LogTypedChangeSet(Log.Operation.Edit, Log.DataType.WPParentConfirmation,  null,null,logs, requestorId, db);

                    await db.SaveChangesAsync();
                }
            }
            return items;
        }

        public static async Task DeleteWP_Confirmation(long itemId, int requestorId)
        {
            await DeleteWP_Confirmations(new long[] { itemId }, requestorId);
        }
        /// <summary>
        /// The IDs are used as receipt IDs: every confirmation belonging to each listed receipt is
        /// removed.
        /// </summary>
        public static async Task DeleteWP_Confirmations(IEnumerable<long> itemIds, int requestorId)
        {            
            await DataAccessSecurity.CheckWPReceiptAccess(itemIds, requestorId);

            int page = 0;
            int count = itemIds.Count();

            List<WP_ParentConfirmation> items = new List<WP_ParentConfirmation>();

            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary, false, false))
            {
                db.Database.SetCommandTimeout(600);

                List<int> files = new List<int>();

                // The IDs are handled in pages of 2000, so 4500 IDs give pages of 2000, 2000 and
                // 500, and count goes 2500, 500 and then -1500, which ends the loop.
                while (count > 0)//limit too big, divide this the loop size needs to be divided in to smaller chunks
                {
                    long[] tempIds = itemIds.Skip(page * 2000).Take(2000).ToArray();

                    // The query is run again when it is enumerated and again by RemoveRange, both
                    // before the single save below.
                    var temp = db.WP_ParentConfirmations.Where(p => tempIds.Contains(p.WP_ReceiptID));

                    // Copies of the removed rows are kept so the delete log can record their
                    // ResponseIDs.
                    foreach (DBData.Primary.Model.WP_ParentConfirmation item in temp)
                    {
                        items.Add(new WP_ParentConfirmation(item));
                    }

                    db.WP_ParentConfirmations.RemoveRange(temp);

                    count -= 2000;
                    page++;
                }

                // All pages are removed in a single save once the loop ends.
                await db.SaveChangesAsync();
            }
            // The delete log is written only after the save has succeeded and the context is
            // closed, so it is not part of the same save.
            await Log.MultiLog(Log.Operation.Delete, Log.DataType.WPParentConfirmation, null, null, "ResponseID", "{ResponseID}", items.ToArray(), requestorId);
        }
    }
}
