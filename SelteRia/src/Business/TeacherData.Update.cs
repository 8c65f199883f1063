/*
 * Overwrites existing teacher records for one school from a batch of edited models, syncing the
 * person's names, addresses, email addresses and phone numbers, and creating or removing linked
 * login accounts. Access is checked first, then the input is validated against itself and against
 * the school's other teachers, and then each matching teacher is loaded with its person, contact
 * details and school links, with field changes recorded in a typed change set. Two database
 * contexts are used: the authentication context is saved first so that new accounts receive their
 * generated IDs. Those IDs are then copied onto the primary-database user links and the input
 * models before the change log is written and the primary context is saved. Orders are updated
 * last through UpdateOrders, after both contexts are disposed.
 */
using SelteRia.DBData.Authentication.Model;
using SelteRia.DBData.Authentication;
using SelteRia.DBData.Primary.Model;
using SelteRia.DBData.Primary;
using ZenvaFen.Security.Errors;
using Microsoft.EntityFrameworkCore;
using ZenvaFen.Security;
using SelteRia.Logging;
using Task = System.Threading.Tasks.Task;

namespace SelteRia.Business
{
    /// <summary>
    /// Provides database access methods for Teacher records.
    /// </summary>
    public partial class TeacherData
    {
        /// <summary>
        /// Updates and overwrites the fields on the Teacher records in the database, whose IDs match those in the list.
        /// </summary>
        /// <param name="schoolId">The school to which all of the teachers belong.</param>
        /// <param name="requestorId">The user ID of the user requesting the edit.</param>
        /// <param name="items">The list of Teachers to overwrite fields in the database.</param>
        /// <param name="isNewUser">Whether a clashing username is an error and user accounts may be removed.</param>
        /// <returns>The updated Teacher records.</returns>
        /// <exception cref="SecurityException">If the requestor does not have permission to view or edit a teacher.</exception>
        /// <exception cref="InvalidInputException">If the input is invalid or any of the Teacher records share the same code.</exception>
        public static async Task<IEnumerable<Model.Teacher>> Update(int schoolId, int requestorId, IEnumerable<Model.Teacher> items, bool isNewUser)
        {
            // The access check runs before any context is opened or any input is validated, so it
            // receives every item's ID, including any zero IDs that are rejected just below.
            await DataAccessSecurity.CheckTeacherAccess(items.Select(a => a.ID), requestorId);

            // Collects one change entry per teacher that is found; the collection is passed to
            // Log.LogTypedChangeSet with the primary context, so the log rows are saved by the
            // same SaveChangesAsync call as the edits.
            TypedLogChangeSetCollection<Model.Teacher> changeSet = new TypedLogChangeSetCollection<Model.Teacher>();

            using (TDSContext tdsContext = new TDSContext(TDSContext.ConnectionType.Primary, false, true))
            using (AuthContext authContext = await AuthContext.GetContext(false))
            {
                // Check for invalid input
                if (items.Any(a => a.ID == 0)) throw new InvalidInputException("New records cannot be updated, they must be added");
                // Whitespace-only codes and last names count as missing, so "  " is rejected as
                // well as null or empty.
                if (items.Any(a => string.IsNullOrWhiteSpace(a.Code))) throw new InvalidInputException("Each teacher must have a code with at least 1 characters");
                if (items.Any(a => string.IsNullOrWhiteSpace(a.LastName))) throw new InvalidInputException("Each teacher must have a last name with at least 1 characters");
                string[] codes = items.Select(a => a.Code).ToArray();
                // Uses the default string comparison, so two items with code "AB" are rejected,
                // but "AB" and "ab" pass this check.
                if (codes.GroupBy(a => a).Any(a => a.Count() > 1)) throw new InvalidInputException("Each teacher must have a unique code");

                // Check for changed code duplicates
                Teacher[] teacherDBs = await tdsContext.Teachers
                    .Include(a => a.SchoolTeachers)
                    .Where(a => codes.Contains(a.Code) && a.SchoolTeachers.Any(b => b.SchoolID == schoolId) && !a.IsDeleted && !a.IsArchived)
                    .ToArrayAsync();
                // Any active, non-archived teacher at this school that already holds one of the
                // submitted codes must itself be in the batch. For example, changing teacher 5 to
                // code "MAT" while teacher 9, not in the batch, holds "MAT" throws. Swapping codes
                // between two teachers that are both in the batch passes.
                if (teacherDBs.Any(a => !items.Any(b => b.ID == a.TeacherID))) throw new InvalidInputException("Each teacher must have a unique code");

                // The username for a new account is taken from the email list further down, which
                // calls First on it, so account holders need at least one email.
                if (items.Any(a => a.IsUser && !a.Emails.Any())) throw new InvalidInputException("Each teacher with a user account must have at least one email address");

                // Update Users too
                Dictionary<DBData.Primary.Model.User, DBData.Authentication.Model.User> newUsers = new Dictionary<DBData.Primary.Model.User, DBData.Authentication.Model.User>();
                // Maps each input model to its new account, so the returned model also receives
                // the generated UserID.
                Dictionary<Model.Teacher, DBData.Authentication.Model.User> newUsersConvert = new Dictionary<Model.Teacher, DBData.Authentication.Model.User>();

                // Every account created below gets one membership for each role loaded here.
                UserRole[] userRoles = await tdsContext.UserRoles.Where(a => a.Name == "Teacher" || a.Name == "Users").ToArrayAsync();

                int[] ids = items.Select(a => a.ID).ToArray();
                // Unlike the duplicate-code query, this one does not exclude archived teachers, so
                // archived teachers can be updated and are unarchived below. Recycled and deleted
                // teachers, and those not linked to this school, are left out.
                Teacher[] teachers = await tdsContext.Teachers
                    .Include(a => a.Person).ThenInclude(a => a.Users)
                    .Include(a => a.Person).ThenInclude(a => a.PersonNumbers).ThenInclude(a => a.Number)
                    .Include(a => a.Person).ThenInclude(a => a.PersonAddresses).ThenInclude(a => a.Address)
                    .Include(a => a.Person).ThenInclude(a => a.PersonEmailAddresses).ThenInclude(a => a.EmailAddress)
                    .Include(a => a.SchoolTeachers)
                    .Where(a => !a.RecycledOn.HasValue && !a.IsDeleted && a.SchoolTeachers.Any(a => a.SchoolID == schoolId) && ids.Contains(a.TeacherID))
                    .ToArrayAsync();

                foreach (Model.Teacher item in items)
                {
                    // Items with no loaded record are skipped silently: no change entry is made,
                    // but they are still returned and still passed to UpdateOrders.
                    Teacher? teacherDB = teachers.FirstOrDefault(a => a.TeacherID == item.ID);
                    if (teacherDB == null) continue;
                    // True only when the model's UserID names a non-deleted user on this person.
                    // It gates copying the primary email and the mobile number onto the
                    // authentication account.
                    bool hasLinkedUser = item.UserID != null && teacherDB.Person.Users.Any(u => !u.IsDeleted && u.UserID == item.UserID);
                    // The change entry is keyed by the teacher ID and labelled with the first and
                    // last name.
                    TypedLogChangeSet<Model.Teacher> change = new TypedLogChangeSet<Model.Teacher>(item.ID, item.FirstName + " " + item.LastName, item.ID.ToString(), item);

                    // Code and the load and limit fields go against the teacher row, while the
                    // title, name and gender fields go against the linked Person row.
                    change.LoggedChange(teacherDB, item, nameof(Teacher.Code));
                    change.LoggedChange(teacherDB.Person, item, nameof(Person.Title));
                    change.LoggedChange(teacherDB.Person, item, nameof(Person.FirstName));
                    change.LoggedChange(teacherDB.Person, item, nameof(Person.MiddleName));
                    change.LoggedChange(teacherDB.Person, item, nameof(Person.LastName));
                    change.LoggedChange(teacherDB.Person, item, nameof(Person.Gender));
                    change.LoggedChange(teacherDB, item, nameof(Teacher.ProposedLoad));
                    change.LoggedChange(teacherDB, item, nameof(Teacher.ActualLoad));
                    change.LoggedChange(teacherDB, item, nameof(Teacher.CycleLimit));
                    change.LoggedChange(teacherDB, item, nameof(Teacher.OverallLimit));
                    change.LoggedChange(teacherDB, item, "Order");
                    change.LoggedChange(teacherDB, item, "Number", "Order");
                    // Every teacher that is saved ends up with fresh edit stamps, cleared recycle
                    // markers and the archive flag off.
                    teacherDB.EditedBy = requestorId;
                    teacherDB.EditedOn = DateTime.UtcNow;
                    teacherDB.RecycledBy = null;
                    teacherDB.RecycledOn = null;
                    teacherDB.IsArchived = false;

                    // Address
                    foreach (Model.StreetAddress address in item.Addresses)
                    {
                        // Addresses are matched by Type, so a person holds at most one address per
                        // type in practice. If several share a type, only the first is updated.
                        DBData.Primary.Model.Address? addressDB = teacherDB.Person.PersonAddresses.FirstOrDefault(a => a.Type == address.Type)?.Address;
                        if (addressDB == null)
                        {
                            // There is no stored address of this type, so a new address row and
                            // link are built with creation and edit stamps.
                            PersonAddress newPersonAddress = new PersonAddress();
                            newPersonAddress.Type = address.Type;
                            newPersonAddress.Address = new DBData.Primary.Model.Address();
                            newPersonAddress.Address.Line1 = address.Line1;
                            newPersonAddress.Address.Line2 = address.Line2;
                            newPersonAddress.Address.City = address.City;
                            newPersonAddress.Address.State = address.State;
                            newPersonAddress.Address.Country = address.Country;
                            newPersonAddress.Address.Postcode = address.Postcode;
                            newPersonAddress.Address.CreatedOn = DateTime.UtcNow;
                            newPersonAddress.Address.CreatedBy = requestorId;
                            newPersonAddress.Address.EditedOn = DateTime.UtcNow;
                            newPersonAddress.Address.EditedBy = requestorId;
                            teacherDB.Person.PersonAddresses.Add(newPersonAddress);
                        }
                        else
                        {
                            // The existing address row is updated in place and keeps its ID.
                            change.LoggedChange(addressDB, address, nameof(DBData.Primary.Model.Address.Line1));
                            change.LoggedChange(addressDB, address, nameof(DBData.Primary.Model.Address.Line2));
                            change.LoggedChange(addressDB, address, nameof(DBData.Primary.Model.Address.City));
                            change.LoggedChange(addressDB, address, nameof(DBData.Primary.Model.Address.State));
                            change.LoggedChange(addressDB, address, nameof(DBData.Primary.Model.Address.Country));
                            change.LoggedChange(addressDB, address, nameof(DBData.Primary.Model.Address.Postcode));
                            addressDB.EditedBy = requestorId;
                            addressDB.EditedOn = DateTime.UtcNow;
                            addressDB.RecycledBy = null;
                            addressDB.RecycledOn = null;
                        }
                    }

                    //delete cleanup
                    foreach (PersonAddress dbAddress in teacherDB.Person.PersonAddresses.ToArray())
                    {
                        if (!item.Addresses.Any(address => address.Type == dbAddress.Type))
                        {
                            tdsContext.Addresses.Remove(dbAddress.Address);
                            teacherDB.Person.PersonAddresses.Remove(dbAddress);
                        }
                    }

                    //email
                    if (item.Emails.Any())
                    {
                        // The primary email is the first one flagged Primary, or else the first in
                        // the list. For example, [Work, Home(primary)] selects Home. Only this
                        // address is stored with Primary set.
                        Model.EmailAddress email = item.Emails.FirstOrDefault(a => a.Primary) ?? item.Emails.First();
                        foreach (Model.EmailAddress address in item.Emails)
                        {
                            // Email addresses are matched by Type in the same way as street
                            // addresses.
                            DBData.Primary.Model.EmailAddress? addressDB = teacherDB.Person.PersonEmailAddresses.FirstOrDefault(a => a.Type == address.Type)?.EmailAddress;
                            if (addressDB == null)
                            {
                                // Create a new email
                                if (address == email && hasLinkedUser)
                                {
                                    DBData.Authentication.Model.User user = authContext.Users.First(a => a.UserID == item.UserID);
                                    user.Username = address.Address;
                                    user.EmailAddress = address.Address;
                                }
                                teacherDB.Person.PersonEmailAddresses.Add(new PersonEmailAddress()
                                {
                                    Type = address.Type,
                                    EmailAddress = new DBData.Primary.Model.EmailAddress()
                                    {
                                        Address = address.Address,
                                        Primary = address == email,
                                        CreatedOn = DateTime.UtcNow,
                                        CreatedBy = requestorId,
                                        EditedOn = DateTime.UtcNow,
                                        EditedBy = requestorId,
                                    }
                                });
                            }
                            else
                            {
                                // An existing account's username and email change only when the
                                // primary address text itself changed.
                                if (address == email && address.Address != addressDB.Address && hasLinkedUser)
                                {
                                    DBData.Authentication.Model.User user = authContext.Users.First(a => a.UserID == item.UserID);
                                    user.Username = address.Address;
                                    user.EmailAddress = address.Address;
                                }
                                change.LoggedChange(addressDB, address, nameof(DBData.Primary.Model.EmailAddress.Address));
                                // The Primary flag is recomputed for every existing email, so an
                                // address that used to be primary is demoted when another is
                                // chosen.
                                change.LoggedChange(addressDB, nameof(DBData.Primary.Model.EmailAddress.Primary), address == email);
                                addressDB.EditedBy = requestorId;
                                addressDB.EditedOn = DateTime.UtcNow;
                                addressDB.RecycledBy = null;
                                addressDB.RecycledOn = null;
                            }
                        }
                    }

                    // delete clean up
                    foreach (PersonEmailAddress dbEmail in teacherDB.Person.PersonEmailAddresses.ToArray())
                    {
                        if (!item.Emails.Any(email => email.Type == dbEmail.Type))
                        {
                            tdsContext.EmailAddresses.Remove(dbEmail.EmailAddress);
                            teacherDB.Person.PersonEmailAddresses.Remove(dbEmail);
                        }
                    }

                    // number
                    if (item.Numbers.Any())
                    {
                        // Only the first mobile-type number is considered. It is written to the
                        // linked account whenever one is present, even if the number did not
                        // change, and nothing is written when Numbers is empty.
                        Model.PhoneNumber? mobile = item.Numbers.FirstOrDefault(a => a.Type == Model.NORLAVEX_Number.NumberType.Mobile);
                        if (mobile != null && hasLinkedUser) authContext.Users.First(a => a.UserID == item.UserID).MobileNumber = mobile.Number;

                        foreach (Model.PhoneNumber number in item.Numbers)
                        {
                            // Numbers are matched by comparing the model's enum type with the
                            // stored integer type.
                            DBData.Primary.Model.Number? numberDB = teacherDB.Person.PersonNumbers.FirstOrDefault(a => a.Number.Type == (int)number.Type)?.Number;
                            if (numberDB == null)
                            {
                                // Create a new number
                                teacherDB.Person.PersonNumbers.Add(new PersonNumber()
                                {
                                    Number = new DBData.Primary.Model.Number()
                                    {
                                        Type = (int)number.Type,
                                        PhoneNumber = number.Number,
                                        CreatedOn = DateTime.UtcNow,
                                        CreatedBy = requestorId,
                                        EditedOn = DateTime.UtcNow,
                                        EditedBy = requestorId,
                                    }
                                });
                            }
                            else
                            {
                                change.LoggedChange(numberDB, nameof(DBData.Primary.Model.Number.Type), (int)number.Type);
                                // The model property named "Number" is logged against the entity's
                                // PhoneNumber property.
                                change.LoggedChange(numberDB, number, nameof(DBData.Primary.Model.Number.PhoneNumber), "Number");
                                numberDB.EditedBy = requestorId;
                                numberDB.EditedOn = DateTime.UtcNow;
                                numberDB.RecycledBy = null;
                                numberDB.RecycledOn = null;
                            }
                        }
                    }

                    // delete clean up
                    foreach (PersonNumber dbNumber in teacherDB.Person.PersonNumbers.ToArray())
                    {
                        // Numbers whose type is absent from the input are deleted, both the row
                        // and the link.
                        if (!item.Numbers.Any(number => (int)number.Type == dbNumber.Number.Type))
                        {
                            tdsContext.Numbers.Remove(dbNumber.Number);
                            teacherDB.Person.PersonNumbers.Remove(dbNumber);
                        }
                    }

                    // A new account is created only when one is requested and the person has no
                    // non-deleted user.
                    if (item.IsUser && !teacherDB.Person.Users.Any(b => !b.IsDeleted))
                    {
                        // Check if username is unique
                        string username = (item.Emails.FirstOrDefault(a => a.Primary) ?? item.Emails.First()).Address;
                        string? mobileNumber = item.Numbers.FirstOrDefault(a => a.Type == Model.NORLAVEX_Number.NumberType.Mobile)?.Number;
                        // The check covers accounts already saved and accounts created earlier in
                        // this batch, which are not yet saved. When isNewUser is false, a clash
                        // skips account creation: the teacher is still updated, and the model's
                        // UserID is left as it was.
                        if (await authContext.Users.AnyAsync(a => a.Username == username) || newUsers.Values.Any(a => a.Username == username))
                        {
                            if (isNewUser) throw new InvalidInputException("Each user must have a unique username: \"" + username + "\"");
                        }
                        else
                        {
                            // The password is a new GUID string with a salt from
                            // Security.GetNewUserSalt. The same values are copied onto the
                            // primary-database link below. The account is linked only to this
                            // school.
                            DBData.Authentication.Model.User newUser = new DBData.Authentication.Model.User()
                            {
                                Username = username,
                                EmailAddress = username,
                                MobileNumber = mobileNumber,
                                Title = "",
                                WorkTitle = "",
                                FirstName = item.FirstName,
                                MiddleName = item.MiddleName,
                                LastName = item.LastName,
                                Gender = item.Gender,
                                PasswordSalt = Security.GetNewUserSalt(),
                                Password = Guid.NewGuid().ToString(),
                                FailAttempts = 0,
                                Active = true,
                                Locked = false,
                                ProfilePicture = "",
                                Schools = new List<UserSchoolLink>() { new UserSchoolLink() { SchoolID = schoolId } }
                            };

                            // The primary-database user has no UserID yet. It is assigned after
                            // the authentication save, from the newUsers map.
                            DBData.Primary.Model.User newUserLink = new DBData.Primary.Model.User()
                            {
                                Username = newUser.Username,
                                Password = newUser.Password,
                                PasswordSalt = newUser.PasswordSalt,
                                CreatedOn = DateTime.UtcNow,
                                CreatedBy = requestorId,
                                EditedOn = DateTime.UtcNow,
                                EditedBy = requestorId,
                                UserRole_Memberships = userRoles.Select(a => new UserRole_Membership() { UserRoleID = a.ID }).ToArray()
                            };

                            // AddAsync only starts tracking the account. The insert happens at the
                            // authentication SaveChangesAsync after the loop.
                            _ = await authContext.Users.AddAsync(newUser);

                            teacherDB.Person.Users.Add(newUserLink);
                            newUsers.Add(newUserLink, newUser);
                            newUsersConvert.Add(item, newUser);
                        }
                    }
                    else if (item.IsUser == false && teacherDB.Person.Users.Any(a => !a.IsDeleted) && isNewUser)
                    {
                        foreach (DBData.Primary.Model.User user in teacherDB.Person.Users.Where(a => !a.IsDeleted))
                        {
                            // Each active link's account is found by UserID and removed from the
                            // authentication database. The primary link is kept but is marked
                            // deleted and loses all its role memberships.
                            DBData.Authentication.Model.User usersDB = (await authContext.Users.FirstOrDefaultAsync(a => a.UserID == (long)user.UserID)) !;
                            authContext.Users.Remove(usersDB);

                            foreach (UserRole_Membership groupLink in user.UserRole_Memberships.ToArray()) user.UserRole_Memberships.Remove(groupLink);
                            user.IsDeleted = true;
                        }

                        // Clears the UserID on the model that is returned to the caller.
                        item.UserID = null;
                    }

                    // An entry is added for every teacher that was found, whether or not any field
                    // differed.
                    changeSet.Add(change);
                }

                // The authentication context is saved first so that new accounts get their IDs.
                // The two saves are separate, so account changes are already stored by the time
                // the primary save runs.
                await authContext.SaveChangesAsync();

                // Copies each generated long UserID, cast to int, onto its link row and input
                // model. This must happen before the primary save so that the links are stored
                // with their IDs.
                foreach (var item2 in newUsers) item2.Key.UserID = (int)item2.Value.UserID;
                foreach (var item2 in newUsersConvert) item2.Key.UserID = (int)item2.Value.UserID;

                // The log is written before the save, so the log rows and the edits go to the
                // database together.
                await Log.LogTypedChangeSet(Log.Operation.Edit, Log.DataType.Teacher, changeSet, requestorId, tdsContext);
                _ = await tdsContext.SaveChangesAsync();
            }

            // UpdateOrders runs after both contexts are disposed and receives every item,
            // including the ones skipped above.
            await UpdateOrders(schoolId, requestorId, items);

            // Returns the input objects themselves, with any UserID changes made above, rather
            // than records reloaded from the database.
            return items;
        }
    }
}
