using System;
using System.Linq;
using Microsoft.EntityFrameworkCore;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Security.Cryptography;

using ZenvaFen;

using static SelteRia.Business.ImportExport;
using SelteRia.Model;
using SelteRia.Model.Email;

using DBp = SelteRia.DBData.Primary;
using DBa = SelteRia.DBData.Authentication;
using SelteRia.Logging;

namespace SelteRia.Business
{
    /// <summary>
    /// Static data-access helpers for people. Each public or internal operation checks the
    /// requestor's access to the affected person IDs before it touches the database.
    /// </summary>
    public partial class PersonData
    {
        #region Person Titles
        /// <summary>
        /// The list is fixed and the same for every requestor. requestorId does not affect the
        /// result.
        /// </summary>
        public static IEnumerable<string> GetTitleList(int requestorId)
        {
            return ["Dr", "Master", "Mr", "Miss", "Mrs", "Ms", "Mx", "Sir"];
        }
        #endregion

        #region Person CRUD Methods
        /// <summary>
        /// Gets a Person from the database via the PersonID.
        /// </summary>
        /// <param name="personId">The PersonID</param>
        /// <returns>A Person, or Null.</returns>
        internal static async Task<DBp.Model.Person?> GetPerson(int personId, int requestorId)
        {
            // The access check runs before the lookup, so an unauthorised caller is rejected even
            // for an ID that does not exist. An authorised caller gets null for a missing ID.
            await DataAccessSecurity.CheckPersonAccess(personId, requestorId);

            using DBp.TDSContext db = new();
            return await db.People.Where(p => p.ID.Equals(personId))
                .FirstOrDefaultAsync();
        }

        /// <summary>
        /// Gets a new Person but does not add it to the database.
        /// </summary>
        /// <returns>A Person.</returns>
        internal static DBp.Model.Person GetNewPerson(int requestorId)
        {
            // Builds an in-memory person only. Names start empty and Gender starts as "N". Created
            // and edited stamps both go to the requestor at the current time, so a new record
            // reads as never edited by anyone else.
            return new()
            {
                Title = String.Empty,
                FirstName = "",
                LastName = "",
                Gender = "N",
                CreatedBy = requestorId,
                EditedBy = requestorId,
                CreatedOn = DatesAndTimes.Now,
                EditedOn = DatesAndTimes.Now
            };
        }

        /// <summary>
        /// Adds a new blank person to the database.
        /// </summary>
        /// <returns>A Person.</returns>
        internal static async Task<DBp.Model.Person> AddPerson(int requestorId)
        {
            // There is no access check here because no existing person is involved. The caller
            // gets back the tracked entity with its database-generated ID filled in after the
            // save.
            DBp.Model.Person p;
            using (DBp.TDSContext db = new())
            {
                p = GetNewPerson(requestorId);

                db.People.Add(p);
                await db.SaveChangesAsync();
            }

            return p;
        }

        /// <summary>
        /// Adds a new person to the database.
        /// </summary>
        /// <param name="person">The Person to insert. Must have a PersonID of 0.</param>
        /// <returns>The inserted Person.</returns>
        internal static async Task<DBp.Model.Person> AddPerson(DBp.Model.Person person, int schoolId, int requestorId)
        {
            // Only IDs of 0 or less are accepted, so an existing row is never re-inserted through
            // this path.
            if (person.ID > 0)
                throw new Exception("An existing person cannot be inserted, it must be updated");

            using (DBp.TDSContext db = new())
            {
                db.People.Add(person);
                // This first save is what generates person.ID. The SchoolPerson link below needs
                // that ID, so the two saves cannot be merged without losing the foreign key value.
                await db.SaveChangesAsync();

                db.SchoolPeople.Add(
                    new DBp.Model.SchoolPerson()
                    {
                        SchoolID = schoolId,
                        PersonID = person.ID
                    }
                );
                // If this second save fails, the person row from the first save remains without a
                // school link. The two saves are not wrapped in a transaction here.
                await db.SaveChangesAsync();
            }

            return person;
        }

