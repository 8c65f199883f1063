/*
 * Imports students for one school from an SOF file. It reads the rows through the file manager's
 * reader and loads the school's active students, with their people, emails, contacts and contact
 * emails, into one context. It matches each row to a stored student by Code: unmatched rows become
 * new student graphs, and matched rows are updated through a change set that feeds the edit log.
 * ImportParent fills or appends parent contacts by slot. The context is saved, then logged, then
 * saved again, and display orders are refreshed after it is disposed.
 */
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SelteRia.Logging;
using ZenvaFen;
using Microsoft.Data.SqlClient;
using static SelteRia.Business.ImportExport;
using SelteRia.DataManagers;
using SelteRia.DBData.Primary;
using SelteRia.Model;
using DBStudent = SelteRia.DBData.Primary.Model.Student;
using SchoolStudent = SelteRia.DBData.Primary.Model.SchoolStudent;
using Contact = SelteRia.DBData.Primary.Model.Contact;
using EmailAddress = SelteRia.DBData.Primary.Model.EmailAddress;
using Person = SelteRia.DBData.Primary.Model.Person;
using PersonType = SelteRia.DBData.Primary.Model.PersonEmailAddress;
using SchoolPerson = SelteRia.DBData.Primary.Model.SchoolPerson;
using SelteRia.FileIO.ReaderWriters;
using Student = SelteRia.Model.Student;
using FileType = SelteRia.Business.ImportExport.FileType;
using Microsoft.Extensions.Logging;

namespace SelteRia.Business;

public partial class StudentData
{

