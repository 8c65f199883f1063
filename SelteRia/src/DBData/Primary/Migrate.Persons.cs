/*
 * Copies a set of persons from the primary database into a target database inside one transaction,
 * along with their addresses, email addresses, numbers, link rows and membership rows for one
 * school. It then reads the contact rows those persons own and recursively migrates the persons
 * those contacts point to. Only after that does it copy the contact rows, in a second transaction.
 * A per-async-flow set of already migrated IDs, shared by the recursive calls, keeps a person
 * reached twice through contacts from being passed on again.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Storage;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using SelteRia.DBData.Primary.Model;

namespace SelteRia.DBData.Primary
{
    public partial class Migrate
    {
        /// <summary>
        /// The set is assigned inside MigratePersons before the method awaits itself, so the nested
        /// calls of one run see and add to the same set instance.
        /// </summary>
        private static readonly AsyncLocal<HashSet<int>?> migratedPersonIds = new AsyncLocal<HashSet<int>?>();
        public static async System.Threading.Tasks.Task MigratePersons(IEnumerable<int> userIds, string? dbName, string? primaryDatabase, IEnumerable<int> personIds, int schoolId)
        {
            Contact[] contacts = new Contact[0];

            // con1 reads from the primary database and stays open for both the copy and the later
            // contact query.
            using (TDSContext con1 = new TDSContext(primaryDatabase, false, true))
            {
                #region Execute
                using (TDSContext connection2 = new TDSContext(dbName, true))
                using (var transaction = connection2.Database.BeginTransaction())
                {
                    try
                    {
                        try
                        {
                            // The link tables are copied after People and the Address,
                            // EmailAddress and Number rows, so each link row is written after the
                            // rows on both of its ends. Person ID 1 is left out here even when it
                            // is listed.
                            IEnumerable<Person> people = await CopyData(userIds, con1.People.Where(a => personIds.Contains(a.ID) && a.ID != 1), connection2, "People", "Person");
                            IEnumerable<Address> addresses = await CopyData(userIds, con1.Addresses.Join(con1.PersonAddresses, a => a.ID, b => b.AddressID, (a, b) => new { a, b }).Where(pair => personIds.Contains(pair.b.PersonID)).Select(pair => pair.a), connection2, "Addresses", "Address");
                            IEnumerable<EmailAddress> emailAddresses = await CopyData(userIds, con1.EmailAddresses.Join(con1.PersonEmailAddresses, a => a.ID, b => b.EmailAddressID, (a, b) => new { a, b }).Where(pair => personIds.Contains(pair.b.PersonID)).Select(pair => pair.a), connection2, "EmailAddresses", "EmailAddress");
                            IEnumerable<Number> numbers = await CopyData(userIds, con1.Numbers.Join(con1.PersonNumbers, a => a.ID, b => b.NumberID, (a, b) => new { a, b }).Where(pair => personIds.Contains(pair.b.PersonID)).Select(pair => pair.a), connection2, "Numbers", "Number");
                            IEnumerable<PersonAddress> personAddresses = await CopyData(userIds, con1.PersonAddresses.Where(a => personIds.Contains(a.PersonID)), connection2, "PersonAddresses", null, false);
                            IEnumerable<PersonEmailAddress> personEmailAddresses = await CopyData(userIds, con1.PersonEmailAddresses.Where(a => personIds.Contains(a.PersonID)), connection2, "PersonEmailAddresses");
                            IEnumerable<PersonNumber> personNumbers = await CopyData(userIds, con1.PersonNumbers.Where(a => personIds.Contains(a.PersonID)), connection2, "PersonNumbers");
                            // Only membership rows for schoolId are copied, and the same persons'
                            // rows for other schools stay behind.
                            IEnumerable<SchoolPerson> schoolPersons = await CopyData(userIds, con1.SchoolPeople.Where(a => personIds.Contains(a.PersonID) && a.SchoolID == schoolId), connection2, "SchoolPeople");
                            await transaction.CommitAsync(default(CancellationToken));
                        }
                        catch (Exception)
                        {
                            // Any failing copy undoes this whole batch in the target, so none of
                            // its rows remain there, and the exception is rethrown to the caller.
                            await transaction.RollbackAsync(default(CancellationToken));
                            throw;
                        }
                    }
                    finally
                    {
                        await connection2.Database.CloseConnectionAsync();
                    }
                    // This query runs against the source after the target connection is closed,
                    // and its result decides whether a second pass is needed.
                    contacts = await (from a in con1.Contacts
                                    where personIds.Contains(a.OwnerID)
                                    select a).ToArrayAsync<Contact>(default(CancellationToken));
                }
                #endregion
            }
            HashSet<int> seen = migratedPersonIds.Value ?? (migratedPersonIds.Value = new HashSet<int>());
            seen.UnionWith(personIds);
            // seen.Add returns false for IDs already migrated or repeated, so only new IDs pass.
            // For example, personIds {5,6} with contacts whose ContactIDs are 6, 9 and 9 give seen
            // {5,6,9} and cids [9].
            int[] cids = contacts.Select((Contact a) => a.ContactID).Where(id => seen.Add(id)).ToArray();
            // The test is on contacts, not cids, so when every contact is already seen the nested
            // call gets an empty list, its queries match no rows, and it returns without
            // recursing.
            if (contacts.Any())
            {
                // The listed contacts, and in turn their own contacts, are migrated first, so both
                // ends of each copied contact row exist in the target. The recursion stops once a
                // batch of persons lists no contacts not already migrated in this run.
                await MigratePersons(userIds, dbName, primaryDatabase, cids, schoolId);
                using TDSContext con2 = new TDSContext(primaryDatabase, false, true);
                #region Execute
                using (TDSContext connection = new TDSContext(dbName, true))
                using (var transaction2 = connection.Database.BeginTransaction())
                {
                    try
                    {
                        try
                        {
                            // The owner filter is run again against the source instead of reusing
                            // the contacts array read earlier.
                            await CopyData(userIds, con2.Contacts.Where(a => personIds.Contains(a.OwnerID)), connection, "Contacts");
                            await transaction2.CommitAsync(default(CancellationToken));
                        }
                        catch (Exception)
                        {
                            await transaction2.RollbackAsync(default(CancellationToken));
                            throw;
                        }
                    }
                    finally
                    {
                        await connection.Database.CloseConnectionAsync();
                    }
                }
                #endregion
            }
        }
    }
}