        /// <summary>
        /// Updates a given person for a student or other user.
        /// </summary>
        /// <param name="person">The Person to update.</param>
        /// <returns>A Task to support async.</returns>
        /// <exception cref="Exception"></exception>
        public static async Task UpdatePerson(DBp.Model.Person person, int requestorId)
        {
            // Access is checked before the ID-0 guard. An unsaved person is therefore subject to
            // the access check for ID 0 first.
            await DataAccessSecurity.CheckPersonAccess(person.ID, requestorId);

            using DBp.TDSContext db = new();
            if (person.ID == 0) // If we are passing in a 0 personId we have a user error
            {
                throw new Exception("A new person cannot be updated, it must be inserted");
            }

            // Grab it and check if we have one
            var query = db.People.FirstOrDefault(p => p.ID.Equals(person.ID));

            //If we have one then lets update and save changes.
            if (query != null)
            {
                // Only the name fields and gender are copied. Title, status and profile picture
                // are left unchanged by this method; UpdatePersons is the path that handles them.
                query.FirstName = person.FirstName;
                query.LastName = person.LastName;
                query.MiddleName = person.MiddleName;
                query.OtherNames = person.OtherNames;
                query.Gender = person.Gender;
                query.EditedBy = requestorId;
                query.EditedOn = DatesAndTimes.Now;                

                await db.SaveChangesAsync();
            }
            else
            {
                throw new Exception("Error: Person not found.");
            }
        }

        /// <summary>
        /// Applies imported profile fields to existing people and records the field-level changes
        /// against the optional source file. An empty input returns immediately, without an access
        /// check or a database context.
        /// </summary>
        public static async Task UpdatePersons(IEnumerable<DBp.Model.Person> persons, FileType? fileType, int? fileId, int requestorId)
        {
            if (persons.Any())
            {
                // Access is checked for the whole batch before any row is modified. One
                // inaccessible ID therefore stops the entire batch.
                await DataAccessSecurity.CheckPersonAccess(
                    persons.Select(p => p.ID).ToArray(),
                    requestorId
                );

                using DBp.TDSContext db = new();
                TypedLogChangeSetCollection<DBp.Model.Person> logs = new();
                foreach (DBp.Model.Person person in persons)
                {
                    TypedLogChangeSet<DBp.Model.Person> changeSet = new(
                        person.ID,
                        $"{person.FirstName} {person.LastName}",
                        String.Empty,
                        person,
                        null,
                        null,
                        null
                    );

                    // A person with ID 0 throws partway through the loop. The SaveChangesAsync at
                    // the end of the method is then never reached for any person in the batch.
                    if (person.ID == 0) // If we are passing in a 0 personId we have a user error
                    {
                        throw new Exception("A new person cannot be updated, it must be inserted");
                    }

                    // Deleted people are excluded from this lookup, so only rows with IsDeleted
                    // false are matched.
                    DBp.Model.Person? dbPerson = db.People.Where(p => p.ID.Equals(person.ID) && !p.IsDeleted).FirstOrDefault();
                    
                    // Only update profile data from these imports
                    if (person.ProfilePictureFile != null && person.ProfilePictureFile.Length > 0)
                        changeSet.LoggedChange(dbPerson, nameof(person.ProfilePictureFile), person.ProfilePictureFile);
                    // Each LoggedChange call compares the stored value with the incoming value for
                    // the named property and records it in the change set.
                    changeSet.LoggedChange(dbPerson, person, nameof(person.FirstName));
                    changeSet.LoggedChange(dbPerson, person, nameof(person.LastName));
                    changeSet.LoggedChange(dbPerson, person, nameof(person.MiddleName));
                    changeSet.LoggedChange(dbPerson, person, nameof(person.OtherNames));
                    changeSet.LoggedChange(dbPerson, person, nameof(person.Gender));
                    changeSet.LoggedChange(dbPerson, person, nameof(person.Status));
                    changeSet.LoggedChange(dbPerson, person, nameof(person.Title));

                    // The edit stamp is set for every person in the batch, whether or not any of
                    // the compared fields differed.
                    dbPerson.EditedBy = requestorId;
                    dbPerson.EditedOn = DatesAndTimes.Now;

                    logs.Add(changeSet);
                }

                await Log.LogTypedChangeSet<DBp.Model.Person>(
                    Log.Operation.Edit, 
                    Log.DataType.User, 
                    fileType, 
                    fileId, 
                    logs,
                    requestorId,
                    db
                );
                // One save at the end commits all edits made through this context together.
                await db.SaveChangesAsync();
            }
        }

