/*
 * Keeps a list of unsubscribed addresses, which callers query or change either directly by email
 * address or through a messaging recipient's CustomTarget. Each method opens its own
 * messaging-connection context, so calls share no state and each change is saved before the method
 * returns. The recipient-based overloads first resolve the recipient's CustomTarget, then act on
 * unsubscription rows whose Address equals it.
 */
using System;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;

namespace SelteRia.Messaging
{
    public class MessageUnsubscribe
    {
        public static async Task<bool> HasUnsubscription(Guid recipientId)
        {
            bool result = false;

            using TDSContext db = new(TDSContext.ConnectionType.Messaging);

            /* Get target from recipient */
            IQueryable<string> targetQuery = from a in db.Messaging_Recipients where a.Id == recipientId select a.CustomTarget;
            string target = await targetQuery.FirstOrDefaultAsync();

            // A missing recipient, or one with no custom target, yields null, and the method then
            // returns false without querying unsubscriptions.
            if (target != null)
            {
                result = await db.Messaging_Unsubscriptions.AnyAsync(a => a.Address == target);
            }

            return result;
        }

        public static async Task<bool> HasUnsubscription(string emailAddress)
        {
            bool result = false;

            using (TDSContext db = new(TDSContext.ConnectionType.Messaging))
            {
                result = await db.Messaging_Unsubscriptions.AnyAsync(a => a.Address == emailAddress);
            }

            return result;
        }

        public static async Task AddUnsubscription(Guid recipientId)
        {
            using TDSContext db = new(TDSContext.ConnectionType.Messaging);

            // Resolves the recipient's custom target; if no recipient matches, address is null and
            // is stored as the row's Address as is.
            string address = await db.Messaging_Recipients.Where(a => a.Id == recipientId).Select(a => a.CustomTarget).FirstOrDefaultAsync();

            db.Messaging_Unsubscriptions.Add(new Messaging_Unsubscription()
            {
                Id = Guid.NewGuid(),
                Address = address,
            });

            await db.SaveChangesAsync();
        }

        public static async Task AddUnsubscription(string emailAddress)
        {
            using TDSContext db = new(TDSContext.ConnectionType.Messaging);

            /* Ensure it doesn't already exist */
            if (!await db.Messaging_Unsubscriptions.Where(a => a.Address == emailAddress).AnyAsync())
            {
                // Adding only when absent means a repeat call for the same address adds no second
                // row.
                db.Messaging_Unsubscriptions.Add(new Messaging_Unsubscription()
                {
                    Id = Guid.NewGuid(),
                    Address = emailAddress,
                });

                // Changes are saved only when a row was added; otherwise the context has nothing
                // to write.
                await db.SaveChangesAsync();
            }
        }

        public static async Task RemoveUnsubscription(Guid recipientId)
        {
            using TDSContext db = new(TDSContext.ConnectionType.Messaging);

            string address = await db.Messaging_Recipients.Where(a => a.Id == recipientId).Select(a => a.CustomTarget).FirstOrDefaultAsync();

            var rows = db.Messaging_Unsubscriptions;
            // Loads every row matching the address and marks each for deletion, so duplicate rows
            // are all removed; with no match the save writes nothing.
            rows.RemoveRange((await db.Messaging_Unsubscriptions.Where(a => a.Address == address).ToArrayAsync()));

            await db.SaveChangesAsync();
        }

        public static async Task RemoveUnsubscription(string emailAddress)
        {
            using TDSContext db = new(TDSContext.ConnectionType.Messaging);

            var rows = db.Messaging_Unsubscriptions;
            // Every row with this exact address is removed, so this undoes either Add overload for
            // that address.
            rows.RemoveRange((await db.Messaging_Unsubscriptions.Where(a => a.Address == emailAddress).ToArrayAsync()));

            await db.SaveChangesAsync();
        }
    }
}
