/*
 * Updates or clears a user's profile picture, recycles and restores users, hashes a school's user
 * list, and imports a batch of users for one school. The picture methods load a live user from the
 * primary context, record the change on the user's Person through a typed change set, write the
 * picture as Base64 (or an empty string) into the authentication store's user row, then log and
 * save the primary context. Recycle and restore stamp or clear the recycled fields on each matched
 * user and its person, and log them in the same save. The import filters the incoming rows, looks
 * up existing users, teachers, students and authentication usernames, and sorts each row into add,
 * update or skip. It then calls AddUsers and Update and returns the counts in an import log.
 */
using ZenvaFen;
using ZenvaFen.Hashing;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using SelteRia.DBData.Primary;
using PrimaryModel = SelteRia.DBData.Primary.Model;
using AuthModel = SelteRia.DBData.Authentication.Model;
using static SelteRia.Business.ImportExport;
using SelteRia.Logging;
using SelteRia.DBData.Authentication;

namespace SelteRia.Business
{
    public partial class UserData
    {
        /// <summary>
        /// Only a user that is neither recycled nor deleted is loaded; for a missing or
        /// soft-deleted id the method returns without writing anything.
        /// </summary>
        public static async Task UpdateProfilePicture(int userId, byte[] imageData, int schoolId, int requestorId)
        {
            await DataAccessSecurity.CheckUserAccess(new long[] { userId }, requestorId);
            TypedLogChangeSetCollection<PrimaryModel.User> logs = new TypedLogChangeSetCollection<PrimaryModel.User>();
            using (TDSContext ctx = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                using (AuthContext authenticationContext = await AuthContext.GetContext())
                {
                    PrimaryModel.User dbItem = await ctx.Users
                        .Include(a => a.Person)
                        .FirstOrDefaultAsync(a => a.RecycledOn == null && !a.IsDeleted && a.UserID == userId);
                    if (dbItem != null)
                    {
                        // The change set is keyed by the user id, labelled with the person's
                        // "First Last" name and the id as text, and wraps the tracked user entity.
                        TypedLogChangeSet<PrimaryModel.User> changeSet = new TypedLogChangeSet<PrimaryModel.User>(userId, dbItem.Person.FirstName + " " + dbItem.Person.LastName, userId.ToString(), dbItem);
                        // The new picture goes to the change set against the Person entity under
                        // the property name ProfilePictureFile, while EditedBy and EditedOn are
                        // stamped on the user itself.
                        changeSet.LoggedChange(dbItem.Person, "ProfilePictureFile", imageData);
                        dbItem.EditedBy = requestorId;
                        dbItem.EditedOn = DateTime.UtcNow;
                        logs.Add(changeSet);
                        // The authentication store keeps its own copy of the picture as a Base64
                        // string; for example the bytes {1, 2, 3} are stored as "AQID".
                        AuthModel.User authItem = await authenticationContext.Users.FirstOrDefaultAsync(a => a.UserID == userId);
                        authItem.ProfilePicture = Convert.ToBase64String(imageData);
                        // This save commits the authentication copy on its own, before the change
                        // log is written and the primary context is saved, so the two stores are
                        // saved in two separate steps.
                        await authenticationContext.SaveChangesAsync();

                        // The primary context is passed to the logger and saved right after it, so
                        // whatever the logger stages there goes out in the same save as the edit
                        // stamps.
                        await Log.LogTypedChangeSet(Log.Operation.Edit, Log.DataType.User, logs, requestorId, ctx);
                        await ctx.SaveChangesAsync();
                    }
                }
            }
        }

        /// <summary>
        /// Edits the requestor's own picture: requestorId is passed both as the target user and as
        /// the requestor.
        /// </summary>
        public static async Task UpdateProfilePicture(byte[] imageData, int schoolId, int requestorId)
        {
            await UpdateProfilePicture(requestorId, imageData, schoolId, requestorId);
        }