        /// <summary>
        /// Clears the profile picture through the change-logging helper, so the removal appears in
        /// the person's change log like any other edit.
        /// </summary>
        public static async Task ClearUserProfilePicture(int personId, int requestorId)
        {
            await DataAccessSecurity.CheckPersonAccess(personId, requestorId);

            using DBp.TDSContext db = new();

            TypedLogChangeSetCollection<DBp.Model.Person> logs = new();
            DBp.Model.Person? dbPerson = db.People.Where(p => p.ID.Equals(personId)).FirstOrDefault();
            
            // The change set captures the person's display name, first and last name, at the time
            // of the change.
            TypedLogChangeSet<DBp.Model.Person> changeSet = new(
                dbPerson.ID,
                $"{dbPerson.FirstName} {dbPerson.LastName}",
                String.Empty,
                dbPerson,
                null,
                null,
                null
            );

            changeSet.LoggedChange(dbPerson, nameof(dbPerson.ProfilePictureFile), null);

            logs.Add(changeSet);
            await Log.LogTypedChangeSet<DBp.Model.Person>(
                Log.Operation.Edit, 
                Log.DataType.Person, 
                null, 
                null, 
                logs,
                requestorId,
                db
            );

            // The log write and the cleared field share this context, so they are committed by
            // this single save.
            await db.SaveChangesAsync();
        }

        /// <summary>
        /// Recycles a person.
        /// </summary>
        /// <param name="personId">The ID of the person to recycle.</param>
        internal static async Task RecyclePerson(int personId, int requestorId)
        {
            // Delegates to the batch version so that single and bulk recycling follow the same
            // rules.
            await RecyclePeople(new int[] { personId }, requestorId);
        }

        /// <summary>
        /// Recycles multiple people.
        /// </summary>
        /// <param name="personIds">The IDs of the people to recycle.</param>
        internal static async Task RecyclePeople(IEnumerable<int> personIds, int requestorId)
        {
            // An empty list returns before the access check and before a context is opened.
            if (!personIds.Any()) return;

            await DataAccessSecurity.CheckPersonAccess(
                personIds,
                requestorId
            );

            // IDs are processed in pages of 2000. Contains becomes a SQL IN list with one
            // parameter per ID, and SQL Server caps a command at about 2100 parameters. For
            // example, 4500 IDs run as pages 0, 1 and 2 with 2000, 2000 and 500 IDs. count goes
            // 4500, 2500, 500, then -1500, which ends the loop.
            int page = 0;
            int count = personIds.Count();
            using DBp.TDSContext db = new();
            while (count > 0)
            {
                int[] tempIds = personIds.Skip(page * 2000).Take(2000).ToArray();

                // Already recycled people are matched too, so their recycle stamp and recycler are
                // overwritten with the current values.
                foreach (DBp.Model.Person person in db.People.Where(p =>
                    tempIds.Contains(p.ID)
                ))
                {
                    // Recycling is a soft delete. The person and every related address, number,
                    // email link and school link get the same requestor stamp, so a restore can
                    // reverse them as a group.
                    person.RecycledOn = DatesAndTimes.Now;
                    person.RecycledBy = requestorId;

                    // Recycle all addresses
                    foreach (var address in person.PersonAddresses)
                    {
                        address.RecycledOn = DatesAndTimes.Now;
                        address.RecycledBy = requestorId;
                    }

                    // Recycle all numbers
                    foreach (var number in person.PersonNumbers)
                    {
                        number.RecycledOn = DatesAndTimes.Now;
                        number.RecycledBy = requestorId;
                    }

                    // Recycle all email addresses
                    foreach (var address in person.PersonEmailAddresses)
                    {
                        address.RecycledOn = DatesAndTimes.Now;
                        address.RecycledBy = requestorId;
                    }

                    // Recycle all groups
                    foreach (var group in person.SchoolPeople)
                    {
                        group.RecycledOn = DatesAndTimes.Now;
                        group.RecycledBy = requestorId;
                    }
                }
                count = count - 2000;
                page++;
            }
            // All pages are committed in one save at the end. If any page fails, nothing from any
            // earlier page is written either.
            await db.SaveChangesAsync();
        }

