/*
 * Copies a set of persons and their related rows from the primary database into the database named
 * dbName, followed by the school's contacts. One target context is shared by every copy, while
 * each table is read through its own short-lived source context and materialised before being
 * handed with userIds to CopyData. Persons, addresses, email addresses and numbers go first, then
 * the person link tables, then school-person rows and finally contacts.
 */
using Microsoft.EntityFrameworkCore;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SelteRia.DBData.Primary.Model;

namespace SelteRia.DBData.Primary
{
    public partial class Migrate
    {
        private static async Task MigratePersons(IEnumerable<int> userIds, string dbName, string primaryDatabase, IEnumerable<int> personIds, int schoolId)
        {
            using (var ctx0 = new TDSContext(dbName, false, false))
            {
                // person
                using (var ctx1 = new TDSContext(primaryDatabase, false, true))
                {
                    // ToArrayAsync reads the rows before the source context is disposed at the end
                    // of the block; an empty personIds gives empty arrays here and in the other
                    // person queries.
                    var data = await ctx1.Persons.Where(a => personIds.Contains(a.ID)).ToArrayAsync();
                    await CopyData(userIds, data, ctx0, nameof(ctx0.Persons), nameof(Person));
                }

                // address
                using (var ctx1 = new TDSContext(primaryDatabase, false, true))
                {
                    var data = await ctx1.Addresses.Where(a => personIds.Contains(a.PersonId)).ToArrayAsync();
                    await CopyData(userIds, data, ctx0, nameof(ctx0.Addresses), nameof(Address));
                }

                // emailAddress
                using (var ctx1 = new TDSContext(primaryDatabase, false, true))
                {
                    var data = await ctx1.EmailAddresses.Where(a => personIds.Contains(a.PersonId)).ToArrayAsync();
                    await CopyData(userIds, data, ctx0, nameof(ctx0.EmailAddresses), nameof(EmailAddress));
                }

                // number
                using (var ctx1 = new TDSContext(primaryDatabase, false, true))
                {
                    var data = await ctx1.Numbers.Where(a => personIds.Contains(a.PersonId)).ToArrayAsync();
                    await CopyData(userIds, data, ctx0, nameof(ctx0.Numbers), nameof(Number));
                }

                // personAddress
                using (var ctx1 = new TDSContext(primaryDatabase, false, true))
                {
                    var data = await ctx1.PersonAddresses.Where(a => personIds.Contains(a.PersonId)).ToArrayAsync();
                    // Link tables are passed to CopyData without a type name, unlike the four
                    // entity tables above.
                    await CopyData(userIds, data, ctx0, nameof(ctx0.PersonAddresses));
                }

                // personEmailAddress
                using (var ctx1 = new TDSContext(primaryDatabase, false, true))
                {
                    var data = await ctx1.PersonEmailAddresses.Where(a => personIds.Contains(a.PersonId)).ToArrayAsync();
                    await CopyData(userIds, data, ctx0, nameof(ctx0.PersonEmailAddresses));
                }

                // personNumber
                using (var ctx1 = new TDSContext(primaryDatabase, false, true))
                {
                    var data = await ctx1.PersonNumbers.Where(a => personIds.Contains(a.PersonId)).ToArrayAsync();
                    await CopyData(userIds, data, ctx0, nameof(ctx0.PersonNumbers));
                }

                // schoolPerson
                using (var ctx1 = new TDSContext(primaryDatabase, false, true))
                {
                    // Only school-person rows for schoolId are taken, not rows for every school
                    // the persons belong to.
                    var data = await ctx1.SchoolPeople.Where(a => (a.SchoolID == schoolId) && personIds.Contains(a.PersonId)).ToArrayAsync();
                    await CopyData(userIds, data, ctx0, nameof(ctx0.SchoolPeople));
                }

                // contacts
                var existingContacts = await ctx0.Contacts.Select(a => a.ContactID).ToArrayAsync();
                {
                    using (var ctx1 = new TDSContext(primaryDatabase, false, true))
                    {
                        var data = await ctx1.Contacts.Where(a => a.SchoolID == schoolId && !existingContacts.Contains(a.ContactID)).ToArrayAsync();
                        await CopyData(userIds, data, ctx0, nameof(ctx0.Contacts), nameof(Contact));
                    }
                }
            }
        }
    }
}