        /// <summary>
        /// Mirrors UpdateProfilePicture, but records a null picture on the person and blanks the
        /// authentication copy to an empty string rather than null.
        /// </summary>
        public static async Task ClearProfilePicture(int userId, int schoolId, int requestorId)
        {
            await DataAccessSecurity.CheckUserAccess(new long[] { userId }, requestorId);
            TypedLogChangeSetCollection<PrimaryModel.User> logs = new TypedLogChangeSetCollection<PrimaryModel.User>();
            using (TDSContext ctx = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                using (AuthContext authenticationContext = await AuthContext.GetContext())
                {
                    PrimaryModel.User dbItem = await ctx.Users
                        .Include(a => a.Person)
                        .FirstOrDefaultAsync(a => a.RecycledOn == null && !a.IsDeleted && a.UserID == userId);
                    if (dbItem != null)
                    {
                        TypedLogChangeSet<PrimaryModel.User> changeSet = new TypedLogChangeSet<PrimaryModel.User>(userId, dbItem.Person.FirstName + " " + dbItem.Person.LastName, userId.ToString(), dbItem);
                        changeSet.LoggedChange(dbItem.Person, "ProfilePictureFile", null);
                        dbItem.EditedBy = requestorId;
                        dbItem.EditedOn = DateTime.UtcNow;
                        logs.Add(changeSet);
                        AuthModel.User authItem = await authenticationContext.Users.FirstOrDefaultAsync(a => a.UserID == userId);
                        authItem.ProfilePicture = "";
                        await authenticationContext.SaveChangesAsync();
                        await Log.LogTypedChangeSet(Log.Operation.Edit, Log.DataType.User, logs, requestorId, ctx);
                        await ctx.SaveChangesAsync();
                    }
                }
            }
        }

        /// <summary>
        /// Clears the requestor's own picture by passing requestorId as the target user as well.
        /// </summary>
        public static async Task ClearProfilePicture(int schoolId, int requestorId)
        {
            await ClearProfilePicture(requestorId, schoolId, requestorId);
        }

        /// <summary>
        /// Soft-deletes users by stamping the recycled date and requestor on each matched user and
        /// its person. Ids with no matching row are not in the result and are ignored. Users that
        /// are already recycled are not filtered out, so their stamp is overwritten.
        /// </summary>
        public static async Task RecycleUsers(IEnumerable<long> userIds, int requestorId)
        {
            await DataAccessSecurity.CheckUserAccess(userIds, requestorId);
            using (TDSContext ctx = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                PrimaryModel.User[] items = await ctx.Users
                    .Include(a => a.Person).ThenInclude(a => a.Users)
                    .Where(a => userIds.Contains(a.UserID))
                    .ToArrayAsync();
                foreach (PrimaryModel.User item in items)
                {
                    item.RecycledOn = ZenvaFen.DatesAndTimes.Now;
                    item.RecycledBy = requestorId;
                    item.Person.RecycledOn = ZenvaFen.DatesAndTimes.Now;
                    item.Person.RecycledBy = requestorId;
                }
                // The log entries are added to this context and saved with the recycle.
                await Log.MultiLog(Log.Operation.Recycle, Log.DataType.User, null, null, "UserID", "{Person.FirstName} {Person.LastName}", "Username", "Username", items, requestorId, ctx);
                await ctx.SaveChangesAsync();
            }
        }

        /// <summary>
        /// Reverses RecycleUsers by nulling both recycled fields on each matched user and its
        /// person, then logs the items as a Restore in the same save. Users that were never
        /// recycled are matched too and just get nulls written again.
        /// </summary>
        public static async Task RestoreUsers(IEnumerable<long> userIds, int requestorId)
        {
            await DataAccessSecurity.CheckUserAccess(userIds, requestorId);
            using (TDSContext ctx = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                PrimaryModel.User[] items = await ctx.Users
                    .Include(a => a.Person).ThenInclude(a => a.Users)
                    .Where(a => userIds.Contains(a.UserID))
                    .ToArrayAsync();
                foreach (PrimaryModel.User item in items)
                {
                    item.RecycledOn = null;
                    item.RecycledBy = null;
                    item.Person.RecycledOn = null;
                    item.Person.RecycledBy = null;
                }
                await Log.MultiLog(Log.Operation.Restore, Log.DataType.User, null, null, "UserID", "{Person.FirstName} {Person.LastName}", "Username", "Username", items, requestorId, ctx);
                await ctx.SaveChangesAsync();
            }
        }

        /// <summary>
        /// Returns ObjectHashing.HashObject over the list that GetUserList gives for this school
        /// and requestor.
        /// </summary>
        public static async Task<string> GetUserDigest(int schoolId, int requestorId)
        {
            using (TDSContext ctx = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                return ObjectHashing.HashObject(await GetUserList(schoolId, requestorId));
            }
        }

