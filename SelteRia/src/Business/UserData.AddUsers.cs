/*
 * Finds users of one school by username, teacher code or student code, and creates new users in
 * two stores. Each lookup reads matching user IDs from the primary database, then passes them to
 * GetUserList, which builds the returned objects. AddUsers checks the whole batch first and loads
 * the needed role and app rows once. For each item it saves an authentication record, then a
 * primary record whose UserID is copied from the authentication one. After the loop, generated IDs
 * are copied back onto the caller's objects, which are logged and returned.
 */
namespace SelteRia.Business
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using DBData.Authentication;
    using Microsoft.EntityFrameworkCore;
    using SelteRia.Logging;
    using SelteRia.Model;
    using ZenvaFen;
    using ZenvaFen.Security;
    using ZenvaFen.Security.Errors;

    /// <summary>
    /// Provides methods for managing user data.
    /// </summary>
    public partial class UserData
    {
        /// <summary>
        /// Retrieves a list of users by their usernames.
        /// </summary>
        /// <param name="usernames">The usernames of the users to retrieve.</param>
        /// <param name="schoolId">The ID of the school the users belong to.</param>
        /// <param name="requestorId">The ID of the user making the request.</param>
        /// <returns>An enumerable collection of User objects.</returns>
        public async static Task<IEnumerable<User>> GetUserListByUsernames(IEnumerable<string> usernames, int schoolId, int requestorId)
        {
            // Only the selected IDs leave this query, so the Include chain does not affect what is
            // returned.
            using (var ctx = new DBData.Primary.TDSContext(DBData.Primary.TDSContext.ConnectionType.Primary, false, true))
            {
                // A username matches only when the user's person is linked to the given school.
                // Unknown usernames, or users from other schools, add no ID, so the result can be
                // shorter than the input.
                var userIds = await ctx.Users
                    .Include(a => a.Person)
                    .ThenInclude(a => a.SchoolPeople)
                    .Where(a => usernames.Contains(a.Username) && a.Person.SchoolPeople.Any(b => b.SchoolID == schoolId))
                    .Select(a => (long)a.UserID)
                    .ToArrayAsync();
                // The IDs are already in an array, so GetUserList works from that array and not
                // from this query.
                return await GetUserList(userIds, requestorId);
            }
        }

        /// <summary>
        /// Retrieves a list of users based on their teacher codes.
        /// </summary>
        /// <param name="teacherCodes">The teacher codes to search for.</param>
        /// <param name="schoolId">The ID of the school.</param>
        /// <param name="requestorId">The ID of the requestor.</param>
        /// <returns>An enumerable collection of User objects.</returns>
        public async static Task<IEnumerable<User>> GetUserListByTeacherCodes(IEnumerable<string> teacherCodes, int schoolId, int requestorId)
        {
            // The context is built with the same arguments as in the username lookup.
            using (var ctx = new DBData.Primary.TDSContext(DBData.Primary.TDSContext.ConnectionType.Primary, false, true))
            {
                // A user matches when any of their teacher records has one of the codes and is
                // linked to the school. The query runs over Users, so a user with several matching
                // teacher records still yields one ID.
                var userIds = await ctx.Users
                    .Include(a => a.Person)
                    .ThenInclude(a => a.Teachers)
                    .ThenInclude(a => a.SchoolTeachers)
                    .Where(a => a.Person.Teachers.Any(b => teacherCodes.Contains(b.Code) && b.SchoolTeachers.Any(c => c.SchoolID == schoolId)))
                    .Select(a => (long)a.UserID)
                    .ToArrayAsync();
                // An empty code list matches no teacher, so GetUserList receives an empty array.
                return await GetUserList(userIds, requestorId);
            }
        }

        /// <summary>
        /// Retrieves a list of users who are students with the specified student codes.
        /// </summary>
        /// <param name="studentCodes">The student codes to filter by.</param>
        /// <param name="schoolId">The ID of the school.</param>
        /// <param name="requestorId">The ID of the current user making the request.</param>
        /// <returns>An enumerable collection of User objects representing the users who are students with the specified student codes.</returns>
        public async static Task<IEnumerable<User>> GetUserListByStudentCodes(IEnumerable<string> studentCodes, int schoolId, int requestorId)
        {
            // The context is built with the same arguments as in the other lookups.
            using (var ctx = new DBData.Primary.TDSContext(DBData.Primary.TDSContext.ConnectionType.Primary, false, true))
            {
                // A user matches when any of their student records has one of the codes and is
                // linked to the school. A user with several matching student records still yields
                // one ID.
                var userIds = await ctx.Users
                    .Include(a => a.Person)
                    .ThenInclude(a => a.Students)
                    .ThenInclude(a => a.SchoolStudents)
                    .Where(a => a.Person.Students.Any(b => studentCodes.Contains(b.Code) && b.SchoolStudents.Any(c => c.SchoolID == schoolId)))
                    .Select(a => (long)a.UserID)
                    .ToArrayAsync();
                // The returned users come from GetUserList, built from the matched IDs.
                return await GetUserList(userIds, requestorId);
            }
        }

        /// <summary>
        /// Adds the specified users.
        /// </summary>
        /// <param name="items">The users to be added.</param>
        /// <param name="schoolId">The ID of the school.</param>
        /// <param name="requestorId">The ID of the requestor.</param>
        /// <returns>The added users.</returns>
        public async static Task<IEnumerable<Model.User>> AddUsers(IEnumerable<Model.User> items, int schoolId, int requestorId)
        {
            // The complexity setting is read before any validation. It is used only for items that
            // arrive without a password.
            var passwordConfig = await SettingsData.GetSetting(schoolId, "PasswordComplexity", requestorId);
            using (var ctx = new DBData.Primary.TDSContext(DBData.Primary.TDSContext.ConnectionType.Primary, false, true))
            {
                using (var ctx2 = new AuthContext())
                {
                    // Every item is checked by these guards before anything is written, so a
                    // failure here stores no users.
                    if (items.Any(a => a.IsLimited)) throw new InvalidInputException("Limited records cannot be inserted, they are only intended for updates");
                    if (items.Any(a => a.ID > 0)) throw new InvalidInputException("Existing records cannot be added, they must be updated");
                    if (items.Any(a => string.IsNullOrEmpty(a.Username))) throw new InvalidInputException("Each user must have a username");
                    // The username is also stored as the email address of the authentication
                    // record, so it must pass email validation. Its error message matches the one
                    // for an empty username.
                    if (items.Any(a => !UtilityMethods.ValidateEmail(a.Username))) throw new InvalidInputException("Each user must have a username");
                    // A one-letter first name such as "A" has length 1 and fails this check.
                    if (items.Any(a => a.FirstName.Length < 2)) throw new InvalidInputException("Each user must have a first name with at least 2 characters");
                    if (items.Any(a => a.LastName.Length < 2)) throw new InvalidInputException("Each user must have a last name with at least 2 characters");
                    var usernames = items.Select(a => a.Username).ToArray();
                    if (usernames.GroupBy(a => a).Any(a => a.Count() > 1)) throw new InvalidInputException("Each user must have a unique username");
                    // This checks the batch's usernames against users already held in the
                    // authentication store.
                    if (await ctx2.Users.AnyAsync(a => usernames.Contains(a.Username))) throw new InvalidInputException("Each user must have a unique username");
                    var results = new Dictionary<Model.User, DBData.Primary.Model.User>();
                    var users = new Dictionary<DBData.Primary.Model.User, DBData.Authentication.Model.User>();
                    // The role names from all items, plus "Users", are gathered so that every role
                    // row can be loaded in one query. Union removes repeats.
                    var roleNames = items
                        .SelectMany(a => a.Roles)
                        .Distinct()
                        .Union(new[] {"Users"});
                    // An item with null Apps contributes no names here, rather than throwing.
                    var appNames = items
                        .SelectMany(a => a.Apps ?? new List<string>())
                        .Distinct();
                    // Roles are matched by name only. Apps are also limited to this school, so an
                    // app name defined only for another school is not found.
                    var allRoles = await ctx.UserRoles
                        .Where(a => roleNames.Contains(a.Name))
                        .ToArrayAsync();
                    // Apps are loaded once here and filtered per item inside the loop.
                    var allApps = await ctx.ClientSystems
                        .Where(a => a.SchoolID == schoolId && appNames.Contains(a.Name))
                        .ToArrayAsync();
                    foreach (var item in items)
                    {
                        // When no password is given, a random one is made from the complexity
                        // setting. The chosen password is then replaced by its hash.
                        var password = string.IsNullOrEmpty(item.Password) ? ZenvaFen.Security.Security.GenerateRandomPassword(passwordConfig) : item.Password;
                        // Each user gets a new salt. The hash combines the password, this salt and
                        // the system salt, and both stores receive the same hash and salt.
                        var passwordSalt = ZenvaFen.Security.Security.GetNewUserSalt();
                        password = ZenvaFen.Security.Security.HashPassword(password, passwordSalt, AuthenticationData.SystemSalt);
                        // The Schools list is the item's schools united with schoolId, so the
                        // given school is always linked exactly once.
                        var authUser = new DBData.Authentication.Model.User
                        {
                            Username = item.Username,
                            EmailAddress = item.Username,
                            Title = item.Title,
                            WorkTitle = item.WorkTitle,
                            FirstName = item.FirstName,
                            MiddleName = item.MiddleName,
                            LastName = item.LastName,
                            Gender = item.Gender,
                            Password = password,
                            PasswordSalt = passwordSalt,
                            FailAttempts = 0,
                            Active = item.Active,
                            Locked = false,
                            ProfilePicture = item.ProfilePicture,
                            Schools = item.Schools.Union(new long[] { schoolId }).Select(b => new DBData.Authentication.Model.UserSchoolLink
                            {
                                SchoolID = b
                            }).ToArray()
                        };
                        // Each user is given the loaded roles named on the item plus "Users".
                        // Names with no role row are dropped without an error.
                        var userRoles = allRoles.Where(a => item.Roles
                            .Union(new[] {"Users"})
                            .Contains(a.Name))
                            .ToArray();
                        // An item with null Apps gets no system access rows.
                        var userApps = allApps.Where(a => item.Apps != null && item.Apps
                            .Contains(a.Name))
                            .ToArray();
                        // The primary record mirrors the authentication record. A null WorkTitle
                        // is stored as an empty string.
                        var primaryUser = new DBData.Primary.Model.User
                        {
                            Username = authUser.Username,
                            WorkTitle = item.WorkTitle ?? string.Empty,
                            Password = authUser.Password,
                            PasswordSalt = authUser.PasswordSalt,
                            Person = new DBData.Primary.Model.Person
                            {
                                Status = item.Active,
                                Title = item.Title,
                                FirstName = item.FirstName,
                                MiddleName = item.MiddleName,
                                LastName = item.LastName,
                                Gender = item.Gender,
                                PersonAddresses = item.Addresses.Select(a => new DBData.Primary.Model.PersonAddress
                                {
                                    Address = new DBData.Primary.Model.Address
                                    {
                                        Line1 = a.Line1,
                                        Line2 = a.Line2,
                                        City = a.City,
                                        State = a.State,
                                        Country = a.Country,
                                        Postcode = a.Postcode,
                                        CreatedOn = DateTime.UtcNow,
                                        CreatedBy = requestorId,
                                        EditedOn = DateTime.UtcNow,
                                        EditedBy = requestorId
                                    }
                                }).ToList(),
                                PersonEmailAddresses = item.Emails.Select(a => new DBData.Primary.Model.PersonEmailAddress
                                {
                                    EmailAddress = new DBData.Primary.Model.EmailAddress
                                    {
                                        Address = a.Address,
                                        Primary = a.Primary,
                                        CreatedOn = DateTime.UtcNow,
                                        CreatedBy = requestorId,
                                        EditedOn = DateTime.UtcNow,
                                        EditedBy = requestorId
                                    }
                                }).ToList(),
                                PersonNumbers = item.Numbers.Select(a => new DBData.Primary.Model.PersonNumber
                                {
                                    Number = new DBData.Primary.Model.Number
                                    {

                                        Type = (int)a.Type,
                                        PhoneNumber = a.Number,
                                        CreatedOn = DateTime.UtcNow,
                                        CreatedBy = requestorId,
                                        EditedOn = DateTime.UtcNow,
                                        EditedBy = requestorId
                                    }
                                }).ToList(),
                                SchoolPeople = new List<DBData.Primary.Model.SchoolPerson>
                                {
                                    new DBData.Primary.Model.SchoolPerson
                                    {
                                        // The new person is linked to the school the batch is
                                        // added for.
                                        SchoolID = schoolId
                                    }
                                },
                                CreatedOn = DateTime.UtcNow,
                                CreatedBy = requestorId,
                                EditedOn = DateTime.UtcNow,
                                EditedBy = requestorId
                            },
                            CreatedOn = DateTime.UtcNow,
                            CreatedBy = requestorId,
                            EditedOn = DateTime.UtcNow,
                            EditedBy = requestorId,
                            UserSystemAccessUsers = userApps.Select(a => new DBData.Primary.Model.UserSystemAccess
                            {
                                SystemID = a.ID
                            }).ToArray(),
                            UserRole_Memberships = userRoles.Select(a => new DBData.Primary.Model.UserRole_Membership
                            {
                                UserRoleID = a.ID
                            }).ToArray()
                        };
                        // A teacher record is created only when a teacher code is given.
                        if (!string.IsNullOrEmpty(item.TeacherCode))
                        {
                            // This check runs inside the loop, after earlier items have been
                            // committed. A clash here stops the batch, but users already saved
                            // stay stored.
                            if(await TeacherCodeInUse(item.TeacherCode, 0, schoolId)) throw new InvalidInputException("Each teacher must have a unique code");
                            // Load, limit and flag fields start at zero or false, and Key stays
                            // Guid.Empty.
                            primaryUser.Person.Teachers = new List<DBData.Primary.Model.Teacher>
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
                                    Key = Guid.Empty,
                                    Number = 0,
                                    Order = 0,
                                    SchoolTeachers = new List<DBData.Primary.Model.SchoolTeacher>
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
                        // A student record is created only when a student code is given. A user
                        // can get both a teacher and a student record.
                        if (!string.IsNullOrEmpty(item.StudentCode))
                        {
                            // Like the teacher check, this runs after earlier items are committed.
                            // A clash leaves earlier users stored.
                            if (await StudentCodeInUse(item.StudentCode, 0, schoolId)) throw new InvalidInputException("Each student must have a unique code");
                            // Text fields start empty, numeric and breach fields start at zero or
                            // false, and Key stays Guid.Empty.
                            primaryUser.Person.Students = new List<DBData.Primary.Model.Student>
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
                                    Key = Guid.Empty,
                                    Number = 0,
                                    SchoolStudents = new List<DBData.Primary.Model.SchoolStudent>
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
                        // The transaction is opened on the authentication context only. If either
                        // save throws before the commit, disposing the uncommitted transaction
                        // rolls back the authentication insert.
                        using var transaction = await ctx2.Database.BeginTransactionAsync();
                        await ctx2.Users.AddAsync(authUser);
                        // The authentication record must be saved first, because its generated
                        // UserID becomes the primary record's key.
                        await ctx2.SaveChangesAsync();
                        // The generated ID is cast to int here.
                        primaryUser.UserID = (int)authUser.UserID;
                        // Adding the primary user also adds its person, addresses, emails,
                        // numbers, school link, roles, apps and any teacher or student rows in one
                        // save.
                        await ctx.Users.AddAsync(primaryUser);
                        await ctx.SaveChangesAsync();
                        // The commit runs only after both saves succeed. Each user is committed on
                        // its own, so an earlier user stays stored if a later one fails.
                        await transaction.CommitAsync();
                        users.Add(primaryUser, authUser);
                        // The caller's item is mapped to its saved entity, whose IDs are set by
                        // the saves, for the copy-back below.
                        results.Add(item, primaryUser);
                    }
                    foreach (var result in results)
                    {
                        // IDs are written onto the caller's own objects, which are also the value
                        // this method returns.
                        result.Key.ID = result.Value.UserID;
                        foreach (var address in result.Key.Addresses)
                        {
                            // Addresses are matched by Line1. If two addresses share a Line1, both
                            // receive the ID of the first match, and First throws when none
                            // matches.
                            address.ID = result.Value.Person.PersonAddresses.First(a => a.Address.Line1 == address.Line1).AddressID;
                        }
                        foreach (var email in result.Key.Emails)
                        {
                            // Emails are matched by address text, so repeated addresses receive
                            // the same ID.
                            email.ID = result.Value.Person.PersonEmailAddresses.First(a => a.EmailAddress.Address == email.Address).EmailAddressID;
                        }
                        foreach (var number in result.Key.Numbers)
                        {
                            // Numbers are matched by phone number text, with the same rule as
                            // emails for repeats.
                            number.ID = result.Value.Person.PersonNumbers.First(a => a.Number.PhoneNumber == number.Number).NumberID;
                        }
                    }
                }
            }

            // The log runs after both contexts are disposed, so it is not part of the saves. It
            // records the items with their new IDs.
            await Log.MultiLog(Log.Operation.Add, Log.DataType.User, "ID", "{FirstName} {LastName}", "Username", "Username", items, requestorId);
            // The input objects are returned, now carrying their generated IDs.
            return items;
        }
    }
}
