using Microsoft.EntityFrameworkCore;
using Nito.AsyncEx;
using System.Threading.Tasks;
using SelteRia.DBData.Authentication;
using System;
using System.Linq;
using SelteRia.DBData.Primary;
using ZenvaFen;
using SelteRia.DBData.Primary.Model;
using SelteRia.Model;
using SelteRia.Model.Email;

namespace SelteRia.Business
{
    public partial class PersonData
    {

        #region Address

        #region Edit

        public static async Task<TDS_Address> EnsureAddress(int personId, TDS_Address address, int requestorId)
        {
            // Check have rights to manage address
            await DataAccessSecurity.CheckPersonAccess(personId, requestorId);

            using TDSContext db = new();

            // Check Person isn't recycled or deleted
            if (!db.People.Where(p => p.ID.Equals(personId)).Select(p => p.ID).Any())
            {
                throw new Exception("Error: Person not found.");
            }

            // It seems like it is required to break it out into multiple steps otherwise Linq exceptions are thrown.
            // Check is address is already in dB against this person, in which case we can simply send it back.
            var existingLink = db.Addresses
                .Join(db.PersonAddresses, p => p.ID, q => q.AddressID,
                (p, q) => new { p, q })
                .Where(h => h.p.Line1.Equals(address.Line1)
                    && h.p.Line2.Equals(address.Line2)
                    && h.p.City.Equals(address.City)
                    && h.p.State.Equals(address.State)
                    && h.p.Postcode.Equals(address.Postcode)
                    && h.p.Country.Equals(address.Country)
                    && h.q.PersonID.Equals(personId))
                .Select(h => h.p);

            // When a matching link exists, the caller's address object is returned as passed in
            // and nothing is written.
            if (existingLink.Count() == 0)
            {
                // Add or Update Address
                address = await ContactData.AddAddress(address, requestorId);

                // Add Link
                db.PersonAddresses.Add(new PersonAddress() { PersonID = personId, AddressID = address.ID });
                // The link uses the ID returned by ContactData.AddAddress, so it points at the
                // stored row.
                await db.SaveChangesAsync();
            }

            // Done
            return address;
        }

        #endregion

        #endregion

        #region Email

        #region Recycle / Restore

        /// <summary>
        /// Marks an email address as recycled against a person and recycles the email address
        /// </summary>
        /// <param name="personId">The id of the person to check against</param>
        /// <param name="emailAddressId">The id of the email address to update</param>
        /// <param name="requestorId">The id of the person making the request</param>
        /// <returns></returns>
        public static async Task RecyclePersonEmailAddress(int personId, int emailAddressId, int requestorId)
        {
            // Check have rights to manage email addresses
            await DataAccessSecurity.CheckPersonAccess(personId, requestorId);

            // Recycle email address
            await ContactData.RecycleEmailAddress(emailAddressId, requestorId);

            using TDSContext db = new();

            // Check for User
            var userId = await db.Users
                .Where(a => a.PersonID == personId)
                .Select(a => a.UserID)
                .FirstOrDefaultAsync();

            // FirstOrDefaultAsync yields 0 when the person has no user row, so only people with a
            // user account get the primary hand-over.
            if (userId > 0)
            {
                // Get Email
                var emails = await GetPersonEmailAddressList(personId, true, requestorId);
                var thisEmail = emails.Where(a => a.ID == emailAddressId).FirstOrDefault();
                // The first other address in list order becomes primary, so that order decides the
                // replacement.
                var nextEmail = emails.Where(a => a.ID != emailAddressId).FirstOrDefault();

                // Check if primary
                if (thisEmail.Primary)
                {
                    // ContactData.RecycleEmailAddress has already run by now, and this throw
                    // happens before the person link is marked recycled.
                    if (nextEmail == null)
                    {
                        throw new Exception("You are attempting to remove the primary email address and there is no other address to make primary, user accounts require at least one email address.");
                    }

                    // This change is saved by ContactData.UpdateEmailAddress, not by
                    // db.SaveChangesAsync below.
                    nextEmail.Primary = true;

                    // Update
                    try
                    {
                        await ContactData.UpdateEmailAddress(nextEmail, requestorId);
                    }
                    catch (Exception e)
                    {
                        // Lower-casing the first letter joins the inner message into one sentence,
                        // e.g. "Invalid address" gives "...however invalid address".
                        throw new Exception("We tried to make another email address the primary however " + char.ToLower(e.Message[0]) + e.Message.Substring(1));
                    }
                }
            }

            // Update person email link
            var addresses = await db.PersonEmailAddresses
                .Where(p => p.PersonID.Equals(personId) && p.EmailAddressID.Equals(emailAddressId))
                .ToArrayAsync();

            // Rows from ToArrayAsync are tracked by db, so these edits are written by
            // SaveChangesAsync; with no matching link nothing changes.
            foreach (var address in addresses)
            {
                address.RecycledOn = DatesAndTimes.Now;
                address.RecycledBy = requestorId;
            }

            await db.SaveChangesAsync();
        }

        /// <summary>
        /// Marks an email address as restored (not recycled) against a person and restores the email address
        /// </summary>
        /// <param name="personId">The id of the person to check against</param>
        /// <param name="emailAddressId">The id of the email address to update</param>
        /// <param name="requestorId">The id of the person making the request</param>
        /// <returns></returns>
        public static async Task RestorePersonEmailAddress(int personId, int emailAddressId, int requestorId)
        {
            // Check have rights to manage address
            await DataAccessSecurity.CheckPersonAccess(personId, requestorId);

            // Restore email address
            await ContactData.RestoreEmailAddress(emailAddressId, requestorId);

            using TDSContext db = new();

            // Update person email link
            var addresses = db.PersonEmailAddresses
                .Where(p => p.PersonID.Equals(personId) && p.EmailAddressID.Equals(emailAddressId));

            // Restoring skips the user and primary checks that recycling makes.
            foreach (var address in addresses)
            {
                // Clearing both fields marks the link as active again.
                address.RecycledOn = null;
                address.RecycledBy = null;
            }

            await db.SaveChangesAsync();
        }

        /// <summary>
        /// Recycles or restores an email address given alone (as the service's EmailAddresses/Recycle
        /// and Restore take it) against its person, whose link the person's lists read.
        /// </summary>
        public static async Task RecyclePersonEmailAddress(int emailAddressId, int requestorId) => await RecyclePersonEmailAddress(await GetEmailAddressPersonId(emailAddressId), emailAddressId, requestorId);
        public static async Task RestorePersonEmailAddress(int emailAddressId, int requestorId) => await RestorePersonEmailAddress(await GetEmailAddressPersonId(emailAddressId), emailAddressId, requestorId);

        private static async Task<int> GetEmailAddressPersonId(int emailAddressId)
        {
            using TDSContext db = new();
            return await db.PersonEmailAddresses.Where(a => a.EmailAddressID == emailAddressId).Select(a => a.PersonID).FirstOrDefaultAsync();
        }

        #endregion

        #endregion
    }
}
