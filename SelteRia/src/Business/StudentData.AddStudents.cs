/*
 * Adds new students for one school to the primary database, in two variants. AddStudents validates
 * the batch, creates authentication users in a separate auth database for students flagged as
 * users, and saves them first to obtain their user IDs. It then builds student, person, contact
 * and school-link entities that point at mirrored primary users, and saves them all in one call.
 * After each save the generated IDs are copied back onto the caller's input objects, and the
 * additions are logged; AddStudents also recomputes orders. AddTDSStudents checks school access,
 * then creates students with a single primary email and no user accounts.
 */
namespace SelteRia.Business
{
    using ZenvaFen.Security.Errors;
    using Microsoft.EntityFrameworkCore;
    using SelteRia.DBData.Authentication;
    using SelteRia.DBData.Authentication.Model;
    using SelteRia.DBData.Primary;
    using SelteRia.Logging;
    using SelteRia.Model;
    using ZenvaFen;
    using ZenvaFen.Security;
    using PrimaryModel = DBData.Primary.Model;
    using User = SelteRia.DBData.Authentication.Model.User;

    public partial class StudentData
    {
        /// <summary>
        /// Returns the same input sequence it was given, with IDs, PersonID, contact IDs, IsUser
        /// and UserID filled in from the saved rows. All validation throws InvalidInputException
        /// before anything is written. Auth users are saved before the primary context saves,
        /// because primary users need the UserID that the auth save generates.
        /// </summary>
        public static async Task<IEnumerable<Student>> AddStudents(IEnumerable<Student> items, int schoolId, int requestorId)
        {
            //Db context
            using (TDSContext ctx = new(TDSContext.ConnectionType.Primary, false, true))
            {
                // Authentication users live in this second context, separate from the primary
                // TDSContext. Both stay open until the reference copy-back finishes.
                using (AuthContext ctx2 = await AuthContext.GetContext(false))
                {
                    // A positive ID marks a record that already exists, so any such item rejects
                    // the whole batch rather than being skipped.
                    if (items.Any(a => a.ID > 0)) throw new InvalidInputException("Existing records cannot be added, they must be updated");
                    // Code, FirstName and LastName must each have at least one character.
                    // Whitespace-only values pass these length checks.
                    if (items.Any(a => a.Code.Length < 1)) throw new InvalidInputException("Each student must have a code with at least 1 characters");
                    if (items.Any(a => a.FirstName.Length <= 0)) throw new InvalidInputException("Each student must have a first name with at least 1 characters");
                    if (items.Any(a => a.LastName.Length <= 0)) throw new InvalidInputException("Each student must have a last name with at least 1 characters");

                    //Check to make sure all the codes are unique within this list of students
                    var codes = items.Select(a => a.Code).ToArray();
                    // Rejects repeats within the batch: codes ["A1","B2","A1"] form a group "A1"
                    // with count 2, which throws. Comparison uses default string equality, so "a1"
                    // and "A1" are different codes.
                    if (codes.GroupBy(a => a).Any(a => a.Count() > 1)) throw new InvalidInputException("Each student must have a unique code");

                    //Check to make sure all codes are unique within this school
                    if (await ctx.Students.Where(a => a.SchoolStudents.Any(b => b.SchoolID == schoolId) && !a.IsDeleted && !a.IsArchived).AnyAsync(a => codes.Contains(a.Code))) throw new InvalidInputException("Each student must have a unique code");

                    //Check to make sure that all students that are users have at least one email address
                    if (items.Any(a => a.IsUser && !a.Emails.Any())) throw new InvalidInputException("Each student with a user account must have at least one email address");

                    //Create the student objects
                    Dictionary<Student, PrimaryModel.Student> results = new();

                    // Loads every role named "Student" or "Users"; each new primary user gets one
                    // membership per role found. If neither role exists, users are created with no
                    // memberships.
                    PrimaryModel.UserRole[] studentRoles = await ctx.UserRoles.Where(a => a.Name == "Student" || a.Name == "Users").ToArrayAsync(); //get our default student roles

                    //Build the student users
                    List<User> authUsers = new();
                    // Filled only after the auth save, one entry per auth user, so it shares their
                    // order and usernames.
                    List<PrimaryModel.User> primaryUsers = new();
                    // Only students flagged IsUser get accounts. The email check above guarantees
                    // each of them has at least one email, so First() below cannot fail on an
                    // empty list.
                    foreach (Student item in items.Where(i => i.IsUser))
                    {
                        // Username is the address of the email marked Primary, or the first email
                        // if none is marked. The same rule is repeated when the dictionary is
                        // looked up further down, so the two must stay identical.
                        string username = item.Emails.FirstOrDefault(a => a.Primary)?.Address ?? item.Emails.First().Address;
                        // Catches a chosen address that is empty or whitespace before any auth
                        // user is written.
                        if (string.IsNullOrWhiteSpace(username)) throw new InvalidInputException("This student does not have a valid email address to use as a username");

                        // The auth user doubles its username as its email. It gets a fresh salt
                        // and a random GUID string as its password, is active and unlocked, and is
                        // linked to this school only.
                        authUsers.Add(new()
                        {
                            Username = username,
                            EmailAddress = username,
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
                            Schools = new List<UserSchoolLink>(1)
                            {
                                new UserSchoolLink()
                                {
                                    // The school link is created with the user, so it is inserted
                                    // by the same auth save.
                                    SchoolID = schoolId,
                                },
                            },
                        });
                    }

                    // Get duplicate user names
                    List<string> newUserName = authUsers.Select(s => s.Username).ToList();
                    // Two students whose chosen addresses match would produce the same username,
                    // and this check rejects them. An example is two siblings who both list one
                    // shared primary email.
                    if (newUserName.GroupBy(a => a).Any(a => a.Count() > 1)) throw new InvalidInputException("Each student with a user account must have a unique email address");

                    // Asks the auth database which of the new usernames already exist. Only the
                    // matches come back, so an empty list means every name is free.
                    List<string> existingUserNames = await ctx2.Users
                                                                .Where(u => newUserName.Contains(u.Username))
                                                                .Select(u => u.Username)
                                                                .ToListAsync();

                    // The batch is rejected as a whole, naming every clash.
                    if (existingUserNames.Any())
                    {
                        string duplicates = string.Join(", ", existingUserNames);
                        throw new InvalidInputException("The following username already exist: " + duplicates);
                    }

                    // From here on, auth users are written. The primary save later runs as a
                    // separate operation in the other context.
                    await ctx2.Users.AddRangeAsync(authUsers);
                    // After this save EF Core fills each auth user's generated UserID, which the
                    // mirror loop below reads.
                    await ctx2.SaveChangesAsync();

                    // Builds one primary user per saved auth user, with the same UserID, username,
                    // password and salt, and stamps it with the requestor for audit.
                    foreach (var authUser in authUsers)
                    {
                        // The cast to int assumes the generated auth UserID fits in an int.
                        primaryUsers.Add(new()
                        {
                            UserID = (int)authUser.UserID,
                            Username = authUser.Username,
                            Password = authUser.Password,
                            PasswordSalt = authUser.PasswordSalt,
                            CreatedOn = DateTime.UtcNow,
                            CreatedBy = requestorId,
                            EditedOn = DateTime.UtcNow,
                            EditedBy = requestorId,
                            UserRole_Memberships = studentRoles.Select(a => new PrimaryModel.UserRole_Membership()
                            {
                                UserRoleID = a.ID
                            }).ToArray(),
                        });
                    }

                    // Keyed by username, which is the primary email or else the first email;
                    // repeats within the batch are rejected before the auth users are saved.
                    var usernameToUser = primaryUsers.ToDictionary(u => u.Username);
                    // Builds one student graph per input item. It is added to the context but not
                    // saved until all items are built.
                    foreach (Student item in items)
                    {
                        // New students start with every breach allowance set to false. Number
                        // comes from the item's Order, and Key comes from the item's Key.
                        PrimaryModel.Student student = new()
                        {
                            Code = item.Code,
                            BOSCode = item.BOSCode,
                            YearLevel = item.YearLevel,
                            RollClass = item.RollClass,
                            HomeGroup = item.HomeGroup,
                            House = item.House,
                            UnitsToAssign = item.UnitsToAssign,
                            UnitCutoff = item.UnitCutoff,
                            AllowGenderBreaches = false,
                            AllowMinPreferenceBreaches = false,
                            AllowPrerequisiteBreaches = false,
                            AllowUnitBreaches = false,
                            Key = item.Key,
                            Number = item.Order,
                        };
                        // Refers to the same object as student, so assigning Person through it
                        // changes student itself.
                        PrimaryModel.Student studentRef = student;

                        PrimaryModel.Person person = new()
                        {
                            FirstName = item.FirstName,
                            MiddleName = item.MiddleName,
                            LastName = item.LastName,
                            Gender = item.Gender,
                        };
                        // Each alias here refers to the same Person instance, so every collection
                        // set through an alias ends up on person.
                        PrimaryModel.Person personForAddresses = person;
                        // Each address becomes a link row plus a new Address row stamped with the
                        // requestor. A null Addresses collection yields an empty list instead of
                        // null.
                        personForAddresses.PersonAddresses = item.Addresses?.Select(a => new PrimaryModel.PersonAddress()
                        {
                            Address = new PrimaryModel.Address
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
                                EditedBy = requestorId,
                            }
                        }).ToList() ?? new();
                        PrimaryModel.Person personForEmails = person;
                        // Emails are copied with their Primary flag; null gives an empty list, as
                        // for addresses.
                        personForEmails.PersonEmailAddresses = item.Emails?.Select(a => new PrimaryModel.PersonEmailAddress()
                        {
                            EmailAddress = new()
                            {
                                Address = a.Address,
                                Primary = a.Primary,
                                CreatedOn = DateTime.UtcNow,
                                CreatedBy = requestorId,
                                EditedOn = DateTime.UtcNow,
                                EditedBy = requestorId,
                            }
                        }).ToList() ?? new();
                        PrimaryModel.Person personForNumbers = person;
                        // The phone type is stored as its integer value.
                        personForNumbers.PersonNumbers = item.Numbers?.Select(a => new PrimaryModel.PersonNumber()
                        {
                            Number = new()
                            {
                                Type = (int)a.Type,
                                PhoneNumber = a.Number,
                                CreatedOn = DateTime.UtcNow,
                                CreatedBy = requestorId,
                                EditedOn = DateTime.UtcNow,
                                EditedBy = requestorId,
                            }
                        }).ToList() ?? new();
                        // Links the person to this school, separately from the student-school link
                        // below.
                        person.SchoolPeople = new List<PrimaryModel.SchoolPerson>(1)
                        {
                            new PrimaryModel.SchoolPerson()
                            {
                                SchoolID = schoolId,
                            }
                        };
                        // Students without accounts get an empty user list. This leaves the
                        // copy-back to report them with IsUser false and UserID null.
                        PrimaryModel.Person personForUsers = person;
                        ICollection<PrimaryModel.User> userList;
                        ICollection<PrimaryModel.User> users;
                        if (!item.IsUser)
                        {
                            userList = new List<PrimaryModel.User>();
                            users = userList;
                        }
                        else
                        {
                            // Looks up the mirrored primary user by the same primary-or-first rule
                            // used for the username. Every IsUser item produced exactly one such
                            // user, so the key is present.
                            userList = new List<PrimaryModel.User>(1)
                            {
                                usernameToUser[(item.Emails.FirstOrDefault(a => a.Primary) ?? item.Emails.First()).Address],
                            };
                            users = userList;
                        }
                        personForUsers.Users = users;
                        // Person audit fields are set after all collections are attached; both
                        // timestamps use UTC.
                        person.CreatedOn = DateTime.UtcNow;
                        person.CreatedBy = requestorId;
                        person.EditedOn = DateTime.UtcNow;
                        person.EditedBy = requestorId;
                        // Attaching the person to the student lets a single Students.Add insert
                        // the whole graph.
                        studentRef.Person = person;

                        // This SchoolStudent link is what the code-uniqueness query searches on
                        // for later batches.
                        student.SchoolStudents = new List<PrimaryModel.SchoolStudent>(1)
                        {
                            new PrimaryModel.SchoolStudent()
                            {
                                SchoolID = schoolId,
                            },
                        };
                        student.CreatedOn = DateTime.UtcNow;
                        student.CreatedBy = requestorId;
                        student.EditedOn = DateTime.UtcNow;
                        student.EditedBy = requestorId;
                        // One more reference to the same student object, used for the final check,
                        // tracking and Add.
                        PrimaryModel.Student newStudent = student;
                        // Only students flagged as users are checked; a blank primary or first
                        // address was already rejected before the auth users were saved.
                        if (newStudent.Person.Users.Any() && string.IsNullOrWhiteSpace(newStudent.Person.Users.First().Username)) throw new InvalidInputException("This student does not have a valid email address to use as a username");

                        // Maps each input item to its entity so generated IDs can be copied back
                        // after the save.
                        results.Add(item, newStudent);
                        ctx.Students.Add(newStudent);
                    }

                    // One save inserts every student, person, address, email, number, school link
                    // and primary user with its role memberships, and fills in their generated
                    // keys.
                    await ctx.SaveChangesAsync();

                    //Update the references
                    foreach (KeyValuePair<Student, PrimaryModel.Student> result in results)
                    {
                        // Writes the generated keys back onto the caller's objects. These same
                        // objects are then logged, passed to UpdateOrders and returned.
                        result.Key.ID = result.Value.StudentID;
                        result.Key.PersonID = result.Value.PersonID;

                        //Address
                        foreach (SelteRia.Model.StreetAddress address in result.Key.Addresses ?? Array.Empty<StreetAddress>())
                            address.ID = result.Value.Person.PersonAddresses.First(a => a.Address.Line1 == address.Line1).AddressID;
                        //EmailAddress
                        foreach (EmailAddress email in result.Key.Emails ?? Array.Empty<EmailAddress>())
                            email.ID = result.Value.Person.PersonEmailAddresses.First(a => a.EmailAddress.Address == email.Address).EmailAddressID;
                        //Number
                        foreach (PhoneNumber number in result.Key.Numbers ?? Array.Empty<PhoneNumber>())
                            number.ID = result.Value.Person.PersonNumbers.First(a => a.Number.PhoneNumber == number.Number).NumberID;
                        //User
                        result.Key.IsUser = result.Value.Person.Users.Any(a => !a.IsDeleted);
                        // UserID is null when the person has no user that is not deleted.
                        result.Key.UserID = result.Value.Person.Users.FirstOrDefault(a => !a.IsDeleted)?.UserID;
                    }
                }
            }

