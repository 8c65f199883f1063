/*
 * Records, checks and deletes unsubscribed addresses, either by a raw address or by a recipient
 * id. A recipient id is resolved by matching the recipient's CustomTarget against the
 * unsubscription Address. Every method opens its own TDSContext on the Messaging connection and
 * disposes it before returning, so calls share no state and need no particular order.
 */
using Microsoft.EntityFrameworkCore;
using System;
using System.Linq;
using System.Threading.Tasks;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;
using static SelteRia.DBData.Primary.TDSContext;

namespace SelteRia.Messaging
{

  public class MessageUnsubscribe
  {

    /// <summary>
    /// Returns true when this recipient's CustomTarget equals some unsubscription Address; an
    /// unknown id or no match gives false.
    /// </summary>
    public static async Task<bool> HasUnsubscription(Guid recipientId)
    {

      bool result = false;

      using (TDSContext db = new TDSContext(ConnectionType.Messaging))
      {

        result = await db.Messaging_Recipients
                         .Join(db.Messaging_Unsubscriptions, a => a.CustomTarget, b => b.Address, (a, b) => new { a, b })
                         .Where(a => a.a.Id == recipientId).Select(a => a.a.Id).AnyAsync();

      }

      return result;

    }

    public static async Task<bool> HasUnsubscription(string emailAddress)
    {

      bool result = false;

      using (TDSContext db = new TDSContext(ConnectionType.Messaging))
      {

        result = await db.Messaging_Unsubscriptions
                         .Where(a => a.Address == emailAddress).AnyAsync();

      }

      return result;

    }

    /// <summary>
    /// Looks up the recipient's CustomTarget and adds a row for it, without first checking whether
    /// a row for that address already exists.
    /// </summary>
    public static async Task AddUnsubscription(Guid recipientId)
    {
      
      using (TDSContext db = new TDSContext(ConnectionType.Messaging))
      {

        string? address = await db.Messaging_Recipients.Where(a => a.Id == recipientId)
                                                  .Select(a => a.CustomTarget)
                                                  .FirstOrDefaultAsync();

        db.Messaging_Unsubscriptions.Add(new Messaging_Unsubscription { Id = Guid.NewGuid(), Address = address });

        await db.SaveChangesAsync();

      }

    }

    public static async Task AddUnsubscription(string emailAddress)
    {

      using (TDSContext db = new TDSContext(ConnectionType.Messaging))
      {

        var matching = db.Messaging_Unsubscriptions.Where(a => a.Address == emailAddress);

        // Inserts only when no row has this address, so repeated calls still leave a single row.
        if (!await matching.AnyAsync())
        {

          db.Messaging_Unsubscriptions.Add(new Messaging_Unsubscription { Id = Guid.NewGuid(), Address = emailAddress });

          await db.SaveChangesAsync();

        }

      }

    }

    public static async Task RemoveUnsubscription(Guid recipientId)
    {

      using (TDSContext db = new TDSContext(ConnectionType.Messaging))
      {

        var matchingRows = db.Messaging_Unsubscriptions;

        // Loads the unsubscription rows whose Address equals this recipient's CustomTarget; an
        // empty result means nothing is removed.
        var matchingAddresses = await db.Messaging_Recipients
                                        .Join(db.Messaging_Unsubscriptions, a => a.CustomTarget, b => b.Address, (a, b) => new { a, b })
                                        .Where(a => a.a.Id == recipientId)
                                        .Select(a => a.b)
                                        .ToArrayAsync();

        // matchingRows is the whole table set; RemoveRange only marks the loaded rows as deleted,
        // and the save below applies it.
        matchingRows.RemoveRange(matchingAddresses);

        await db.SaveChangesAsync();

      }

    }

    public static async Task RemoveUnsubscription(string emailAddress)
    {

      using (TDSContext db = new TDSContext(ConnectionType.Messaging))
      {

        // Loads every row with this address so that duplicates are deleted together; if none are
        // found, the save changes nothing.
        var matchingRows = await db.Messaging_Unsubscriptions
                                   .Where(a => a.Address == emailAddress).ToArrayAsync();

        db.Messaging_Unsubscriptions.RemoveRange(matchingRows);

        await db.SaveChangesAsync();

      }

    }

  }

}
