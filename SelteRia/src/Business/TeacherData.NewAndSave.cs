/*
 * Loads, creates and saves teacher records for a school, working against a primary data context
 * and a separate authentication context. Save and created follow the same steps: copy model data
 * onto the teacher entity, sync child addresses, emails and phones, and, while the entity ID is
 * still negative, generate a username and temporary password and build a matching authentication
 * user. Each teacher is committed to the primary context with its change log before the
 * authentication users are written, so authentication user IDs exist only after that later save
 * and are then copied back onto the teacher models. Roles for the new authentication users are
 * processed last. Reads go through getTeachers and pullExtraDataAndFinish, which map database
 * teachers to model teachers and attach authentication IDs when login records are supplied.
 */
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Threading.Tasks;
using SelteRia.DBData.Authentication;
using SelteRia.Logging;
using SelteRia.Model;
using USER_DB = SelteRia.DBData.Primary.Model.User;
using TEACHER_DB = SelteRia.DBData.Primary.Model.Teacher;
using AUTH_USER_DB = SelteRia.DBData.Authentication.Model.User;

namespace SelteRia.Business
{
    public partial class TeacherData
    {
        /// <summary>
        /// Passes null teacher IDs, so getTeachers hands null lists onward and
        /// pullExtraDataAndFinish falls through to the school-wide query with no name filters;
        /// requestorId is not used.
        /// </summary>
        async public Task<IEnumerable<Teacher>> GetAllTeachers(int schoolId, int requestorId)
        {
            using (var ctx = await SelteRia.DBData.Primary.TDSContext.GetContextAsync())
            {
                Model.Teacher[] teachers
                    = await getTeachers(ctx, schoolId, null);
                return new List<Teacher>(teachers);
            }
        }

        /// <summary>
        /// Runs created on a fresh TDS_Teacher and returns its integer result, which is derived
        /// from ABSID values of the school's existing teachers.
        /// </summary>
        async public Task<int> NewTeacher(int schoolId, int requestorId)
        {
            using (var ctx = await SelteRia.DBData.Primary.TDSContext.GetConfigReadContextAsync())
            {
                return await created(ctx, new TDS_Teacher(schoolId, requestorId), requestorId);
            }
        }