        /// <summary>
        /// Imports one batch for one school in three stages: it filters bad rows, classifies each
        /// remaining row against existing data, then writes the adds and updates and builds the
        /// import log. Teacher and student merges run at once inside the loop, while inserts and
        /// updates are batched until after it.
        /// </summary>
        public static async Task<Model.NORLAVEX_ImportLog> ImportUsers(IEnumerable<Model.User> mUsers, int schoolId, Model.User.UserType userType, int requestorId)
        {
            Model.User[] workingUsers = new Model.User[] { };
            List<Model.User> addUsers = new List<Model.User>();
            List<Model.User> udpUsers = new List<Model.User>();
            int addUserCount = 0;
            int udpUserCount = 0;
            int skpUserOtherSchool_Count = 0;
            List<string> skpUserOtherSchool_Detail = new List<string>();
            int skpUserCodeConflict_Count = 0;
            List<string> skpUserCodeConflict_Detail = new List<string>();
            int addTeacherCount = 0;
            int udpTeacherCount = 0;
            int addStudentCount = 0;
            int udpStudentCount = 0;

            Model.NORLAVEX_ImportLog importLog = new Model.NORLAVEX_ImportLog();

            // Only the Teacher and Student types drop rows with a missing code of their kind; the
            // User type keeps rows whatever their codes. Each filter materialises with ToList, so
            // later counts work on a fixed list.
            switch (userType)
            {
                case Model.User.UserType.Teacher:
                    {
                        // For example, 10 teacher rows with 2 empty TeacherCode values add a
                        // skipped entry of 2 "Empty Codes" and leave 8 rows; a code made of spaces
                        // is not empty and passes.
                        int emptyTeacherCodes = mUsers.Where(a => String.IsNullOrEmpty(a.TeacherCode)).Count();
                        if (emptyTeacherCodes > 0)
                        {
                            importLog.SkippedItems.Add(new Model.NORLAVEX_SkippedRecordCount { Name = "Teachers", Count = emptyTeacherCodes, Reason = "Empty Codes" });
                            mUsers = mUsers.Where(a => !String.IsNullOrEmpty(a.TeacherCode)).ToList();
                        }
                        break;
                    }
                case Model.User.UserType.Student:
                    {
                        int emptyStudentCodes = mUsers.Where(a => String.IsNullOrEmpty(a.StudentCode)).Count();
                        if (emptyStudentCodes > 0)
                        {
                            importLog.SkippedItems.Add(new Model.NORLAVEX_SkippedRecordCount { Name = "Students", Count = emptyStudentCodes, Reason = "Empty Codes" });
                            mUsers = mUsers.Where(a => !String.IsNullOrEmpty(a.StudentCode)).ToList();
                        }
                        break;
                    }
            }
            // typeName labels the skipped entries below; the User type keeps the default "Users".
            string typeName = "Users";
            switch (userType)
            {
                case Model.User.UserType.Teacher:
                    {
                        typeName = "Teachers";
                        break;
                    }
                case Model.User.UserType.Student:
                    {
                        typeName = "Students";
                        break;
                    }
            }

            // Username serves as the email used for matching. Rows without one are counted and
            // removed before duplicate detection, so empty names are not grouped as duplicates.
            int emptyEmailAddress = mUsers.Where(a => String.IsNullOrEmpty(a.Username)).Count();
            if (emptyEmailAddress > 0)
            {
                importLog.SkippedItems.Add(new Model.NORLAVEX_SkippedRecordCount { Name = typeName, Count = emptyEmailAddress, Reason = "Empty Email Address" });
                mUsers = mUsers.Where(a => !String.IsNullOrEmpty(a.Username)).ToList();
            }

            // Grouping uses the exact Username string, so "A@x" and "a@x" are different keys here,
            // and the first row of each group is kept.
            IEnumerable<Model.User> distUsers = mUsers.GroupBy(a => a.Username).Select(group => group.FirstOrDefault());
            // For example, usernames a, a, b and c give 4 - 3 = 1 duplicate, and only the first a
            // row survives.
            int duplicateEmailCount = mUsers.Count() - distUsers.Count();

            if (duplicateEmailCount > 0)
            {
                importLog.SkippedItems.Add(new Model.NORLAVEX_SkippedRecordCount { Name = typeName, Count = duplicateEmailCount, Reason = "Duplicate Email Address" });
                mUsers = distUsers.ToList();
            }

            // The three lookups run once over the filtered rows: existing users fetched by
            // username with the school and requestor, plus teachers and students whose codes
            // appear in any row, whatever the import type.
            string[] allEmails = mUsers.Select(a => a.Username).ToArray();
            IEnumerable<Model.User> allUsers = await GetUserListByUsernames(allEmails, schoolId, requestorId);
            string[] allTeacherCodes = mUsers.Where(a => !String.IsNullOrEmpty(a.TeacherCode)).Select(a => a.TeacherCode).ToArray();
            IEnumerable<Model.Teacher> allTeachers = await TeacherData.GetTeacherListForCodes(allTeacherCodes, schoolId, requestorId);
            string[] allStudentCodes = mUsers.Where(a => !String.IsNullOrEmpty(a.StudentCode)).Select(a => a.StudentCode).ToArray();
            IEnumerable<Model.Student> allStudents = await StudentData.GetStudentListForCodes(allStudentCodes, schoolId, requestorId);

            using (AuthContext ctx = await AuthContext.GetContext())
            {
                // Every authentication username is loaded and lower-cased into a set, so the
                // new-user check below is a case-insensitive in-memory lookup rather than one
                // query per row.
                HashSet<string> existingAuthUsernames = new HashSet<string>(
                    await ctx.Users
                        .Select(u => u.Username.ToLowerInvariant())
                        .ToListAsync()
                );

                // Each row takes one of two branches: a username match among the fetched users
                // goes through overlap merging and the update path, and any other row is checked
                // as a brand new user.
                foreach (Model.User user in mUsers)
                {
                    // This match is an exact, case-sensitive string comparison in memory, unlike
                    // the lower-cased authentication check further down.
                    Model.User existingUser = allUsers.FirstOrDefault(a => a.Username == user.Username);
                    if (existingUser != null)
                    {
                        IEnumerable<Model.Teacher> existingTeacherOverlap = allTeachers.Where(a => a.Code == user.TeacherCode);
                        IEnumerable<Model.Student> existingStudentOverlap = allStudents.Where(a => a.Code == user.StudentCode);
                        // Merging is allowed when the existing user already belongs to this
                        // school, or when the row is new (ID 0) and the existing user has no
                        // schools yet; such a user is then given this school below.
                        bool updatesInThisSchool = existingUser.Schools.Contains(schoolId) || (user.ID == 0x0 && !existingUser.Schools.Any());
                        int existingTeacherOverlapCount = existingTeacherOverlap.Count();
                        // Every overlapping teacher counts as an update, even when no merge runs
                        // and even if the user is later skipped as belonging to another school.
                        udpTeacherCount += existingTeacherOverlapCount;
                        if (existingTeacherOverlapCount > 0)
                        {
                            // we need to make sure teachers aren't overlapping into person/user
                            foreach (Model.Teacher teacher in existingTeacherOverlap)
                            {
                                if (updatesInThisSchool && teacher.PersonID != existingUser.PersonID)
                                {
                                    // teacher code + teacher data belong to another person, we need to merge it into this user's person
                                    await TeacherData.MergeTeacherIntoPerson(teacher.ID, existingUser.PersonID, requestorId);
                                }
                            }
                        }
                        else
                        {
                            // A code with no existing teacher counts as a teacher insert; no
                            // teacher is created in this method.
                            if (!String.IsNullOrEmpty(user.TeacherCode))
                            {
                                addTeacherCount++;
                            }
                        }
                        int existingStudentOverlapCount = existingStudentOverlap.Count();
                        udpStudentCount += existingStudentOverlapCount;
                        if (existingStudentOverlapCount > 0)
                        {
                            // we need to make sure students aren't overlapping into person/user
                            foreach (Model.Student student in existingStudentOverlap)
                            {
                                if (updatesInThisSchool && student.PersonID != existingUser.PersonID)
                                {
                                    // student code + student data belong to another person, we need to merge it into this user's person
                                    await StudentData.MergeStudentIntoPerson((int)student.ID, existingUser.PersonID, requestorId);
                                }
                            }
                        }
                        else
                        {
                            if (!String.IsNullOrEmpty(user.StudentCode))
                            {
                                addStudentCount++;
                            }
                        }
                        // Only rows with ID 0 overwrite the existing user's title, names, gender,
                        // addresses and codes with the imported values; rows carrying an ID leave
                        // the fetched user as it is.
                        if (existingUser != null && user.ID == 0x0)
                        {
                            existingUser.Title = user.Title;
                            existingUser.FirstName = user.FirstName;
                            existingUser.MiddleName = user.MiddleName;
                            existingUser.LastName = user.LastName;
                            existingUser.Gender = user.Gender;
                            existingUser.Addresses = user.Addresses;
                            existingUser.TeacherCode = user.TeacherCode;
                            existingUser.StudentCode = user.StudentCode;
                            // A user with no schools is claimed for this school, which also lets
                            // it pass the school check that follows and be queued for update.
                            if (!existingUser.Schools.Any())
                            {
                                existingUser.Schools = new List<long> { schoolId };
                            }
                        }
                        // Users outside this school are only counted. Unlike the new-user path, no
                        // detail line is added here, so the skipped entry's count can exceed its
                        // number of detail lines.
                        if (!existingUser.Schools.Contains(schoolId))
                        {
                            skpUserOtherSchool_Count++;
                        }
                        else
                        {
                            udpUserCount++;
                            udpUsers.Add(existingUser);
                        }
                    }
                    else
                    {
                        // The code is the teacher code for Teacher imports and the student code
                        // otherwise; it is used only in the conflict message, which User imports
                        // never reach because neither code check applies to them.
                        string code = userType == Model.User.UserType.Teacher ? user.TeacherCode : user.StudentCode;

                        // if auth already has this username, it's in somebody else's school
                        if (existingAuthUsernames.Contains(user.Username.ToLowerInvariant()))
                        {
                            skpUserOtherSchool_Detail.Add($"Email '{user.Username}' In Use by another school.");
                            skpUserOtherSchool_Count++;
                            continue;
                        }

                        // Each new Teacher or Student row awaits its own code check with an id of
                        // 0 and this school; a row with a conflicting code is skipped with a
                        // detail line and not added.
                        if (
                            (userType == Model.User.UserType.Teacher && await TeacherCodeInUse(user.TeacherCode, 0, schoolId)) ||
                            (userType == Model.User.UserType.Student && await StudentCodeInUse(user.StudentCode, 0, schoolId))
                        )
                        {
                            skpUserCodeConflict_Detail.Add($"Code '{code}' already In Use, cannot assign User '{user.Username}'.");
                            skpUserCodeConflict_Count++;
                        }
                        else
                        {
                            // totally new user:
                            if (!String.IsNullOrEmpty(user.TeacherCode))
                            {
                                // A new row may carry both codes, so it can count towards both the
                                // teacher and the student insert totals.
                                addTeacherCount++;
                            }
                            if (!String.IsNullOrEmpty(user.StudentCode))
                            {
                                addStudentCount++;
                            }
                            addUserCount++;
                            addUsers.Add(user);
                        }
                    }
                }   // loop
            }

            // add the users to the database
            if (addUserCount > 0)
            {
                // AddUsers and Update each get their whole batch once, after the loop; by then the
                // merges awaited inside the loop have already completed.
                await AddUsers(addUsers, schoolId, requestorId);
            }
            // update any overlapped users information
            if (udpUserCount > 0)
            {
                await Update(udpUsers, schoolId, requestorId);
            }

            // Only the counts for the import type are reported: User imports report user rows,
            // while Teacher and Student imports report teacher or student totals, which count code
            // matches rather than user rows.
            switch (userType)
            {
                case Model.User.UserType.User:
                    {
                        importLog.UpsertCounts.Add(new Model.NORLAVEX_UpsertCount { Name = "Users", InsertCount = addUserCount, UpdateCount = udpUserCount });
                        break;
                    }
                case Model.User.UserType.Teacher:
                    {
                        importLog.UpsertCounts.Add(new Model.NORLAVEX_UpsertCount { Name = "Teachers", InsertCount = addTeacherCount, UpdateCount = udpTeacherCount });
                        break;
                    }
                case Model.User.UserType.Student:
                    {
                        importLog.UpsertCounts.Add(new Model.NORLAVEX_UpsertCount { Name = "Students", InsertCount = addStudentCount, UpdateCount = udpStudentCount });
                        break;
                    }
            }
            // These skipped entries are appended after the ones from the earlier filtering, each
            // with its detail lines joined by newlines.
            if (skpUserOtherSchool_Count > 0)
            {
                importLog.SkippedItems.Add(new Model.NORLAVEX_SkippedRecordCount { Name = typeName, Count = skpUserOtherSchool_Count, Reason = "Email In Use by another school", ReasonDetails = string.Join("\n", skpUserOtherSchool_Detail) });
            }
            if (skpUserCodeConflict_Count > 0)
            {
                importLog.SkippedItems.Add(new Model.NORLAVEX_SkippedRecordCount { Name = typeName, Count = skpUserCodeConflict_Count, Reason = "Code In Use by another User", ReasonDetails = string.Join("\n", skpUserCodeConflict_Detail) });
            }
            return importLog;
        }
    }
}