            //Log
            await Log.MultiLog(Log.Operation.Add,
                Log.DataType.Student,
                nameof(Student.ID),
                "{FirstName} {LastName}",
                nameof(Student.Code),
                nameof(Student.Code),
                items,
                requestorId);

            //Update order
            await UpdateOrders(schoolId, requestorId, items);

            //Return
            return items;
        }

        /// <summary>
        /// Unlike AddStudents, this variant skips the uniqueness checks, makes no user accounts and
        /// keeps the breach allowances from the input. It copies generated IDs into StudentID and
        /// PersonID.
        /// </summary>
        public static async Task<IEnumerable<NORLAVEX_Student>> AddTDSStudents(IEnumerable<NORLAVEX_Student> items, int schoolId, int requestorId)
        {
            // Runs before the context is opened, so no database work starts until the access check
            // returns.
            await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);

            //Db context
            using (TDSContext ctx = new(TDSContext.ConnectionType.Primary, false, true))
            {
                //Validation
                if (items.Any(a => a.ID > 0)) throw new InvalidInputException("Existing records cannot be added, they must be updated");
                // The same length rules as AddStudents apply; a duplicate code is not checked
                // here.
                if (items.Any(a => a.Code.Length < 1)) throw new InvalidInputException("Each student must have a code with at least 1 characters");
                if (items.Any(a => a.FirstName.Length <= 0)) throw new InvalidInputException("Each student must have a first name with at least 1 characters");
                if (items.Any(a => a.LastName.Length <= 0)) throw new InvalidInputException("Each student must have a last name with at least 1 characters");

                //Create the student objects
                Dictionary<NORLAVEX_Student, PrimaryModel.Student> results = new();
                // Each item becomes one student with a person, a school link and exactly one
                // email.
                foreach (NORLAVEX_Student item in items)
                {
                    //Create the student
                    PrimaryModel.Student newStudent = new()
                    {
                        Code = item.Code,
                        BOSCode = item.BOSCode,
                        HomeGroup = item.HomeGroup,
                        House = item.House,
                        RollClass = item.RollClass,
                        YearLevel = item.YearLevel,
                        UnitsToAssign = item.UnitsToAssign,
                        UnitCutoff = item.UnitCutoff,
                        Number = item.Number,
                        AllowPrerequisiteBreaches = item.AllowPrerequisiteBreaches,
                        AllowGenderBreaches = item.AllowGenderBreaches,
                        AllowUnitBreaches = item.AllowUnitBreaches,
                        AllowMinPreferenceBreaches = item.AllowMinPreferenceBreaches,
                        SpareField1 = item.SpareField1,
                        SpareField2 = item.SpareField2,
                        SpareField3 = item.SpareField3,
                        Key = item.StudentKey,

                        Person = new()
                        {
                            OtherNames = item.PreferredName,
                            FirstName = item.FirstName,
                            MiddleName = item.MiddleName,
                            LastName = item.LastName,
                            Gender = UtilityMethods.GenderToShort(item.Gender),
                            SchoolPeople = new List<PrimaryModel.SchoolPerson>(1) { new PrimaryModel.SchoolPerson() { SchoolID = schoolId } },
                            CreatedOn = DateTime.UtcNow,
                            CreatedBy = requestorId,
                            EditedOn = DateTime.UtcNow,
                            EditedBy = requestorId,
                            PersonEmailAddresses = new List<PrimaryModel.PersonEmailAddress>(1)
                            {
                                new PrimaryModel.PersonEmailAddress()
                                {
                                    // The single email is built from item.Email and is always
                                    // flagged Primary, whatever its value.
                                    EmailAddress= new()
                                {
                                    Address = item.Email,
                                    Primary = true,
                                    CreatedOn = DateTime.UtcNow,
                                    CreatedBy = requestorId,
                                    EditedOn = DateTime.UtcNow,
                                    EditedBy = requestorId,
                                }
                                }
                            }
                        },

                        CreatedOn = DateTime.UtcNow,
                        CreatedBy = requestorId,
                        EditedOn = DateTime.UtcNow,
                        EditedBy = requestorId
                    };

                    //Track
                    results.Add(item, newStudent);

                    //Save
                    ctx.Students.Add(newStudent);
                }

                // Inserts the whole batch in one save and fills generated StudentID and PersonID
                // values.
                await ctx.SaveChangesAsync();

                //Update the references
                foreach (var result in results)
                {
                    // The IDs are copied into StudentID here, unlike the ID property AddStudents
                    // fills; the log call names StudentID to match.
                    result.Key.StudentID = result.Value.StudentID;
                    result.Key.PersonID = result.Value.PersonID;
                }
            }

            //Log
            await Log.MultiLog(Log.Operation.Add,
                Log.DataType.Student,
                nameof(NORLAVEX_Student.StudentID),
                "{FirstName} {LastName}",
                nameof(Student.Code),
                nameof(Student.Code),
                items,
                requestorId);

            //Return
            return items;
        }
    }
}
