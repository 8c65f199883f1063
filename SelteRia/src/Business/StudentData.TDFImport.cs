/*
 * Imports a school's students from an uploaded TDF file and returns counts of inserted, updated,
 * archived and skipped records. Records with an empty Code are dropped first; each remaining
 * record is matched by Code against the school's stored, non-deleted students, then either built
 * as a new Student graph or merged into the match with per-field change tracking. When options ask
 * for it, stored students missing from the upload are archived and unlinked from the school.
 * Changes are saved, audit logs are written and saved again, and the school's ordering is
 * refreshed last through UpdateOrders.
 */
using static SelteRia.Business.ImportExport;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;
using SelteRia.DataManagers;
using SelteRia.Logging;
using SelteRia.Model;
using ZenvaFen;
using DbModel= SelteRia.DBData.Primary.Model;
using DbType = SelteRia.DBData.Authentication.Model;
using F2Identity = Fido2NetLib;
using ModelModel = SelteRia.Model.WebPreferences;

namespace SelteRia.Business
{
    public partial class StudentData
    {
        /// <summary>
        /// Performs an "Upsert" operation on a School's Student list, revising only the items that are
        /// marked as "dirty" or "new". Optionally archives any existing items in the School's existing list that are not included.
        /// </summary>
        /// <param name="schoolId">The ID of the School for which the Students will be added</param>
        /// <param name="tdfId">The ID of the TDF File that stores the uploaded Students</param>
        /// <param name="requestorId">The ID of the initiator of this action</param>
        /// <param name="logger">A logging instance to record actions taken</param>
        /// <param name="options">Optional structured options that define which actions to take on the data set.</param>
        /// <returns>An ImportLog containing the result metrics of the operation performed</returns>
        public static async Task<NORLAVEX_ImportLog> ImportFromTDF(int schoolId, int tdfId, int requestorId, Guid authenticationSession, ILogger logger, SchoolSetupOptions options = null)
        {
            var typeName = "Students";
            // The file is fetched on behalf of the requestor within the given authentication
            // session, and its reader parses the student rows used for the rest of the import.
            var tdfData = DataManagers.FileManager.GetTDF(tdfId, requestorId, logger, authenticationSession);
            var readerWriter = await tdfData.GetReaderWriter();
            var importStudents = readerWriter.ReadStudents();

            // These lists feed the final counts. updItems also decides archiving: any loaded
            // student not in updItems becomes an archive candidate.
            var result = new NORLAVEX_ImportLog();
            var addItems = new List<DBData.Primary.Model.Student>();
            var updItems = new List<DBData.Primary.Model.Student>();
            var arcItems = new List<DBData.Primary.Model.Student>();
            var logs = new TypedLogChangeSetCollection<DBData.Primary.Model.Student>();

            // One context holds every add, edit and removal, so the first SaveChangesAsync commits
            // the whole import together.
            using (var ctx = new DBData.Primary.TDSContext(DBData.Primary.TDSContext.ConnectionType.Primary, false, true))
            {

                // Archived students are not filtered out here, so a matching upload brings them
                // back, because the edit path clears IsArchived. The Includes load every
                // navigation the edit and archive paths read or change: school links, person,
                // person-school links and email addresses.
                var items = await ctx.Students
                    .Include(a => a.SchoolStudents)
                    .Include(a => a.Person)
                    .Include(a => a.Person.SchoolPeople)
                    .Include(a => a.Person.PersonEmailAddresses)
                    .ThenInclude(a => a.EmailAddress)
                    .Where(a => a.SchoolStudents.Any(b => b.SchoolID == schoolId) && !a.IsDeleted).ToArrayAsync();


                // Determine "skipped" items, because they don't have a valid Code
                var skippedItems = importStudents.Where(a => string.IsNullOrEmpty(a.Code));
                // Remove skipped Students from the set to be used
                if (skippedItems.Any())
                {
                    // Track count and reason in tracking log for later viewing of the situation.
                    result.SkippedItems.Add(new NORLAVEX_SkippedRecordCount()
                    {
                        Name = typeName,
                        Count = skippedItems.Count(),
                        Reason = "Empty Codes"
                    });

                    // Without this, each row with an empty Code would match no stored student and
                    // be added as a new one. ToArray fixes the filtered set before the loop runs.
                    importStudents = importStudents.Except(skippedItems).ToArray();
                };
                

                // Perform updates first
                var index = 0;
                // index is shared by new and existing rows. It gives new students their Number in
                // upload order and also fills in for existing rows that bring no usable Number.
                foreach (var item in importStudents)
                {
                    // The match is on exact Code equality only. If two stored students share a
                    // Code, the first one is updated and the other is left as an archive
                    // candidate.
                    var match = items.FirstOrDefault((a) => a.Code == item.Code);
                    // For a new student, null text fields become empty strings and a missing
                    // Gender becomes "N". The breach flags start as false, and the student is
                    // linked to the school through both SchoolStudent and SchoolPerson.
                    if (match == null)
                    {
                        #region Add functionality 

                        // Number ignores the uploaded value and always takes ++index. For example,
                        // if the first two rows of the file are new, they get Numbers 1 and 2.
                        var newItem = new DBData.Primary.Model.Student()
                        {
                            Code = item.Code,
                            BOSCode = item.BOSCode,
                            YearLevel = item.YearLevel ?? "",
                            RollClass = item.RollClass ?? "",
                            HomeGroup = item.HomeGroup ?? "",
                            House = item.House,
                            UnitsToAssign = item.UnitsToAssign,
                            UnitCutoff = item.UnitCutoff,
                            AllowGenderBreaches = false,
                            AllowMinPreferenceBreaches = false,
                            AllowPrerequisiteBreaches = false,
                            AllowUnitBreaches = false,
                            Key = Guid.Empty,
                            Person = new DBData.Primary.Model.Person()
                            {
                                FirstName = item.FirstName ?? "",
                                MiddleName = item.MiddleName ?? "",
                                LastName = item.LastName ?? "",
                                Gender = UtilityMethods.GenderToShort(item.Gender ?? "N"),
                                CreatedOn = DateTime.UtcNow,
                                CreatedBy = requestorId,
                                EditedOn = DateTime.UtcNow,
                                EditedBy = requestorId,
                                PersonEmailAddresses = string.IsNullOrEmpty(item.Email)
                                ? new List<DBData.Primary.Model.PersonEmailAddress>()
                                : new List<DBData.Primary.Model.PersonEmailAddress>(1)
                                {
                                    new DBData.Primary.Model.PersonEmailAddress()
                                    {
                                        // An email record is created only when the row has a
                                        // non-empty Email, and it is marked as the primary
                                        // address.
                                        EmailAddress = new DBData.Primary.Model.EmailAddress()
                                        {
                                            Address = item.Email,
                                            Primary = true,
                                            CreatedOn = DateTime.UtcNow,
                                            CreatedBy = requestorId,
                                            EditedOn = DateTime.UtcNow,
                                            EditedBy = requestorId
                                        }
                                    }
                                },
                                SchoolPeople = new List<DBData.Primary.Model.SchoolPerson>(1)
                                {
                                    new DBData.Primary.Model.SchoolPerson()
                                    {
                                        SchoolID = schoolId
                                    }
                                }
                            },
                            Number = ++index,
                            CreatedOn = DateTime.UtcNow,
                            CreatedBy = requestorId,
                            EditedOn = DateTime.UtcNow,
                            EditedBy = requestorId,
                            IsDeleted = false,
                            IsArchived = false, // we're uploading it to the school, so make sure it's not archived
                            SchoolStudents = new List<DBData.Primary.Model.SchoolStudent>(1)
                            {
                                new DBData.Primary.Model.SchoolStudent(){ SchoolID = schoolId
                                }
                            }
                        };

                        // Adding the root Student makes the context track the whole graph: person,
                        // email, and both school links.
                        ctx.Students.Add(newItem);
                        addItems.Add(newItem);
                        #endregion
                    }
                    else
                    {
                        #region Edit functionality, used when a match is found for the Student Code

                        // Repair links if necessary, in event of glitch
                        if (match.Person.SchoolPeople.Count == 0)
                        {
                            // A stored student can lack its person-to-school or student-to-school
                            // link. These two blocks add the missing link so the student stays
                            // attached to this school.
                            match.Person.SchoolPeople = new List<DBData.Primary.Model.SchoolPerson>(1)
                                {
                                    new DBData.Primary.Model.SchoolPerson()
                                    {
                                        SchoolID = schoolId
                                    }
                                };
                        }

                        if (match.SchoolStudents.Count == 0)
                        {
                            match.SchoolStudents = new List<DBData.Primary.Model.SchoolStudent>(1)
                                {
                                    new DBData.Primary.Model.SchoolStudent(){ SchoolID = schoolId }
                                };
                        }

                        // Track Changes
                        var changeSet = new TypedLogChangeSet<DbModel.Student>(match.StudentID, $"{match.Person.FirstName} {match.Person.LastName}", match.Code, match);
                        // A change set records each property change for the audit log. Fields
                        // without a new value keep their stored one.
                        changeSet.LoggedChange(match, item, nameof(match.Code));
                        // Each value uses the form "imported ?? stored", so a null in the upload
                        // leaves the stored value as it is. An empty string is not null, so it
                        // does replace the stored value.
                        changeSet.LoggedChange(match, nameof(item.BOSCode), item.BOSCode ?? match.BOSCode);
                        changeSet.LoggedChange(match.Person, nameof(match.Person.FirstName), item.FirstName ?? match.Person.FirstName);
                        changeSet.LoggedChange(match.Person, nameof(match.Person.MiddleName), item.MiddleName ?? match.Person.MiddleName);
                        changeSet.LoggedChange(match.Person, nameof(match.Person.LastName), item.LastName ?? match.Person.LastName);
                        changeSet.LoggedChange(match.Person, nameof(match.Person.Gender), UtilityMethods.GenderToShort(item.Gender ?? match.Person.Gender));
                        changeSet.LoggedChange(match, nameof(match.YearLevel), item.YearLevel ?? match.YearLevel);
                        changeSet.LoggedChange(match, nameof(match.RollClass), item.RollClass ?? match.RollClass);
                        changeSet.LoggedChange(match, nameof(match.HomeGroup), item.HomeGroup ?? match.HomeGroup);
                        changeSet.LoggedChange(match, nameof(match.House), item.House ?? match.House);
                        // As with Code, these calls pass the imported record itself and the
                        // property name, not a computed value.
                        changeSet.LoggedChange(match, item, nameof(match.UnitsToAssign));
                        changeSet.LoggedChange(match, item, nameof(match.UnitCutoff));

                        // A positive uploaded Number is kept. Otherwise the shared counter goes on
                        // from where it stands. For example, after two new rows have taken 1 and
                        // 2, an existing row with Number 0 gets 3.
                        changeSet.LoggedChange(match, nameof(match.Number), item.Number > 0 ? item.Number : ++index);

                        // Track Email change, assure update points to same EmailAddress object
                        if (!string.IsNullOrEmpty(item.Email))
                        {
                            // The code looks first for an existing email with the same address. If
                            // there is none, it takes the current primary record, so the primary
                            // record is reused and its address is overwritten rather than a new
                            // row being added. For example, if the stored primary is a@x and the
                            // upload has b@x, that record becomes b@x.
                            var matchedEmail = match.Person.PersonEmailAddresses?.FirstOrDefault((a) => a.EmailAddress.Address == item.Email)
                                ?? match.Person.PersonEmailAddresses?.FirstOrDefault((a) => a.EmailAddress.Primary);

                            // Every address is demoted before the chosen one is promoted, so at
                            // most one address ends up primary.
                            foreach (var emailAddress in match.Person.PersonEmailAddresses) emailAddress.EmailAddress.Primary = false;
                            // A new address record is made only when the person has neither an
                            // exact match nor a primary address.
                            if (matchedEmail == null) match.Person.PersonEmailAddresses.Add(new DBData.Primary.Model.PersonEmailAddress()
                            {
                                EmailAddress = new DBData.Primary.Model.EmailAddress()
                                {
                                    Address = item.Email,
                                    Primary = true,
                                    CreatedBy = requestorId,
                                    CreatedOn = DateTime.UtcNow,
                                    EditedBy = requestorId,
                                    EditedOn = DateTime.UtcNow
                                }
                            });
                            else
                            {
                                // Setting Address here changes it only when the fallback primary
                                // record was chosen. For an exact match it writes the same value
                                // again and just marks the record primary.
                                matchedEmail.EmailAddress.Address = item.Email;
                                matchedEmail.EmailAddress.Primary = true;
                                matchedEmail.EmailAddress.EditedOn = DateTime.UtcNow;
                                matchedEmail.EmailAddress.EditedBy = requestorId;
                            };
                        }
                        
                        #endregion

                        // Update Tracking values
                        match.IsArchived = false; // we're uploading it to the school, so make sure it's not archived
                        // The edit stamps and the un-archive are applied to every matched student,
                        // whether or not any field actually changed.
                        match.EditedOn = DateTime.UtcNow;
                        match.EditedBy = requestorId;

                        // add to changeSet collection
                        updItems.Add(match);
                        // A change set is added for every match, even one with no differences, and
                        // is handed to the edit logger below.
                        logs.Add(changeSet);
                    }
                }

                // When options is null or ArchiveExisting is false, no student is archived.
                if (options?.ArchiveExisting ?? false)
                {
                    // Archive items not in latest list
                    var archiveCandidates = items;

                    // Candidates are students of this school that no uploaded Code matched.
                    // Contains compares against the tracked instances added to updItems.
                    foreach (var item in archiveCandidates.Where(a => !updItems.Contains(a)))
                    {
                        // has already been archived, move on
                        if (item.IsArchived) continue;

                        // Both the student and its person are archived. Students that were already
                        // archived are skipped above, so they add nothing to the archive count.
                        item.IsArchived = true;
                        item.Person.IsArchived = true;

                        // remove student from school to enable relinking later on
                        if (item.Person.SchoolPeople?.Any() ?? false) ctx.SchoolPeople.RemoveRange(item.Person.SchoolPeople.Where(a => a.SchoolID == schoolId).ToArray());

                        item.EditedOn = DateTime.UtcNow;
                        item.EditedBy = requestorId;

                        arcItems.Add(item);
                    }
                }

                // This first save gives new students their generated StudentID values. The add log
                // needs them, because it reads StudentID as its idField.
                await ctx.SaveChangesAsync();

                // The name template expands to "{Person.FirstName} {Person.LastName}", built with
                // nameof so it follows property renames.
                if (addItems.Any()) await Log.MultiLog(Log.Operation.Add, Log.DataType.Student, idField: nameof(DBData.Primary.Model.Student.StudentID), nameField: $"{{{nameof(DBData.Primary.Model.Student.Person)}.{nameof(DBData.Primary.Model.Student.Person.FirstName)}}} {{{nameof(DBData.Primary.Model.Student.Person)}.{nameof(DBData.Primary.Model.Student.Person.LastName)}}}", codeField: nameof(DBData.Primary.Model.Student.Code), fieldName: nameof(DBData.Primary.Model.Student.Code), items: addItems, userId: requestorId);
                // The change sets are passed together with the same context, and the save after
                // this call commits whatever that logging adds to it.
                if (updItems.Any()) await Log.LogTypedChangeSet<DbModel.Student>(Log.Operation.Edit, Log.DataType.Student, logs, requestorId, ctx);
                await ctx.SaveChangesAsync();

                // Compile Import Log result
                result.UpsertCounts.Add(new NORLAVEX_UpsertCount()
                {
                    Name = typeName,
                    InsertCount = addItems.Count(),
                    UpdateCount = updItems.Count(),
                    ArchiveCount = arcItems.Count()
                });
            }

            // The school's orders are refreshed only after the context is disposed, once every
            // import change has been saved.
            await UpdateOrders(schoolId, requestorId);

            // Counts of skipped rows appear only when some rows had an empty Code. The upsert
            // entry is always present, even when every count is zero.
            return result;
        }
    }
}
