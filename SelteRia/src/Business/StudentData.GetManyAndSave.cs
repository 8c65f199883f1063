/*
 * Loads students for a requestor, scoped to a state, a district or a school, creates blank student
 * records, and saves edited students back. Each read method opens the primary, authentication and
 * external-auth contexts with the requestor's ID. It loads the requested students that belong to
 * the requestor's membership, fetches their authentication users, and builds a TDS_User whose
 * schools decide how many NORLAVEX_Student results each student yields. CreateStudentAsync inserts
 * a placeholder number before the student so that the student can point at it. SaveAsync applies
 * each incoming student in turn: it syncs emails, phones, addresses and demographic links, commits
 * per student, updates the account or enrollment, and collects a change log that is sent once at
 * the end.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using SelteRia.DBData.Authentication;
using SelteRia.DBData.Authentication.Model;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;
using SelteRia.Logging;
using SelteRia.Model;

namespace SelteRia.Business
{
    public partial class StudentData
    {
        /// <summary>
        /// Returns one result per school of each student in the given state. A student whose ID is
        /// not in the requestor's membership, or whose user is not found in the authentication
        /// store, yields nothing. Results follow the order of the authentication users, not the
        /// order of studentIds.
        /// </summary>
        public async Task<IEnumerable<NORLAVEX_Student>> GetManyForStateAsync(IEnumerable<int> studentIds, int stateId, int requestorId)
        {
            var tdsStudents = new List<NORLAVEX_Student>();

            // The three contexts are disposed at the end of the using block, so every query that
            // runs against them, including lazily evaluated ones, must finish inside it.
            using (var tdsContext = await TDSContext.CreateContextAsyncInstance(requestorId))
            using (var authContext = await AuthContext.CreateContextAsyncInstance(requestorId))
            using (var authExternalContext = await AuthExternalContext.CreateContextAsyncInstance(requestorId))
            {
                // The membership filter drops any requested ID that belongs to another requestor.
                // AsSplitQuery loads each included collection with its own SQL query instead of
                // one joined query.
                var dbStudents = tdsContext.Students
                    .Include(a => a.Address).ThenInclude(a => a.StreetAddress)
                    .Include(a => a.PersonNumber).ThenInclude(b => b.Number)
                    .Include(a => a.PersonAddresses).ThenInclude(b => b.Address)
                    .Include(a => a.IssuingOrg)
                    .Where(a => a.Membership.RequestorID == requestorId)
                    .Where(a => studentIds.Contains(a.ID))
                    .AsSplitQuery()
                    .ToArray();

                var userIds = dbStudents.Select(a => a.UserID).ToArray();
                // When no students matched, the authentication store is not queried and an empty
                // array stands in, so the loop below runs zero times and an empty list is
                // returned.
                var dbUsers = userIds.Any() ? authContext.Users
                    .Where(a => userIds.Contains(a.ID))
                    .ToArray() : new DBData.Authentication.Model.User[0];
                
                foreach (var dbUser in dbUsers)
                {
                    // If several loaded students share this UserID, only the first is used, so the
                    // others produce no results.
                    var dbStudent = dbStudents.First(a => a.UserID == dbUser.ID);
                    var tdsUser = new TDS_User(dbStudent.User, dbUser.Email, dbUser.Account);
                    // tdsUser.Schools is read only after this call, which receives the freshly
                    // built user.
                    authExternalContext.ProcessUserSchools(tdsUser);
                    var userSchools = tdsUser.Schools;

                    // Runs once per user and gives the same result each time: the IDs of districts
                    // whose parent org is 1.
                    var bpUserSchools = tdsContext.Districts
                        .Where(a => a.ParentOrg.ID == 1)
                        .Select(a => a.ID)
                        .ToList();
                    // Every school in the state passes the filter below, whether or not any
                    // district exists under parent org 1; the list only decides the icon.
                    var hasBpSchool = true;

                    // One NORLAVEX_Student is produced per matching school, so a student enrolled in
                    // two schools of the state appears twice in the result.
                    foreach (var school in userSchools.Where(a => a.StateID == stateId && (hasBpSchool || bpUserSchools.Contains(a.ID))))
                    {
                        // Example: districts under parent org 1 are {3, 8} and the user's schools
                        // in the state are {3, 12}. Two students are added, the one for school 3
                        // with IconList.BpDistrict and the one for school 12 with IconList.None.
                        var isBpSchool = bpUserSchools.Contains(school.ID);
                        var student = dbStudent.TDS_Student(school);
                        student.BpSchoolIcons = isBpSchool ? IconList.BpDistrict : IconList.None;
                        tdsStudents.Add(student);
                    }
                }
            }

            return tdsStudents;
        }

        /// <summary>
        /// Follows the same loading path as the state method, but keeps only the user's schools
        /// that appear in the school assignments of schoolId, adding one result per such school.
        /// </summary>
        public async Task<IEnumerable<NORLAVEX_Student>> GetManyForDistrictAsync(IEnumerable<int> studentIds, int schoolId, int requestorId)
        {
            var tdsStudents = new List<NORLAVEX_Student>();

            using (var tdsContext = await TDSContext.CreateContextAsyncInstance(requestorId))
            using (var authContext = await AuthContext.CreateContextAsyncInstance(requestorId))
            using (var authExternalContext = await AuthExternalContext.CreateContextAsyncInstance(requestorId))
            {
                // This is left as an unexecuted query, so each Contains call below is evaluated
                // through tdsContext. That works only while the context is still open inside the
                // using block.
                var relevantSchoolIds = tdsContext.SchoolAssignments(schoolId).Select(a => a.ID);

                var dbStudents = tdsContext.Students
                    .Include(a => a.Address).ThenInclude(a => a.StreetAddress)
                    .Include(a => a.PersonNumber).ThenInclude(b => b.Number)
                    .Include(a => a.PersonAddresses).ThenInclude(b => b.Address)
                    .Include(a => a.IssuingOrg)
                    .Where(a => a.Membership.RequestorID == requestorId)
                    .Where(a => studentIds.Contains(a.ID))
                    .ToArray();

                var userIds = dbStudents.Select(a => a.UserID).ToArray();
                var dbUsers = userIds.Any() ? authContext.Users
                    .Where(a => userIds.Contains(a.ID))
                    .AsSplitQuery()
                    .ToArray() : new DBData.Authentication.Model.User[0];

                foreach (var dbUser in dbUsers)
                {
                    var dbStudent = dbStudents.First(a => a.UserID == dbUser.ID);
                    var tdsUser = new TDS_User(dbStudent.User, dbUser.Email, dbUser.Account);
                    authExternalContext.ProcessUserSchools(tdsUser);
                    var userSchools = tdsUser.Schools;
                    // The filter is lazy and runs when the foreach below enumerates it. Example:
                    // if the assignments of schoolId return {4, 6} and the user has schools {4,
                    // 9}, only school 4 yields a student.
                    var districtSchools = userSchools.Where(a => relevantSchoolIds.Contains(a.ID));
                    
                    foreach (var school in districtSchools)
                    {
                        var student = dbStudent.TDS_Student(school);
                        tdsStudents.Add(student);
                    }
                }
            }

            return tdsStudents;
        }

        /// <summary>
        /// Yields exactly one result per student matched to an authentication user, however many
        /// schools that user has.
        /// </summary>
        public async Task<IEnumerable<NORLAVEX_Student>> GetManyForSchoolAsync(IEnumerable<int> studentIds, int schoolId, int requestorId)
        {
            var tdsStudents = new List<NORLAVEX_Student>();

            using (var tdsContext = await TDSContext.CreateContextAsyncInstance(requestorId))
            using (var authContext = await AuthContext.CreateContextAsyncInstance(requestorId))
            using (var authExternalContext = await AuthExternalContext.CreateContextAsyncInstance(requestorId))
            {
                var dbStudents = tdsContext.Students
                    .Include(a => a.Address).ThenInclude(a => a.StreetAddress)
                    .Include(a => a.PersonNumber).ThenInclude(b => b.Number)
                    .Include(a => a.PersonAddresses).ThenInclude(b => b.Address)
                    .Include(a => a.IssuingOrg)
                    .Where(a => a.Membership.RequestorID == requestorId)
                    .Where(a => studentIds.Contains(a.ID))
                    .AsSplitQuery()
                    .ToArray();

                var userIds = dbStudents.Select(a => a.UserID).ToArray();
                var dbUsers = userIds.Any() ? authContext.Users
                    .Where(a => userIds.Contains(a.ID))
                    .ToArray() : new DBData.Authentication.Model.User[0];
                

                foreach (var dbUser in dbUsers)
                {
                    var dbStudent = dbStudents.First(a => a.UserID == dbUser.ID);
                    var tdsUser = new TDS_User(dbStudent.User, dbUser.Email, dbUser.Account);
                    authExternalContext.ProcessUserSchools(tdsUser);
                    var userSchools = tdsUser.Schools;
                    // FirstOrDefault gives null when the user has no school with this ID, and that
                    // null is passed on to NORLAVEX_Student.
                    var student = dbStudent.TDS_Student(userSchools.FirstOrDefault(a => a.ID == schoolId));
                    tdsStudents.Add(student);
                }
            }
            
            return tdsStudents;
        }

        /// <summary>
        /// Creates a blank student in schoolId's people membership and returns the new student's
        /// database ID.
        /// </summary>
        public async Task<int> CreateStudentAsync(int schoolId, int requestorId)
        {
            using (var tdsContext = await TDSContext.CreateContextAsyncInstance(requestorId))
            {
                var membership = await tdsContext.GetOrCreatePeopleMembershipAsync(schoolId, requestorId);
                var number = new Number { NumberTypeID = 0, NumberValue = "", People_MembershipID = membership.ID };
                await tdsContext.Numbers.AddAsync(number);
                // Saving here assigns the database-generated number.ID, which the student below
                // needs for PersonNumberID.
                await tdsContext.SaveChangesAsync();
                // UserID.Value throws InvalidOperationException when the membership's clerk has no
                // UserID, so a clerk with a user is a precondition.
                var student = new DBData.Primary.Model.Student
                {
                    People_MembershipID = membership.ID,
                    ClerkPersonID = membership.ClerkPersonID,
                    UserID = membership.Clerk.UserID.Value,
                    PersonNumberID = number.ID,
                    IssuingID = 0,
                    GenderIDCoalesced = 0,
                    EthnicityIDCoalesced = 0,
                    SocialMediaIDCoalesced = 0,
                    GenerationIDCoalesced = 0,
                };

                await tdsContext.Students.AddAsync(student);
                // After this save, student.ID holds the generated key that is returned to the
                // caller.
                await tdsContext.SaveChangesAsync();

                return student.ID;
            }
        }

        /// <summary>
        /// Items whose ID is not found among the requestor's students are skipped and left out of
        /// the result. For the others, the result holds the tdsStudent objects matched from Fetch,
        /// not the incoming items.
        /// </summary>
        public async Task<IEnumerable<Model.Student>> SaveAsync(IEnumerable<Model.Student> items, int schoolId, int requestorId, bool isNewUser = false)
        {
            var outItems = new List<Model.Student>();
            // A single collection is shared by all items, so it accumulates changes across the
            // whole call.
            var changeLog = new TypedLogChangeSetCollection<Model.Student>();

            using (var tdsContext = await TDSContext.CreateContextAsyncInstance(requestorId))
            using (var authContext = await AuthContext.CreateContextAsyncInstance(requestorId))
            using (var authExternalContext = await AuthExternalContext.CreateContextAsyncInstance(requestorId))
            {
                var studentIds = items.Select(b => b.ID).ToArray();
                var foundStudents = tdsContext.Students
                    .Include(a => a.Address).ThenInclude(a => a.StreetAddress)
                    .Include(a => a.PersonNumber).ThenInclude(b => b.Number)
                    .Include(a => a.PersonAddresses).ThenInclude(b => b.Address)
                    .Where(a => a.Membership.RequestorID == requestorId)
                    .Where(a => studentIds.Contains(a.ID))
                    .AsSplitQuery()
                    .ToArray();

                // Fetch is called once for all found students, and each item is matched to its
                // entry by ID below.
                var tdsStudents = foundStudents.Fetch().ToArray();

                foreach (var foundStudent in items)
                {
                    var dbStudent = foundStudents.FirstOrDefault(a => a.ID == foundStudent.ID);
                    if (dbStudent == null)
                    {
                        continue;
                    }

                    var tdsStudent = tdsStudents.First(a => a.ID == dbStudent.ID);
                    // The returned properties drive both the change log and, further down, the
                    // choice between resetting the enrollment and only updating the account.
                    var properties = foundStudent.UpdateProperties(tdsStudent);

                    // Each changed property is logged against tdsStudent, with its value read from
                    // the incoming item.
                    foreach (var pi in properties)
                    {
                        changeLog.MakeChanges(requestorId, tdsStudent, pi.Name, pi.GetValue(foundStudent));
                    }

                    // The email, phone and address syncs read from tdsStudent, not from the
                    // incoming item. Example for emails: with links to IDs {5, 7} and tdsStudent
                    // emails {5, 9}, a new EmailAddress row is created for 9 with its value and
                    // type, and the link to 7 is removed.
                    foreach (var email in tdsStudent.EmailAddresses)
                    {
                        if (!dbStudent.PersonEmailAddresses.Any(a => a.EmailAddress.ID == email.ID))
                        {
                            dbStudent.PersonEmailAddresses.Add(new PersonEmailAddress { EmailAddress = new DBData.Primary.Model.EmailAddress { EmailAddressValue = email.Value, EmailAddressTypeID = email.TypeID } });
                        }
                    }

                    foreach (var dbEmail in dbStudent.PersonEmailAddresses)
                    {
                        if (!tdsStudent.EmailAddresses.Any(a => a.ID == dbEmail.EmailAddressID))
                        {
                            tdsContext.Remove(dbEmail);
                        }
                    }

                    // Phones follow the same add-then-remove pattern, matching on Number ID and
                    // creating new Number rows for phones not yet linked.
                    foreach (var number in tdsStudent.Phones)
                    {
                        if (!dbStudent.PersonNumber.Any(a => a.Number.ID == number.ID))
                        {
                            dbStudent.PersonNumber.Add(new PersonNumber { Number = new Number { NumberValue = number.Value, NumberTypeID = number.TypeID } });
                        }
                    }

                    foreach (var dbNumber in dbStudent.PersonNumber)
                    {
                        if (!tdsStudent.Phones.Any(a => a.ID == dbNumber.NumberID))
                        {
                            tdsContext.Remove(dbNumber);
                        }
                    }

                    // The four demographic blocks only add a missing link for the current value;
                    // existing links with other values are kept. Social media is keyed by the
                    // membership ID, the others by the student ID.
                    if (tdsStudent.Ethnicity != null)
                    {
                        var personEthnicity = dbStudent.PersonEthnicity.FirstOrDefault(a => a.EthnicityID == tdsStudent.Ethnicity);
                        if (personEthnicity == null)
                        {
                            tdsContext.Add(new PersonEthnicity { PersonID = dbStudent.ID, EthnicityID = tdsStudent.Ethnicity.Value });
                        }
                    }

                    if (tdsStudent.Gender != null)
                    {
                        var personGender = dbStudent.PersonGender.FirstOrDefault(a => a.GenderID == tdsStudent.Gender);
                        if (personGender == null)
                        {
                            tdsContext.Add(new PersonGender { PersonID = dbStudent.ID, GenderID = tdsStudent.Gender.Value });
                        }
                    }

                    if (tdsStudent.SocialMediaGroup != null)
                    {
                        var personSocialMedia = dbStudent.PersonSocialMedia.FirstOrDefault(a => a.SocialMediaID == tdsStudent.SocialMediaGroup);
                        if (personSocialMedia == null)
                        {
                            tdsContext.Add(new PersonSocialMedia { People_MembershipID = dbStudent.People_MembershipID, SocialMediaID = tdsStudent.SocialMediaGroup.Value });
                        }
                    }

                    if (tdsStudent.Generation != null)
                    {
                        var personGeneration = dbStudent.PersonGeneration.FirstOrDefault(a => a.GenerationID == tdsStudent.Generation);
                        if (personGeneration == null)
                        {
                            tdsContext.Add(new PersonGeneration { PersonID = dbStudent.ID, GenerationID = tdsStudent.Generation.Value });
                        }
                    }

                    // Unlike emails and phones, an address is linked by its existing ID with
                    // LocationTypeID 1 rather than copied into a new row.
                    foreach (var address in tdsStudent.Addresses)
                    {
                        if (!dbStudent.PersonAddresses.Any(a => a.AddressID == address.ID))
                        {
                            dbStudent.PersonAddresses.Add(new PersonAddress { AddressID = address.ID, LocationTypeID = 1 });
                        }
                    }

                    foreach (var dbAddress in dbStudent.PersonAddresses)
                    {
                        if (!tdsStudent.Addresses.Any(a => a.ID == dbAddress.AddressID))
                        {
                            tdsContext.Remove(dbAddress);
                        }
                    }

                    // Commits this student's changes before the account step, so a failure on a
                    // later item leaves earlier items saved.
                    await tdsContext.SaveChangesAsync();

                    // A missing authentication user skips only the account step; the student is
                    // still logged and returned.
                    var dbUser = await authContext.Users.FirstOrDefaultAsync(a => a.ID == dbStudent.UserID);
                    if (dbUser != null)
                    {
                        var tdsUser = new TDS_User(dbStudent.User, dbUser.Email, dbUser.Account);
                        authExternalContext.ProcessUserSchools(tdsUser);

                        // When the user has a name and this student has changed properties, the
                        // enrollment is reset; otherwise only the account is updated.
                        if (!string.IsNullOrWhiteSpace(tdsUser.Account.UserName) && properties.Any())
                        {
                            await authExternalContext.ResetEnrollmentAsync(tdsUser, schoolId, false, true, requestorId, dbStudent.Name.FullUserName(tdsUser.Account.UserName));
                        }
                        else
                        {
                            await authExternalContext.UpdateAccountAsync(tdsUser.Account, requestorId);
                        }
                    }

                    // The shared collection is passed after each student, not only the changes of
                    // this item.
                    await tdsContext.SaveLogChangesAsync(changeLog);
                    outItems.Add(tdsStudent);
                }

                // The gathered changes for all students are sent once, and only when at least one
                // change was recorded.
                if (changeLog.HasChanges)
                {
                    TDSLogger.SendChangeLog("NORLAVEX_Student changes", changeLog.Values());
                }

                return outItems;
            }
        }
    }
}
