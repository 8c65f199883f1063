/*
 * Updates existing students of one school in bulk, keeping two stores in step: the primary context
 * holds students, people, contact details and login links, and a separate authentication context
 * holds user accounts. The whole batch is validated first. Then the stored students are loaded
 * with their contacts and logins. For each student, field changes are logged, addresses, emails
 * and numbers are reconciled by adding missing entries and removing absent ones, and login
 * accounts are created or retired. The authentication context is saved before the primary one
 * because new account IDs exist only after that save and must be copied onto primary users and the
 * returned items.
 */
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Transactions;
using SelteRia.DBData.Authentication;
using SelteRia.DBData.Authentication.Model;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;
using SelteRia.Logging;
using SelteRia.Model;
using ZenvaFen.Security;
using ZenvaFen.Security.Errors;
using Student = SelteRia.Model.Student;

namespace SelteRia.Business;
public partial class StudentData
{
    /// <summary>
    /// Returns the same item sequence it was given, with UserID filled in on items that got a new
    /// login. Items whose ID matches no stored, unrecycled, undeleted student of this school are
    /// skipped without error, but they are still returned and passed to UpdateOrders.
    /// </summary>
    public static async Task<IEnumerable<Student>> AddOrUpdateStudents(int schoolId, int requestorId, IEnumerable<Student> items, bool isNewUser)
    {
        // The access check runs before any context is opened, so a requestor without access to any
        // of the listed student IDs stops the call before anything is read or changed.
        await DataAccessSecurity.CheckStudentAccess(items.Select(a => (int)a.ID), requestorId);

        // Collects one log entry per processed student; all of them are written together just
        // before the primary save.
        var changeSet = new TypedLogChangeSetCollection<Student>();

        using (var context = new TDSContext(TDSContext.ConnectionType.Primary, false, true))
        using (var authContext = await AuthContext.GetContext(false))
        {
            // Only updates are handled here: an ID of 0 marks an unsaved record and rejects the
            // whole batch.
            if (items.Any(a => a.ID == 0)) throw new InvalidInputException("New records cannot be updated, they must be added");

            if (items.Any(a => a.Code.Length < 1)) throw new InvalidInputException($"Each student must have a code with at least 1 characters");
            if (items.Any(a => a.FirstName.Length <= 0)) throw new InvalidInputException($"Each student must have a first name with at least 1 characters");
            if (items.Any(a => a.LastName.Length <= 0)) throw new InvalidInputException($"Each student must have a last name with at least 1 characters");

            // Codes must be unique within the batch. For example, two items both coded "A1" fail
            // here before any database lookup.
            var codes = items.Select(a => a.Code).ToArray();
            if (codes.GroupBy(a => a).Any(a => a.Count() > 1)) throw new InvalidInputException($"Each student must have a unique code");

            // Loads live, unarchived students of this school that already use any of the incoming
            // codes. A stored student with the same code but a different StudentID means the code
            // would clash, so the batch is rejected.
            var dbStudents = await context.Students.Include(a => a.SchoolStudents).Where(a => codes.Contains(a.Code) && a.SchoolStudents.Any(b => b.SchoolID == schoolId) && !a.IsDeleted && !a.IsArchived).ToArrayAsync();
            if (dbStudents.Any(a => items.Any(b => b.Code == a.Code && b.ID != a.StudentID))) throw new InvalidInputException($"Each student must have a unique code");

            //Each student which requests a user account (has a userid) must have at least one linked email address (otherwise they won't receive a login invitation)
            if (items.Any(a => a.IsUser && !a.Emails.Any(b => !string.IsNullOrWhiteSpace(b.Address)))) throw new InvalidInputException($"Each student with a user account must have at least one email address");

            // These maps pair each new primary-store user, or each incoming item, with its new
            // authentication user. After the authentication save, the generated UserID is copied
            // across through them.
            var personUsers = new Dictionary<DBData.Primary.Model.User, DBData.Authentication.Model.User>();
            var studentUsers = new Dictionary<Student, DBData.Authentication.Model.User>();

            // The "Student" and "Users" roles are loaded once and attached to every primary-store
            // user created in the loop.
            var studentRoles = await context.UserRoles.Where(a => a.Name == "Student" || a.Name == "Users").ToArrayAsync();

            var ids = items.Select(a => a.ID).ToArray();
            // Unlike the code-clash query, this one filters on RecycledOn rather than IsArchived,
            // so archived students are loaded and are unarchived further down.
            var dbItems = (await context.Students
                .Include(a => a.SchoolStudents)
                .Include(a => a.Person).ThenInclude(a => a.PersonNumbers).ThenInclude(a => a.Number)
                .Include(a => a.Person).ThenInclude(a => a.PersonAddresses).ThenInclude(a => a.Address)
                .Include(a => a.Person).ThenInclude(a => a.PersonEmailAddresses).ThenInclude(a => a.EmailAddress)
                .Include(a => a.Person).ThenInclude(a => a.Users) // add users
                .Where(a => a.RecycledOn == null && !a.IsDeleted && a.SchoolStudents.Any(a => a.SchoolID == schoolId) && ids.Contains(a.StudentID)).ToArrayAsync());

            foreach (var item in items)
            {
                var dbItem = dbItems.FirstOrDefault(a => a.StudentID == item.ID);
                if (dbItem == null) continue;

                // Each LoggedChange call pairs a stored entity with the incoming item by property
                // name and records into this per-student log.
                var changeLog = new TypedLogChangeSet<Student>(item.ID, $"{item.FirstName} {item.LastName}", item.ID.ToString(), item);

                // Linked means the item names a UserID that belongs to one of this person's
                // non-deleted users. Only then are the authentication account's username, email
                // and mobile kept in step below.
                var hasLinkedUser = item.UserID != null && dbItem.Person.Users.Any(a => !a.IsDeleted && a.UserID == item.UserID);

                changeLog.LoggedChange(dbItem, item, nameof(item.Code));
                changeLog.LoggedChange(dbItem, item, nameof(item.BOSCode));
                changeLog.LoggedChange(dbItem.Person, item, nameof(item.FirstName));
                changeLog.LoggedChange(dbItem.Person, item, nameof(item.MiddleName));
                changeLog.LoggedChange(dbItem.Person, item, nameof(item.LastName));
                changeLog.LoggedChange(dbItem.Person, item, nameof(item.Gender));
                changeLog.LoggedChange(dbItem, item, nameof(item.YearLevel));
                changeLog.LoggedChange(dbItem, item, nameof(item.RollClass));
                changeLog.LoggedChange(dbItem, item, nameof(item.HomeGroup));
                changeLog.LoggedChange(dbItem, item, nameof(item.House));
                // Here the third argument names the stored property and the fourth names the
                // incoming one, as in the phone-number call below. The stored Number is therefore
                // paired with the item's Order.
                changeLog.LoggedChange(dbItem, item, nameof(dbItem.Number), "Order");
                changeLog.LoggedChange(dbItem, item, nameof(item.Key));

                dbItem.EditedBy = requestorId;
                dbItem.EditedOn = DateTime.UtcNow;

                // Saving a student restores it: any recycled or archived state is cleared.
                dbItem.RecycledBy = null;
                dbItem.RecycledOn = null;
                dbItem.IsArchived = false;

                foreach (var address in item.Addresses)
                {
                    // An address matches only when all six fields are equal. So an edited address,
                    // for example with postcode 3000 changed to 3001, finds no match and is added
                    // as a new address, and the old one is removed by the loop below.
                    var dbAddress = dbItem.Person.PersonAddresses.FirstOrDefault(a => a.Address.Line1 == address.Line1 && a.Address.Line2 == address.Line2 && a.Address.City == address.City && a.Address.State == address.State && a.Address.Country == address.Country && a.Address.Postcode == address.Postcode)?.Address;
                    if (dbAddress == null)
                        dbItem.Person.PersonAddresses.Add(new PersonAddress { Address = new DBData.Primary.Model.Address { Line1 = address.Line1, Line2 = address.Line2, City = address.City, State = address.State, Country = address.Country, Postcode = address.Postcode, CreatedOn = DateTime.UtcNow, CreatedBy = requestorId, EditedOn = DateTime.UtcNow, EditedBy = requestorId } });
                    else
                    {
                        changeLog.LoggedChange(dbAddress, address, nameof(address.Line1));
                        changeLog.LoggedChange(dbAddress, address, nameof(address.Line2));
                        changeLog.LoggedChange(dbAddress, address, nameof(address.City));
                        changeLog.LoggedChange(dbAddress, address, nameof(address.State));
                        changeLog.LoggedChange(dbAddress, address, nameof(address.Country));
                        changeLog.LoggedChange(dbAddress, address, nameof(address.Postcode));

                        dbAddress.EditedBy = requestorId;
                        dbAddress.EditedOn = DateTime.UtcNow;
                        dbAddress.RecycledBy = null;
                        dbAddress.RecycledOn = null;
                    }
                }
                // Iterating over a copy lets entries be removed from the collection during the
                // loop. Newly added addresses match an incoming one and are kept.
                foreach (var dbAddress in dbItem.Person.PersonAddresses.ToArray())
                {
                    if (!item.Addresses.Any(a => dbAddress.Address.Line1 == a.Line1 && dbAddress.Address.Line2 == a.Line2 && dbAddress.Address.City == a.City && dbAddress.Address.State == a.State && dbAddress.Address.Country == a.Country && dbAddress.Address.Postcode == a.Postcode))
                    {
                        context.Addresses.Remove(dbAddress.Address);
                        dbItem.Person.PersonAddresses.Remove(dbAddress);
                    }
                }
                // If the item has no emails, this block is skipped and the loop below removes
                // every stored email for the person.
                if (item.Emails.Any())
                {
                    //Find the primary email address for linking to the site
                    var primaryEmail = item.Emails.FirstOrDefault(a => a.Primary) ?? item.Emails.First();

                    foreach (var email in item.Emails)
                    {
                        var dbEmail = dbItem.Person.PersonEmailAddresses.FirstOrDefault(a => a.EmailAddress.Address == email.Address)?.EmailAddress;
                        if (dbEmail == null)
                        {
                            // A primary address that is new to this person becomes both the
                            // username and the email of the linked authentication account.
                            if (email == primaryEmail && hasLinkedUser)
                            {
                                var user = authContext.Users.First(a => a.UserID == item.UserID);
                                user.Username = email.Address;
                                user.EmailAddress = email.Address;
                            }
                            dbItem.Person.PersonEmailAddresses.Add(new PersonEmailAddress { EmailAddress = new DBData.Primary.Model.EmailAddress { Address = email.Address, Primary = email == primaryEmail, CreatedOn = DateTime.UtcNow, CreatedBy = requestorId, EditedOn = DateTime.UtcNow, EditedBy = requestorId } });
                        }
                        else
                        {
                            // When the primary flag moves to an address that is already stored,
                            // it becomes both the username and email of the linked login.
                            if (email == primaryEmail && !dbEmail.Primary && hasLinkedUser)
                            {
                                var user = authContext.Users.First(a => a.UserID == item.UserID);
                                user.Username = email.Address;
                                user.EmailAddress = email.Address;
                            }

                            changeLog.LoggedChange(dbEmail, email, nameof(email.Address));
                            // Logs the Primary flag against the computed choice rather than the
                            // item's own flag, since an unflagged first email can still be the
                            // primary one.
                            changeLog.LoggedChange(dbEmail, nameof(email.Primary), email == primaryEmail);

                            dbEmail.EditedBy = requestorId;
                            dbEmail.EditedOn = DateTime.UtcNow;
                            dbEmail.RecycledBy = null;
                            dbEmail.RecycledOn = null;
                        }
                    }
                }
                // Emails are matched by address only, so any stored address missing from the
                // incoming list is deleted along with its link.
                foreach (var dbEmail in dbItem.Person.PersonEmailAddresses.ToArray())
                {
                    if (!item.Emails.Any(a => a.Address == dbEmail.EmailAddress.Address))
                    {
                        context.EmailAddresses.Remove(dbEmail.EmailAddress);
                        dbItem.Person.PersonEmailAddresses.Remove(dbEmail);
                    }
                }

                if (item.Numbers.Any())
                {
                    //Find the mobile number for linking to the site
                    var mobile = item.Numbers.FirstOrDefault(a => a.Type == Model.NORLAVEX_Number.NumberType.Mobile);
                    if (mobile != null && hasLinkedUser)
                    {
                        var user = authContext.Users.First(a => a.UserID == item.UserID);
                        user.MobileNumber = mobile.Number;
                    }

                    foreach (var number in item.Numbers)
                    {
                        var dbNumber = dbItem.Person.PersonNumbers.FirstOrDefault(a => a.Number.PhoneNumber == number.Number)?.Number;
                        if (dbNumber == null)
                        {
                            dbItem.Person.PersonNumbers.Add(new PersonNumber { Number = new DBData.Primary.Model.Number { Type = (int)number.Type, PhoneNumber = number.Number, CreatedOn = DateTime.UtcNow, CreatedBy = requestorId, EditedOn = DateTime.UtcNow, EditedBy = requestorId } });
                        }
                        else
                        {
                            changeLog.LoggedChange(dbNumber, nameof(number.Type), (int)number.Type);
                            changeLog.LoggedChange(dbNumber, number, nameof(dbNumber.PhoneNumber), nameof(number.Number));

                            dbNumber.EditedBy = requestorId;
                            dbNumber.EditedOn = DateTime.UtcNow;

                            dbNumber.RecycledBy = null;
                            dbNumber.RecycledOn = null;
                        }
                    }
                }
                foreach (var dbNumber in dbItem.Person.PersonNumbers.ToArray())
                {
                    if (!item.Numbers.Any(a => a.Number == dbNumber.Number.PhoneNumber))
                    {
                        context.Numbers.Remove(dbNumber.Number);
                        dbItem.Person.PersonNumbers.Remove(dbNumber);
                    }
                }

                // A login is created only when requested and the person has no non-deleted user. A
                // person who already has one keeps it unchanged.
                if (item.IsUser && !dbItem.Person.Users.Any(b => !b.IsDeleted))
                {
                    //This student wants a user account
                    var username = (item.Emails.FirstOrDefault(a => a.Primary) ?? item.Emails.First()).Address;
                    var mobile = item.Numbers.FirstOrDefault(a => a.Type == Model.NORLAVEX_Number.NumberType.Mobile)?.Number;

                    // An existing username fails the batch only when isNewUser is set. Otherwise
                    // no account is created for this student and the loop moves on.
                    if (await authContext.Users.AnyAsync(a => a.Username == username))
                    {
                        //Already exists
                        if (isNewUser) throw new InvalidInputException($"Each user must have a unique username: \"{username}\"");
                    }
                    else
                    {
                        // The account starts active and unlocked, with a new salt and a random
                        // GUID as its password, and is linked to this school.
                        var user = new DBData.Authentication.Model.User
                        {
                            Username = username,
                            EmailAddress = username,
                            MobileNumber = mobile,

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

                            Schools = new List<UserSchoolLink> { new UserSchoolLink { SchoolID = schoolId } }
                        };
                        // The primary-store user mirrors the username, password and salt and gets
                        // the roles loaded earlier. Its UserID is set only after the
                        // authentication save.
                        var user2 = new DBData.Primary.Model.User
                        {
                            Username = user.Username,
                            Password = user.Password,
                            PasswordSalt = user.PasswordSalt,
                            CreatedOn = DateTime.UtcNow,
                            CreatedBy = requestorId,
                            EditedOn = DateTime.UtcNow,
                            EditedBy = requestorId,
                            UserRole_Memberships = studentRoles.Select(a => new UserRole_Membership { UserRoleID = a.ID }).ToArray()
                        };
                        await authContext.Users.AddAsync(user);
                        dbItem.Person.Users.Add(user2);

                        personUsers.Add(user2, user);
                        studentUsers.Add(item, user);
                    }
                }
                else if (!item.IsUser && dbItem.Person.Users.Any(b => !b.IsDeleted) && isNewUser)
                {
                    //Delete user which is no longer needed, when adding a new student
                    foreach (var user in dbItem.Person.Users.Where(a => !a.IsDeleted).ToArray())
                    {
                        var authUser = await authContext.Users.FirstOrDefaultAsync(a => a.UserID == user.UserID);
                        authContext.Users.Remove(authUser);
                        foreach (var role in user.UserRole_Memberships.ToArray())
                            user.UserRole_Memberships.Remove(role);
                        user.IsDeleted = true;
                    }
                    // Clearing UserID means the returned item no longer points at the retired
                    // account.
                    item.UserID = null; //Scrap users if adding new student
                }

                changeSet.Add(changeLog);
            }

            // This save must come first because it assigns the UserID values that the two loops
            // below copy into the primary users and the returned items.
            await authContext.SaveChangesAsync();

            //Record the login entries in the primary context
            foreach (var links in personUsers)
                links.Key.UserID = (int)links.Value.UserID;
            //Update student links
            foreach (var links in studentUsers)
                links.Key.UserID = (int?)links.Value.UserID;

            //Save the log
            await Log.LogTypedChangeSet(Log.Operation.Edit, Log.DataType.Student, changeSet, requestorId, context);

            //Save changes again
            await context.SaveChangesAsync();
        }

        // Runs after both contexts are saved and disposed, with every incoming item, including
        // ones that were skipped above.
        await UpdateOrders(schoolId, requestorId, items);

        return items;
    }
}
