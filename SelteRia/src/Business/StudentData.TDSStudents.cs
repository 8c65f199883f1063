/*
 * Creates and edits students for a school through the primary database context. The add path
 * checks school access and validates the batch. It then builds each student with a new person, a
 * link to the school and a primary e-mail row, saves them all in one call, copies the generated
 * keys back onto the caller's objects and logs the additions. The update path checks access to
 * every listed student and loads the matching active rows with their person's contact data. It
 * copies each field through a change set, logs the change sets through the same context and saves.
 * Both methods return the collection that was passed in.
 */
namespace SelteRia.Business
{
    using Microsoft.EntityFrameworkCore;
    using System.Threading.Tasks;
    using SelteRia.DBData.Primary.Model;
    using SelteRia.Logging;
    using SelteRia.Model;
    using SelteRia.Model.WebPreferences;
    using ZenvaFen;
    using ZenvaFen.Security.Errors;
    using Student = SelteRia.DBData.Primary.Model.Student;
    using EmailAddress = SelteRia.DBData.Primary.Model.EmailAddress;
    using WP_Student = SelteRia.Model.WebPreferences.WP_Student;

    public partial class StudentData
    {
        /// <summary>
        /// Every item in the batch is added under the single schoolId given; the item carries no
        /// school of its own.
        /// </summary>
        public static async Task<IEnumerable<WP_Student>> AddTDSStudents(IEnumerable<WP_Student> items, int schoolId, int requestorId)
        {
            // The school access check runs before the context is opened, so a refused caller never
            // reaches validation or the database.
            await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);

            // establish db connection
            using (SelteRia.DBData.Primary.TDSContext ctx = new(SelteRia.DBData.Primary.TDSContext.ConnectionType.Primary, false, true))
            {
                // ensure all items being added don't already exist
                if (items.Any(a => a.ID > 0)) throw new InvalidInputException("Existing records cannot be added, they must be updated");
                // The "< 1" and "<= 0" tests mean the same thing for a string length: only an
                // empty string is rejected. A single space, with length 1, passes.
                if (items.Any(a => a.Code.Length < 1)) throw new InvalidInputException("Each student must have a code with at least 1 characters");
                if (items.Any(a => a.FirstName.Length <= 0)) throw new InvalidInputException("Each student must have a first name with at least 1 characters");
                if (items.Any(a => a.LastName.Length <= 0)) throw new InvalidInputException("Each student must have a last name with at least 1 characters");

                // add students to database, each with a new person
                Dictionary<WP_Student, Student> results = new();
                // Validation finishes for the whole batch before this loop, so one bad item stops
                // the call before any entity is tracked.
                foreach (WP_Student item in items)
                {
                    // Adding the student also inserts the whole object graph built here: the
                    // Person, its SchoolPerson link and the e-mail rows. No existing person is
                    // reused.
                    Student newStudent = new()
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
                        Key = item.Key,
                        Person = new()
                        {
                            OtherNames = item.PreferredName,
                            FirstName = item.FirstName,
                            MiddleName = item.MiddleName,
                            LastName = item.LastName,
                            Gender = ZenvaFen.UtilityMethods.GenderToShort(item.Gender),
                            SchoolPeople = new List<SchoolPerson>
                            {
                                new SchoolPerson
                                {
                                    // This link is the only thing that ties the new person to the
                                    // school being added to.
                                    SchoolID = schoolId,
                                }
                            },
                            CreatedOn = DateTime.UtcNow,
                            CreatedBy = requestorId,
                            EditedOn = DateTime.UtcNow,
                            EditedBy = requestorId,
                            PersonEmailAddresses = new List<PersonEmailAddress>
                            {
                                new PersonEmailAddress
                                {
                                    // Every new student gets exactly one e-mail row, marked
                                    // primary, whatever value item.Email holds; nothing validates
                                    // it.
                                    EmailAddress= new EmailAddress
                                    {
                                        Address = item.Email,
                                        Primary = true,
                                        CreatedOn = DateTime.UtcNow,
                                        CreatedBy = requestorId,
                                        EditedOn = DateTime.UtcNow,
                                        EditedBy = requestorId,
                                    }
                                }
                            },
                        },
                        CreatedOn = DateTime.UtcNow,
                        CreatedBy = requestorId,
                        EditedOn = DateTime.UtcNow,
                        EditedBy = requestorId
                    };
                    // The dictionary remembers which input produced which entity, so keys can be
                    // copied back after the save. Passing the same instance twice makes Add throw
                    // before anything is saved.
                    results.Add(item, newStudent);
                    ctx.Students.Add(newStudent);
                }
                // One save inserts the whole batch, and it is where the database-generated
                // StudentID and PersonID values are written onto the entities.
                await ctx.SaveChangesAsync();