    /// <summary>
    /// Returns an import log that holds at most one skip entry, for rows with empty codes, and one
    /// upsert entry with the insert and update counts.
    /// </summary>
    public async static Task<NORLAVEX_ImportLog> ImportFromSOF(int schoolId, int sofId, int requestorId, Guid authenticationSession, ILogger logger)
    {
        // Used as the Name of both the skip entry and the upsert entry in the result.
        string ItemType = "Students";

        SOFFileManager tdfData = FileManager.GetSOF(sofId, requestorId, logger, authenticationSession);

        SOFFileReaderWriter importer = await tdfData.GetReaderWriter();
        IEnumerable<Student> students = importer.ReadStudents();

        NORLAVEX_ImportLog result = new();

        List<DBStudent> newItems = new();
        List<DBStudent> updatedItems = new();
        TypedLogChangeSetCollection<DBStudent> updateLogs = new();
        using (TDSContext _DB = new(TDSContext.ConnectionType.Primary, false, true))
        {
            // Only students linked to this school and not deleted or archived are candidates, so a
            // row whose code matches only a deleted student is inserted as new. The contact and
            // email includes are what ImportParent and the email step below walk without further
            // loading.
            DBStudent[] existingStudents = await _DB.Students
                .Include(a => a.SchoolStudents)
                .Include(a => a.Person.SchoolPeople)
                .Include(a => a.Person)
                .ThenInclude(a => a.PersonEmailAddresses)
                .ThenInclude(a => a.EmailAddress)
                .Include(a => a.Person.Contacts)
                .ThenInclude(a => a.Person)
                .ThenInclude(a => a.PersonEmailAddresses)
                .ThenInclude(a => a.EmailAddress)
                .Where(a => a.SchoolStudents.Any(b => b.SchoolID == schoolId) && !a.IsDeleted && !a.IsArchived)
                .ToArrayAsync();

            // remove imported students with empty codes
            IEnumerable<Student> skippedStudents = students.Where(a => String.IsNullOrEmpty(a.Code));
            // The filter is lazy, so Any and Count each run it again. ToArray then fixes the kept
            // rows so later passes do not repeat the Except.
            if (skippedStudents.Any())
            {
                result.SkippedItems.Add(new() { Name = ItemType, Count = skippedStudents.Count(), Reason = "Empty Codes" });
                students = students.Except(skippedStudents).ToArray();
            }

            // Counts every kept row in file order, whether it is inserted or updated, but only new
            // students store it as Number. A new student that follows two updated rows gets Number
            // 3.
            int index = 1;
            foreach (Student student in students)
            {
                // existingStudents is loaded once before the loop, so a student added earlier in
                // this loop is not found here. When codes collide, the first stored match wins.
                DBStudent match = existingStudents.FirstOrDefault(a => a.Code == student.Code);

                // item didnt match
                // create new student
                if (match == null)
                {
                    // Null text fields become empty strings, a missing gender is treated as "N"
                    // before conversion, all breach flags start false, and an empty email gives an
                    // empty address list. The person and the student each get one link to this
                    // school.
                    DBStudent newStudent = new()
                    {
                        Code = student.Code,
                        BOSCode = student.BOSCode,
                        YearLevel = student.YearLevel ?? "",
                        RollClass = student.RollClass ?? "",
                        HomeGroup = student.HomeGroup ?? "",
                        House = student.House ?? "",
                        UnitsToAssign = student.UnitsToAssign,
                        UnitCutoff = student.UnitCutoff,
                        AllowGenderBreaches = false,
                        AllowMinPreferenceBreaches = false,
                        AllowPrerequisiteBreaches = false,
                        AllowUnitBreaches = false,
                        Key = Guid.Empty,
                        Person = new()
                        {
                            FirstName = student.FirstName ?? "",
                            MiddleName = student.MiddleName ?? "",
                            LastName = student.LastName ?? "",
                            Gender = UtilityMethods.GenderToShort(student.Gender ?? "N"),
                            CreatedOn = DateTime.UtcNow,
                            CreatedBy = requestorId,
                            EditedOn = DateTime.UtcNow,
                            EditedBy = requestorId,
                            PersonEmailAddresses = String.IsNullOrEmpty(student.Email) ? new List<PersonType>() : new List<PersonType>(1) {
                                new PersonType() { EmailAddress = new EmailAddress() {
                                        Address = student.Email,
                                        Primary = true,
                                        CreatedOn = DateTime.UtcNow,
                                        CreatedBy = requestorId,
                                        EditedOn = DateTime.UtcNow,
                                        EditedBy = requestorId
                                    }
                                }
                            },
                            SchoolPeople = new List<SchoolPerson>(1) {
                                new SchoolPerson { SchoolID = schoolId }
                            }
                        },
                        Number = index,
                        CreatedOn = DateTime.UtcNow,
                        CreatedBy = requestorId,
                        EditedOn = DateTime.UtcNow,
                        EditedBy = requestorId,
                        IsDeleted = false,
                        IsArchived = false,
                        SchoolStudents = new List<SchoolStudent>(1) { 
                            new SchoolStudent { SchoolID = schoolId } 
                        }
                    };

                    // import parents
                    if (!String.IsNullOrEmpty(student.ParentEmail1)) ImportParent(newStudent, 0, student.ParentEmail1, requestorId);
                    // Each parent email maps to a fixed slot (0 to 3). If ParentEmail1 is empty
                    // but ParentEmail2 is set, slot 1 has no contact, so one named
                    // "Parent/Caregiver 02" is appended as the first contact.
                    if (!String.IsNullOrEmpty(student.ParentEmail2)) ImportParent(newStudent, 1, student.ParentEmail2, requestorId);
                    if (!String.IsNullOrEmpty(student.ParentEmail3)) ImportParent(newStudent, 2, student.ParentEmail3, requestorId);
                    if (!String.IsNullOrEmpty(student.ParentEmail4)) ImportParent(newStudent, 3, student.ParentEmail4, requestorId);

                    // Adding the root tracks the whole new graph, including the person, emails,
                    // links and contacts, for the save after the loop.
                    _DB.Students.Add(newStudent);
                    newItems.Add(newStudent);
                }

                // item exists, update
                else
                {
                    // make sure student has a school and person link
                    if(match.Person.SchoolPeople.Count == 0) { 
                         // Only fills an empty collection. Existing links to other schools are
                         // left untouched.
                         match.Person.SchoolPeople = new List<SchoolPerson>(1) {
                            new SchoolPerson { SchoolID = schoolId }
                        };
                    }
                    if (match.SchoolStudents.Count == 0)
                    {
                        match.SchoolStudents = new List<SchoolStudent>(1) {
                            new SchoolStudent { SchoolID = schoolId }
                        };
                    }

                    // update
                    TypedLogChangeSet<DBStudent> changeSet = new(match.StudentID, $"{match.Person.FirstName} {match.Person.LastName}", match.Code, match);

                    // student data
                    changeSet.LoggedChange(match, student, "Code");
                    // Falling back to the stored value when the file gives null means a missing
                    // column never clears the field. The same pattern is used for the person and
                    // class fields below.
                    changeSet.LoggedChange(match, "BOSCode", student.BOSCode ?? match.BOSCode);

                    // person data
                    changeSet.LoggedChange(match.Person, "FirstName", student.FirstName ?? match.Person.FirstName);
                    changeSet.LoggedChange(match.Person, "MiddleName", student.MiddleName ?? match.Person.MiddleName);
                    changeSet.LoggedChange(match.Person, "LastName", student.LastName ?? match.Person.LastName);
                    // A missing gender passes the stored value back through GenderToShort.
                    changeSet.LoggedChange(match.Person, "Gender", UtilityMethods.GenderToShort(student.Gender ?? match.Person.Gender));

                    // individual student data
                    changeSet.LoggedChange(match, "YearLevel", student.YearLevel ?? match.YearLevel);
                    changeSet.LoggedChange(match, "RollClass", student.RollClass ?? match.RollClass);
                    changeSet.LoggedChange(match, "HomeGroup", student.HomeGroup ?? match.HomeGroup);
                    changeSet.LoggedChange(match, "House", student.House ?? match.House);
                    // These numeric fields are passed without a fallback, unlike the text fields
                    // above.
                    changeSet.LoggedChange(match, student, "UnitsToAssign");
                    changeSet.LoggedChange(match, student, "UnitCutoff");
                    changeSet.LoggedChange(match, student, "Number", "Order");

                    // emails
                    if (!String.IsNullOrEmpty(student.Email))
                    {
                        // Prefers an exact address match and otherwise takes the current primary.
                        // With a stored primary a@x and a file email of b@x, the primary's address
                        // is rewritten to b@x and no entry is added.
                        PersonType? matchedEmail = match.Person.PersonEmailAddresses?.FirstOrDefault(a => a.EmailAddress.Address == student.Email) 
                            ?? match.Person.PersonEmailAddresses?.FirstOrDefault(a => a.EmailAddress.Primary);

                            // Clearing every flag first leaves exactly one primary afterwards:
                            // either the matched entry or the newly added one.
                            foreach (var emailAddress in match.Person.PersonEmailAddresses)
                                emailAddress.EmailAddress.Primary = false;

                            // A new entry is added only when no address matches and no primary
                            // exists.
                            if (matchedEmail == null)
                                match.Person.PersonEmailAddresses.Add(new PersonType()
                                {
                                    EmailAddress = new EmailAddress()
                                    {
                                        Address = student.Email,
                                        Primary = true,
                                        CreatedOn = DateTime.UtcNow,
                                        CreatedBy = requestorId,
                                        EditedOn = DateTime.UtcNow,
                                        EditedBy = requestorId
                                    }
                                });
                            else
                            {
                                matchedEmail.EmailAddress.Address = student.Email;
                                matchedEmail.EmailAddress.Primary = true;
                                matchedEmail.EmailAddress.EditedOn = DateTime.UtcNow;
                                matchedEmail.EmailAddress.EditedBy = requestorId;
                            }
                    }

                    // Stamped on every matched student, even when no field changed.
                    match.EditedOn = DateTime.UtcNow;
                    match.EditedBy = requestorId;

                    // import parents
                    if(!String.IsNullOrEmpty(student.ParentEmail1)) ImportParent(match, 0, student.ParentEmail1, requestorId);
                    if (!String.IsNullOrEmpty(student.ParentEmail2)) ImportParent(match, 1, student.ParentEmail2, requestorId);
                    if (!String.IsNullOrEmpty(student.ParentEmail3)) ImportParent(match, 2, student.ParentEmail3, requestorId);
                    if (!String.IsNullOrEmpty(student.ParentEmail4)) ImportParent(match, 3, student.ParentEmail4, requestorId);

                    // Every matched row counts as an update, whether or not its change set
                    // recorded any differences.
                    updatedItems.Add(match);
                    updateLogs.Add(changeSet);
                }

                index++;
            }

            // Stores the inserts and updates before the log calls run on the same context.
            await _DB.SaveChangesAsync();

            // add logs
            if (newItems.Any()) await Log.MultiLog(
                Log.Operation.Add,
                Log.DataType.Student,
                null,
                null,
                nameof(DBStudent.StudentID),
                "{Person.FirstName} {Person.LastName}",
                nameof(DBStudent.Code),
                nameof(DBStudent.Code),
                newItems,
                requestorId,
                _DB
            );
            if (updatedItems.Any()) await Log.LogTypedChangeSet(
                Log.Operation.Edit,
                Log.DataType.Student,
                updateLogs,
                requestorId,
                _DB
            );
            // The second save stores whatever the log calls staged on the shared context.
            await _DB.SaveChangesAsync();

            // The counts come from the lists, so rows with empty codes appear only in
            // SkippedItems.
            result.UpsertCounts.Add(new() { Name = ItemType, InsertCount = newItems.Count(), UpdateCount = updatedItems.Count() });
        }

        // update display orders
        await UpdateOrders(schoolId, requestorId, null);
        // UpdateOrders has already run by this point, after the context was disposed, so the
        // orders it sets reflect the saved students.
        return result;
    }