        /// <summary>
        /// Restores a person.
        /// </summary>
        /// <param name="personId">The ID of the person to restore.</param>
        internal static async Task RestorePerson(int personId, int requestorId)
        {
            // Delegates to the batch version so that single and bulk restores follow the same
            // rules.
            await RestorePeople(new int[] { personId }, requestorId);
        }

        /// <summary>
        /// Restores multiple people.
        /// </summary>
        /// <param name="personIds">The IDs of the people to restore.</param>
        internal static async Task RestorePeople(IEnumerable<int> personIds, int requestorId)
        {
            if (personIds.Any())
            {
                await DataAccessSecurity.CheckPersonAccess(
                    personIds,
                    requestorId
                );

                // Pages of 2000 IDs keep the SQL IN list under SQL Server's parameter limit, the
                // same as in RecyclePeople.
                int page = 0;
                int count = personIds.Count();
                using DBp.TDSContext db = new();
                while (count > 0)
                {
                    int[] tempIds = personIds.Skip(page * 2000).Take(2000).ToArray();

                    // Only people that are currently recycled and not deleted are restored. IDs
                    // that are not recycled are skipped without error.
                    foreach (DBp.Model.Person person in db.People.Where(p =>
                        tempIds.Contains(p.ID) && 
                        p.RecycledOn.HasValue && 
                        !p.IsDeleted
                    ))
                    {
                        // The recycle stamps are cleared on the person and on all related rows.
                        // Any related row recycled on its own earlier is restored along with the
                        // person.
                        person.RecycledOn = null;
                        person.RecycledBy = null;

                        // Restore all addresses
                        foreach (var address in person.PersonAddresses)
                        {
                            address.RecycledOn = null;
                            address.RecycledBy = null;
                        }

                        // Restore all numbers
                        foreach (var number in person.PersonNumbers)
                        {
                            number.RecycledOn = null;
                            number.RecycledBy = null;
                        }

                        // Restore all email addresses
                        foreach (var address in person.PersonEmailAddresses)
                        {
                            address.RecycledOn = null;
                            address.RecycledBy = null;
                        }

                        // Restore all groups
                        foreach (var group in person.SchoolPeople)
                        {
                            group.RecycledOn = null;
                            group.RecycledBy = null;
                        }
                    }
                    count = count - 2000;
                    page++;
                }
                await db.SaveChangesAsync();
            }
        }

        /// <summary>
        /// Deletes a person from the database.
        /// </summary>
        /// <param name="personId">The ID of the person to delete.</param>
        internal static async Task DeletePerson(int personId, int requestorId)
        {
            // This is a hard delete of the person row, unlike RecyclePerson, which can be
            // reversed. What happens to related rows depends on the database's delete rules.
            await DataAccessSecurity.CheckPersonAccess(
                personId,
                requestorId
            );

            using DBp.TDSContext db = new();

            // Selecting by ID through a query means a missing ID removes nothing and does not
            // throw.
            db.People.RemoveRange(
                db.People.Where(p =>
                    p.ID.Equals(personId)
                )
            );

            await db.SaveChangesAsync();
        }
        #endregion

        #region Person Records Operations
        #region Addresses
        /// <summary>
        /// Gets a list of addresses associated with a person.
        /// </summary>
        /// <param name="personId">The PersonID for which to get the addresses.</param>
        /// <param name="notRecycled">Whether to get only records that are not recycled.</param>
        /// <returns>A TDS_Address array.</returns>
        public static async Task<IEnumerable<TDS_Address>> GetPersonAddressList(
            int personId,
            bool notRecycled,
            int requestorId
        )
        {
            await DataAccessSecurity.CheckPersonAccess(
                personId,
                requestorId
            );

            // ID 0 returns an empty array, but only after the access check has been run for ID 0.
            if (personId == 0) return [];

            List<TDS_Address> addressList = [];

            using (DBp.TDSContext db = new())
            {
                // notRecycled true keeps rows with no RecycledOn, meaning active addresses. false
                // keeps only recycled addresses. The flag chooses one set or the other, never both
                // together.
                foreach (DBp.Model.PersonAddress address in
                    db.PersonAddresses.Where(p =>
                    p.PersonID.Equals(personId) &&
                    p.RecycledOn.HasValue != notRecycled
                ))
                {
                    addressList.Add(
                        new(address.Address)
                    );
                }
            }

            return addressList.ToArray();
        }

