/*
 * Adds and updates teachers in the TDS_Teacher shape, which carries the full set of load and
 * scheduling fields plus a single email, and renumbers a school's teachers. AddTDSTeachers
 * validates the batch, inserts each teacher with its person and email, and copies the generated
 * TeacherID back. UpdateTDSTeachers loads the existing teachers, reconciles the single email and
 * passes every field through a logged change set. UpdateOrders rewrites Number as 1..n in the
 * current order. Each method opens its own primary context and saves once at the end, after
 * building its change logs.
 */
using static SelteRia.Business.ImportExport;
using Microsoft.EntityFrameworkCore;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;
using SelteRia.Logging;
using SelteRia.Model;
using ZenvaFen.Extensions;
using ZenvaFen.Security.Errors;
using Teacher = SelteRia.DBData.Primary.Model.Teacher;
using EmailAddress = SelteRia.DBData.Primary.Model.EmailAddress;

namespace SelteRia.Business;

public partial class TeacherData
{
    /// <summary>
    /// Add TDS specific teachers
    /// </summary>
    /// <param name="items"></param>
    /// <param name="schoolId"></param>
    /// <param name="requestorId"></param>
    /// <returns></returns>
    public static async Task<IEnumerable<TDS_Teacher>> AddTDSTeachers(IEnumerable<TDS_Teacher> items, int schoolId, int requestorId)
    {
        // Access to the school is checked before the context is opened.
        await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);
        // Each teacher's person is linked to the school through SchoolPeople only; unlike
        // AddTeachers, no SchoolTeachers row is built here.
        using (var ctx = new TDSContext(TDSContext.ConnectionType.Primary))
        {
            // A positive ID means the record already exists, so the whole batch is rejected.
            if (items.Any(a => a.ID > 0)) throw new InvalidInputException("Existing records cannot be added, they must be updated");
            // Minimum lengths are 3 for code and 2 for first and last name. For example, code "AB"
            // or first name "J" rejects the batch.
            if (items.Any(a => a.Code.Length < 3)) throw new InvalidInputException("Each teacher must have a code with at least 3 characters");
            if (items.Any(a => a.FirstName.Length < 2)) throw new InvalidInputException("Each teacher must have a first name with at least 2 characters");
            if (items.Any(a => a.LastName.Length < 2)) throw new InvalidInputException("Each teacher must have a last name with at least 2 characters");


            // Keeps each input paired with its new entity so TeacherID can be copied back after
            // the save.
            Dictionary<TDS_Teacher, Teacher> results = new();
            foreach (var item in items)
            {
                Teacher newTeacher = new()
                {
                    Code = item.Code,
                    ProposedLoad = item.ProposedLoad,
                    ActualLoad = item.ActualLoad,
                    CycleLimit = item.CycleLimit,
                    OverallLimit = item.OverallLimit,
                    ProposedAllotment = item.ProposedAllotment,
                    DaysUnavailable = item.DaysUnavailable,
                    PeriodsUnavailable = item.PeriodsUnavailable,
                    MaxYDLoad = item.MaxYDLoad,
                    FinalLoad = item.FinalLoad,
                    Priority = item.Priority,
                    Uncounted = item.Uncounted,
                    PeriodsOff = item.PeriodsOff,
                    ConsecutivePeriods = item.ConsecutivePeriods,
                    Eligible = item.Eligible,
                    SpareField1 = item.SpareField1,
                    SpareField2 = item.SpareField2,
                    SpareField3 = item.SpareField3,
                    Key = item.TeacherKey,
                    Order = item.Order,
                    Number = item.Number,
                    
                    Person = new Person
                    {
                        Title = item.Title,
                        FirstName = item.FirstName,
                        MiddleName = item.MiddleName,
                        LastName = item.LastName,
                        Gender = item.Gender,
                        Status = item.Status,
                        SchoolPeople = new List<SchoolPerson>(1){ new (){SchoolID = schoolId}},
                        PersonEmailAddresses = string.IsNullOrEmpty(item.Email) ? new List<PersonEmailAddress>() :
                            new (1){ new (){EmailAddress = new EmailAddress{Address = item.Email, Primary = true, CreatedOn = DateTime.UtcNow, CreatedBy = requestorId, EditedOn = DateTime.UtcNow, EditedBy = requestorId }}},
                        CreatedOn = DateTime.UtcNow, CreatedBy = requestorId, EditedOn = DateTime.UtcNow, EditedBy = requestorId
                    },
                    CreatedOn = DateTime.UtcNow, CreatedBy = requestorId, EditedOn = DateTime.UtcNow, EditedBy = requestorId
                };
                // Email is optional. An empty or null Email creates no address, and otherwise one
                // address marked Primary is attached.
                results.Add(item, newTeacher);
                ctx.Teachers.Add(newTeacher);
            }

            // One save inserts all teachers with their people, school links and emails.
            await ctx.SaveChangesAsync();

            foreach (var result in results)
            {
                // Only TeacherID is written back onto the input objects.
                result.Key.TeacherID = result.Value.TeacherID;
            }
        }