                // update the models passed in so they have their new ids
                foreach (KeyValuePair<WP_Student, Student> result in results)
                {
                    // This copy must come after the save, because the entities only hold their
                    // database keys once it has finished.
                    result.Key.StudentID = result.Value.StudentID;
                    result.Key.PersonID = result.Value.PersonID;
                }
            }

            // log the addition
            await Log.MultiLog(Log.Operation.Add, Log.DataType.Student, "StudentID", "{FirstName} {LastName}", "Code", "Code", items, requestorId);

            // The same input objects are returned, now carrying their new StudentID and PersonID.
            // The log above also sees these filled-in IDs.
            return items;
        }

        /// <summary>
        /// Students are matched to rows by StudentID, and only rows that are not recycled, deleted
        /// or archived can be changed.
        /// </summary>
        public async static Task<IEnumerable<NORLAVEX_Student>> UpdateTDSStudents(IEnumerable<NORLAVEX_Student> items, int schoolId, int requestorId)
        {
            // ensure that all the items belong to the school and that the user has access to them
            await DataAccessSecurity.CheckStudentAccess(items.Select(a => a.StudentID), requestorId);

            // Change sets from every matched student are gathered here and written to the log in
            // one call before the save.
            TypedLogChangeSetCollection<NORLAVEX_Student> logs = new();

            // establish db connection
            using (SelteRia.DBData.Primary.TDSContext ctx = new(SelteRia.DBData.Primary.TDSContext.ConnectionType.Primary, false, true))
            {
                // ensure all items being updated already exist && required fields are filled out
                if (items.Any(a => a.ID == 0)) throw new InvalidInputException("New records cannot be updated, they must be added");
                // The same empty-string rules as the add path apply, checked for the whole batch
                // before any row is loaded.
                if (items.Any(a => a.Code.Length < 1)) throw new InvalidInputException("Each student must have a code with at least 1 characters");
                if (items.Any(a => a.FirstName.Length <= 0)) throw new InvalidInputException("Each student must have a first name with at least 1 characters");
                if (items.Any(a => a.LastName.Length <= 0)) throw new InvalidInputException("Each student must have a last name with at least 1 characters");

                // get the ids of all of the items being updated
                int[] ids = items.Select(a => a.StudentID).ToArray();

                // get the students from the database, including all of their entities that may need to be updated
                Student[] dbItems = await ctx.Students
                    .Include(a => a.Person)
                    .ThenInclude(a => a.PersonEmailAddresses)
                    .ThenInclude(a => a.EmailAddress)
                    .Include(a => a.Person)
                    .ThenInclude(a => a.PersonAddresses)
                    .ThenInclude(a => a.Address)
                    .Include(a => a.Person)
                    .ThenInclude(a => a.PersonNumbers)
                    .ThenInclude(a => a.Number)
                    .Where(a => !a.RecycledOn.HasValue && !a.IsDeleted && !a.IsArchived && ids.Contains(a.StudentID))
                    .ToArrayAsync();

                // loop through each item wanting to update
                foreach (NORLAVEX_Student item in items)
                {
                    // find the db item from the database
                    Student dbItem = dbItems.FirstOrDefault(a => a.StudentID == item.StudentID);
                    // A student with no matching active row is skipped without error. It gets no
                    // log entry and is returned to the caller unchanged.
                    if (dbItem == null) continue;

                    // track the properties to update
                    TypedLogChangeSet<NORLAVEX_Student> changeSet = new(item.ID, item.FirstName + " " + item.LastName, item.ID.ToString(), item);

                    // update the student email address if it exists, or else add it
                    PersonEmailAddress itemEmail = dbItem.Person.PersonEmailAddresses.FirstOrDefault(a => a.EmailAddress.Primary);
                    // Only the first e-mail flagged primary is overwritten. When none exists, a
                    // new primary address is added through PersonData instead of this context.
                    // Neither path records the e-mail in the change set.
                    if (itemEmail != null) itemEmail.EmailAddress.Address = item.Email;
                    else await PersonData.AddPersonEmailAddress(dbItem.PersonID, item.Email, true, requestorId);

                    // track the strings to log the data that will be changed, and update the database versions with the new values
                    changeSet.LoggedChange(dbItem, item, nameof(NORLAVEX_Student.Code));
                    // Each LoggedChange names the property to compare and copy; the single-name
                    // form uses the same property name on both sides.
                    changeSet.LoggedChange(dbItem, item, nameof(NORLAVEX_Student.BOSCode));
                    // The two-name form maps the input's PreferredName onto Person.OtherNames, the
                    // same pairing the add path uses.
                    changeSet.LoggedChange(dbItem.Person, item, nameof(Person.OtherNames), nameof(NORLAVEX_Student.PreferredName));
                    changeSet.LoggedChange(dbItem.Person, item, nameof(Person.FirstName));
                    changeSet.LoggedChange(dbItem.Person, item, nameof(Person.MiddleName));
                    changeSet.LoggedChange(dbItem.Person, item, nameof(Person.LastName));
                    // Person fields are compared against dbItem.Person, not the student, so the
                    // loaded Person navigation must be present.
                    changeSet.LoggedChange(dbItem.Person, item, nameof(Person.Gender));
                    changeSet.LoggedChange(dbItem, item, nameof(NORLAVEX_Student.HomeGroup));
                    changeSet.LoggedChange(dbItem, item, nameof(NORLAVEX_Student.House));
                    changeSet.LoggedChange(dbItem, item, nameof(NORLAVEX_Student.RollClass));
                    changeSet.LoggedChange(dbItem, item, nameof(NORLAVEX_Student.YearLevel));
                    changeSet.LoggedChange(dbItem, item, nameof(NORLAVEX_Student.UnitsToAssign));
                    changeSet.LoggedChange(dbItem, item, nameof(NORLAVEX_Student.UnitCutoff));
                    changeSet.LoggedChange(dbItem, item, nameof(NORLAVEX_Student.Number));
                    changeSet.LoggedChange(dbItem, item, nameof(NORLAVEX_Student.AllowPrerequisiteBreaches));
                    changeSet.LoggedChange(dbItem, item, nameof(NORLAVEX_Student.AllowGenderBreaches));
                    changeSet.LoggedChange(dbItem, item, nameof(NORLAVEX_Student.AllowUnitBreaches));
                    changeSet.LoggedChange(dbItem, item, nameof(NORLAVEX_Student.AllowMinPreferenceBreaches));
                    // LockLessons is written here, but the add path never sets it, so a new
                    // student only gets it through an update.
                    changeSet.LoggedChange(dbItem, item, nameof(NORLAVEX_Student.LockLessons));
                    changeSet.LoggedChange(dbItem, item, nameof(NORLAVEX_Student.SpareField1));
                    changeSet.LoggedChange(dbItem, item, nameof(NORLAVEX_Student.SpareField2));
                    changeSet.LoggedChange(dbItem, item, nameof(NORLAVEX_Student.SpareField3));
                    // The stored Key property is filled from the input's StudentKey.
                    changeSet.LoggedChange(dbItem, item, nameof(Student.Key), nameof(NORLAVEX_Student.StudentKey));
                    // The edit stamp is set on the student row only, even when the changes fall on
                    // its Person.
                    dbItem.EditedBy = requestorId;
                    dbItem.EditedOn = DateTime.UtcNow;
                    dbItem.RecycledBy = null;
                    dbItem.RecycledOn = null;
                    // The change set is added even when no field differed, so every matched
                    // student produces a log entry.
                    logs.Add(changeSet);
                }

                // log the changes
                await Log.LogTypedChangeSet(Log.Operation.Edit, Log.DataType.Student, logs, requestorId, ctx);

                // save changes to database
                await ctx.SaveChangesAsync();
            }

            // Returns the caller's objects as given; unmatched items are included alongside the
            // updated ones.
            return items;
        }
    }
}