        /// <summary>
        /// Adds a new address to the database and associates it with the given person.
        /// </summary>
        /// <param name="personId">The PersonID to link the address.</param>
        /// <returns>The new address.</returns>
        public static async Task<TDS_Address> AddPersonAddress(int personId, int requestorId)
        {
            await DataAccessSecurity.CheckPersonAccess(
                personId,
                requestorId
            );

            // Creates a blank address from ContactData and stores it linked to the person.
            return await AddPersonAddress(
                ContactData.GetNewAddress(requestorId),
                personId,
                requestorId
            );
        }

        /// <summary>
        /// Adds a new address to the database and associates it with the given person.
        /// </summary>
        /// <param name="address">The address to add.</param>
        /// <param name="personId">The PersonID to link the address.</param>
        /// <returns>The new address.</returns>
        public static async Task<TDS_Address> AddPersonAddress(
            TDS_Address address,
            int personId, int requestorId
        )
        {
            await DataAccessSecurity.CheckPersonAccess(
                personId,
                requestorId
            );

            // The address entity is saved through the link row, so one save inserts the address
            // and the PersonAddress together. The address carries the requestor's edit stamp.
            DBp.Model.PersonAddress na = new()
            {
                PersonID = personId,
                Address = address.AddressData
                    .WithEditTime(requestorId)
            };

            using DBp.TDSContext db = new();
            db.PersonAddresses.Add(na);
            await db.SaveChangesAsync();

            return new(na.Address);
        }

        /// <summary>
        /// Recycles an address to the database.
        /// </summary>
        /// <param name="personId">The PersonID of the person whom to which the address belongs.</param>
        /// <param name="addressId">The AddressIDof the address to delete.</param>
        /// <returns>A Task to support async.</returns>
        public static async Task RecyclePersonAddress(int personId, int addressId, int requestorId)
        {
            await DataAccessSecurity.CheckPersonAccess(
                personId,
                requestorId
            );

            // The address row is recycled too, which a school's address list reads.
            await ContactData.RecycleAddress(addressId, requestorId);

            using DBp.TDSContext db = new();

            // Only an active link for this exact person and address is recycled; a school's
            // address has none.
            foreach (DBp.Model.PersonAddress address in
                db.PersonAddresses.Where(p =>
                    p.PersonID.Equals(personId) &&
                    p.AddressID.Equals(addressId) &&
                    !p.RecycledOn.HasValue
            ))
            {
                address.RecycledOn = DatesAndTimes.Now;
                address.RecycledBy = requestorId;
            }

            await db.SaveChangesAsync();
        }

        /// <summary>
        /// Recycles or restores an address given alone (as the service's Addresses/Recycle and
        /// Restore take it) on its row and the link to its person, which the lists read (a school's
        /// address has no person).
        /// </summary>
        public static async Task RecyclePersonAddress(int addressId, int requestorId) => await RecyclePersonAddress(await GetAddressPersonId(addressId), addressId, requestorId);
        public static async Task RestorePersonAddress(int addressId, int requestorId) => await RestorePersonAddress(await GetAddressPersonId(addressId), addressId, requestorId);

        private static async Task<int> GetAddressPersonId(int addressId)
        {
            using DBp.TDSContext db = new();
            return await db.PersonAddresses.Where(p => p.AddressID == addressId).Select(p => p.PersonID).FirstOrDefaultAsync();
        }

        #endregion

        #region Phone Numbers
        /// <summary>
        /// Gets a list of numbers associated with a person.
        /// </summary>
        /// <param name="personId">The PersonID for which to get the numbers.</param>
        /// <returns>A NORLAVEX_Number array.</returns>
        public static async Task<IEnumerable<NORLAVEX_Number>> GetPersonNumberList(int personId, bool notRecycled, int requestorId)
        {
            // The single-ID form wraps the ID in an array so that both forms go through one query
            // and one access check.
            return await GetPersonNumberList(
                [personId],
                notRecycled,
                requestorId
            );
        }

