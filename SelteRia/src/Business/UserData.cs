/*
 * Checks whether usernames and teacher or student codes are taken, tests and changes passwords
 * against a school's password settings, and counts and loads users. Usernames, password hashes and
 * salts live in the authentication store, while people, teachers, students and school links live
 * in the primary store. GetUser reads each store separately and joins the two rows by UserID.
 * UpdatePassword runs in a fixed order: complexity test, reuse check against history, old hash
 * moved into history, new hash stored, history trimmed, then one save.
 */
using Microsoft.Data.SqlClient;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web;
using BCrypt.Net;
using ZenvaFen.Security;
using User = SelteRia.Model.User;
using System.Net.Mail;
using System.Security.Policy;
using System.Threading.Tasks;
using SelteRia.Model;
using SelteRia.DBData;
using SelteRia.DBData.Authentication;
using SelteRia.DBData.Authentication.Model;
using Exception = System.Exception;
using Authcontext = SelteRia.DBData.Authentication.AuthContext;
using Authcontext2 = SelteRia.DBData.Authentication.AuthContext;
using TDSContext = SelteRia.DBData.Primary.TDSContext;

namespace SelteRia.Business;

public partial class UserData
{
    public static async Task<bool> UsernameInUse( string username, int userId)
    {
        // The user's own row is excluded, so keeping an unchanged username does not count as in
        // use.
        using var ctx = await Authcontext.GetContext(false);
        return await ctx.Users.AnyAsync((a) => a.Username == username
                                            && a.UserID != userId);
    }
    public static async Task<bool> TeacherCodeInUse(string code, int personId, int schoolId)
    {
        using var ctx = new TDSContext(TDSContext.ConnectionType.Primary, false, true);
        // A clash counts only with another person's teacher row that is not recycled and is linked
        // to the same school, so the same code may be reused in a different school.
        return await ctx.Teachers.AnyAsync(a => a.Code == code && a.PersonID != personId && !a.RecycledOn.HasValue
                                                && a.Person.SchoolPeople.Any(t => t.SchoolID == schoolId));
    }
    public static async Task<bool> StudentCodeInUse(string code, int personId, int schoolId) 
    {
        using var ctx = new TDSContext(TDSContext.ConnectionType.Primary, false, true);
        // Same rules as TeacherCodeInUse, applied to student codes.
        return await ctx.Students.AnyAsync(a => a.Code == code && a.PersonID != personId && !a.RecycledOn.HasValue
                                                && a.Person.SchoolPeople.Any(t => t.SchoolID == schoolId));
    }

    public static async Task<bool> TestCurrentUserPassword(int userId, string password, int requestorId)
    {
        await DataAccessSecurity.CheckUserAccess(userId, requestorId);
        // An empty or null password throws before either store is read.
        if (string.IsNullOrEmpty(password))
            throw new ArgumentNullException("The current password has no value, please provide a current password");

        using var ctx = await Authcontext.GetContext(false);

        // The stored hash is read from the requestor's own row and compared with the given
        // password hashed with that row's salt plus the system salt.
        var authUser = await ctx.Users.FirstOrDefaultAsync(a => a.UserID == requestorId);
        var hash = Security.HashPassword(password, authUser!.PasswordSalt, AuthenticationData.SystemSalt);
        return authUser.Password == hash;
    }
    
    public static async Task<IEnumerable<int>> ValidatePassword(int userId, string password)
    {
        
        User user = await GetUser(userId, 1, false);
        // First throws if the user has no school. The complexity setting comes from the first
        // listed school only.
        long school = user.Schools.First();
        var passwordConfig = await SettingsData.GetSetting((int)school, "PasswordComplexity", 1);

        // An empty result means the password passes; UpdatePassword treats any returned value as a
        // failure.
        return Security.TestPasswordComplexityResult(passwordConfig, password, user.Username, user.FirstName, user.LastName);
    }
    public static async Task<IEnumerable<int>> ValidatePassword(int userId, string password, int schoolId)
    {
        
        User user = await GetUser(userId, 1, false);
        var passwordConfig = await SettingsData.GetSetting(schoolId, "PasswordComplexity", 1);

        return Security.TestPasswordComplexityResult(passwordConfig, password, user.Username, user.FirstName,
            user.LastName);
    }
    public static async Task<IEnumerable<int>> ValidatePassword(int schoolId, string password, string username, string firstname, string lastname, int requestorId)
    {
        string passwordConfig = await SettingsData.GetSetting( schoolId, "PasswordComplexity", requestorId);
        
        return Security.TestPasswordComplexityResult(passwordConfig, password, username, firstname, lastname);
    }