    /// <summary>
    /// Treats the student's contacts as ordered slots and reaches slot index by position. An
    /// existing contact in that slot gets its email updated; otherwise a new contact is appended to
    /// the end of the list, which need not be position index.
    /// </summary>
    private static void ImportParent(DBStudent student, int index, string address, int requestorId)
    {
        Contact? contact = student.Person.Contacts.Skip(index).FirstOrDefault();
        if (contact != null)
        {
            // Only the contact's first email entry is considered, whether or not it is the
            // primary.
            EmailAddress? email = contact.Person.PersonEmailAddresses.FirstOrDefault()?.EmailAddress;
            if (email == null)
            {
                // Replaces an empty address list with one primary address.
                contact.Person.PersonEmailAddresses = new List<PersonType>(1) { 
                    new PersonType() { 
                        EmailAddress = new EmailAddress() {
                            Primary = true,
                            Address = address,
                            CreatedBy = requestorId,
                            CreatedOn = DateTime.UtcNow,
                            EditedBy = requestorId,
                            EditedOn = DateTime.UtcNow
                        }
                    } 
                };
            }
            else email.Address = address;
        }
        else
        {
            // The placeholder last name is the one-based slot in two digits: index 2 gives "03".
            student.Person.Contacts.Add(new Contact()
            {
                Person = new Person()
                {
                    Title = "",
                    FirstName = "Parent/Caregiver",
                    LastName = (index + 1).ToString("00"),
                    Gender = "N",
                    Status = true,
                    IsDeleted = false,
                    IsArchived = false,
                    CreatedBy = requestorId,
                    CreatedOn = DateTime.UtcNow,
                    EditedBy = requestorId,
                    EditedOn = DateTime.UtcNow,
                    PersonEmailAddresses = new List<PersonType>(1)
                    {
                        new PersonType() {
                            EmailAddress = new EmailAddress() {
                                Primary = true,
                                Address = address,
                                CreatedBy = requestorId,
                                CreatedOn = DateTime.UtcNow,
                                EditedBy = requestorId,
                                EditedOn = DateTime.UtcNow
                            }
                        }
                    }
                }
            });
        }
    }
}