        /// <summary>
        /// Gets a list of numbers associated with a set of people.
        /// </summary>
        /// <param name="personIds">The PersonIDs for which to get the numbers.</param>
        /// <returns>A NORLAVEX_Number array.</returns>
        public static async Task<IEnumerable<NORLAVEX_Number>> GetPersonNumberList(int[] personIds, bool notRecycled, int requestorId)
        {
            // An empty ID array returns before the access check.
            if (!personIds.Any()) return [];

            await DataAccessSecurity.CheckPersonAccess(
                personIds,
                requestorId
            );

            List<NORLAVEX_Number> addressList = [];

            using (DBp.TDSContext db = new())
            {
                // The same notRecycled rule as for addresses applies: true returns active numbers
                // only, false returns recycled numbers only.
                foreach (DBp.Model.PersonNumber address in
                    db.PersonNumbers.Where(p =>
                    personIds.Contains(p.PersonID) &&
                    p.RecycledOn.HasValue != notRecycled
                ))
                {
                    addressList.Add(
                        new(address.Number)
                    );
                }
            }

            return addressList.ToArray();
        }

        /// <summary>
        /// Adds a new number to the database and associates it with the given person.
        /// </summary>
        /// <param name="personId">The PersonID to link the number.</param>
        /// <returns>The new number.</returns>
        public static async Task<NORLAVEX_Number> AddPersonNumber(int personId, int requestorId)
        {
            await DataAccessSecurity.CheckPersonAccess(
                personId,
                requestorId
            );

            return await AddPersonNumber(
                ContactData.GetNewNumber(requestorId),
                personId,
                requestorId
            );
        }

        /// <summary>
        /// Adds a new number to the database and associates it with the given person.
        /// </summary>
        /// <param name="personId">The PersonID to link the number.</param>
        /// <returns>The new number.</returns>
        public static async Task<NORLAVEX_Number> AddPersonNumber(int personId, string number, int requestorId)
        {
            await DataAccessSecurity.CheckPersonAccess(
                personId,
                requestorId
            );

            return await AddPersonNumber(
                ContactData.GetNewNumber(number, requestorId),
                personId,
                requestorId
            );
        }

        /// <summary>
        /// Adds a new number to the database and associates it with the given person.
        /// </summary>
        /// <param name="number">The number to add.</param>
        /// <param name="personId">The PersonID to link the number.</param>
        /// <returns>The new number.</returns>
        public static async Task<NORLAVEX_Number> AddPersonNumber(
            NORLAVEX_Number number,
            int personId, int requestorId
        )
        {
            await DataAccessSecurity.CheckPersonAccess(
                personId,
                requestorId
            );

            DBp.Model.PersonNumber nn;

            using DBp.TDSContext db = new();
            // If this person is already linked to the same number ID, the oldest link by CreatedOn
            // is returned and nothing new is inserted. For a new number with ID 0, a match only
            // happens if an existing link also has NumberID 0.
            nn = db.PersonNumbers.Where(p =>
                p.PersonID == personId &&
                p.NumberID == number.ID
            ).OrderBy(p => p.Number.CreatedOn).FirstOrDefault();

            if (nn == null)
            {
                // The number is inserted through the new link row, and it carries the requestor's
                // edit stamp.
                nn = new DBp.Model.PersonNumber()
                {
                    PersonID = personId,
                    Number = number.NumberData
                        .WithEditTime(requestorId)
                };
                db.PersonNumbers.Add(nn);
                await db.SaveChangesAsync();
            }

            // The existing or new link's Number is returned. Whether it is populated for an
            // existing link depends on how the context loads navigations.
            return new(nn.Number);
        }

        /// <summary>
        /// Numbers are added one at a time, in input order. Each call runs its own access check and
        /// opens its own context, and each one is committed before the next starts.
        /// </summary>
        public static async Task<IEnumerable<NORLAVEX_Number>> AddPersonNumbers(IEnumerable<NORLAVEX_Number> numbers, int personId, int requestorId)
        {
            List<NORLAVEX_Number> result = [];

            foreach (NORLAVEX_Number number in numbers)
                result.Add(await AddPersonNumber(number, personId, requestorId));
            
            return result;
        }

        #endregion
        #endregion

