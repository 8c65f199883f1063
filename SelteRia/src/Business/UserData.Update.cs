/*
 * Updates a batch of existing users across the primary database, the authentication store and each
 * linked school's database, and returns the same items. After validating the whole batch, it loops
 * over each item and applies its changes to the stored records. Each item's profile fields,
 * contact details, roles and app access are written to the primary user, then copied onto the
 * authentication user. That user's school links are then synced, which creates or cleans up rows
 * in each school database. Each item's field changes are gathered into one change log, and the
 * authentication and primary contexts are saved only after every item is processed.
 */
using static SelteRia.Business.ImportExport;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Net.Mail;
using System.Threading.Tasks;
using SelteRia.DBData.Authentication;
using SelteRia.DBData.Authentication.Model;
using SelteRia.DBData.Primary;
using SelteRia.Logging;
using SelteRia.Model;
using ZenvaFen;
using ZenvaFen.Security;
using ZenvaFen.Security.Errors;
using User = SelteRia.Model.User;

namespace SelteRia.Business
{
   public partial class UserData
   {
      /// <summary>
      /// Returns the input sequence itself, not freshly loaded records, so callers see any
      /// normalisation applied in the loop (null WorkTitle and Title become empty strings). Items
      /// whose ID matches no live primary user are skipped without error.
      /// </summary>
      public static async Task<IEnumerable<User>> Update(IEnumerable<User> items, int schoolId, int requestorId)
      {
         // The "PasswordComplexity" setting for the school is read once per batch and is only used
         // when an item asks for a generated password.
         string securitySalt = await SettingsData.GetSetting(schoolId, "PasswordComplexity", requestorId);
         // The access check covers every item ID and is awaited before either database context is
         // opened.
         await DataAccessSecurity.CheckUserAccess(items.Select(a => a.ID), requestorId);

         // Collects one change set per processed item; it is handed to the logger only after the
         // loop finishes.
         var log = new TypedLogChangeSetCollection<User>();
         using (var pContext = new TDSContext(TDSContext.ConnectionType.Primary, false, true))
         {
            using (var aContext = await AuthContext.GetContext())
            {
               // The checks run in this order on the whole batch before any record is read. The
               // empty-username check must come before the email check, because ValidateEmail is
               // called on Username. A null FirstName or LastName reaches .Length and throws
               // NullReferenceException rather than InvalidInputException.
               if (items.Any(a => a.ID == 0)) throw new InvalidInputException("New records cannot be updated, they must be added");
               if (items.Any(a => string.IsNullOrEmpty(a.Username))) throw new InvalidInputException("Each user must have a username");
               if (items.Any(a => !a.Username.ValidateEmail())) throw new InvalidInputException("Each user must have a username");
               if (items.Any(a => a.FirstName.Length < 2)) throw new InvalidInputException("Each user must have a first name with at least 2 characters");
               if (items.Any(a => a.LastName.Length < 2)) throw new InvalidInputException("Each user must have a last name with at least 2 characters");

               var usernames = items.Select(a => a.Username).ToArray();
               if (usernames.GroupBy(a => a).Any(a => a.Count() > 1)) throw new InvalidInputException("Each user must have a unique username");
               // The batch is rejected if a stored auth user has one of these usernames and that
               // user's ID differs from the ID of the item giving that username.
               if ((await aContext.Users.Where(a => usernames.Contains(a.Username)).ToArrayAsync()).Any(a => items.Any(w => w.Username.Equals(a.Username, StringComparison.OrdinalIgnoreCase) && w.ID != a.UserID))) throw new InvalidInputException("Each user must have a unique username");

               // All role and app names are resolved in one query each rather than per item.
               // "Users" is added to the name set, and Union removes any duplicate of it.
               var roleNames = items.SelectMany(a => a.Roles).Distinct().Union(new[] { "Users" });
               var dbRoles = await pContext.UserRoles.Where(a => roleNames.Contains(a.Name)).ToArrayAsync();

               var appNames = items.SelectMany(a => a.Apps).Distinct();
               // Only apps belonging to the requesting school are loaded, so an app name that
               // exists only for another school is treated as unknown and dropped.
               var dbApps = await pContext.ClientSystems.Where(a => a.SchoolID == schoolId && appNames.Contains(a.Name)).ToArrayAsync();

               var ids = items.Select(a => a.ID).ToArray();
               // Every navigation read later in the loop is loaded eagerly here, because the loop
               // inspects and edits these collections in memory. Users that are recycled or
               // deleted are excluded, so an item pointing at one is skipped at the null check
               // below.
               var dbUsers = await pContext.Users.Include(a => a.Person).ThenInclude(a => a.PersonEmailAddresses).ThenInclude(a => a.EmailAddress).Include(a => a.Person).ThenInclude(a => a.PersonAddresses).ThenInclude(a => a.Address).Include(a => a.Person).ThenInclude(a => a.PersonNumbers).ThenInclude(a => a.Number).Include(a => a.Person).ThenInclude(a => a.Users).Include(a => a.Person).ThenInclude(a => a.Teachers).Include(a => a.Person).ThenInclude(a => a.Students).Include(a => a.Person).ThenInclude(a => a.SchoolPeople).Include(a => a.UserRole_Memberships).ThenInclude(a => a.UserRole).Include(a => a.UserSystemAccessUsers).ThenInclude(a => a.System).Where(a => !a.RecycledOn.HasValue && !a.IsDeleted && ids.Contains(a.UserID)).ToArrayAsync();
               foreach (var item in items)
               {
                  DBData.Primary.Model.User dbUser = dbUsers.FirstOrDefault(a => a.UserID == item.ID);
                  if (dbUser == null) continue;

                  // Null titles are replaced before logging and copying, so the stored value and
                  // the logged value are an empty string rather than null.
                  item.WorkTitle = item.WorkTitle ?? string.Empty;
                  item.Title = item.Title ?? string.Empty;

                  // The change set is labelled with "FirstName LastName" and keyed by the item ID.
                  // Each LoggedChange call records a field difference between the stored entity
                  // and the item.
                  var logChangeSet = new TypedLogChangeSet<User>(item.ID, item.FirstName + " " + item.LastName, item.ID.ToString(), item);
                  // Later steps read Username, Title, names, Gender, Status and WorkTitle back
                  // from dbUser and dbUser.Person to fill the authentication user, so these calls
                  // must come before that copy.
                  logChangeSet.LoggedChange(dbUser, item, "Username");
                  logChangeSet.LoggedChange(dbUser.Person, item, "Title");
                  logChangeSet.LoggedChange(dbUser.Person, item, "FirstName");
                  logChangeSet.LoggedChange(dbUser.Person, item, "MiddleName");
                  logChangeSet.LoggedChange(dbUser.Person, item, "LastName");
                  logChangeSet.LoggedChange(dbUser.Person, item, "Gender");
                  logChangeSet.LoggedChange(dbUser.Person, item, "Status", "Active");
                  logChangeSet.LoggedChange(dbUser, item, "WorkTitle");
                  // Edit stamps are set on every processed user, even when no field differs.
                  dbUser.EditedBy = requestorId;
                  dbUser.EditedOn = DateTime.UtcNow;
                  dbUser.RecycledBy = null;
                  dbUser.RecycledOn = null;

                  // A limited item leaves addresses, emails and phone numbers untouched, and it
                  // also leaves the authentication mobile number as it was.
                  if (!item.IsLimited)
                  {
                     foreach (var address in item.Addresses)
                     {
                        // Addresses are matched by ID against those already linked to the person.
                        // An ID that is not linked, including 0, produces a new address row and
                        // link instead of an update.
                        var dbAddress = dbUser.Person.PersonAddresses.FirstOrDefault(a => a.AddressID == address.ID)?.Address;
                        if (dbAddress == null)
                        {
                           // The new address is attached through the link entity, so it is
                           // inserted when the primary context is saved, with no explicit Add on
                           // the context.
                           dbUser.Person.PersonAddresses.Add(new DBData.Primary.Model.PersonAddress
                           {
                              Address = new DBData.Primary.Model.Address
                              {
                                 Line1 = address.Line1,
                                 Line2 = address.Line2,
                                 City = address.City,
                                 State = address.State,
                                 Country = address.Country,
                                 Postcode = address.Postcode,
                                 CreatedOn = DateTime.UtcNow,
                                 CreatedBy = requestorId,
                                 EditedOn = DateTime.UtcNow,
                                 EditedBy = requestorId
                              }
                           });
                        }
                        else
                        {
                           // An existing address is updated field by field, logged, and
                           // un-recycled by clearing its recycle stamps.
                           logChangeSet.LoggedChange(dbAddress, address, "Line1");
                           logChangeSet.LoggedChange(dbAddress, address, "Line2");
                           logChangeSet.LoggedChange(dbAddress, address, "City");
                           logChangeSet.LoggedChange(dbAddress, address, "State");
                           logChangeSet.LoggedChange(dbAddress, address, "Country");
                           logChangeSet.LoggedChange(dbAddress, address, "Postcode");
                           dbAddress.EditedBy = requestorId;
                           dbAddress.EditedOn = DateTime.UtcNow;
                           dbAddress.RecycledBy = null;
                           dbAddress.RecycledOn = null;
                        }
                     }
                     // The links are copied to an array first because the loop removes from the
                     // same collection, which would otherwise break enumeration. Any stored
                     // address whose ID is not in the item's list is deleted, together with its
                     // link.
                     foreach (var dbAddress in dbUser.Person.PersonAddresses.ToArray())
                     {
                        if (!item.Addresses.Any(a => a.ID == dbAddress.AddressID))
                        {
                           pContext.Addresses.Remove(dbAddress.Address);
                           dbUser.Person.PersonAddresses.Remove(dbAddress);
                        }
                     }

                     // An empty email list skips adding and updating, but the removal loop below
                     // still runs, so every stored email for the person is deleted.
                     if (item.Emails.Any())
                     {
                        // Exactly one email in the item list is treated as primary: the first one
                        // flagged Primary, else the first in the list. For [a(false), b(true),
                        // c(true)] only b is stored as primary, and c is saved with Primary false.
                        // The comparison is by reference.
                        var primaryEmail = item.Emails.FirstOrDefault(a => a.Primary) ?? item.Emails.First();
                        foreach (var email in item.Emails)
                        {
                           var dbEmail = dbUser.Person.PersonEmailAddresses.FirstOrDefault(a => a.EmailAddressID == email.ID)?.EmailAddress;
                           if (dbEmail == null)
                           {
                              dbUser.Person.PersonEmailAddresses.Add(new DBData.Primary.Model.PersonEmailAddress
                              {
                                 EmailAddress = new DBData.Primary.Model.EmailAddress
                                 {
                                    Address = email.Address,
                                    Primary = email == primaryEmail,
                                    CreatedOn = DateTime.UtcNow,
                                    CreatedBy = requestorId,
                                    EditedOn = DateTime.UtcNow,
                                    EditedBy = requestorId
                                 }
                              });
                           }
                           else
                           {
                              logChangeSet.LoggedChange(dbEmail, email, "Address");
                              // Primary is logged against a computed value rather than an item
                              // property, because it is derived from primaryEmail.
                              logChangeSet.LoggedChange(dbEmail, "Primary", email == primaryEmail);
                              dbEmail.EditedBy = requestorId;
                              dbEmail.EditedOn = DateTime.UtcNow;
                              dbEmail.RecycledBy = null;
                              dbEmail.RecycledOn = null;
                           }
                        }
                     }
                     // Same pruning as for addresses: any linked email whose ID is absent from the
                     // item's list is removed from both the table and the person's links.
                     foreach (var dbEmail in dbUser.Person.PersonEmailAddresses.ToArray())
                     {
                        if (!item.Emails.Any(a => a.ID == dbEmail.EmailAddressID))
                        {
                           pContext.EmailAddresses.Remove(dbEmail.EmailAddress);
                           dbUser.Person.PersonEmailAddresses.Remove(dbEmail);
                        }
                     }

                     // Numbers follow the email pattern without a primary flag. The enum Type is
                     // stored and compared as its int value.
                     if (item.Numbers.Any())
                     {
                        foreach (var number in item.Numbers)
                        {
                           var dbNumber = dbUser.Person.PersonNumbers.FirstOrDefault(a => a.NumberID == number.ID)?.Number;
                           if (dbNumber == null)
                           {
                              dbUser.Person.PersonNumbers.Add(new DBData.Primary.Model.PersonNumber
                              {
                                 Number = new DBData.Primary.Model.Number
                                 {
                                    Type = (int)number.Type,
                                    PhoneNumber = number.Number,
                                    CreatedOn = DateTime.UtcNow,
                                    CreatedBy = requestorId,
                                    EditedOn = DateTime.UtcNow,
                                    EditedBy = requestorId
                                 }
                              });
                           }
                           else
                           {
                              logChangeSet.LoggedChange(dbNumber, "Type", (int)number.Type);
                              logChangeSet.LoggedChange(dbNumber, number, "PhoneNumber", "Number");
                              dbNumber.EditedBy = requestorId;
                              dbNumber.EditedOn = DateTime.UtcNow;
                              dbNumber.RecycledBy = null;
                              dbNumber.RecycledOn = null;
                           }
                        }
                     }
                     // A stored number not listed in the item is deleted, so an empty Numbers list
                     // removes all of the person's numbers.
                     foreach (var dbNumber in dbUser.Person.PersonNumbers.ToArray())
                     {
                        if (!item.Numbers.Any(a => a.ID == dbNumber.NumberID))
                        {
                           pContext.Numbers.Remove(dbNumber.Number);
                           dbUser.Person.PersonNumbers.Remove(dbNumber);
                        }
                     }
                  }

                  // Role names that have no stored role are ignored. The memberships then match
                  // exactly the listed roles that exist: missing ones are added, and any others
                  // are removed by the loop that follows.
                  var roles = dbRoles.Where(a => item.Roles.Contains(a.Name)).ToArray();
                  foreach (var role in roles)
                  {
                     if (!dbUser.UserRole_Memberships.Any(a => a.UserRoleID == role.ID)) dbUser.UserRole_Memberships.Add(new DBData.Primary.Model.UserRole_Membership { UserRoleID = role.ID });
                  }
                  foreach (var dbRole in dbUser.UserRole_Memberships.ToArray())
                  {
                     if (!roles.Any(a => a.ID == dbRole.UserRoleID)) dbUser.UserRole_Memberships.Remove(dbRole);
                  }

                  // App access is synced the same way as roles, using only apps of this school.
                  // Access to a system whose name is absent from item.Apps is removed.
                  var apps = dbApps.Where(a => item.Apps.Contains(a.Name)).ToArray();
                  foreach (var app in apps)
                  {
                     if (!dbUser.UserSystemAccessUsers.Any(a => a.SystemID == app.ID)) dbUser.UserSystemAccessUsers.Add(new DBData.Primary.Model.UserSystemAccess { SystemID = app.ID });
                  }
                  foreach (var dbApp in dbUser.UserSystemAccessUsers.ToArray())
                  {
                     if (!apps.Any(a => a.ID == dbApp.SystemID)) dbUser.UserSystemAccessUsers.Remove(dbApp);
                  }

                  // The authentication user is loaded per item with its school links, which the
                  // school sync below reads and edits.
                  DBData.Authentication.Model.User dbAuthUser = await aContext.Users.Include(a => a.Schools).FirstOrDefaultAsync(a => a.UserID == item.ID);
                  // The password changes only when a new one is generated or supplied, and
                  // GeneratePassword takes precedence over Password. The current hash and salt are
                  // pushed into the history first, so the previous value is kept.
                  if (item.GeneratePassword || !string.IsNullOrEmpty(item.Password))
                  {
                     dbAuthUser.PasswordHistory.Add(new UserPasswordHistory { Password = dbAuthUser.Password, PasswordSalt = dbAuthUser.PasswordSalt, CreatedOn = DateTime.UtcNow });
                     if (item.GeneratePassword) dbAuthUser.Password = Security.HashPassword(Security.GenerateRandomPassword(securitySalt), dbUser.PasswordSalt, AuthenticationData.SystemSalt);
                     else if (!string.IsNullOrEmpty(item.Password)) dbAuthUser.Password = Security.HashPassword(item.Password, dbAuthUser.PasswordSalt, AuthenticationData.SystemSalt);
                     // History is trimmed oldest-first to at most five entries. With five stored
                     // entries plus the one just added, the oldest by CreatedOn is removed, which
                     // leaves five.
                     while (dbAuthUser.PasswordHistory.Count > 5)
                     {
                        var dbOldestPasswordHistory = dbAuthUser.PasswordHistory.OrderBy(a => a.CreatedOn).FirstOrDefault();
                        dbAuthUser.PasswordHistory.Remove(dbOldestPasswordHistory);
                     }
                  }
                  // The username doubles as the authentication email address, which is why the
                  // batch validates usernames as email addresses.
                  dbAuthUser.Username = dbUser.Username;
                  dbAuthUser.EmailAddress = dbUser.Username;

                  dbAuthUser.Title = dbUser.Person.Title;
                  dbAuthUser.WorkTitle = dbUser.WorkTitle;
                  dbAuthUser.FirstName = dbUser.Person.FirstName;
                  dbAuthUser.MiddleName = dbUser.Person.MiddleName;
                  dbAuthUser.LastName = dbUser.Person.LastName;
                  dbAuthUser.Gender = dbUser.Person.Gender;
                  // The first number of type Mobile becomes the mobile number. If there is none,
                  // the mobile number is set to null.
                  if (!item.IsLimited) dbAuthUser.MobileNumber = item.Numbers.FirstOrDefault(a => a.Type == Model.NORLAVEX_Number.NumberType.Mobile)?.Number;
                  // A null Status on the person is stored as inactive.
                  dbAuthUser.Active = dbUser.Person.Status ?? false;

                  // Only schools not yet linked are provisioned. A school already in the links is
                  // skipped entirely, so its database is not touched in this loop.
                  foreach (var school in item.Schools)
                  {
                     if (dbAuthUser.Schools.Any(a => a.SchoolID == school)) continue;
                     dbAuthUser.Schools.Add(new UserSchoolLink { SchoolID = school });

                     // Each school has its own database, found by name in the authentication
                     // store. Its context is saved inside this loop, so these writes are committed
                     // before the authentication and primary contexts are saved at the end.
                     string database = await aContext.Schools.Where(w => w.SchoolID == school).Select(s => s.Database).FirstOrDefaultAsync();
                     using (var sContext = new TDSContext(database, false, true))
                     {
                        // This lookup has no recycled or deleted filter, so a soft-deleted or
                        // recycled school user is found and handled below.
                        var dbSchoolUser = await sContext.Users.Include(a => a.Person).ThenInclude(a => a.PersonEmailAddresses).ThenInclude(a => a.EmailAddress).Where(a => a.UserID == item.ID).FirstOrDefaultAsync();
                        // This reads the primary email from the primary user's in-memory links, so
                        // an email added earlier in this call is included.
                        var schoolPrimaryEmail = dbUser.Person.PersonEmailAddresses.FirstOrDefault(a => a.EmailAddress.Primary)?.EmailAddress;
                        // The school's global "Users" role has SchoolID 0. If it is absent,
                        // FirstOrDefaultAsync yields 0 as the role ID.
                        var userRoleId = (await sContext.UserRoles.Where(a => a.SchoolID == 0 && a.Name == "Users").Select(a => a.ID).FirstOrDefaultAsync());
                        if (dbSchoolUser == null)
                        {
                           // The school copy reuses the authentication UserID and the current
                           // password hash and salt, which include any change made above. It
                           // carries only primary emails and one SchoolPerson link for this
                           // school.
                           var newDbUser = new DBData.Primary.Model.User()
                           {
                              UserID = (int)dbAuthUser.UserID,
                              Username = dbAuthUser.Username,
                              Password = dbAuthUser.Password,
                              PasswordSalt = dbAuthUser.PasswordSalt,
                              Person = new DBData.Primary.Model.Person()
                              {
                                 Title = item.Title,
                                 FirstName = item.FirstName,
                                 MiddleName = item.MiddleName,
                                 LastName = item.LastName,
                                 Gender = item.Gender,
                                 PersonEmailAddresses = dbUser.Person.PersonEmailAddresses.Where(a => a.EmailAddress.Primary).Select(a => a).ToList(),
                                 SchoolPeople = new List<DBData.Primary.Model.SchoolPerson>(1) { new DBData.Primary.Model.SchoolPerson() { SchoolID = (int)school } },
                                 CreatedOn = DateTime.UtcNow,
                                 CreatedBy = requestorId,
                                 EditedOn = DateTime.UtcNow,
                                 EditedBy = requestorId
                              },
                              CreatedOn = DateTime.UtcNow,
                              CreatedBy = requestorId,
                              EditedOn = DateTime.UtcNow,
                              EditedBy = requestorId
                           };
                           // The user is saved before the membership is added, so the user row
                           // exists when the membership that references its UserID is inserted.
                           await sContext.Users.AddAsync(newDbUser);
                           await sContext.SaveChangesAsync();

                           await sContext.UserRole_Memberships.AddAsync(new DBData.Primary.Model.UserRole_Membership()
                           {
                              UserID = (int)dbAuthUser.UserID,
                              UserRoleID = userRoleId
                           });

                           await sContext.SaveChangesAsync();

                           continue;
                        }

                        // Finding a deleted school user aborts the whole batch with a plain
                        // Exception. Writes already saved to earlier school databases stay, and
                        // the authentication and primary contexts are never saved.
                        if (dbSchoolUser.IsDeleted) throw new Exception($"The User Id ({dbSchoolUser?.UserID}) has been deleted.");
                        // Recycling is detected by RecycledBy, and restoring clears both recycle
                        // stamps and marks the edit.
                        if (dbSchoolUser.RecycledBy.HasValue)
                        {
                           dbSchoolUser.RecycledOn = null;
                           dbSchoolUser.RecycledBy = null;
                           dbSchoolUser.EditedOn = DateTime.UtcNow;
                           dbSchoolUser.EditedBy = requestorId;
                        }
                        // Only the primary email is pushed to an existing school user. It is added
                        // if the school user has none, and overwritten only when the address text
                        // differs.
                        if (schoolPrimaryEmail != null)
                        {
                           var dbEmail = dbSchoolUser.Person.PersonEmailAddresses.FirstOrDefault(a => a.EmailAddress.Primary)?.EmailAddress;
                           if (dbEmail == null) dbSchoolUser.Person.PersonEmailAddresses.Add(new DBData.Primary.Model.PersonEmailAddress { EmailAddress = new DBData.Primary.Model.EmailAddress() { Address = schoolPrimaryEmail.Address, Primary = schoolPrimaryEmail.Primary, CreatedOn = DateTime.UtcNow, CreatedBy = requestorId, EditedOn = DateTime.UtcNow, EditedBy = requestorId } });
                           else if (dbEmail.Address != schoolPrimaryEmail.Address)
                           {
                              dbEmail.Address = schoolPrimaryEmail.Address;
                              dbEmail.Primary = schoolPrimaryEmail.Primary;
                              dbEmail.EditedBy = requestorId;
                              dbEmail.EditedOn = DateTime.UtcNow;
                           }
                        }
                        // The school membership row is added if missing, matched on this school
                        // and the school user's PersonID.
                        var teacherExists = await sContext.SchoolPeople.AnyAsync(a => a.SchoolID == (int)school && a.PersonID == dbSchoolUser.PersonID);
                        if (!teacherExists)
                        {
                           await sContext.SchoolPeople.AddAsync(new DBData.Primary.Model.SchoolPerson { SchoolID = (int)school, PersonID = dbSchoolUser.PersonID });
                        }

                        await sContext.SaveChangesAsync();
                     }
                  }

                  // Each link for a school no longer listed is dropped. The user's SchoolPeople
                  // rows in that school's database are deleted and saved at once; the user row
                  // itself is not deleted.
                  foreach (var school in dbAuthUser.Schools.ToArray())
                  {
                     if (item.Schools.Any(a => a == school.SchoolID)) continue;
                     dbAuthUser.Schools.Remove(school);

                     //Remove SchoolPerson AKA SchoolUser when they remove a school from the schools in Users Tab
                     var dbSchool = aContext.Schools.Where(w => w.SchoolID == school.SchoolID).Select(s => s.Database).FirstAsync().Result;
                     using (var sContext = new TDSContext(dbSchool, false, false))
                     {
                        var schoolPeopleList = sContext.SchoolPeople;
                        // SchoolPeople is joined to Users on PersonID so that rows can be found by
                        // the item's user ID. Only rows for the school being unlinked are
                        // selected.
                        var matchingList = await sContext.SchoolPeople.Join(sContext.Users, a => a.PersonID, b => b.PersonID, (a, b) => new { a, b })
                           .Where(a => a.b.UserID == item.ID && a.a.SchoolID == school.SchoolID).Select(a => a.a).ToArrayAsync();

                        schoolPeopleList.RemoveRange(matchingList);
                        await sContext.SaveChangesAsync();
                     }
                  }
                  // A MultiSiteUsers row exists exactly when the user is linked to more than one
                  // school, counting links added or removed above. With two links a missing row is
                  // added; dropping to one removes it.
                  var multiSiteUser = await aContext.MultiSiteUsers.FirstOrDefaultAsync(a => a.UserID == item.ID);
                  if (dbAuthUser.Schools.Count() > 1 && multiSiteUser == null) await aContext.MultiSiteUsers.AddAsync(new MultiSiteUser { UserID = item.ID });
                  else if (dbAuthUser.Schools.Count() <= 1 && multiSiteUser != null) aContext.MultiSiteUsers.Remove(multiSiteUser);

                  // A teacher record is created only when a code is given and the person has none.
                  // A code given for an existing teacher leaves that teacher's code unchanged. An
                  // empty code deletes every teacher record of the person.
                  if (!string.IsNullOrEmpty(item.TeacherCode) && !dbUser.Person.Teachers.Any())
                  {
                     // The uniqueness check is made against the requesting school before the
                     // teacher is built, and a clash aborts the batch.
                     if (await TeacherCodeInUse(item.TeacherCode, 0, schoolId)) throw new InvalidInputException("Each teacher must have a unique code");
                     // The new teacher is linked to the requesting school only, and every numeric
                     // load and limit field starts at 0.
                     dbUser.Person.Teachers = new List<DBData.Primary.Model.Teacher>(1)
                        {
                           new DBData.Primary.Model.Teacher
                           {
                              Code = item.TeacherCode,
                              ProposedLoad = 0,
                              ActualLoad = 0,
                              CycleLimit = 0,
                              OverallLimit = 0,
                              ProposedAllotment = 0,
                              DaysUnavailable = 0,
                              PeriodsUnavailable = 0,
                              MaxYDLoad = 0,
                              FinalLoad = 0,
                              Priority = 0,
                              Uncounted = 0,
                              PeriodsOff = false,
                              ConsecutivePeriods = false,
                              Eligible = false,
                              Key = new Guid(),
                              Number = 0,
                              Order = 0,
                              SchoolTeachers = new List<DBData.Primary.Model.SchoolTeacher>(1)
                              {
                                 new DBData.Primary.Model.SchoolTeacher
                                 {
                                    SchoolID = schoolId
                                 }
                              },
                              CreatedOn = DateTime.UtcNow,
                              CreatedBy = requestorId,
                              EditedOn = DateTime.UtcNow,
                              EditedBy = requestorId
                           }
                        };
                  }
                  else if (string.IsNullOrEmpty(item.TeacherCode) && dbUser.Person.Teachers.Any())
                  {
                     var teachers = dbUser.Person.Teachers.ToArray();
                     foreach (var teacher in teachers)
                     {
                        dbUser.Person.Teachers.Remove(teacher);
                        pContext.Teachers.Remove(teacher);
                     }
                  }

                  // Student records follow the teacher rules: created only when a code is given
                  // and none exists, never recoded, and all removed when the code is empty.
                  if (!string.IsNullOrEmpty(item.StudentCode) && !dbUser.Person.Students.Any())
                  {
                     // A student code clash in the requesting school aborts the batch before the
                     // student is attached.
                     if (await StudentCodeInUse(item.StudentCode, 0, schoolId)) throw new InvalidInputException("Each student must have a unique code");
                     dbUser.Person.Students = new List<DBData.Primary.Model.Student>(1)
                        {
                           new DBData.Primary.Model.Student
                           {
                              Code = item.StudentCode,
                              BOSCode = "",
                              YearLevel = "",
                              RollClass = "",
                              HomeGroup = "",
                              House = "",
                              UnitsToAssign = 0,
                              UnitCutoff = 0,
                              AllowGenderBreaches = false,
                              AllowMinPreferenceBreaches = false,
                              AllowPrerequisiteBreaches = false,
                              AllowUnitBreaches = false,
                              Key = new Guid(),
                              Number = 0,
                              SchoolStudents = new List<DBData.Primary.Model.SchoolStudent>(1)
                              {
                                 new DBData.Primary.Model.SchoolStudent
                                 {
                                    SchoolID = schoolId
                                 }
                              },
                              CreatedOn = DateTime.UtcNow,
                              CreatedBy = requestorId,
                              EditedOn = DateTime.UtcNow,
                              EditedBy = requestorId
                           }
                        };
                  }
                  else if (string.IsNullOrEmpty(item.StudentCode) && dbUser.Person.Students.Any())
                  {
                     var students = dbUser.Person.Students.ToArray();
                     foreach (var student in students)
                     {
                        dbUser.Person.Students.Remove(student);
                        pContext.Students.Remove(student);
                     }
                  }

                  // Items skipped because no live primary user matched add nothing to the log.
                  log.Add(logChangeSet);
               }

               // The authentication store is saved first. The change log is then written with the
               // primary context, before that context is saved.
               await aContext.SaveChangesAsync();
               await Log.LogTypedChangeSet(Log.Operation.Edit, Log.DataType.User, log, requestorId, pContext); //So username changes get captured
               await pContext.SaveChangesAsync();
            }
         }
         // The returned items are the caller's own objects, with null titles already replaced by
         // empty strings.
         return items;
      }
   }
}
