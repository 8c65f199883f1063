/*
 * Copies web-preference files, reports and changes their editing state and user links, creates
 * user accounts from a file's students, and produces digests of a school's file lists. Each method
 * that takes a file id awaits DataAccessSecurity.CheckWPFileAccess before any database work, and
 * each opens its own short-lived primary TDSContext. The account creation routine gathers new and
 * changed users first, saves them in two batched calls, and only then assigns roles and sends
 * approval mail, so it needs the saved IDs. The two digest methods share one listing call and
 * differ only in the file mode.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlTypes;
using System.Linq;
using System.Threading.Tasks;
using AutoMapper.QueryableExtensions;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using Nito.AsyncEx.Synchronous;

using ZenvaFen;
using ZenvaFen.Dependency;
using ZenvaFen.Hashing;
using ZenvaFen.Security;

using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;

using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;
using SelteRia.DBData.Primary.SPModels;
using SelteRia.Model;
using SelteRia.Model.WebPreferences;
using WP_File = SelteRia.Model.WebPreferences.WP_File;
using WP_Student = SelteRia.Model.WebPreferences.WP_Student;
using User = SelteRia.Model.User;
using EmailAddress = SelteRia.Model.EmailAddress;

namespace SelteRia.Business.WebPreferences
{
    public partial class FileData
    {
        public static async Task<int> File_Copy(int fileId, WP_CopyOptions options, int requestorId)
        {

            await DataAccessSecurity.CheckWPFileAccess(fileId, requestorId);
            int result = 0;
            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary, false, false))
            {
                // WaitAndUnwrapException blocks this thread until the stored procedure finishes
                // and rethrows its original exception rather than an AggregateException; the
                // context is still open here, so the call finishes before disposal.
                result = db.StoredProcedures.WP_Copy(fileId,
                    options.NewName, requestorId,
                    options.CopyStudents, options.CopyPreferences).WaitAndUnwrapException();
            }
            return result;
        }

        public static async Task<EditState> GetEditStateForFile(int fileId, int requestorId)
        {
            await DataAccessSecurity.CheckWPFileAccess(fileId, requestorId);

            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary, false, false))
            {
                // The procedure may return no rows; FirstOrDefault then yields null and the result
                // falls back to DateTime.MinValue and zero records.
                var result = (await db.StoredProcedures.WP_LastEdited(fileId)).FirstOrDefault();

                return new EditState()
                {
                    LastEdit = result?.EditedOn ?? DateTime.MinValue,
                    NumberOfRecords = result?.NumberOfRecords ?? 0
                };
            }
        }

        public static async Task<IEnumerable<int>> GetFileUsers(int fileId, int requestorId)
        {
            await DataAccessSecurity.CheckWPFileAccess(fileId, requestorId);

            // Starts as an empty array so a file with no linked users returns an empty sequence,
            // not null.
            var result = new int[0];

            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary, false, false))
            {
                // ToArray runs the query while the context is open; a deferred query would be
                // enumerated after disposal.
                result = db.WP_FileUsers.Where(a => a.WP_FileID == fileId).Select(a => a.WP_UserID).ToArray();
            }

            return result;
        }

        public static async Task SetFileUsers(int fileId, int[] userIds, int requestorId)
        {
            await DataAccessSecurity.CheckWPFileAccess(fileId, requestorId);

            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary, false, false))
            {
                // Replaces the whole set: every existing link is marked for removal and the new
                // list added, and both happen in the single SaveChangesAsync. An empty userIds
                // therefore clears all links; duplicates in userIds are not removed here.
                db.WP_FileUsers.RemoveRange(db.WP_FileUsers.Where(a => a.WP_FileID == fileId));

                db.WP_FileUsers.AddRange(userIds.Select(a => new WP_FileUser() { WP_FileID = fileId, WP_UserID = a }));

                await db.SaveChangesAsync();
            }
        }

        public static async Task<IEnumerable<ISpreadsheetImportResult>> CreateUserAccountsFromStudents(int schoolId, int fileId, int requestorId, Guid authenticationSession, ILogger logger = null)
        {
            await DataAccessSecurity.CheckWPFileAccess(fileId, requestorId);
            List<ISpreadsheetImportResult> result = new List<ISpreadsheetImportResult>();

            List<User> addUsers = new List<User>();
            List<User> updateUsers = new List<User>();
            List<int> linkUsers = new List<int>();

            // Loads the file's students; the true flag is passed as StudentData expects and is not
            // interpreted here.
            List<WP_Student> students = (await StudentData.GetWP_Student_List(fileId, true, requestorId, null)).ToList();

            // This entry is added to the result now and its counts are filled in at the end.
            ISpreadsheetImportResult userCounts = new ISpreadsheetImportResult() { Name = "Users" };
            result.Add(userCounts);

            PermissionSet permissions = await AuthenticationData.GetUserPermissions(requestorId, authenticationSession, null);
            // Decides whether approval email is sent after linking, since non-admin requestors
            // trigger it.
            bool isUserAdmin = permissions.CanAdminWrite(Security.Permission.Users);

            List<string> erroredStudents = new List<string>();
            foreach (WP_Student nStudent in students)
            {
                // Students whose code already maps to a user in this school are left out of every
                // list, so they get no update, role check or email.
                User userAccount = await UserData.GetUserByStudent(nStudent.Code, schoolId, requestorId);

                if (userAccount == null)
                {
                    userAccount = await UserData.GetUserByEmail(nStudent.Email, requestorId);

                    if (userAccount != null)
                    {
                        // An email match belonging to a user outside this school is not reused;
                        // the address is logged and the student is skipped.
                        if (!userAccount.Schools.Contains(schoolId))
                        {
                            erroredStudents.Add(nStudent.Email);
                            continue;
                        }

                        userAccount.StudentCode = nStudent.Code;

                        updateUsers.Add(userAccount);
                    }
                    else
                    {
                        userAccount = new User()
                        {
                            Title = nStudent.Title,
                            FirstName = nStudent.FirstName,
                            MiddleName = nStudent.MiddleName,
                            LastName = nStudent.LastName,
                            StudentCode = nStudent.Code,
                            Active = true,
                            Emails = new[] { new EmailAddress() { Primary = true, Address = nStudent.Email } }
                        };

                        addUsers.Add(userAccount);
                    }
                }
            }

            if (erroredStudents.Any())
            {
                logger?.LogWarning("The follow email addresses are already in use by other schools and cannot be used: " + string.Join(", ", erroredStudents));
            }

            if (addUsers.Any())
            {
                // The list is replaced by what AddUsers returns so the saved IDs can be read for
                // linking and the insert count reflects the saved users.
                addUsers = (await UserData.AddUsers(addUsers, schoolId, requestorId)).ToList();

                linkUsers.AddRange(addUsers.Select(a => (int)a.ID));
            }

            if (updateUsers.Any())
            {
                updateUsers = (await UserData.Update(updateUsers, schoolId, 1)).ToList();

                linkUsers.AddRange(updateUsers.Select(a => (int)a.ID));
            }

            foreach (int userId in linkUsers)
            {
                var userRoles = (await UserRolesData.GetUserRoles(schoolId, userId, requestorId));

                // All returns true for an empty role list, so a user with no roles also gets
                // "Student"; a user who already has it is not given a second one.
                if (userRoles.All(role => role.Name != "Student"))
                    await UserRolesData.AddRole(schoolId, userId, "Student", requestorId);
            }

            if (!isUserAdmin && linkUsers.Any())
            {
                await UserData.SendUserApprovalEmail(schoolId, linkUsers, 10, "Student", requestorId);
            }

            // Counts come from the lists returned by the save calls; skipped students appear in
            // neither count.
            userCounts.InsertCount = addUsers.Count;
            userCounts.UpdateCount = updateUsers.Count;

            return result;
        }

        public static async Task<string> PMFileDigest(int schoolId, int requestorId, Guid authenticationSession)
        {
            // Hashes the school's Preferences Manager file list into a single string, using the
            // same listing and access arguments as the Course Manager digest below.
            return ObjectHashing.HashObject(await GetWP_File_List(schoolId, WP_File.FileMode.PreferencesManager, requestorId, authenticationSession));
        }

        public static async Task<string> CMFileDigest(int schoolId, int requestorId, Guid authenticationSession)
        {
            // Same as the preferences digest but over Course Manager files, so the two digests
            // cover separate file sets.
            return ObjectHashing.HashObject(await GetWP_File_List(schoolId, WP_File.FileMode.CourseManager, requestorId, authenticationSession));
        }
    }
}
