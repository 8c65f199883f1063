using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SelteRia.DBData.Primary;

namespace SelteRia.Business
{
  public partial class SubscriptionData
  {
    /// Get a count of the number of items available based on the supplied criteria
    /// ID of the requesting user. We will return all items that are available to
    ///                          this user based on the access the users has.
    public static async Task<int> Count(int schoolId, int requestorId)
    {
      var result = 0;
      using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary, false, false))
      {
        // Only the requestor's own subscriptions for the school are counted.
        result = await db.Subscriptions.Where(a => a.SchoolID.Equals(schoolId) && a.UserID.Equals(requestorId)).CountAsync();
      }
      return result;
    }

    /// Get a subscription by its Id
    /// The ID of the item to find
    /// ID of the requesting user. We will only return the subscription if it
    ///                          belongs to this user.
    /// The subscription
    public static async Task<Model.Subscription> Get(int itemId, int requestorId)
    {
      Model.Subscription result;
      using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary, false, false))
      {
        // When no row matches the ID and user, null is passed to the Model.Subscription
        // constructor.
        result = new Model.Subscription(await db.Subscriptions.Where(a => a.Id.Equals(itemId) && a.UserID.Equals(requestorId)).FirstOrDefaultAsync());
      }
      return result;
    }

    /// List all subscriptions with the supplied details
    /// The school to find subscriptions for
    /// ID of the requesting user. We will only return the subscriptions if they
    ///                          belongs to this user.
    /// The subscriptions
    public static async Task<IEnumerable<Model.Subscription>> List(int schoolId, int requestorId)
    {
      var result = new List<Model.Subscription>();
      using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary, false, false))
      {
        var dbData = await db.Subscriptions.Where(a => a.SchoolID.Equals(schoolId) && a.UserID.Equals(requestorId)).ToArrayAsync();

        //Process the rows
        foreach (var item in dbData)
          result.Add(new Model.Subscription(item));
      }
      return result;
    }

    /// Add and save new subscriptions
    /// The new subscriptions to add and save
    /// Id of the requesting user. We will only add subscriptions if current
    ///                          user has access to add them for the school they added
    ///                          the item will be assigned to the user and school
    ///                          provided.
    /// The added subscriptions with update ids
    public static async Task<IEnumerable<Model.Subscription>> Add(int schoolId,
      IEnumerable<Model.Subscription> items, int requestorId)
    {
      //Confirm we have access to all of the schools we are trying to add items to
      await DataAccessSecurity.CheckSchoolAccess(items.Select(a => a.SchoolID).Append(schoolId).ToArray(), requestorId);

      using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary, false, false))
      {
        //Add the data
        foreach (var item in items)
        {
          // Throwing here happens before SaveChangesAsync, so none of the items in the batch are
          // saved.
          if (item.ID > 0)
            throw new Exception("An existing subscription must be updated, it cannot be added");
          // School and user are always overwritten with the supplied values, whatever the item
          // carried. The access check above covers both.
          item.SchoolID = schoolId;
          item.UserID = requestorId;
          // A new subscription starts at the newest log entry, so its first read holds only later
          // changes. With no log rows this is 0, and every entry counts as new.
          item.LogID = db.SystemLogs.OrderByDescending(a => a.ActionDate).Select(a => a.ID).FirstOrDefault();
          item.LastRequest = ZenvaFen.DatesAndTimes.Now;
          db.Subscriptions.Add(item.Data);
        }

        //Save the changes
        await db.SaveChangesAsync();

        //Refresh all of the ids
        foreach (var item in items)
          item.RefreshIds();
      }
      return items;
    }

    /// Update and save subscriptions
    /// The subscriptions to update and save
    /// ID of the requesting user. We will only update the subscriptions if
    ///                          it they belong to this user.
    /// The updated subscriptions
    public static async Task<IEnumerable<Model.Subscription>> Update(
      IEnumerable<Model.Subscription> items, int requestorId)
    {
      using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary, false, false))
      {
        //Update the data
        foreach (var item in items)
        {
          // Any failure in this loop throws before saving, so no item in the batch is updated.
          if (item.ID <= 0)
            throw new Exception("A new subscription must be added, it cannot be updated");
          //Find the item being updated based on its ID
          var dbItem = db.Subscriptions.Where(a => a.Id.Equals(item.ID)).FirstOrDefault();
          if (dbItem == null)
            throw new Exception("A subscription with the ID " + item.ID + " could not be found");
          // Existence is checked first, so a missing ID and another user's ID give different
          // messages.
          if (dbItem.UserID != requestorId)
            throw new Exception("The subscription with ID " + item.ID + " does not belong to you and so cannot be updated");
          //Update items
          dbItem.DataType = item.DataType;
          // The caller sets the read position directly, which can move it back to replay entries
          // or forward to skip them.
          dbItem.LogID = item.LogID;
        }

        //Save the changes
        await db.SaveChangesAsync();
      }
      return items;
    }

    /// Removed subscriptions by their IDs.
    /// The IDs of the items to deleted
    /// ID of the requesting user. We will only delete the subscriptions if
    ///                          they belong to this user.
    public static async Task Delete(IEnumerable<int> itemIds,
      int requestorId)
    {
      using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary, false, false))
      {
        //Delete the items and then save the changes
        // IDs that do not exist or belong to another user are skipped without error. An empty list
        // deletes nothing.
        db.Subscriptions.RemoveRange(await db.Subscriptions
          .Where(a => itemIds.ToArray().Contains(a.Id) && a.UserID.Equals(requestorId)).ToArrayAsync());
        await db.SaveChangesAsync();
      }
    }

    /// Get a log of actions for the subscription
    /// ID of the subscription to read the log for
    /// Maximum number of log entries to return
    public static async Task<IEnumerable<Model.SystemLogEntry>> Read(int itemId, int pageSize,
      int requestorId)
    {
      // At most 200 entries come back per call; larger requests are cut down to 200.
      pageSize = Math.Min(pageSize, 200);
      var result = new List<Model.SystemLogEntry>();
      using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary, false, false))
      {
        //Get the log records
        var logs = await db.Subscriptions.Join(db.SystemLogs, a => new { School = a.SchoolID,
            DataType = a.DataType }, b => new { School = b.SchoolID, DataType = b.DataType },
          (a, b) => new { a, b })
          .Where(a => a.a.Id.Equals(itemId) && a.a.UserID.Equals(requestorId) && a.b.ID > a.a.LogID)
          .OrderBy(a => a.b.ActionDate).Select(a => a.b).Take(pageSize).ToArrayAsync();
        foreach (var log in logs)
          result.Add(new Model.SystemLogEntry
          {
            DataID = log.DataID,
            SecondaryID = log.SecondaryDataID,
            Operation = log.Operation,
            DataType = log.DataType,
            FieldName = log.FieldName,
            StartValue = log.StartValue,
            EndValue = log.EndValue,
            Date = DateTime.SpecifyKind(log.ActionDate, DateTimeKind.Utc)
          });
        //Update the subscription's last log entry
        if (logs.Any())
        {
          //When there are log entries, we will set the new log id to the last one we actually
          //sent, that way we won't skip entries if they asked for a full page size of entries
          var dbItem = db.Subscriptions.Where(a => a.Id.Equals(itemId)).FirstOrDefault();
          if (dbItem != null)
          {
            // Later reads return only entries with an ID above this value, so storing the last
            // entry sent makes a truncated page resume where it stopped.
            dbItem.LogID = logs.Last().ID;
            dbItem.LastRequest = ZenvaFen.DatesAndTimes.Now;
          }
          // Only reached when entries were returned, so LastRequest and LogID stay unchanged when
          // there is nothing new.
          await db.SaveChangesAsync();
        }
      }
      return result;
    }

    /// Get a data read for the indicated subscription IDs.
    /// The IDs of the subscriptions to get the actions for
    /// The ID of the person requesting the data
    public static async Task<Model.Subscriptions> ReadAll(IEnumerable<int> itemIds,
        int requestorId)
    {
      var result = new Model.Subscriptions();
      //Loop for each subscription and add it to the subscription object
      foreach (var itemId in itemIds)
        result.Add(itemId, await Read(itemId, 200, requestorId));
      return result;
    }
  }
}