    public static async Task UpdatePassword(int schoolId, string password, int requestorId)
    {
        var passwordConfig = await SettingsData.GetSetting(schoolId, "PasswordComplexity", requestorId);
        var passwordExpiry = await SettingsData.GetSetting(schoolId, "EnablePasswordExpiry", requestorId, false);
        var passwordPrevious = await SettingsData.GetSetting(schoolId, "PreviousNBlockedPasswords", requestorId, 0);
        var user = await GetUser(requestorId, 1, false);
      		
        // A failed complexity test throws before the authentication store is opened, so nothing is
        // changed.
        if (Security.TestPasswordComplexityResult(passwordConfig, password, user.Username, user.FirstName, user.LastName).Any())
            throw new ArgumentNullException(
                "The given password doesn't meet your password requirements");

        using var ctx = await Authcontext.GetContext(false);
        var authUser =  await ctx.Users.Include(a=>a.PasswordHistory).FirstOrDefaultAsync(a => a.UserID == requestorId);

        // Logic for checking prior passwords
        if (passwordExpiry && passwordPrevious > 0)
        {
            // History is ordered newest first so the loop checks only the most recent
            // passwordPrevious entries. Each entry is hashed with its own salt because salts can
            // differ between entries.
            var previous = authUser.PasswordHistory.OrderByDescending(a => a.CreatedOn).ToArray();
            // The loop also stops at the history length. History is capped at five below, so a
            // setting of 8 checks at most 5 entries.
            for (int i = 0; i < passwordPrevious && i < previous.Count(); i++)
            {
                if (previous[i].Password == Security.HashPassword(password, previous[i].PasswordSalt, AuthenticationData.SystemSalt) )
                    throw new PolicyException($"Your school mandates that you must not reuse a password from the past {passwordPrevious}");
            }
        }

        // Add history to track prior passwords used in the past
        authUser.PasswordHistory.Add(new UserPasswordHistory() { Password = authUser.Password, PasswordSalt = authUser.PasswordSalt, CreatedOn = DateTime.UtcNow});
        // The old hash and salt were added to history on the line above; if the order were
        // swapped, history would hold the new hash. The new password reuses the existing salt.
        authUser.Password = Security.HashPassword(password, authUser.PasswordSalt, AuthenticationData.SystemSalt);

        // keep history only at 5 records
        while (authUser.PasswordHistory.Count > 5)
        {
            // With five entries already stored, adding one makes six, so one pass removes the
            // entry with the earliest CreatedOn.
            var oldest = authUser.PasswordHistory.OrderBy(a => a.CreatedOn).FirstOrDefault();
            authUser.PasswordHistory.Remove(oldest);
        }
        // One save writes the history addition, the removals and the new password together.
        await ctx.SaveChangesAsync();
    }

    public static async Task<int> GetUserCount(int schoolId, int requestorId)
    {
        await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);
        using var ctx = new TDSContext(TDSContext.ConnectionType.Primary, false, true);
        
        // Only users linked to the school through SchoolPeople and neither recycled nor deleted
        // are counted.
        return await ctx.Users.Include(a => a.Person)
                    .ThenInclude(a => a.SchoolPeople)
                    .CountAsync(a => 
                        a.Person.SchoolPeople.Any(b => b.SchoolID == schoolId) && !a.RecycledOn.HasValue && !a.IsDeleted);
    }
    
    public static async Task<User> GetUser( string username)
    {
        using var ctx = new TDSContext(TDSContext.ConnectionType.Primary, false, true);
        using var ctx2 = await Authcontext.GetContext(false);

        // Take(1) keeps at most one row from each store for the username.
        var authUsers = await ctx2.Users
            .Where(a => a.Username == username)
            .Include(a => a.AdminUser)
            .Include(a => a.SupportUser)
            .Include(a => a.Schools)
            .Include(a => a.UserFido2)
            .Take(1)
            .ToArrayAsync();

        // Recycled or deleted primary users are filtered out here, so such a user makes the join
        // empty. Unlike GetUsersForSchool, SchoolPeople is not loaded.
        var primaryUsers = await ctx.Users
            .Where(a => a.Username == username && !a.RecycledOn.HasValue && !a.IsDeleted)
            .Include(a => a.Person)
                .ThenInclude(a => a.PersonEmailAddresses)
                    .ThenInclude(a => a.EmailAddress)
            .Include(a => a.Person)
                .ThenInclude(a => a.PersonAddresses)
                    .ThenInclude(a => a.Address)
            .Include(a => a.Person)
                .ThenInclude(a => a.PersonNumbers)
                    .ThenInclude(a => a.Number)
            .Include(a => a.Person)
                .ThenInclude(a => a.Users)
            .Include(a => a.Person)
                .ThenInclude(a => a.Teachers)
            .Include(a => a.Person)
                .ThenInclude(a => a.Students)
            .Include(a => a.UserRole_Memberships)
                .ThenInclude(a => a.UserRole)
            .Include(a => a.UserSystemAccessUsers)
                .ThenInclude(a => a.System)
            .Take(1)
            .ToArrayAsync();

        // If either store has no row for the username, the join is empty and the method returns
        // null.
        var joined = authUsers.Join(primaryUsers, b => b.UserID, c => c.UserID, (b, c) => new User.UserProjectType(b, c));
        // This always uses the Fullset
        return joined.AsQueryable().Select(User.Fullset).FirstOrDefault();
    }
}