        #region Person Primary Records
        #region Email Addresses
        /// <summary>
        /// Gets a list of email addresses associated with a person.
        /// </summary>
        /// <param name="personId">The PersonID for which to get the email addresses.</param>
        /// <returns>A TDS_EmailAddress array.</returns>
        public static async Task<IEnumerable<TDS_EmailAddress>> GetPersonEmailAddressList(
            int personId,
            bool notRecycled,
            int requestorId
        )
        {
            await DataAccessSecurity.CheckPersonAccess(
                personId,
                requestorId
            );

            var list = new List<TDS_EmailAddress>();
            using (DBp.TDSContext db = new())
            {
                foreach (DBp.Model.PersonEmailAddress
                    email in await db.PersonEmailAddresses.Where(p =>
                        p.PersonID.Equals(personId) &&
                        p.RecycledOn.HasValue.Equals(
                            !notRecycled
                        )
                    ).ToArrayAsync()
                )
                {
                    DBp.Model.EmailAddress address = await db.EmailAddresses.FirstOrDefaultAsync(a => a.ID == email.EmailAddressID);

                    if (address != null)
                    {
                        list.Add(
                            new(address)
                        );
                    }
                }
            }

            return [.. list];
        }

        /// <summary>
        /// Gets the primary email address attached to a given person.
        /// </summary>
        /// <param name="personId">The PersonID.</param>
        /// <returns>An email address.</returns>
        public static async Task<TDS_EmailAddress> GetPersonPrimaryEmailAddress(
            int personId,
            int requestorId
        )
        {
            // The first primary, active link whose email address is visible to the requestor is
            // returned. If none exists, or none is visible, the result is null.
            await DataAccessSecurity.CheckPersonAccess(
                personId,
                requestorId
            );

            using DBp.TDSContext db = new();

            foreach (DBp.Model.PersonEmailAddress
                email in await db.PersonEmailAddresses.Where(p =>
                    p.PersonID.Equals(personId) &&
                    p.RecycledOn.HasValue.Equals(false) &&
                    p.EmailAddress.Primary
                ).ToArrayAsync()
            )
            {
                DBp.Model.EmailAddress address = await db.EmailAddresses.FirstOrDefaultAsync(a => a.ID == email.EmailAddressID);

                // A link whose address is missing is skipped, and the search moves on to the next
                // primary link.
                if (address != null)
                {
                    return new(address);
                }
            }

            return null;
        }

        /// <summary>
        /// Adds a new email address to the database and associates it with the given person.
        /// </summary>
        /// <param name="personId">The PersonID to link the email address.</param>
        /// <param name="address">The email address to add.</param>
        /// <returns>The new email address.</returns>
        public static async Task<TDS_EmailAddress> AddPersonEmailAddress(
            int personId,
            string address,
            int requestorId
        )
        {
            await DataAccessSecurity.CheckPersonAccess(
                personId,
                requestorId
            );

            TDS_EmailAddress nAddress = ContactData.GetNewEmailAddress(
                requestorId
            );
            // The address text is set after creation, so GetNewEmailAddress supplies the other
            // defaults and this overload leaves Primary at its default value.
            nAddress.Address = address;

            return await AddPersonEmailAddress(
                nAddress,
                personId,
                requestorId
            );
        }

        public static async Task<TDS_EmailAddress> AddPersonEmailAddress(
            int personId,
            string address,
            bool primary,
            int requestorId
        )
        {
            await DataAccessSecurity.CheckPersonAccess(
                personId,
                requestorId
            );

            TDS_EmailAddress nAddress = ContactData.GetNewEmailAddress(
                requestorId
            );
            nAddress.Address = address;
            // This overload sets Primary explicitly. When it is true, AddPersonEmailAddress
            // demotes the person's other primary addresses.
            nAddress.Primary = primary;

            return await AddPersonEmailAddress(
                nAddress,
                personId,
                requestorId
            );
        }

