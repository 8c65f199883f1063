/*
 * Business-layer reads and writes for contacts and for the addresses, phone numbers and email
 * addresses attached to people. Most methods first await a DataAccessSecurity check on the IDs
 * involved, then open a short-lived TDSContext, change tracked entities and save. Contact methods
 * map between Model.Contact and the entity chain Contact, Person, join rows and Address,
 * EmailAddress or Number, while the other regions work through the TDS_Address, NORLAVEX_Number
 * and TDS_EmailAddress wrappers. Every change is recorded through Log, either added to the same
 * context before its save or written after the context is disposed as a separate step. Recycling
 * stamps RecycledOn and RecycledBy, restoring and most updates clear them, and deleting removes
 * rows. Recycling or deleting an email of a person who has a user account first promotes another
 * email to primary through UpdateEmailAddress.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Threading.Tasks;
using ZenvaFen;
using ZenvaFen.Security.Errors;
using SelteRia.Model;
using SelteRia.Logging;
using SelteRia.DBData.Primary;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Query;
using System.Linq.Expressions;
using AutoMapper;
using SelteRia.Messaging;
using static SelteRia.Business.ImportExport;
using SelteRia.Model.Email;
using SelteRia.DBData.Authentication;

namespace SelteRia.Business
{
    /// <summary>
    /// Holds only static methods and no fields. Each method creates and disposes its own
    /// TDSContext, so no state is shared between calls, and caller-supplied models are the only
    /// objects that carry results back.
    /// </summary>
    public class ContactData
    {

        #region Person (contact)

        /// <summary>
        /// Returns a blank model with whatever defaults Model.Contact's constructor gives it.
        /// Nothing is saved and no access check runs.
        /// </summary>
        public static Model.Contact GetNewContact(int requestorId)
        {
            return new Model.Contact();
        }

        /// <summary>
        /// Counts live contacts for one owner in the database without loading them, after checking
        /// that the requestor may access that owner.
        /// </summary>
        public static async Task<int> GetContactCount(int principal, int requestorId)
        {
            await DataAccessSecurity.CheckPersonAccess(principal, requestorId);

            using (var ctx = new TDSContext(TDSContext.ConnectionType.Primary, false, true))
            {
                // This counts the contacts owned by the principal, using the same filters as
                // GetContactList.
                return await ctx.Contacts.CountAsync(a => a.OwnerID == principal && !a.Person.RecycledOn.HasValue && !a.Person.IsDeleted && !a.Person.IsArchived);
            }
        }

        /// <summary>
        /// Treats contactId as a person ID. The access check and the filter both apply it to the
        /// person, and the result is projected from one of that person's ContactOwners rows through
        /// Model.Contact.Projection. Returns null when the person does not exist or is recycled,
        /// deleted or archived, because FirstOrDefaultAsync yields the default for an empty result.
        /// </summary>
        public static async Task<Model.Contact> GetContact(int contactId, int requestorId)
        {
            await DataAccessSecurity.CheckPersonAccess(contactId, requestorId);

            using (var ctx = new TDSContext(TDSContext.ConnectionType.Primary, false, true))
            {
                return await ctx.People
                    .Include(a => a.ContactOwners)
                        .Include(a => a.PersonNumbers).ThenInclude(a => a.Number)
                        .Include(a => a.PersonAddresses).ThenInclude(a => a.Address)
                        .Include(a => a.PersonEmailAddresses).ThenInclude(a => a.EmailAddress)
                    .Where(a => a.ID == contactId && !a.RecycledOn.HasValue && !a.IsDeleted && !a.IsArchived)
                    .Select(a => a.ContactOwners.First())
                    .Select(Model.Contact.Projection)
                    .FirstOrDefaultAsync();
            }
        }

        /// <summary>
        /// Lists every live contact owned by principal. It uses the same three exclusions as
        /// GetContactCount, so for the same principal the count and the length of this list agree.
        /// </summary>
        public static async Task<IEnumerable<Model.Contact>> GetContactList(int principal, int requestorId)
        {
            await DataAccessSecurity.CheckPersonAccess(principal, requestorId);

            using (var ctx = new TDSContext(TDSContext.ConnectionType.Primary, false, true))
            {
                // ToArrayAsync runs the query while the context is still open. Returning the
                // unexecuted query would fail once the using block disposes ctx.
                return await ctx.Contacts
                    .Include(a => a.Person).ThenInclude(a => a.PersonNumbers).ThenInclude(a => a.Number)
                    .Include(a => a.Person).ThenInclude(a => a.PersonAddresses).ThenInclude(a => a.Address)
                    .Include(a => a.Person).ThenInclude(a => a.PersonEmailAddresses).ThenInclude(a => a.EmailAddress)
                    .Where(a => a.OwnerID == principal && !a.Person.RecycledOn.HasValue && !a.Person.IsDeleted && !a.Person.IsArchived)
                    .Select(Model.Contact.Projection)
                    .ToArrayAsync();
            }
        }

        /// <summary>
        /// Same query for several owners at once, where principals.Contains becomes an IN list in
        /// SQL. An empty principals sequence yields an empty array. principals is enumerated by the
        /// access check and again when the query is built, so a lazily computed sequence runs
        /// twice.
        /// </summary>
        public static async Task<IEnumerable<Model.Contact>> GetContactList(IEnumerable<int> principals, int requestorId)
        {
            await DataAccessSecurity.CheckPersonAccess(principals, requestorId);

            using (var ctx = new TDSContext(TDSContext.ConnectionType.Primary, false, true))
            {
                return await ctx.Contacts
                    .Include(a => a.Person).ThenInclude(a => a.PersonNumbers).ThenInclude(a => a.Number)
                    .Include(a => a.Person).ThenInclude(a => a.PersonAddresses).ThenInclude(a => a.Address)
                    .Include(a => a.Person).ThenInclude(a => a.PersonEmailAddresses).ThenInclude(a => a.EmailAddress)
                    .Where(a => principals.Contains(a.OwnerID) && !a.Person.RecycledOn.HasValue && !a.Person.IsDeleted && !a.Person.IsArchived)
                    .Select(Model.Contact.Projection)
                    .ToArrayAsync();
            }
        }

        /// <summary>
        /// Inserts new contacts, each with a new person, addresses, emails and numbers, then writes
        /// the generated IDs back onto the caller's models and returns the same sequence. Access is
        /// checked once per distinct owner, so three items owned by 5 lead to one check for 5.
        /// </summary>
        public static async Task<IEnumerable<Model.Contact>> AddContacts(IEnumerable<Model.Contact> items, int requestorId)
        {
            await DataAccessSecurity.CheckPersonAccess(items.Select(a => a.OwnerID).Distinct(), requestorId);

            using (var ctx = new TDSContext(TDSContext.ConnectionType.Primary, false, true))
            {
                // All validation runs before any insert, so one bad item rejects the whole batch
                // with nothing saved. Only IDs above zero count as existing, so zero and negative
                // IDs are accepted as new.
                if (items.Any(a => a.ID > 0))
                    throw new InvalidInputException("Existing records cannot be added, they must be updated");

                // Length is read directly from the name, so a null FirstName or LastName throws
                // NullReferenceException rather than InvalidInputException. A name such as "Al"
                // passes and "A" fails.
                if (items.Any(a => a.FirstName.Length < 2))
                    throw new InvalidInputException("Each contact must have a first name with at least 2 characters");

                if (items.Any(a => a.LastName.Length < 2))
                    throw new InvalidInputException("Each contact must have a last name with at least 2 characters");

                // Pairs each caller model with the entity graph built from it, so the keys
                // assigned on save can be copied back in the second loop. If the same model object
                // appears twice, Add throws before that second copy is inserted.
                Dictionary<Model.Contact, DBData.Primary.Model.Contact> results = new Dictionary<Model.Contact, DBData.Primary.Model.Contact>();

                foreach (Model.Contact item in items)
                {
                    // The first email flagged Primary is chosen, and if none is flagged the first
                    // email is chosen. Only the chosen email is stored with Primary true. An empty
                    // Emails collection makes First throw InvalidOperationException, so each new
                    // contact needs at least one email.
                    EmailAddress primary = item.Emails.FirstOrDefault(a => a.Primary) ?? item.Emails.First();

                    // Builds the whole graph in memory. The Contact owns a new Person, and each
                    // address, email and number is wrapped in its join entity, so one AddAsync
                    // inserts every row and EF fills the foreign keys. Each audit time here is
                    // DateTime.UtcNow and each CreatedBy and EditedBy is requestorId.
                    DBData.Primary.Model.Contact newContact = new DBData.Primary.Model.Contact()
                    {
                        OwnerID = item.OwnerID,
                        Person = new DBData.Primary.Model.Person()
                        {
                            FirstName = item.FirstName,
                            MiddleName = item.MiddleName,
                            LastName = item.LastName,
                            Gender = item.Gender,
                            PersonAddresses = item.Addresses
                                .Select(a => new DBData.Primary.Model.PersonAddress()
                                {
                                    Address = new DBData.Primary.Model.Address()
                                    {
                                        Line1 =          a.Line1,
                                        Line2 =          a.Line2,
                                        City =           a.City,
                                        State =          a.State,
                                        Country =        a.Country,
                                        Postcode =       a.Postcode,
                                        CreatedOn =      DateTime.UtcNow,
                                        CreatedBy =      requestorId,
                                        EditedOn =       DateTime.UtcNow,
                                        EditedBy =       requestorId,
                                    }
                                })
                                .ToList(),
                            PersonEmailAddresses = item.Emails
                                .Select(a => new DBData.Primary.Model.PersonEmailAddress()
                                {
                                    EmailAddress = new DBData.Primary.Model.EmailAddress()
                                    {
                                        Address = a.Address,
                                        Primary = a == primary,
                                        CreatedOn=       DateTime.UtcNow,
                                        CreatedBy=       requestorId,
                                        EditedOn =       DateTime.UtcNow,
                                        EditedBy =       requestorId,
                                    }
                                })
                                .ToList(),
                            PersonNumbers = item.Numbers
                                .Select(a => new DBData.Primary.Model.PersonNumber()
                                {
                                    Number=new DBData.Primary.Model.Number()
                                    {
                                        Type = (int)a.Type,
                                        PhoneNumber = a.Number,
                                        CreatedOn=       DateTime.UtcNow,
                                        CreatedBy=       requestorId,
                                        EditedOn =       DateTime.UtcNow,
                                        EditedBy =       requestorId,
                                    }
                                })
                                .ToList(),
                            CreatedOn=       DateTime.UtcNow,
                            CreatedBy=       requestorId,
                            EditedOn =       DateTime.UtcNow,
                            EditedBy =       requestorId,
                        }
                    };

                    results.Add(item, newContact);

                    // Saving inside the loop commits each contact on its own. If the third item
                    // fails to save, the first two stay in the database even though the method
                    // throws, and no log is written for them.
                    await ctx.Contacts.AddAsync(newContact);
                    await ctx.SaveChangesAsync();
                }

                foreach (var result in results)
                {
                    // ContactID was filled in by the save inside the loop, so this reads the key
                    // the database generated.
                    result.Key.ID = result.Value.ContactID;

                    // Addresses are matched back by Line1. Each model address takes the ID of the
                    // first saved address with the same Line1, so two addresses that share a Line1
                    // both receive that first address's ID.
                    foreach (var address in result.Key.Addresses)
                        address.ID = result.Value.Person.PersonAddresses.First(a => a.Address.Line1 == address.Line1).AddressID;

                    // Emails are matched back by their address text, under the same first-match
                    // rule as addresses.
                    foreach (var email in result.Key.Emails)
                        email.ID = result.Value.Person.PersonEmailAddresses.First(a => a.EmailAddress.Address == email.Address).EmailAddressID;

                    // Numbers are matched by comparing the entity's PhoneNumber with the model's
                    // Number, again taking the first match.
                    foreach (var number in result.Key.Numbers)
                        number.ID = result.Value.Person.PersonNumbers.First(a => a.Number.PhoneNumber == number.Number).NumberID;
                }
            }

            // Runs after the context is disposed and is not given it, so the log is a separate
            // write that happens only when every insert succeeded. It reads ID, FirstName and
            // LastName from the caller's models, which is why the ID copy-back must come first.
            await Log.MultiLog(Log.Operation.Add, Log.DataType.Contact, nameof(Model.Contact.ID), "{FirstName} {LastName}", nameof(Model.Contact.ID), nameof(Model.Contact.ID), items, requestorId);

            // Returns the caller's own sequence. The IDs written above are visible through it only
            // when items yields the same objects on each enumeration, as a list or array does. A
            // projection that builds new objects would return models without IDs.
            return items;
        }
        /// <summary>
        /// Applies edits to existing contacts in one context and one save. Person fields are
        /// compared first. Addresses, emails and numbers are then each reconciled against the
        /// stored set: models with a matching ID edit that row, unmatched models insert a new row,
        /// and stored rows missing from the model are removed.
        /// </summary>
        public static async Task<IEnumerable<Model.Contact>> UpdateContacts(IEnumerable<Model.Contact> items, int requestorId)
        {
            await DataAccessSecurity.CheckContactAccess(items.Select(a=>a.ID), requestorId);

            // Collects one change set per matched contact, and all of them are logged together
            // after the loop.
            TypedLogChangeSetCollection<Model.Contact> logs = new TypedLogChangeSetCollection<Model.Contact>();

            using (var ctx = new TDSContext(TDSContext.ConnectionType.Primary, false, true))
            {
                // ID 0 marks a new record. Negative IDs pass this check, find no row below and are
                // skipped.
                if (items.Any(a => a.ID == 0))
                    throw new InvalidInputException("New records cannot be updated, they must be added");

                if (items.Any(a => a.FirstName.Length < 2))
                    throw new InvalidInputException("Each contact must have a first name with at least 2 characters");

                if (items.Any(a => a.LastName.Length < 2))
                    throw new InvalidInputException("Each contact must have a last name with at least 2 characters");

                // Copied into an int array so that Contains translates to an SQL IN list.
                int[] ids = items.Select(a => a.ID).ToArray();
                // Loads only contacts whose own RecycledOn is empty and whose person is neither
                // deleted nor archived, then keeps just the Person with its join rows and their
                // targets. A requested contact outside that set is not loaded.
                DBData.Primary.Model.Person[] dbItems = await ctx.Contacts.Include(a => a.Person).ThenInclude(a => a.PersonNumbers).ThenInclude(a => a.Number)
                                                                 .Include(a => a.Person).ThenInclude(a => a.PersonAddresses).ThenInclude(a => a.Address)
                                                                 .Include(a => a.Person).ThenInclude(a => a.PersonEmailAddresses).ThenInclude(a => a.EmailAddress)
                                                                 .Where(a => !a.RecycledOn.HasValue && !a.Person.IsDeleted && !a.Person.IsArchived && ids.Contains(a.ContactID)).Select(a => a.Person).ToArrayAsync();

                foreach (Model.Contact item in items)
                {
                    // Looked up in memory among the loaded people. An item with no match is
                    // skipped without error, so it is neither changed nor logged, but it is still
                    // returned at the end.
                    DBData.Primary.Model.Person dbItem = dbItems.FirstOrDefault(a => a.ID == item.ID);

                    if (dbItem == null)
                        continue;

                    // The change set is keyed by item.ID and labelled with the new name, for
                    // example "Ann Lee", and it keeps the model.
                    TypedLogChangeSet<Model.Contact> changeSet = new TypedLogChangeSet<Model.Contact>(item.ID, item.FirstName + " " + item.LastName, item.ID.ToString(), item);

                    // Each call names one property that exists on both Person and the model. No
                    // other line in this method assigns FirstName, MiddleName, LastName or Gender
                    // on dbItem, so these calls are the only step that touches those columns.
                    changeSet.LoggedChange(dbItem, item, nameof(DBData.Primary.Model.Person.FirstName));
                    changeSet.LoggedChange(dbItem, item, nameof(DBData.Primary.Model.Person.MiddleName));
                    changeSet.LoggedChange(dbItem, item, nameof(DBData.Primary.Model.Person.LastName));
                    changeSet.LoggedChange(dbItem, item, nameof(DBData.Primary.Model.Person.Gender));

                    // Edit stamps are set on every matched person, even when none of the compared
                    // fields differ.
                    dbItem.EditedBy = requestorId;
                    dbItem.EditedOn = DateTime.UtcNow;
                    dbItem.RecycledBy = null; //Updating will restore
                    dbItem.RecycledOn = null; //Updating will restore

                    foreach (StreetAddress address in item.Addresses)
                    {
                        // An address whose ID matches one of this person's stored addresses is
                        // edited in place. Any other address, typically a new one with ID 0, gets
                        // a new join row and a new address row.
                        DBData.Primary.Model.Address dbAddress = dbItem.PersonAddresses.FirstOrDefault(a => a.Address.ID == address.ID)?.Address;

                        if (dbAddress == null)
                            dbItem.PersonAddresses.Add(new DBData.Primary.Model.PersonAddress()
                            {
                                Address = new DBData.Primary.Model.Address()
                                {
                                    Line1 =          address.Line1,
                                    Line2 =          address.Line2,
                                    City =           address.City,
                                    State =          address.State,
                                    Country =        address.Country,
                                    Postcode =       address.Postcode,
                                    CreatedOn =      DateTime.UtcNow,
                                    CreatedBy =      requestorId,
                                    EditedOn =       DateTime.UtcNow,
                                    EditedBy =       requestorId,
                                }
                            });
                        else
                        {
                            // Address fields are recorded in the contact's change set, so every
                            // change to one contact is logged under one entry.
                            changeSet.LoggedChange(dbAddress, address, nameof(DBData.Primary.Model.Address.Line1));
                            changeSet.LoggedChange(dbAddress, address, nameof(DBData.Primary.Model.Address.Line2));
                            changeSet.LoggedChange(dbAddress, address, nameof(DBData.Primary.Model.Address.City));
                            changeSet.LoggedChange(dbAddress, address, nameof(DBData.Primary.Model.Address.State));
                            changeSet.LoggedChange(dbAddress, address, nameof(DBData.Primary.Model.Address.Country));
                            changeSet.LoggedChange(dbAddress, address, nameof(DBData.Primary.Model.Address.Postcode));

                            dbAddress.EditedBy = requestorId;
                            dbAddress.EditedOn = DateTime.UtcNow;
                            dbAddress.RecycledBy = null; //Updating will restore
                            dbAddress.RecycledOn = null; //Updating will restore
                        }
                    }

                    //Delete items that are no longer in the list
                    foreach (DBData.Primary.Model.PersonAddress dbAddress in dbItem.PersonAddresses.ToList())
                        if (!item.Addresses.Any(a => a.ID == dbAddress.AddressID))
                        {
                            // ToList snapshots the collection, so removing from it inside the loop
                            // does not break enumeration. A join row added above for a new address
                            // has AddressID 0 until the save, and it survives because the new
                            // model address also has ID 0. For example, model IDs 4 and 0 against
                            // stored IDs 4 and 9 keep 4, keep the new row and remove 9.
                            ctx.Addresses.Remove(dbAddress.Address);
                            // Removes the link from the person's collection as well as the address
                            // entity, so both the relationship and the address row go on save.
                            dbItem.PersonAddresses.Remove(dbAddress);
                        }

                    foreach (EmailAddress email in item.Emails)
                    {
                        // Recomputed on each pass but always gives the same result: the first
                        // flagged email, or else the first email. Because this line sits inside
                        // the loop, an empty Emails list never reaches First, unlike in
                        // AddContacts.
                        EmailAddress primary = item.Emails.FirstOrDefault(a => a.Primary) ?? item.Emails.First();

                        // Matching follows the same rule as addresses: a stored email with the
                        // same ID is edited, and anything else is inserted.
                        DBData.Primary.Model.EmailAddress dbEmail = dbItem.PersonEmailAddresses.FirstOrDefault(a => a.EmailAddress.ID == email.ID)?.EmailAddress;

                        if (dbEmail == null)
                            dbItem.PersonEmailAddresses.Add(new DBData.Primary.Model.PersonEmailAddress()
                            {
                                EmailAddress = new DBData.Primary.Model.EmailAddress()
                                {
                                    Address = email.Address,
                                    Primary = email == primary,
                                    CreatedOn =      DateTime.UtcNow,
                                    CreatedBy =      requestorId,
                                    EditedOn =       DateTime.UtcNow,
                                    EditedBy =       requestorId,
                                }
                            });
                        else
                        {
                            //Because the priamry email is a collection value, the value of primary does not change when the primary address is changed
                            //This means that we need to set it false on the email here for the logging
                            email.Primary = email == primary;
                            // Primary is compared after the reassignment above, so the stored flag
                            // is checked against the recomputed value. With two emails flagged,
                            // the second is logged as changing from true to false. The
                            // reassignment also changes Primary on the caller's model, which is
                            // returned.
                            changeSet.LoggedChange(dbEmail, email, nameof(DBData.Primary.Model.EmailAddress.Primary));
                            changeSet.LoggedChange(dbEmail, email, nameof(DBData.Primary.Model.EmailAddress.Address));

                            dbEmail.EditedBy = requestorId;
                            dbEmail.EditedOn = DateTime.UtcNow;
                            dbEmail.RecycledBy = null; //Updating will restore
                            dbEmail.RecycledOn = null; //Updating will restore
                        }
                    }

                    //Delete items that are no longer in the list
                    foreach (DBData.Primary.Model.PersonEmailAddress dbEmail in dbItem.PersonEmailAddresses.ToList())
                        if (!item.Emails.Any(a => a.ID == dbEmail.EmailAddressID))
                        {
                            // Stored emails whose ID no model carries are removed together with
                            // their join rows, by the same rule as addresses.
                            ctx.EmailAddresses.Remove(dbEmail.EmailAddress);
                            dbItem.PersonEmailAddresses.Remove(dbEmail);
                        }

                    foreach (PhoneNumber number in item.Numbers)
                    {
                        // Numbers are reconciled in the same way, matching on the number's ID.
                        DBData.Primary.Model.Number dbNumber = dbItem.PersonNumbers.FirstOrDefault(a => a.Number.ID == number.ID)?.Number;

                        if (dbNumber == null)
                            dbItem.PersonNumbers.Add(new DBData.Primary.Model.PersonNumber()
                            {
                                Number = new DBData.Primary.Model.Number()
                                {
                                    Type = (int)number.Type,
                                    PhoneNumber = number.Number,
                                    CreatedOn=       DateTime.UtcNow,
                                    CreatedBy=       requestorId,
                                    EditedOn =       DateTime.UtcNow,
                                    EditedBy =       requestorId,
                                }
                            });
                        else
                        {
                            // Type is passed as an int because the entity stores Type as an int
                            // while the model holds the enum, as the cast in the insert branch
                            // shows.
                            changeSet.LoggedChange(dbNumber, nameof(DBData.Primary.Model.Number.Type), (int)number.Type);
                            // The entity property PhoneNumber is paired with the model property
                            // Number, so this overload takes both names.
                            changeSet.LoggedChange(dbNumber, number, nameof(DBData.Primary.Model.Number.PhoneNumber), nameof(PhoneNumber.Number));

                            dbNumber.EditedBy = requestorId;
                            dbNumber.EditedOn = DateTime.UtcNow;
                            dbNumber.RecycledBy = null; //Updating will restore
                            dbNumber.RecycledOn = null; //Updating will restore
                        }
                    }

                    //Delete items that are no longer in the list
                    foreach (DBData.Primary.Model.PersonNumber dbNumber in dbItem.PersonNumbers.ToList())
                        if (!item.Numbers.Any(a => a.ID == dbNumber.NumberID))
                        {
                            // Stored numbers with no matching model ID are removed along with
                            // their join rows.
                            ctx.Numbers.Remove(dbNumber.Number);
                            dbItem.PersonNumbers.Remove(dbNumber);
                        }

                    // Added for every matched contact, including ones where nothing differed.
                    // Whether an empty set produces a log row is decided inside
                    // Log.LogTypedChangeSet.
                    logs.Add(changeSet);
                }

                // Given ctx and called before the save, so that log rows added to the context
                // commit in the same SaveChangesAsync as the edits.
                await Log.LogTypedChangeSet(Log.Operation.Edit, Log.DataType.Contact, logs, requestorId, ctx);                

                await ctx.SaveChangesAsync();
            }

            // Returns the caller's models, including any Primary flags rewritten above. Keys
            // generated for newly inserted addresses, emails and numbers are not copied onto them.
            return items;
        }

        /// <summary>
        /// Soft-deletes contacts by stamping both the contact row and its person. GetContactList
        /// and GetContactCount test Person.RecycledOn, so both stop returning these contacts.
        /// Unknown IDs are ignored, and already recycled contacts are stamped again with the
        /// current time.
        /// </summary>
        public static async Task RecycleContacts(IEnumerable<int> contactIds, int requestorId)
        {
            await DataAccessSecurity.CheckContactAccess(contactIds, requestorId);

            using (var ctx = new TDSContext(TDSContext.ConnectionType.Primary, false, true))
            {
                // The Include loads Person, which the loop writes to and the log template reads.
                // Without it, this query would not load item.Person.
                DBData.Primary.Model.Contact[] items = await ctx.Contacts.Include(a => a.Person).Where(a => contactIds.Contains(a.ContactID)).ToArrayAsync();

                foreach (DBData.Primary.Model.Contact item in items)
                {
                    item.RecycledOn = DatesAndTimes.Now;
                    item.RecycledBy = requestorId;
                    item.Person.RecycledOn = DatesAndTimes.Now;
                    item.Person.RecycledBy = requestorId;
                }

                // The log is added to this context, takes its name from the Person path and is
                // saved with the recycle.
                await Log.MultiLog(Log.Operation.Recycle, Log.DataType.Contact, null, null, nameof(DBData.Primary.Model.Contact.ContactID), "{Person.FirstName} {Person.LastName}", nameof(DBData.Primary.Model.Contact.ContactID), nameof(DBData.Primary.Model.Contact.ContactID), items, requestorId, ctx);
                await ctx.SaveChangesAsync();
            }
        }
        /// <summary>
        /// Clears the recycle stamps on the contact and its person. The list queries then return
        /// the contact again, unless its person is deleted or archived.
        /// </summary>
        public static async Task RestoreContacts(IEnumerable<int> contactIds, int requestorId)
        {
            List<Model.Contact> contacts = new List<Model.Contact>();

            await DataAccessSecurity.CheckContactAccess(contactIds, requestorId);

            using (var ctx = new TDSContext(TDSContext.ConnectionType.Primary, false, true))
            {
                // Loads the contacts whatever their recycle state, so restoring a contact that is
                // not recycled simply rewrites nulls.
                DBData.Primary.Model.Contact[] items = await ctx.Contacts.Include(a => a.Person).Where(a => contactIds.Contains(a.ContactID)).ToArrayAsync();

                foreach (DBData.Primary.Model.Contact item in items)
                {
                    item.RecycledOn = null;
                    item.RecycledBy = null;
                    item.Person.RecycledOn = null;
                    item.Person.RecycledBy = null;
                }

                // Added to ctx before the save, as in RecycleContacts, so the restore and its log
                // commit together.
                await Log.MultiLog(Log.Operation.Restore, Log.DataType.Contact, null, null, nameof(DBData.Primary.Model.Contact.ContactID), "{Person.FirstName} {Person.LastName}", nameof(DBData.Primary.Model.Contact.ContactID), nameof(DBData.Primary.Model.Contact.ContactID), items, requestorId, ctx);
                await ctx.SaveChangesAsync();
            }
        }
        /// <summary>
        /// Hard-deletes each contact row and its person row in one save, after the access check on
        /// the contact IDs.
        /// </summary>
        public static async Task DeleteContacts(IEnumerable<int> contactIds, int requestorId)
        {
            await DataAccessSecurity.CheckContactAccess(contactIds, requestorId);

            List<Model.Contact> contacts = new List<Model.Contact>();

            using (var ctx = new TDSContext(TDSContext.ConnectionType.Primary, false, true))
            {
                DBData.Primary.Model.Contact[] items = await ctx.Contacts.Include(a => a.Person).Where(a => contactIds.Contains(a.ContactID)).ToArrayAsync();

                foreach (DBData.Primary.Model.Contact item in items)
                {
                    // The join rows and their addresses, emails and numbers are not loaded here.
                    // What happens to them when the person is removed depends on the cascade rules
                    // of the model and database.
                    ctx.Contacts.RemoveRange(item);
                    ctx.People.Remove(item.Person);
                }

                // Called after the removals but before the save. The entities are still in memory,
                // so the template can still read Person.FirstName and Person.LastName for the log.
                await Log.MultiLog(Log.Operation.Delete, Log.DataType.Contact, null, null, nameof(DBData.Primary.Model.Contact.ContactID), "{Person.FirstName} {Person.LastName}", nameof(DBData.Primary.Model.Contact.ContactID), nameof(DBData.Primary.Model.Contact.ContactID), items, requestorId, ctx);
                await ctx.SaveChangesAsync();
            }
        }
        #endregion

        #region Address
        /// <summary>
        /// Returns the wrapped address, or null when no row has this ID. Any followed by Single
        /// makes two round trips, and Single would throw if the ID matched more than one row.
        /// Recycled addresses are not filtered out here, unlike in the contact queries.
        /// </summary>
        public static async Task<Model.TDS_Address> GetAddress(int addressId, int requestorId)
        {
            await DataAccessSecurity.CheckAddressAccess(addressId, requestorId);

            Model.TDS_Address result = null;
            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary, false, false))
            {
                IQueryable<DBData.Primary.Model.Address> query = db.Addresses
                    .Where(p => p.ID.Equals(addressId));

                if (query.Any())
                {
                    result = new Model.TDS_Address(query.Single());
                }
            }
            return result;
        }

        /// <summary>
        /// Creates a new address without saving it, this can be used to automatically create blank address for new contacts.  
        /// However it should be used for that, the user should be made to add an address when creating a new contact
        /// </summary>
        /// <param name="requestorId"></param>
        /// <returns></returns>
        public static Model.TDS_Address GetNewAddress(int requestorId)
        {
            // Empty strings for the text fields and the value 1 for State and Country. The audit
            // stamps are overwritten anyway when the result goes through AddAddress.
            return new Model.TDS_Address
            {
                Line1 = string.Empty,
                Line2 = string.Empty,
                City = string.Empty,
                State = 1,
                Country = 1,
                Postcode = string.Empty,
                CreatedOn = DatesAndTimes.Now,
                CreatedBy = requestorId,
                EditedOn = DatesAndTimes.Now,
                EditedBy = requestorId
            };
        }

        /// <summary>
        /// Creates and saves a new address, this can be used to automatically create blank address for new contacts.  
        /// However it should be used for that, the user should be made to add an address when creating a new contact
        /// </summary>
        /// <param name="requestorId"></param>
        /// <returns></returns>
        public static async Task<Model.TDS_Address> AddAddress(int requestorId)
        {
            // Chains the blank template into AddAddress, so the saved row has empty text fields
            // and gets its ID from the insert.
            return await AddAddress(GetNewAddress(requestorId), requestorId);
        }

        /// <summary>
        /// Inserts a new address and logs it. IDs above zero are rejected with a plain Exception
        /// rather than InvalidInputException.
        /// </summary>
        public static async Task<Model.TDS_Address> AddAddress(Model.TDS_Address address, int requestorId)
        {
            if (address.ID > 0)
            {
                throw new Exception("An existing address cannot be inserted, it must be updated");
            }

            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary, false, false))
            {
                address.CreatedOn = DatesAndTimes.Now;
                address.CreatedBy = requestorId;
                address.EditedOn = DatesAndTimes.Now;
                address.EditedBy = requestorId;

                db.Addresses.Add(address.AddressData);
                await db.SaveChangesAsync();

                // Runs only after the save, once the database has assigned the key. The log call
                // that follows reads address.ID.
                address.RefreshIds();
            }

            // Written after the context is disposed, as its own step, using the address's Line1 as
            // both the name and the new value.
            await Log.AddLog(Log.Operation.Add, Log.DataType.Address, address.ID, address.Line1, null, nameof(TDS_Address.Line1), null, address.Line1, requestorId);

            return address;
        }

        /// <summary>
        /// Wraps one address in an array and takes the first result. Returns null when the ID
        /// matches no row, because UpdateAddresses skips it and returns an empty list.
        /// </summary>
        public static async Task<Model.TDS_Address> UpdateAddress(Model.TDS_Address address, int requestorId)
        {
            return (await UpdateAddresses(new Model.TDS_Address[] { address }, null, null, requestorId)).FirstOrDefault();
        }

        /// <summary>
        /// Edits existing addresses in one context. Each address is looked up by ID, compared field
        /// by field into a change set, stamped and taken out of the recycle state. The log goes
        /// through db before the single save. Access is checked on every supplied ID first.
        /// </summary>
        public static async Task<IEnumerable<Model.TDS_Address>> UpdateAddresses(IEnumerable<Model.TDS_Address> addresses, FileType? fileType, int? fileId, int requestorId)
        {
            await DataAccessSecurity.CheckAddressAccess(addresses.Select(a=>a.ID), requestorId);

            // Extra addresses from a district check would be merged in only when their ID is not
            // already present, so the caller's version always wins.
            var updatedDistricts = Enumerable.Empty<TDS_Address>(); // this schema holds no districts to carry the change to
            // ToList copies the caller's sequence, so appending merged entries never changes the
            // caller's collection.
            List<TDS_Address> mergedAddresses = addresses.ToList();

            foreach (TDS_Address updatedDistrict in updatedDistricts)
            {
                if (!mergedAddresses.Any(a => a.ID == updatedDistrict.ID))
                    mergedAddresses.Add(updatedDistrict);
            }

            addresses = mergedAddresses;

            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary, false, false))
            {
                List<TDS_Address> updatedAddresses = new List<TDS_Address>();
                TypedLogChangeSetCollection<TDS_Address> logs = new TypedLogChangeSetCollection<TDS_Address>();

                foreach (TDS_Address address in addresses)
                {
                    // One query per address. An ID with no row is skipped, so that address is
                    // neither logged nor included in the result.
                    DBData.Primary.Model.Address thisAddress = await db.Addresses.FirstOrDefaultAsync(p => p.ID.Equals(address.ID));

                    if (thisAddress == null)
                        continue;

                    // Labelled with the stored Line1, the value before the edit, whereas
                    // UpdateContacts labels its sets with the new name.
                    TypedLogChangeSet<TDS_Address> changeSet = new TypedLogChangeSet<TDS_Address>(thisAddress.ID, thisAddress.Line1, thisAddress.ID.ToString(), address);

                    try
                    {
                        // Line1 through Postcode are passed by name. No other line here assigns
                        // them on thisAddress, so these calls are the only step that touches those
                        // columns.
                        changeSet.LoggedChange(thisAddress, address, nameof(DBData.Primary.Model.Address.Line1));
                        changeSet.LoggedChange(thisAddress, address, nameof(DBData.Primary.Model.Address.Line2));
                        changeSet.LoggedChange(thisAddress, address, nameof(DBData.Primary.Model.Address.City));
                        changeSet.LoggedChange(thisAddress, address, nameof(DBData.Primary.Model.Address.State));
                        changeSet.LoggedChange(thisAddress, address, nameof(DBData.Primary.Model.Address.Country));
                        changeSet.LoggedChange(thisAddress, address, nameof(DBData.Primary.Model.Address.Postcode));

                        thisAddress.EditedOn = DatesAndTimes.Now;
                        thisAddress.EditedBy = requestorId;
                        thisAddress.RecycledOn = null; //Updating will restore the address if it has been recycled
                        thisAddress.RecycledBy = null; //Updating will restore the address if it has been recycled

                        // The result list holds the caller's models as supplied, not copies read
                        // back from the database.
                        updatedAddresses.Add(address);
                    }
                    catch (Exception)
                    {
                        throw;
                    }

                    logs.Add(changeSet);
                }

                // Logged through db before SaveChangesAsync, so the edits and their log go out in
                // one save.
                await Log.LogTypedChangeSet(Log.Operation.Edit, Log.DataType.Address, logs, requestorId, db);
                await db.SaveChangesAsync();

                return updatedAddresses;
            }
        }

        /// <summary>
        /// Stamps the recycle fields on the address with this ID. When none exists, the array is
        /// empty, the save writes nothing and MultiLog receives an empty array.
        /// </summary>
        public static async Task RecycleAddress(int addressId, int requestorId)
        {
            await DataAccessSecurity.CheckPersonAddressAccess(addressId, requestorId);

            DBData.Primary.Model.Address[] addresses;
            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary, false, false))
            {
                addresses = db.Addresses
                    .Where(p => p.ID.Equals(addressId)).ToArray();

                foreach (DBData.Primary.Model.Address address in addresses)
                {
                    address.RecycledOn = DatesAndTimes.Now;
                    address.RecycledBy = requestorId;
                }

                await db.SaveChangesAsync();
            }

            // Runs after the using block, so the log is a separate write from the recycle. The
            // array stays readable because it was materialised inside the block.
            await Log.MultiLog(Log.Operation.Recycle, Log.DataType.Address, nameof(TDS_Address.ID), "{Line1}", null, nameof(TDS_Address.Line1), addresses, requestorId);
        }
        /// <summary>
        /// Clears the recycle stamps on the address with this ID, then logs the restore as a
        /// separate write after the context is disposed.
        /// </summary>
        public static async Task RestoreAddress(int addressId, int requestorId)
        {
            await DataAccessSecurity.CheckPersonAddressAccess(addressId, requestorId);

            DBData.Primary.Model.Address[] addresses;
            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary, false, false))
            {
                addresses = db.Addresses
                    .Where(p => p.ID.Equals(addressId)).ToArray();

                foreach (DBData.Primary.Model.Address address in addresses)
                {
                    address.RecycledOn = null;
                    address.RecycledBy = null;
                }

                await db.SaveChangesAsync();
            }

            await Log.MultiLog(Log.Operation.Restore, Log.DataType.Address, nameof(TDS_Address.ID), "{Line1}", null, nameof(TDS_Address.Line1), addresses, requestorId);
        }
        /// <summary>
        /// Removes the address row itself. The array keeps the removed entities in memory, so the
        /// log after the block can still read Line1. Join rows that link a person to this address
        /// are not loaded here.
        /// </summary>
        public static async Task DeleteAddress(int addressId, int requestorId)
        {
            await DataAccessSecurity.CheckPersonAddressAccess(addressId, requestorId);

            DBData.Primary.Model.Address[] addresses;
            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary, false, false))
            {
                addresses = db.Addresses
                    .Where(p => p.ID.Equals(addressId)).ToArray();

                db.Addresses.RemoveRange(addresses);
                await db.SaveChangesAsync();
            }

            await Log.MultiLog(Log.Operation.Delete, Log.DataType.Address, nameof(TDS_Address.ID), "{Line1}", null, nameof(TDS_Address.Line1), addresses, requestorId);
        }
        #endregion

        #region Number
        /// <summary>
        /// Returns the wrapped number, or null when no row has this ID. It uses the same Any then
        /// Single pattern as GetAddress, and recycled numbers are not filtered out.
        /// </summary>
        public static async Task<Model.NORLAVEX_Number> GetNumber(int numberId, int requestorId)
        {
            await DataAccessSecurity.CheckNumberAccess(numberId, requestorId);

            Model.NORLAVEX_Number result = null;
            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary, false, false))
            {
                IQueryable<DBData.Primary.Model.Number> query = db.Numbers
                    .Where(p => p.ID.Equals(numberId));

                if (query.Any())
                {
                    result = new NORLAVEX_Number(query.Single());
                }
            }
            return result;
        }

        /// <summary>
        /// Creates a new number without saving it, this can be used to automatically create blank number for new contacts.  
        /// However it should be used for that, the user should be made to add an number when creating a new contact
        /// </summary>
        /// <param name="requestorId"></param>
        /// <returns></returns>
        public static NORLAVEX_Number GetNewNumber(int requestorId)
        {
            // An unsaved template with type Phone and an empty number, stamped with
            // DatesAndTimes.Now and the requestor.
            return new NORLAVEX_Number
            {
                Type = NORLAVEX_Number.NumberType.Phone,
                PhoneNumber = string.Empty,
                CreatedOn = DatesAndTimes.Now,
                CreatedBy = requestorId,
                EditedOn = DatesAndTimes.Now,
                EditedBy = requestorId
            };
        }
        public static NORLAVEX_Number GetNewNumber(string number, int requestorId)
        {
            // Same template, but holding the given number text. No validation is applied to the
            // text.
            return new NORLAVEX_Number
            {
                Type = NORLAVEX_Number.NumberType.Phone,
                PhoneNumber = number,
                CreatedOn = DatesAndTimes.Now,
                CreatedBy = requestorId,
                EditedOn = DatesAndTimes.Now,
                EditedBy = requestorId
            };
        }

        /// <summary>
        /// Creates and saves a new number, this can be used to automatically create blank number for new contacts.  
        /// However it should be used for that, the user should be made to add an number when creating a new contact
        /// </summary>
        /// <param name="requestorId"></param>
        /// <returns></returns>
        public static async Task<Model.NORLAVEX_Number> AddNumber(int requestorId)
        {
            // Chains the blank template into AddNumber, so the saved row has an empty number and
            // gets its ID from the insert.
            return await AddNumber(GetNewNumber(requestorId), requestorId);
        }

        /// <summary>
        /// Inserts a new number and logs it. IDs above zero are rejected with a plain Exception.
        /// </summary>
        public static async Task<Model.NORLAVEX_Number> AddNumber(Model.NORLAVEX_Number number, int requestorId)
        {
            if (number.ID > 0)
            {
                throw new Exception("An existing number cannot be inserted, it must be updated");
            }

            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary, false, false))
            {
                number.CreatedOn = DatesAndTimes.Now;
                number.CreatedBy = requestorId;
                number.EditedOn = DatesAndTimes.Now;
                number.EditedBy = requestorId;

                db.Numbers.Add(number.NumberData);
                await db.SaveChangesAsync();

                // Runs after the save, once the key exists. The log below reads number.ID.
                number.RefreshIds();
            }

            // Logged after the context is disposed, with the phone number as both the name and the
            // new value.
            await Log.AddLog(Log.Operation.Add, Log.DataType.Number, number.ID, number.PhoneNumber, null, nameof(NORLAVEX_Number.PhoneNumber), null, number.PhoneNumber, requestorId);

            return number;
        }

        /// <summary>
        /// Single-number wrapper. Returns null when the ID matches no row.
        /// </summary>
        public static async Task<Model.NORLAVEX_Number> UpdateNumber(Model.NORLAVEX_Number number, int requestorId)
        {
            return (await UpdateNumbers(new Model.NORLAVEX_Number[] { number }, null, null, requestorId)).FirstOrDefault();
        }

        /// <summary>
        /// Edits existing numbers in one context, with the same lookup, compare, stamp and restore
        /// pattern as UpdateAddresses. The log is added through db before the single save.
        /// </summary>
        public static async Task<IEnumerable<Model.NORLAVEX_Number>> UpdateNumbers(IEnumerable<Model.NORLAVEX_Number> numbers, FileType? fileType, int? fileId, int requestorId)
        {
            await DataAccessSecurity.CheckNumberAccess(numbers.Select(a=>a.ID), requestorId);

            // District updates for numbers would be merged in the same way as for addresses.
            // Caller-supplied IDs take precedence.
            var updatedDistricts = Enumerable.Empty<NORLAVEX_Number>(); // this schema holds no districts to carry the change to
            List<NORLAVEX_Number> mergedNumbers = numbers.ToList();

            foreach (NORLAVEX_Number updatedDistrict in updatedDistricts)
            {
                if (!mergedNumbers.Any(a => a.ID == updatedDistrict.ID))
                    mergedNumbers.Add(updatedDistrict);
            }

            numbers = mergedNumbers;

            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary, false, false))
            {
                List<NORLAVEX_Number> updatedNumbers = new List<NORLAVEX_Number>();
                TypedLogChangeSetCollection<NORLAVEX_Number> logs = new TypedLogChangeSetCollection<NORLAVEX_Number>();

                foreach (NORLAVEX_Number number in numbers)
                {
                    // One query per number. Missing IDs are skipped and left out of the result.
                    DBData.Primary.Model.Number thisNumber = await db.Numbers.FirstOrDefaultAsync(p => p.ID.Equals(number.ID));

                    if (thisNumber == null)
                        continue;

                    // Labelled with the stored phone number, the value before the edit.
                    TypedLogChangeSet<NORLAVEX_Number> changeSet = new TypedLogChangeSet<NORLAVEX_Number>(thisNumber.ID, thisNumber.PhoneNumber, thisNumber.ID.ToString(), number);
                    
                    try
                    {
                        // Type is handed over as an int value because the entity column is an int
                        // and the model uses the NumberType enum.
                        changeSet.LoggedChange(thisNumber, nameof(DBData.Primary.Model.Number.Type), (int)number.Type);
                        // The entity property PhoneNumber is compared against the model property
                        // of the same name.
                        changeSet.LoggedChange(thisNumber, number, nameof(NORLAVEX_Number.PhoneNumber), nameof(NORLAVEX_Number.PhoneNumber));

                        thisNumber.EditedOn = DatesAndTimes.Now;
                        thisNumber.EditedBy = requestorId;
                        thisNumber.RecycledOn = null; //Updating will restore the address if it has been recycled
                        thisNumber.RecycledBy = null; //Updating will restore the address if it has been recycled

                        // The result list holds the caller's models in their original order, minus
                        // any that were skipped.
                        updatedNumbers.Add(number);
                    }
                    catch (Exception)
                    {
                        throw;
                    }

                    logs.Add(changeSet);
                }

                // Added through db before SaveChangesAsync, so the number edits and their log
                // commit together.
                await Log.LogTypedChangeSet(Log.Operation.Edit, Log.DataType.Number, logs, requestorId, db);
                await db.SaveChangesAsync();

                return updatedNumbers;
            }
        }

        /// <summary>
        /// Stamps the recycle fields on one number and saves. The log follows as a separate write
        /// after the context is disposed.
        /// </summary>
        public static async Task RecycleNumber(int numberId, int requestorId)
        {
            await DataAccessSecurity.CheckPersonNumberAccess(numberId, requestorId);

            DBData.Primary.Model.Number[] numbers;
            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary, false, false))
            {
                numbers = db.Numbers
                    .Where(p => p.ID.Equals(numberId)).ToArray();

                foreach (DBData.Primary.Model.Number number in numbers)
                {
                    number.RecycledOn = DatesAndTimes.Now;
                    number.RecycledBy = requestorId;
                }

                await db.SaveChangesAsync();
            }

            // The array was materialised inside the block, so the log can still read PhoneNumber
            // after the context is gone.
            await Log.MultiLog(Log.Operation.Recycle, Log.DataType.Number, nameof(NORLAVEX_Number.ID), "{PhoneNumber}", null, nameof(NORLAVEX_Number.PhoneNumber), numbers, requestorId);
        }
        /// <summary>
        /// Clears the recycle stamps on one number, then logs the restore separately after the
        /// save.
        /// </summary>
        public static async Task RestoreNumber(int numberId, int requestorId)
        {
            await DataAccessSecurity.CheckPersonNumberAccess(numberId, requestorId);

            DBData.Primary.Model.Number[] numbers;
            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary, false, false))
            {
                numbers = db.Numbers
                    .Where(p => p.ID.Equals(numberId)).ToArray();

                foreach (DBData.Primary.Model.Number number in numbers)
                {
                    number.RecycledOn = null;
                    number.RecycledBy = null;
                }

                await db.SaveChangesAsync();
            }

            await Log.MultiLog(Log.Operation.Restore, Log.DataType.Number, nameof(NORLAVEX_Number.ID), "{PhoneNumber}", null, nameof(NORLAVEX_Number.PhoneNumber), numbers, requestorId);
        }
        /// <summary>
        /// Removes the number row itself. Join rows linking it to a person are not loaded here, and
        /// the log reads the removed entities from memory after the save.
        /// </summary>
        public static async Task DeleteNumber(int numberId, int requestorId)
        {
            await DataAccessSecurity.CheckPersonNumberAccess(numberId, requestorId);

            DBData.Primary.Model.Number[] numbers;
            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary, false, false))
            {
                numbers = db.Numbers.Where(p => p.ID.Equals(numberId)).ToArray();

                db.Numbers.RemoveRange(numbers);
                await db.SaveChangesAsync();
            }

            await Log.MultiLog(Log.Operation.Delete, Log.DataType.Number, nameof(NORLAVEX_Number.ID), "{PhoneNumber}", null, nameof(NORLAVEX_Number.PhoneNumber), numbers, requestorId);
        }
        #endregion

        #region Email

        /// <summary>
        /// Returns the wrapped email, or null when no row has this ID. It also fills Unsubscribed
        /// by checking whether an unsubscription row holds exactly this address text.
        /// </summary>
        public static async Task<TDS_EmailAddress> GetEmailAddress(int emailAddressId, int requestorId)
        {
            await DataAccessSecurity.CheckPrimaryEmailAccess(emailAddressId, requestorId);

            TDS_EmailAddress result = null;
            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary, false, false))
            {
                IQueryable<DBData.Primary.Model.EmailAddress> query = db.EmailAddresses
                    .Where(p => p.ID.Equals(emailAddressId));

                if (query.Any())
                {
                    result = new TDS_EmailAddress(query.Single());
                    // Copied into a local so the query lambda captures a plain string rather than
                    // the model object.
                    string address = result.Address;
                    result.Unsubscribed = await db.Messaging_Unsubscriptions.AnyAsync(a => a.Address == address);
                }
            }
            return result;
        }

        /// <summary>
        /// Creates a new address without saving it, this can be used to automatically create blank address for new contacts.  
        /// However it should be used for that, the user should be made to add an address when creating a new contact
        /// </summary>
        /// <param name="requestorId"></param>
        /// <returns></returns>
        public static TDS_EmailAddress GetNewEmailAddress(int requestorId)
        {
            // An unsaved template with an empty address and Primary false, stamped with the
            // requestor.
            return new TDS_EmailAddress
            {
                Address = string.Empty,
                Primary = false,
                CreatedOn = DatesAndTimes.Now,
                CreatedBy = requestorId,
                EditedOn = DatesAndTimes.Now,
                EditedBy = requestorId
            };
        }

        /// <summary>
        /// True when any unsubscription row has exactly this address text. No access check runs,
        /// and the query opens its own context.
        /// </summary>
        public static async Task<bool> GetEmailAddressUnsubscribed(string emailAddress)
        {
            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary, false, false))
            {
                return await db.Messaging_Unsubscriptions.AnyAsync(a => a.Address == emailAddress);
            }
        }

        /// <summary>
        /// Creates and saves a new address, this can be used to automatically create blank address for new contacts.  
        /// However it should be used for that, the user should be made to add an address when creating a new contact
        /// </summary>
        /// <param name="requestorId"></param>
        /// <returns></returns>
        public static async Task<TDS_EmailAddress> AddEmailAddress(int requestorId)
        {
            // Chains the blank template into AddEmailAddress, which also syncs the unsubscription
            // list for the empty address according to the template's Unsubscribed value.
            return await AddEmailAddress(GetNewEmailAddress(requestorId), requestorId);
        }

        /// <summary>
        /// Inserts a new email, syncs the unsubscription list and logs the insert. IDs above zero
        /// are rejected with a plain Exception.
        /// </summary>
        public static async Task<TDS_EmailAddress> AddEmailAddress(TDS_EmailAddress address, int requestorId)
        {
            if (address.ID > 0)
            {
                throw new Exception("An existing email address cannot be inserted, it must be updated");
            }

            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary, false, false))
            {
                address.CreatedOn = DatesAndTimes.Now;
                address.CreatedBy = requestorId;
                address.EditedOn = DatesAndTimes.Now;
                address.EditedBy = requestorId;

                db.EmailAddresses.Add(address.EmailAddressData);
                await db.SaveChangesAsync();

                // Runs after the save, so address.ID holds the generated key when the log reads it
                // below.
                address.RefreshIds();

                // Keeps the unsubscription list in step with the flag either way. True adds the
                // address text and false removes it, so a false flag removes any existing
                // unsubscription for the same text. Both calls happen after the insert has been
                // saved.
                if (address.Unsubscribed)
                    await MessageUnsubscribe.AddUnsubscription(address.Address);
                else
                    await MessageUnsubscribe.RemoveUnsubscription(address.Address);
            }

            // Written after the context is disposed. If the unsubscription call above throws, the
            // email stays inserted but this log is never written.
            await Log.AddLog(Log.Operation.Add, Log.DataType.EmailAddress, address.ID, address.Address, null, nameof(TDS_EmailAddress.Address), null, address.Address, requestorId);

            return address;
        }

        /// <summary>
        /// Single-email wrapper. Returns null when the ID matches no row.
        /// </summary>
        public static async Task<TDS_EmailAddress> UpdateEmailAddress(TDS_EmailAddress address, int requestorId)
        {
            return (await UpdateEmailAddresses(new TDS_EmailAddress[] { address }, null, null, requestorId)).FirstOrDefault();
        }

        /// <summary>
        /// Edits existing emails in one context. When an email is set to primary, every other email
        /// of the same person is demoted first. Address and Primary are then compared into the
        /// change set, and the log is added through db before the single save.
        /// </summary>
        public static async Task<IEnumerable<Model.Email.TDS_EmailAddress>> UpdateEmailAddresses(IEnumerable<TDS_EmailAddress> addresses, FileType? fileType, int? fileId, int requestorId)
        {
            await DataAccessSecurity.CheckPrimaryEmailAccess(addresses.Select(a=>a.ID), requestorId);

            // Extra emails from a district check would be merged in only when their ID is not
            // already present.
            var updatedDistricts = Enumerable.Empty<TDS_EmailAddress>(); // this schema holds no districts to carry the change to
            List<TDS_EmailAddress> mergedNumbers = addresses.ToList();

            foreach (TDS_EmailAddress updatedDistrict in updatedDistricts)
            {
                if (!mergedNumbers.Any(a => a.ID == updatedDistrict.ID))
                    mergedNumbers.Add(updatedDistrict);
            }

            addresses = mergedNumbers;

            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary, false, false))
            {
                List<TDS_EmailAddress> updatedEmails = new List<TDS_EmailAddress>();
                TypedLogChangeSetCollection<TDS_EmailAddress> logs = new TypedLogChangeSetCollection<TDS_EmailAddress>();

                foreach (TDS_EmailAddress email in addresses)
                {
                    // One query per email. Missing IDs are skipped and left out of the result.
                    DBData.Primary.Model.EmailAddress thisEmail =
                        await db.EmailAddresses.FirstOrDefaultAsync(p => p.ID.Equals(email.ID));

                    if (thisEmail == null)
                        continue;

                    TypedLogChangeSet<TDS_EmailAddress> changeSet = new TypedLogChangeSet<TDS_EmailAddress>(thisEmail.ID, thisEmail.Address, thisEmail.ID.ToString(), email);

                    try
                    {
                        // FirstAsync throws InvalidOperationException when no person is linked to
                        // this email. The rethrow then ends the loop, and because the log and save
                        // come after the loop, nothing in the batch is saved or logged.
                        DBData.Primary.Model.PersonEmailAddress connection = await db.PersonEmailAddresses.Include(a => a.Person).ThenInclude(a => a.PersonEmailAddresses).FirstAsync(a => a.EmailAddressID == email.ID);

                        //If we are changing the primary attribute to true then all other addresses should be false
                        if (email.Primary)
                        {
                            // Example: a person with emails 3 (primary), 5 and 8. Updating 5 with
                            // Primary true sets 3 and 8 to false. Updating 5 with Primary false
                            // leaves 3 and 8 as they are.
                            foreach (DBData.Primary.Model.EmailAddress emailAddress in connection.Person.PersonEmailAddresses.Select(a => a.EmailAddress))
                            {
                                //We don't want to remove our main edit though
                                if (emailAddress.ID == email.ID)
                                    continue;

                                //We don't want to do a bulk update because we want to record each change
                                emailAddress.Primary = false;

                                // Demoted siblings are also stamped as edited and taken out of the
                                // recycle state.
                                emailAddress.EditedBy = requestorId;
                                emailAddress.EditedOn = DatesAndTimes.Now;
                                emailAddress.RecycledBy = null; //Updating will restore the address if it has been recycled
                                emailAddress.RecycledOn = null; //Updating will restore the address if it has been recycled
                            }
                        }

                        // Only the edited email's Address and Primary are compared and recorded
                        // here.
                        changeSet.LoggedChange(thisEmail, email, nameof(DBData.Primary.Model.EmailAddress.Address));
                        changeSet.LoggedChange(thisEmail, email, nameof(DBData.Primary.Model.EmailAddress.Primary));

                        thisEmail.EditedOn = DatesAndTimes.Now;
                        thisEmail.EditedBy = requestorId;
                        thisEmail.RecycledOn = null; //Updating will restore the address if it has been recycled
                        thisEmail.RecycledBy = null; //Updating will restore the address if it has been recycled

                        // The result list holds the caller's models, including emails whose values
                        // did not differ.
                        updatedEmails.Add(email);
                    }
                    catch (Exception)
                    {
                        throw;
                    }

                    logs.Add(changeSet);
                }

                // Added through db before the save, so the sibling demotions, the edits and the
                // log are committed by one SaveChangesAsync.
                await Log.LogTypedChangeSet(Log.Operation.Edit, Log.DataType.EmailAddress, logs, requestorId, db);
                await db.SaveChangesAsync();

                return updatedEmails;
            }
        }
        /// <summary>
        /// Makes one of a person's emails primary and clears the rest, touching only rows whose
        /// flag actually changes. Example: emails 3 (primary) and 5, called with 5, turns 3 from
        /// true to false and 5 from false to true, and both are recorded. Called with 3, nothing
        /// changes. An ID not linked to the person leaves every email false.
        /// </summary>
        public static async Task UpdatePrimaryEmailAddress(int personId, int emailAddressId, int requestorId)
        {
            await DataAccessSecurity.CheckPersonAccess(personId, requestorId);

            LogChangeSet changeSet = new LogChangeSet();

            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary, false, false))
            {
                // Selecting the EmailAddress entities from a tracking query keeps them tracked, so
                // the flag changes below are saved. Recycled emails are included.
                DBData.Primary.Model.EmailAddress[] addresses = db.PersonEmailAddresses
                    .Where(p => p.PersonID.Equals(personId)).Select(p => p.EmailAddress).ToArray();

                foreach (DBData.Primary.Model.EmailAddress address in addresses)
                {
                    bool nVal = address.ID.Equals(emailAddressId);

                    if (address.Primary != nVal)
                    {
                        // Recorded before the assignment, so the old and new flag values both go
                        // into the change set.
                        changeSet.DoCheck(address.ID, address.Address, null, nameof(TDS_EmailAddress.Primary), address.Primary, nVal);
                        address.Primary = nVal;
                        address.EditedOn = DatesAndTimes.Now;
                        address.EditedBy = requestorId;
                    }
                }

                await db.SaveChangesAsync();
            }

            // Logged after the save with 0 as the entity ID and no names. The individual email IDs
            // travel inside the change set.
            await Log.LogChangeSet(Log.Operation.Edit, Log.DataType.EmailAddress, 0, null, null, changeSet, requestorId);
        }

        /// <summary>
        /// Soft-deletes one email. When the email belongs to a person with a user account, it first
        /// makes sure the account still has a primary address.
        /// </summary>
        public static async Task RecycleEmailAddress(int emailAddressId, int requestorId)
        {
            await DataAccessSecurity.CheckPersonEmailAccess(emailAddressId, requestorId);

            DBData.Primary.Model.EmailAddress[] addresses;
            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary, false, false))
            {
                // FirstOrDefaultAsync on an int gives 0 when no person is linked to this email.
                int personId = await db.PersonEmailAddresses.Where(a => a.EmailAddressID == emailAddressId).Select(a => a.PersonID).FirstOrDefaultAsync();

                // Gives 0 when no user row has this PersonID.
                int userId = await db.Users.Where(a => a.PersonID == personId).Select(a => a.UserID).FirstOrDefaultAsync();

                //Do some checking, we don't want to remove the last email address on the account and we don't want to remove the primary address without making another primary
                if (userId > 0)
                {
                    // The checks apply only to people with a user account. For anyone else userId
                    // is 0 and the email is recycled directly.
                    IEnumerable<TDS_EmailAddress> emails = await PersonData.GetPersonEmailAddressList(personId, true, requestorId);

                    TDS_EmailAddress thisEmail = emails.Where(a => a.ID == emailAddressId).FirstOrDefault();
                    // nextEmail is the first other email in the order the list returns them. It is
                    // the one promoted if this email is primary.
                    TDS_EmailAddress nextEmail = emails.Where(a => a.ID != emailAddressId).FirstOrDefault();

                    if (thisEmail.Primary)
                    {
                        if (nextEmail == null)
                        {
                            // Thrown before anything is stamped, so the email stays active and
                            // unchanged.
                            throw new Exception("You are attempting to remove the primary email address and there is no other address to make primary, user accounts require at least one email address.");
                        }
                        else
                        {
                            // Promotion goes through UpdateEmailAddress, which uses its own
                            // context and saves at once. It demotes every other email of the
                            // person, including the one being recycled, and clears their recycle
                            // stamps. The promotion stays committed even if the recycle below then
                            // fails.
                            nextEmail.Primary = true;
                            try
                            {
                                await UpdateEmailAddress(nextEmail, requestorId);
                            }
                            catch (Exception ex)
                            {
                                // Rewraps the failure and lower-cases its first letter so it
                                // continues the sentence. A message "Access denied" becomes "We
                                // tried to make another email address the primary however access
                                // denied". The original exception is not passed on as the inner
                                // exception.
                                throw new Exception("We tried to make another email address the primary however " + Char.ToLower(ex.Message[0]) + ex.Message.Substring(1));
                            }
                        }
                    }
                }

                // Loaded after the promotion, so this context sees the row as the promotion saved
                // it, with Primary already false. The recycle stamp is written after that, so the
                // promotion's clearing of RecycledOn cannot undo it.
                addresses = await db.EmailAddresses
                    .Where(p => p.ID.Equals(emailAddressId)).ToArrayAsync();

                foreach (DBData.Primary.Model.EmailAddress address in addresses)
                {
                    address.RecycledOn = DatesAndTimes.Now;
                    address.RecycledBy = requestorId;
                }

                await db.SaveChangesAsync();
            }

            // Logged after the context is disposed, reading Address from the array materialised
            // inside the block.
            await Log.MultiLog(Log.Operation.Recycle, Log.DataType.EmailAddress, nameof(TDS_EmailAddress.ID), "{Address}", null, nameof(TDS_EmailAddress.Address), addresses, requestorId);
        }
        /// <summary>
        /// Clears the recycle stamps on one email. Primary is not touched, so an email demoted when
        /// it was recycled comes back non-primary.
        /// </summary>
        public static async Task RestoreEmailAddress(int emailAddressId, int requestorId)
        {
            await DataAccessSecurity.CheckPersonEmailAccess(emailAddressId, requestorId);

            DBData.Primary.Model.EmailAddress[] addresses;
            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary, false, false))
            {
                addresses = db.EmailAddresses
                    .Where(p => p.ID.Equals(emailAddressId)).ToArray();

                foreach (DBData.Primary.Model.EmailAddress address in addresses)
                {
                    address.RecycledOn = null;
                    address.RecycledBy = null;
                }

                await db.SaveChangesAsync();
            }

            await Log.MultiLog(Log.Operation.Restore, Log.DataType.EmailAddress, nameof(TDS_EmailAddress.ID), "{Address}", null, nameof(TDS_EmailAddress.Address), addresses, requestorId);
        }
        /// <summary>
        /// Hard-deletes one email. For a person with a user account, it runs the same primary check
        /// and promotion as RecycleEmailAddress first.
        /// </summary>
        public static async Task DeleteEmailAddress(int emailAddressId, int requestorId)
        {
            await DataAccessSecurity.CheckPersonEmailAccess(emailAddressId, requestorId);

            DBData.Primary.Model.EmailAddress[] addresses;
            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary, false, false))
            {
                // Gives 0 when no person is linked to the email, in which case the user lookup
                // below also finds nothing.
                int personId = await db.PersonEmailAddresses.Where(a => a.EmailAddressID == emailAddressId).Select(a => a.PersonID).FirstOrDefaultAsync();

                int userId = await db.Users.Where(a => a.PersonID == personId).Select(a => a.UserID).FirstOrDefaultAsync();

                //Do some checking, we don't want to remove the last email address on the account and we don't want to remove the primary address without making another primary
                if (userId > 0)
                {
                    IEnumerable<TDS_EmailAddress> emails = await PersonData.GetPersonEmailAddressList(personId, true, requestorId);

                    TDS_EmailAddress thisEmail = emails.Where(a => a.ID == emailAddressId).FirstOrDefault();
                    TDS_EmailAddress nextEmail = emails.Where(a => a.ID != emailAddressId).FirstOrDefault();

                    if (thisEmail.Primary)
                    {
                        if (nextEmail == null)
                        {
                            throw new Exception("You are attempting to remove the primary email address and there is no other address to make primary, user accounts require at least one email address.");
                        }
                        else
                        {
                            nextEmail.Primary = true;
                            try
                            {
                                // As in the recycle path, this promotion saves in its own context
                                // before the delete and stays committed if the delete fails.
                                await UpdateEmailAddress(nextEmail, requestorId);
                            }
                            catch (Exception ex)
                            {
                                // Same sentence-joining rewrap as in RecycleEmailAddress, for
                                // example "Access denied" becomes "...however access denied".
                                throw new Exception("We tried to make another email address the primary however " + Char.ToLower(ex.Message[0]) + ex.Message.Substring(1));
                            }
                        }
                    }
                }

                addresses = await db.EmailAddresses
                    .Where(p => p.ID.Equals(emailAddressId)).ToArrayAsync();

                // Removes the email row itself. The join row linking it to the person is not
                // loaded here, so its fate on save depends on the cascade rules of the model and
                // database.
                db.EmailAddresses.RemoveRange(addresses);
                await db.SaveChangesAsync();
            }

            // The removed entities stay in memory after the save, so the log can still read their
            // address text.
            await Log.MultiLog(Log.Operation.Delete, Log.DataType.EmailAddress, nameof(TDS_EmailAddress.ID), "{Address}", null, nameof(TDS_EmailAddress.Address), addresses, requestorId);
        }
        #endregion
    }
}