        /// <summary>
        /// Three contexts are opened: dataCtx for teacher entities, authCtx for username generation
        /// and one save after the loop, and authUpdateCtx for replacing same-named authentication
        /// users and inserting new ones. The same items sequence is returned, with
        /// AuthenticationUserId set on teachers that received a new login.
        /// </summary>
        async public Task<IEnumerable<Teacher>> Save(IEnumerable<Teacher> items, int schoolId, int requestorId, bool isNewUser)
        {
            using (var dataCtx = await SelteRia.DBData.Primary.TDSContext.GetConfigContextAsync())
            using (var authCtx = await SelteRia.DBData.Authentication.AuthContext.GetAuthContextAsync())
            using (var authUpdateCtx = await SelteRia.DBData.Authentication.AuthContext.GetAuthContextAsync())
            {
                // Sanitizing comes before the change set is built, so the logs see the cleaned
                // values.
                this.sanitizeItems(items);

                var changes = new TypedLogChangeSetCollection<Model.Teacher>(items);

                // Loaded without tracking; dataCtx.Update further down attaches each modified
                // teacher graph before saving.
                var teachers = await dataCtx.Teachers.Include(t => t.User)
                    .Where(t => t.User.SchoolID == schoolId).AsNoTracking().ToArrayAsync();
                // Keyed by primary user; the sibling dictionary is keyed by model teacher, and
                // both hold the same authentication user as value, which is how the later loop
                // links a model teacher to its primary user.
                var incompleteUserTeachers = new Dictionary<USER_DB, AUTH_USER_DB>();
                var incompleteUserTeachersForLogging = new Dictionary<Model.Teacher, AUTH_USER_DB>();

                foreach (var updatedTeacher in items)
                {
                    // Single throws if an item's ID matches no teacher of this school or more than
                    // one, so every item must belong to schoolId.
                    var dbTeacher = teachers.Single(t => t.TeacherID == updatedTeacher.ID);
                    // When SaveToDB yields null, all child syncing and the commit for this item
                    // are skipped.
                    dbTeacher = updatedTeacher.SaveToDB(dataCtx, dbTeacher);
                    var log = changes[updatedTeacher];

                    if (log != null && dbTeacher != null)
                    {
                        foreach (var address in updatedTeacher.StreetAddresses)
                        {
                            // Matched by ID against the person's existing addresses; an unmatched
                            // address is logged as new and attached to the person.
                            var dbAddress = dbTeacher.User.Person.Addresses.SingleOrDefault(a => a.Address.ID == address.ID)?.Address;
                            if (dbAddress != null)
                            {
                                address.SaveToDB(dbAddress);
                            }
                            else
                            {
                                log.NewObject<Model.StreetAddress>(address);
                                address.SavetoDB(dbTeacher.User.Person);
                            }
                        }

                        // Addresses missing from the model are detached by clearing UserPersonID
                        // rather than being deleted.
                        foreach (var dbAddress in dbTeacher.User.Person.Addresses)
                        {
                            if (!updatedTeacher.StreetAddresses.Any(a => a.ID == dbAddress.AddressID))
                            {
                                log.RemovedObject<Model.StreetAddress>(dbAddress);
                                dbAddress.UserPersonID = null;
                            }
                        }

                        // Emails follow the same match-update, add-if-missing, detach-if-absent
                        // pattern as addresses.
                        foreach (var email in updatedTeacher.EmailAddresses)
                        {
                            var dbEmail = dbTeacher.User.Person.EmailAddresses.SingleOrDefault(a => a.EmailAddress.ID == email.ID)?.EmailAddress;
                            if (dbEmail != null)
                            {
                                email.SaveToDB(dbEmail);
                            }
                            else
                            {
                                log.NewObject<Model.EmailAddress>(email);
                                email.SavetoDB(dbTeacher.User.Person);
                            }      
                        }

                        foreach (var dbEmail in dbTeacher.User.Person.EmailAddresses)
                        {
                            if (!updatedTeacher.EmailAddresses.Any(a => a.ID == dbEmail.EmailAddressID))
                            {
                                log.RemovedObject<Model.EmailAddress>(dbEmail);
                                dbEmail.UserPersonID = null;
                            }
                        }

                        // Phone numbers use the same pattern, keyed on the number's ID.
                        foreach (var number in updatedTeacher.PhoneNumbers)
                        {
                            var dbNumber = dbTeacher.User.Person.Phones.SingleOrDefault(a => a.Number.ID == number.ID)?.Number;
                            if (dbNumber != null)
                            {
                                number.SaveToDB(dbNumber);
                            }
                            else
                            {
                                log.NewObject<Model.PhoneNumber>(number);
                                number.SavetoDB(dbTeacher.User.Person);
                            }       
                        }

                        foreach (var dbNumber in dbTeacher.User.Person.Phones)
                        {
                            if (!updatedTeacher.PhoneNumbers.Any(a=>a.ID == dbNumber.NumberID))
                            {
                                log.RemovedObject<Model.PhoneNumber>(dbNumber);
                                dbNumber.UserPersonID = null;
                            }
                        }

                        // A negative ID marks a teacher that has not been inserted yet, so it
                        // needs a username, password and authentication user.
                        if (dbTeacher.ID < 0)
                        {
                            log.NewObject(dbTeacher.User);
                            var username = await generateUniqueUsername(authCtx, dbTeacher.User.Person.FirstName, dbTeacher.User.Person.LastName, dbTeacher.SchoolID);
                            //User
                            var user = dbTeacher.User;
                            string resetToken = null;
                            // Six two-character random chunks give a twelve-character password;
                            // chunks one and four are upper-cased, two and five lower-cased, three
                            // and six left as generated. The value is stored in PasswordReset and
                            // kept locally.
                            var temporaryPassword = user.PasswordReset = String.Concat(
                                DBPasswordHasher.GenerateRandomString(2).ToUpper(),
                                DBPasswordHasher.GenerateRandomString(2).ToLower(),
                                DBPasswordHasher.GenerateRandomString(2),
                                DBPasswordHasher.GenerateRandomString(2).ToUpper(),
                                DBPasswordHasher.GenerateRandomString(2).ToLower(),
                                DBPasswordHasher.GenerateRandomString(2)
                                );
                            // With requestorId 0 no email is sent, resetToken stays null and
                            // PasswordResetDate is left unset.
                            if (requestorId != 0)
                            {
                                // A new user gets the welcome email, whose returned token becomes
                                // the reset token; otherwise the login update email is sent and
                                // the token stays null. The first email address is used, or null
                                // if the person has none.
                                if(isNewUser)
                                    resetToken = DBPasswordHasher.SendWelcomeEmail(user.Person.FirstName, user.Person.LastName, user.Person.EmailAddresses.FirstOrDefault()?.Address, username, temporaryPassword);
                                else
                                    DBPasswordHasher.SendLoginUpdateEmail(user.Person.EmailAddresses.FirstOrDefault()?.Address, username, temporaryPassword, user.Person);

                                user.PasswordResetDate = DateTime.Now;
                            }

                            // The primary user stores a hash of the temporary password, while the
                            // authentication user receives the same password through SetPassword
                            // below.
                            var hasher = new DBPasswordHasher(DBPasswordHasher.DefaultDifficulty);
                            user.PasswordHash = hasher.GetHash(temporaryPassword);
                            log.NewObject(user);

                            //AuthUser
                            var authUser = new AUTH_USER_DB()
                            {
                                UserName = username,
                                SchoolID = dbTeacher.SchoolID,
                                PasswordResetToken = resetToken,
                                PasswordResetExpiration = DateTime.Now.Add(DBPasswordHasher.PASSWORD_RESET_VALID_LENGTH),
                                PasswordResetGenerated = DateTime.Now,
                                LastLogin = DateTime.Now
                            };
                            authUser.SetPassword(temporaryPassword);

                            // Keyed by the primary user so the post-commit loop can find which
                            // user owns a given authentication user.
                            incompleteUserTeachers.Add(user, authUser);

                            log.NewObject(authUser);
                            incompleteUserTeachersForLogging.Add(updatedTeacher, authUser);
                        }

                        // The SaveAsync task is started and handed to the change log together with
                        // the change tracker instead of being awaited here.
                        dataCtx.Update(dbTeacher);
                        var commit = dataCtx.SaveAsync();
                        log.CommitChangesToDB(dataCtx.ChangeTracker, task: commit);
                    }
                }

                // Saves whatever authCtx is tracking once every teacher has been processed.
                await authCtx.SaveAsync();

                // For each new authentication user, every logged teacher is scanned; the owning
                // primary user is found through the shared value, and the teacher whose ID equals
                // that user's ID receives the authentication ID.
                foreach(var authUserKeyPair in incompleteUserTeachersForLogging)
                {
                    foreach(var teacher in changes.Objects)
                    {
                        var assignedUser = incompleteUserTeachers.SingleOrDefault(x => x.Value == authUserKeyPair.Value);
                        var rightUser = assignedUser.Key;

                        if(rightUser.ID == teacher.ID)
                        {
                            //check if there is a duplicate user in the current data context
                            var existingDatUser = await authUpdateCtx.Users.Include(x => x.Roles).Where(u => u.UserName == authUserKeyPair.Value.UserName).FirstOrDefaultAsync();
                            if(existingDatUser != null)
                            {
                                authUpdateCtx.Users.Remove(existingDatUser);
                            }
                            //add/update the nes auth user
                            await authUpdateCtx.AddAsync(authUserKeyPair.Value);
                            await authUpdateCtx.SaveAsync();
                            // The ID is only known after the save above, which is why the
                            // assignment comes after it.
                            teacher.AuthenticationUserId = authUserKeyPair.Value.ID;
                            changes[teacher].AddNotes($"Teacher '{teacher.DisplayName}' has been assigned the id of {teacher.AuthenticationUserId}");
                        }
                    }
                }

                // Roles are processed for every authentication user created in this call.
                await authCtx.ProcessAuthUserRolesAsync(assignRoles: incompleteUserTeachersForLogging.Values);

                return items;
            }
        }