        /// <summary>
        /// Adds a new email address to the database and associates it with the given person.
        /// </summary>
        /// <param name="address">The email address to add.</param>
        /// <param name="personId">The PersonID to link the email address.</param>
        /// <returns>The new email address.</returns>
        public static async Task<TDS_EmailAddress> AddPersonEmailAddress(
            TDS_EmailAddress address,
            int personId, int requestorId
        )
        {
            await DataAccessSecurity.CheckPersonAccess(
                personId,
                requestorId
            );

            DBp.Model.PersonEmailAddress nn;

            using (DBp.TDSContext db = new())
            {
                // An existing link for the same person and address ID is reused and updated rather
                // than duplicated.
                nn = db.PersonEmailAddresses.Where(pea =>
                    pea.PersonID == personId &&
                    pea.EmailAddressID == address.ID
                ).Include(pea => pea.EmailAddress).FirstOrDefault();

                if (address.Primary)
                {
                    // If this is a primary email address, we need to change the other email addresses to primary = 0
                    IQueryable<int> emails = db.EmailAddresses.Where(a =>
                        a.RecycledOn.HasValue == false &&
                        a.Address.ToLower() == address.Address.ToLower()
                    ).Select(a => a.ID);

                    // Every other active primary link for this person is set to non-primary. This
                    // keeps at most one active primary, the address being added or updated.
                    foreach (DBp.Model.PersonEmailAddress pea in db.PersonEmailAddresses.Where(pea =>
                        pea.PersonID == personId &&
                        pea.RecycledOn.HasValue == false &&
                        pea.EmailAddressID != address.ID &&
                        pea.EmailAddress.Primary == true
                    ).Include(pea => pea.EmailAddress))
                    {
                        pea.EmailAddress.Primary = false;
                        await db.SaveChangesAsync();
                    }
                }
                if (nn == null)
                {
                    // A new link saves the address and the link together, and the primary flag is
                    // copied from the input.
                    nn = new DBp.Model.PersonEmailAddress()
                    {
                        PersonID = personId,
                        EmailAddress = address.EmailAddressData
                            .WithEditTime(requestorId)
                    };
                    db.PersonEmailAddresses.Add(nn);
                    await db.SaveChangesAsync();
                }
                else
                {
                    // For an existing link, only the primary flag and the address's edit stamp
                    // change. The stored address text is not replaced by the input.
                    nn.EmailAddress.Primary = address.Primary;
                    nn.EmailAddress = nn.EmailAddress
                        .WithEditTime(requestorId);
                    await db.SaveChangesAsync();
                }
            }

            return new(nn.EmailAddress);
        }

        /// <summary>
        /// Adds new email addresses to the database and associates them with the given person.
        /// </summary>
        /// <param name="addresses">The email addresses to add.</param>
        /// <param name="personId">The PersonID to link the email addresses.</param>
        /// <returns>The new email addresses.</returns>
        public static async Task<IEnumerable<TDS_EmailAddress>> AddPersonEmailAddress(IEnumerable<TDS_EmailAddress> addresses, int personId, int requestorId)
        {
            // Addresses are processed in input order. If several are marked primary, the last one
            // processed remains primary, because each primary add demotes the ones before it.
            List<TDS_EmailAddress> result = [];

            foreach (TDS_EmailAddress emailaddress in addresses)
                result.Add(await AddPersonEmailAddress(emailaddress, personId, requestorId));

            return result;
        }

        /// <summary>
        /// Ensure an email address to a person's collection.
        /// </summary>
        /// <param name="personId">The PersonID of the person whom to which the email address belongs.</param>
        /// <param name="address">The email address to add.</param>
        /// <returns>A Task to support async.</returns>
        public static async Task EnsurePersonEmailAddress(int personId, string address, int requestorId)
        {
            await DataAccessSecurity.CheckPersonAccess(
                personId,
                requestorId
            );

            using DBp.TDSContext db = new();

            // Matching ignores letter case and looks only at active address records. The first
            // match is linked if it is not already linked, and then the method returns. A second
            // matching record is never considered.
            foreach (DBp.Model.EmailAddress addr in
                db.EmailAddresses.Where(a =>
                    a.RecycledOn == null &&
                    a.Address.ToLower().Equals(address.ToLower())
            ))
            {
                // Any existing link prevents a duplicate, even a recycled one, which stays
                // recycled.
                if (db.PersonEmailAddresses.Where(p =>
                    p.PersonID == personId &&
                    p.EmailAddressID == addr.ID)
                    .FirstOrDefault() == null
                )
                {
                    // The new link is created with the default primary flag and no recycle stamp.
                    db.PersonEmailAddresses.Add(new()
                    {
                        PersonID = personId,
                        EmailAddressID = addr.ID
                    });
                    await db.SaveChangesAsync();

                }
                return;
            }

            // When no active address has this text, a new address record is created and linked.
            await AddPersonEmailAddress(
                personId,
                address,
                requestorId
            );
        }
        #endregion
        #endregion
    }
}
