/*
 * Builds the application's User model from two database records, the login-side user and the
 * school-side user, and defines the lighter UserDigest view of the login record. UserProjectType
 * carries both records as one query row. Fullset and Cutdown wrap FromProjection so that a query
 * chooses whether the school record's details are filled. FromProjection reads the login fields
 * first and then adds person, role, app and contact data only when a school record is passed.
 * UserDigest's two expressions read only the login record.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Serialization;
using SelteRia.DBData.Authentication.Model;
using SelteRia.DBData.Primary.Model;
using ZenvaFen;
using ZenvaFen.Security;
using digestData = SelteRia.DBData.Authentication.Model;
using detailData = SelteRia.DBData.Primary.Model;

namespace SelteRia.Model;

public partial class User
{
    /// <summary>
    /// Pairs the authentication record with the primary record for the same user.
    /// </summary>
    public class UserProjectType
    {
        public digestData.User Auth;
        public detailData.User User;

        public UserProjectType()
        {
        }

        /// <summary>
        /// Either record may be null here; Cutdown never reads User, so that one may be left empty.
        /// </summary>
        public UserProjectType(digestData.User auth, detailData.User user)
        {
            Auth = auth;
            User = user;
        }
    }
    public enum UserType
    {
        User,
        Teacher,
        Student
    }

    /// <summary>
    /// The whole user: the login record (Auth) and the person held in the school database (User).
    /// </summary>
    public static System.Linq.Expressions.Expression<Func<UserProjectType, User>> Fullset => a => FromProjection(a.Auth, a.User);

    /// <summary>
    /// The login record alone; the person's details stay empty.
    /// </summary>
    public static System.Linq.Expressions.Expression<Func<UserProjectType, User>> Cutdown => a => FromProjection(a.Auth, null);

    /// <summary>
    /// The login record must not be null, because its fields are read without checks.
    /// </summary>
    private static User FromProjection(digestData.User auth, detailData.User user)
    {
        // IsAdmin and IsSupport are true when the matching child collection has at least one row,
        // and a null collection gives false. For example, two SupportUser rows and a null
        // AdminUser give IsSupport true and IsAdmin false. Schools and Fido2Credentials fall back
        // to empty rather than null.
        var result = new User()
        {
            ID = auth.UserID,
            Username = auth.Username,
            Title = auth.Title,
            FirstName = auth.FirstName,
            MiddleName = auth.MiddleName,
            LastName = auth.LastName,
            ProfilePicture = auth.ProfilePicture,
            WorkTitle = auth.WorkTitle,
            Gender = auth.Gender,
            Active = auth.Active,
            IsAdmin = auth.AdminUser?.Any() ?? false,
            IsSupport = auth.SupportUser?.Any() ?? false,
            Schools = auth.Schools?.Select(b => b.SchoolID).ToList() ?? new List<long>(),
            Fido2Credentials = auth.UserFido2?.Select(b => b.DeviceName).ToArray() ?? Array.Empty<string>(),
        };
        // Cutdown passes null, so this method leaves PersonID, both codes, Roles, Apps and the
        // contact arrays unset.
        if (user != null)
        {
            result.PersonID = user.PersonID;
            // Takes the code of the first teacher row that is not recycled. With no such row, or
            // no loaded person, the code is null; the student code on the next line works the same
            // way.
            result.TeacherCode = user.Person?.Teachers?.Where(b => !b.RecycledOn.HasValue).Select(b => b.Code).FirstOrDefault();
            result.StudentCode = user.Person?.Students?.Where(b => !b.RecycledOn.HasValue).Select(b => b.Code).FirstOrDefault();
            // Memberships without a loaded role are skipped, and a null collection gives an empty
            // list. Apps also drops recycled access rows and rows without a system.
            result.Roles = user.UserRole_Memberships?.Where(b => b.UserRole != null).Select(b => b.UserRole.Name).ToList() ?? new List<string>();
            result.Apps = user.UserSystemAccessUsers?.Where(b => !b.RecycledOn.HasValue && b.System != null).Select(b => b.System.Name).ToList() ?? new List<string>();
            // Each link's target is copied into a new model object, and links with a null target
            // are dropped. A missing person or collection gives an empty array.
            result.Emails = user.Person?.PersonEmailAddresses?.Where(b => b.EmailAddress != null).Select(b => new EmailAddress() { ID = b.EmailAddress.ID, Primary = b.EmailAddress.Primary, Address = b.EmailAddress.Address }).ToArray() ?? Array.Empty<EmailAddress>();
            result.Numbers = user.Person?.PersonNumbers?.Where(b => b.Number != null).Select(b => new PhoneNumber() { ID = b.Number.ID, Type = (NORLAVEX_Number.NumberType)b.Number.Type, Number = b.Number.PhoneNumber }).ToArray() ?? Array.Empty<PhoneNumber>();
            result.Addresses = user.Person?.PersonAddresses?.Where(b => b.Address != null).Select(b => new StreetAddress() { ID = b.Address.ID, Line1 = b.Address.Line1, Line2 = b.Address.Line2, City = b.Address.City, State = b.Address.State, Country = b.Address.Country, Postcode = b.Address.Postcode }).ToArray() ?? Array.Empty<StreetAddress>();
        }
        return result;
    }
}

/// <summary>
/// Summary of a login record's identity and names, filled through the Basic or Projection
/// expressions.
/// </summary>
public class UserDigest
{
    public long ID { get; set; }

    public string Username { get; set; }

    public string Title { get; set; }

    public string FirstName { get; set; }

    public string MiddleName { get; set; }

    public string LastName { get; set; }

    public string ProfilePicture { get; set; }

    /// <summary>
    /// Expression form so Entity Framework can translate it into SQL; MiddleName and ProfilePicture
    /// stay null here.
    /// </summary>
    public static System.Linq.Expressions.Expression<Func<SelteRia.DBData.Authentication.Model.User, UserDigest>> Basic
    {
        get
        {
            return user =>
            new UserDigest()
            {
                ID = user.UserID,
                Username = user.Username,
                Title = user.Title,
                FirstName = user.FirstName,
                LastName = user.LastName
            };
        }
    }
    /// <summary>
    /// Full digest projection that also includes MiddleName and ProfilePicture.
    /// </summary>
    public static System.Linq.Expressions.Expression<Func<SelteRia.DBData.Authentication.Model.User, UserDigest>> Projection
    {
        get
        {
            return user =>
                new UserDigest()
                {
                    ID = user.UserID,
                    Username = user.Username,
                    Title = user.Title,
                    FirstName = user.FirstName,
                    MiddleName = user.MiddleName,
                    LastName = user.LastName,
                    ProfilePicture = user.ProfilePicture
                };
        }
    }
}