        /// <summary>
        /// When IDs are given, each teacher is fetched by school and ID and logins becomes an empty
        /// list, which skips the login matching later; when IDs are null, both lists stay null and
        /// the school-wide query is used.
        /// </summary>
        async private Task<Model.Teacher[]> getTeachers(SelteRia.DBData.Primary.TDSContext ctx, int schoolId, List<int> teacherIds)
        {
            List<TEACHER_DB> dbTeachers = teacherIds != null ? new (): null;
            List<AUTH_USER_DB> logins = teacherIds != null ? new () : null;

            if (teacherIds != null)
            {
                for (var i = 0; i < teacherIds.Count; ++i)
                {
                    var dbItem = await ctx.GetTeacherAndSchoolStaffAsync(schoolId, teacherIds[i]);
                    if (null != dbTeachers)
                        dbTeachers.Add((TEACHER_DB)dbItem);
                }
            }

            return await this.pullExtraDataAndFinish(ctx, schoolId, dbTeachers, logins, null, null);
        }

        /// <summary>
        /// Saves one new teacher, creates its login, and returns an ABSID-based number; the
        /// instance fields assignTeacherABSID and incompleteUserTeachers are used as scratch state
        /// for the call.
        /// </summary>
        async private Task<int> created(SelteRia.DBData.Primary.TDSContext ctx, TDS_Teacher teacher, int requestorId)
        {
            this.sanitizeItem(teacher);

            var changes = new TypedLogChange<Model.Teacher>(requestorId);

            // Loaded before the new teacher is saved, and used only for the ABSID scan below.
            var teachers = await ctx.Teachers.Include(t => t.User)
                .Where(t => t.User.SchoolID == teacher.SchoolID).AsNoTracking().ToArrayAsync();

                // AsDataItem builds the entity from the model and SaveToDB copies the model values
                // onto it.
                TEACHER_DB dbTeacher = teacher.SaveToDB(ctx, teacher.AsDataItem(ctx));

                int n = 0;

                // The scan keeps the last teacher with a null ABSID and the highest ABSID,
                // treating null as 0. Example: ABSIDs 3, null, 7 give n = 7 and assignTeacherABSID
                // set to the null one.
                this.assignTeacherABSID = null;
                foreach (var t in teachers)
                {
                    if (t.ABSID == null)
                    {
                        assignTeacherABSID = t;
                    }
                    n = Math.Max(n, t.ABSID ?? 0);
                }

                if (dbTeacher != null)
                {
                    // A new teacher has no stored children, so every address, email and phone is
                    // attached without matching.
                    foreach (var address in teacher.StreetAddresses)
                        address.SavetoDB(dbTeacher.User.Person);

                    foreach (var email in teacher.EmailAddresses)
                        email.SavetoDB(dbTeacher.User.Person);

                    foreach (var number in teacher.PhoneNumbers)
                        number.SavetoDB(dbTeacher.User.Person);

                    if (dbTeacher.ID < 0)
                    {
                        changes.NewObject(dbTeacher.User);
                        string resetToken = null;
                        string username;
                        // A short-lived authentication context is opened only to generate the
                        // username.
                        using (var usernameCtx = await SelteRia.DBData.Authentication.AuthContext.GetAuthContextAsync())
                            username = await generateUniqueUsername(usernameCtx, dbTeacher.User.Person.FirstName, dbTeacher.User.Person.LastName, dbTeacher.SchoolID);
                        //User
                        var user = dbTeacher.User;
                        var temporaryPassword = user.PasswordReset = String.Concat(
                            DBPasswordHasher.GenerateRandomString(2).ToUpper(),
                            DBPasswordHasher.GenerateRandomString(2).ToLower(),
                            DBPasswordHasher.GenerateRandomString(2),
                            DBPasswordHasher.GenerateRandomString(2).ToUpper(),
                            DBPasswordHasher.GenerateRandomString(2).ToLower(),
                            DBPasswordHasher.GenerateRandomString(2)
                            );
                        // Unlike Save, a welcome email is always chosen here when requestorId is
                        // non-zero.
                        if (requestorId != 0)
                        {
                            resetToken = DBPasswordHasher.SendWelcomeEmail(user.Person.FirstName, user.Person.LastName, user.Person.EmailAddresses.FirstOrDefault()?.Address, username, temporaryPassword);

                            user.PasswordResetDate = DateTime.Now;
                        }

                        var hasher = new DBPasswordHasher(DBPasswordHasher.DefaultDifficulty);
                        user.PasswordHash = hasher.GetHash(temporaryPassword);
                        changes.NewObject(user);

                        //AuthUser
                        var authUser = new AUTH_USER_DB()
                        {
                            UserName = username,
                            SchoolID = dbTeacher.SchoolID,
                            PasswordResetToken = resetToken,
                            PasswordResetExpiration = DateTime.Now.Add(DBPasswordHasher.PASSWORD_RESET_VALID_LENGTH),
                            PasswordResetGenerated = DateTime.Now,
                            LastLogin = DateTime.Now
                        };
                        authUser.SetPassword(temporaryPassword);
                        // Keyed by authentication user, the reverse of Save's local dictionary;
                        // the field is cleared after the authentication save.
                        this.incompleteUserTeachers.Add(authUser, user);
                        changes.NewObject(authUser);
                    }
                    ctx.Update(dbTeacher);
                    var commit = ctx.SaveAsync();
                    changes.CommitChangesToDB(ctx.ChangeTracker, task: commit);
                }


                using (var authCtx = await SelteRia.DBData.Authentication.AuthContext.GetAuthContextAsync())
                {
                    await authCtx.SaveAsync();
                    // Each pending authentication user replaces any stored user with the same
                    // username before it is added.
                    foreach(var authUserKeyPair in this.incompleteUserTeachers)
                    {
                        //check if there is a duplicate user in the current data context
                        var existingDatUser = await authCtx.Users.Include(x => x.Roles).Where(u => u.UserName == authUserKeyPair.Key.UserName).FirstOrDefaultAsync();
                        if (existingDatUser != null)
                        {
                            authCtx.Users.Remove(existingDatUser);
                        }
                        //add/update the nes auth user
                        await authCtx.AddAsync(authUserKeyPair.Key);
                    }

                    await authCtx.SaveAsync();
                    // Authentication IDs exist only after the save above; each entry overwrites
                    // teacher.AuthenticationUserId, so the last one enumerated wins.
                    foreach (var authUserKeyPair in this.incompleteUserTeachers)
                        teacher.AuthenticationUserId = authUserKeyPair.Key.ID;

                    foreach (var teacherV in changes.Objects) 
                    {
                        // Finds the pending pair whose authentication ID matches the logged
                        // teacher, then adds a note only when its primary user ID equals the new
                        // teacher's ID.
                        var assignedUser = this.incompleteUserTeachers.SingleOrDefault(x => x.Key.ID == teacherV.AuthenticationUserId);
                        var rightUser = assignedUser.Value;

                        if (rightUser.ID == dbTeacher.ID)
                        {
                            changes[teacherV].AddNotes($"Teacher '{teacherV.DisplayName}' has been assigned the id of {teacherV.AuthenticationUserId}");
                        }
                    }

                    await authCtx.ProcessAuthUserRolesAsync(assignRoles: this.incompleteUserTeachers.Keys);
                }

                // Cleared so the next call on this instance starts with no pending users.
                this.incompleteUserTeachers.Clear();

                // A new teacher without ABSID yields n + 1, for example 8 when the highest
                // existing ABSID is 7. Otherwise the result is the stored teacher's ABSID with
                // null read as 0, or 0 when no such teacher was found.
                return teacher.ABSID == null ? ++n : (assignTeacherABSID != null ? assignTeacherABSID.ABSID ?? 0 : 0);
        }