        // Logged after the save so that each entry can use the generated TeacherID as its key.
        await Log.MultiLog(Log.Operation.Add, Log.DataType.Teacher, "TeacherID", "{FirstName} {LastName}", "Code", "Code", items, requestorId);
        return items;
    }

    /// <summary>
    /// Update Technical Dashboard entries for teachers
    /// New records cannot be updated, and all teacher ids must be valid
    /// </summary>
    /// <param name="items"></param>
    /// <param name="schoolId"></param>
    /// <param name="requestorId"></param>
    /// <returns></returns>
    public static async Task<IEnumerable<TDS_Teacher>> UpdateTDSTeachers(IEnumerable<TDS_Teacher> items, int schoolId, int requestorId)
    {
        // Access is checked against the teacher IDs themselves, before any validation or loading.
        await DataAccessSecurity.CheckTeacherAccess(items.Select(a => a.TeacherID), requestorId);

        TypedLogChangeSetCollection<TDS_Teacher> logs = new();
        using (TDSContext ctx = new TDSContext(TDSContext.ConnectionType.Primary))
        {
            // A TeacherID of 0 marks a record that has never been saved.
            if (items.Any(a => a.TeacherID == 0)) throw new InvalidInputException("New records cannot be updated, they must be added");
            // Same minimum lengths as AddTDSTeachers: 3 for code and 2 for first and last name.
            if (items.Any(a => a.Code.Length < 3)) throw new InvalidInputException("Each teacher must have a code with at least 3 characters");
            if (items.Any(a => a.FirstName.Length < 2)) throw new InvalidInputException("Each teacher must have a first name with at least 2 characters");
            if (items.Any(a => a.LastName.Length < 2)) throw new InvalidInputException("Each teacher must have a last name with at least 2 characters");
            int[] ids = items.Select(a => a.TeacherID).ToArray();
            // Loads the person with emails, addresses and numbers, excluding recycled, deleted and
            // archived teachers, so those are treated as missing below.
            Teacher[] dbItems = await ctx.Teachers
                .Include(a => a.Person)
                .ThenInclude(a => a.PersonEmailAddresses)
                .ThenInclude(a => a.EmailAddress)
                .Include(a => a.Person)
                .ThenInclude(a => a.PersonAddresses)
                .ThenInclude(a => a.Address) // Physical Addresses
                .Include(a => a.Person)
                .ThenInclude(a => a.PersonNumbers)
                .ThenInclude(a => a.Number) // Phone/FAX
                .Where(a => !a.RecycledOn.HasValue && !a.IsDeleted && !a.IsArchived && ids.Contains(a.TeacherID)).ToArrayAsync();
            foreach (var item in items)
            {
                // A requested teacher with no loaded match is skipped and returned unchanged.
                var dbItem = dbItems.FirstOrDefault(a => a.TeacherID == item.TeacherID);
                if (dbItem == null)
                {
                    // We probably don't want to throw for proposed teachers that disappear between import and final commit
                    continue;
                }
                // The change set is keyed by item.ID and labelled with the teacher's full name.
                TypedLogChangeSet<TDS_Teacher> changeSet = new(item.ID, item.FirstName + " " + item.LastName, item.ID.ToString(), item);
                // A null Email removes all stored addresses, while any other value updates or
                // creates one. An empty string is not null, so it is stored as the address.
                if (item.Email != null)
                {
                    // Only the first linked address is compared and updated; any others are left
                    // as they are.
                    var dbEmailAddress = dbItem.Person.PersonEmailAddresses.FirstOrDefault()?.EmailAddress;
                    if (dbEmailAddress == null)
                    {
                        // No existing email address to update so create a new one
                        EmailAddress newEmailAddress = new()
                        {
                            Address = item.Email, Primary = true, CreatedOn = DateTime.UtcNow, CreatedBy = requestorId, EditedOn = DateTime.UtcNow, EditedBy = requestorId
                        };
                        dbItem.Person.PersonEmailAddresses.Add(new PersonEmailAddress {EmailAddress = newEmailAddress});
                        // The list was empty before the Add, so First() is the address just
                        // created, logged from Email into Address.
                        changeSet.LoggedChange(dbItem.Person.PersonEmailAddresses.First().EmailAddress, item, "Address", "Email");
                    }
                    else if (dbEmailAddress.Address != item.Email)
                    {
                        // Email has changed so update the existing email address
                        changeSet.LoggedChange(dbItem.Person.PersonEmailAddresses.First().EmailAddress, item, "Address", "Email");
                        // The address is edited in place, keeping its ID, and stamped as edited.
                        // Its recycled marks are cleared so it counts as live again.
                        dbEmailAddress.Address = item.Email;
                        dbEmailAddress.EditedBy = requestorId;
                        dbEmailAddress.EditedOn = DateTime.UtcNow;
                        dbEmailAddress.RecycledBy = null;
                        dbEmailAddress.RecycledOn = null;
                    }
                }
                else if (dbItem.Person.PersonEmailAddresses.Any())
                {
                    // Remove any existing email addresses
                    foreach (var email in dbItem.Person.PersonEmailAddresses.ToList())
                    {
                        // Both the address row and its join row are removed, and each removal is
                        // logged against the removed address.
                        ctx.EmailAddresses.Remove(email.EmailAddress);
                        dbItem.Person.PersonEmailAddresses.Remove(email);
                        changeSet.LoggedChange(email.EmailAddress, item, "Address", "Email");
                    }
                }
                // Every remaining field goes through LoggedChange by property name. The two-name
                // form pairs differently named properties, for example TeacherKey on the input
                // with Key on the entity.
                changeSet.LoggedChange(dbItem, item, "Code");
                changeSet.LoggedChange(dbItem.Person, item, "Title");
                changeSet.LoggedChange(dbItem.Person, item, "FirstName");
                changeSet.LoggedChange(dbItem.Person, item, "MiddleName");
                changeSet.LoggedChange(dbItem.Person, item, "LastName");
                changeSet.LoggedChange(dbItem.Person, item, "Gender");
                changeSet.LoggedChange(dbItem, item, "ProposedLoad");
                changeSet.LoggedChange(dbItem, item, "ProposedAllotment");
                changeSet.LoggedChange(dbItem, item, "DaysUnavailable");
                changeSet.LoggedChange(dbItem, item, "PeriodsUnavailable");
                changeSet.LoggedChange(dbItem, item, "MaxYDLoad");
                changeSet.LoggedChange(dbItem, item, "ActualLoad");
                changeSet.LoggedChange(dbItem, item, "FinalLoad");
                changeSet.LoggedChange(dbItem, item, "PeriodsOff");
                changeSet.LoggedChange(dbItem, item, "ConsecutivePeriods");
                changeSet.LoggedChange(dbItem, item, "Eligible");
                changeSet.LoggedChange(dbItem, item, "Priority");
                changeSet.LoggedChange(dbItem, item, "Uncounted");
                changeSet.LoggedChange(dbItem, item, "CycleLimit");
                changeSet.LoggedChange(dbItem, item, "OverallLimit");
                changeSet.LoggedChange(dbItem, item, "SpareField1");
                changeSet.LoggedChange(dbItem, item, "SpareField2");
                changeSet.LoggedChange(dbItem, item, "SpareField3");
                changeSet.LoggedChange(dbItem, item, "Order");
                changeSet.LoggedChange(dbItem, item, "Number");
                changeSet.LoggedChange(dbItem, item, "Key", "TeacherKey");
                // Every found teacher is stamped as edited and un-recycled, even when no field
                // differed.
                dbItem.EditedBy = requestorId;
                dbItem.EditedOn = DateTime.UtcNow;
                dbItem.RecycledBy = null;
                dbItem.RecycledOn = null;
                logs.Add(changeSet);
            }
            // Logging is given this same context and runs before the single SaveChangesAsync.
            await Log.LogTypedChangeSet(Log.Operation.Edit, Log.DataType.Teacher, logs, requestorId, ctx);
            await ctx.SaveChangesAsync();
        }
        return items;
    }

    /// <summary>
    /// Renumbers every non-archived teacher of the school as 1..n in their current Number order.
    /// When items is given, the matching items receive the new position in Order.
    /// </summary>
    public static async Task UpdateOrders(int schoolId, int requestorId, IEnumerable<Model.Teacher>? items = null)
    {
        await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);

        TypedLogChangeSetCollection<Teacher> logs = new();
        using (TDSContext ctx = new(TDSContext.ConnectionType.Primary))
        {
            // Only IsArchived is filtered, so deleted or recycled teachers still take a position
            // in the sequence.
            var dbItems = await ctx.SchoolTeachers.Include(a => a.Teacher)
                .ThenInclude(a => a.Person)
                .Where(a => a.SchoolID == schoolId && !a.Teacher.IsArchived)
                .Select(a => a.Teacher)
                .OrderBy(a => a.Number)
                .ToArrayAsync();
            int index = 0;
            foreach (var dbItem in dbItems)
            {
                // Positions start at 1. For example, Numbers [2, 2, 7] become [1, 2, 3]: the first
                // changes 2→1, the second already equals 2 and is untouched, and the third changes
                // 7→3.
                index++;
                if (dbItem.Number != index)
                {
                    TypedLogChangeSet<Teacher> changeSet = new(dbItem.TeacherID, dbItem.Person.FirstName + " " + dbItem.Person.LastName, dbItem.Code, dbItem);
                    // Logs Number moving to index, and the teacher is stamped as edited only when
                    // its position changed.
                    changeSet.LoggedChange(dbItem, "Number", index);
                    dbItem.EditedBy = requestorId;
                    dbItem.EditedOn = DateTime.UtcNow;
                    logs.Add(changeSet);
                    // Items are matched by ID against TeacherID. An item whose Number already
                    // equalled its position keeps whatever Order it had.
                    var item = items?.FirstOrDefault(a => a.ID == dbItem.TeacherID);
                    if (item != null) item.Order = index;
                }
            }
            // The change logs are written through this context, and then one save commits all
            // renumbering.
            await Log.LogTypedChangeSet(Log.Operation.Edit, Log.DataType.Teacher, logs, requestorId, ctx);
            await ctx.SaveChangesAsync();
        }
    }
}