        /// <summary>
        /// Delegates generation to the authentication context and turns a null result into a
        /// FaultException carrying UsernameUnavailableException.
        /// </summary>
        async private Task<string> generateUniqueUsername(AuthContext authCtx, string firstName, string lastName, int schoolID)
        {
            string username = await authCtx.GenerateUsernameAsync(firstName, lastName, schoolID);
            if (username == null)
                throw new FaultException<SelteRia.Exceptions.UsernameUnavailableException>(new SelteRia.Exceptions.UsernameUnavailableException($"{firstName} {lastName}"), new FaultReason($"Username not able to be generated for {firstName} {lastName}"));

            return username;
        }

        /// <summary>
        /// Three cases: teachers given are used as they are; only logins given, so teachers are
        /// found through enabled teacher roles; neither given, so the school query with the name
        /// filters runs.
        /// </summary>
        async private Task<TDS_Teacher[]> pullExtraDataAndFinish(SelteRia.DBData.Primary.TDSContext ctx, int schoolId, List<TEACHER_DB> dbTeachers, List<AUTH_USER_DB> logins, string lastName, string firstName)
        {
            if (dbTeachers == null && logins != null)
            {
                dbTeachers = new List<TEACHER_DB>();

                foreach (var log in logins)
                {
                    foreach (var login in log.Users)
                    {
                        // Each enabled teacher role on a login's users loads one teacher for the
                        // role's UserID.
                        foreach (var role in login.Roles.Where(r => r.UserRoleID == UserRole.Teacher && r.Enabled))
                        {
                            var dbItem = await ctx.GetTeacherForUserAsync(role.UserID);
                            dbTeachers.Add((TEACHER_DB)dbItem);
                        }
                    }
                }
            }
            else if (dbTeachers == null)
            {
                // The cast requires the query to return a List instance.
                dbTeachers = (List<TEACHER_DB>)await ctx.GetTeachersAndSchoolStaffAsync(schoolId, lastName, firstName);
            }

            // Each database teacher is mapped to a model teacher; the loop below only enriches
            // teachers when logins were supplied.
            var teachers = this.Map<TEACHER_DB[], TDS_Teacher[]>((TEACHER_DB[])dbTeachers.ToArray());

            for (var i = 0; i < teachers.Length; ++i)
            {
                var teacher = teachers[i];

                if (logins != null)
                {
                    foreach (var l in logins)
                    {
                        foreach (var child in l.Users)
                        {
                            // A login whose user ID equals the teacher's ID gives the teacher that
                            // login's ID as its authentication ID.
                            if (child.ID == teacher.ID)
                            {
                                teacher.AuthenticationUserId = l.ID;

                                //map SSO usernames to teachers
                                if (l.AltLoginIDs != null)
                                {
                                    foreach (var child2 in l.AltLoginIDs)
                                    {
                                        // Alternative login entries with the one SSO key compared
                                        // here set the teacher's SSO username to that entry's
                                        // UserName.
                                        if (child2.SSO == "clever")
                                            teacher.SSOUsernames.CleverId = child2.UserName;
                                    }
                                }

                                // The break leaves only the loop over this login's users; later
                                // logins are still checked and can overwrite the assignment.
                                if (l.Roles.Where(r => r.UserRoleID == UserRole.Teacher && r.Enabled).SingleOrDefault() != null)
                                {
                                    break;
                                }
                            }
                        }
                    }
                }
            }

            return teachers;
        }
    }
}
