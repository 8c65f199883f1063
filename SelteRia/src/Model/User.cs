/*
 * Holds a user's profile, password fields, contact details, roles and school links on top of the
 * UserDigest identity fields, and turns it into narrower shapes. GetSAMLDigest builds a SAML
 * response digest of identity attributes, ToDigest and ToInfo copy a subset of fields into smaller
 * types, and SetImpersonator records who is acting as this user. UserImportPackage sends a batch
 * of users with one user type.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net.Mail;
using System.Security.Cryptography;
using SelteRia.DBData.Authentication.Model;
using ZenvaFen.Security.SAML;
using ZenvaFen;
using detailData = SelteRia.DBData.Primary.Model;
using digestData = SelteRia.DBData.Authentication.Model;
using System.Runtime.Serialization;
using System.Text.Json.Serialization;

namespace SelteRia.Model;

public partial class User : UserDigest
{
    [JsonIgnore]
    public int PersonID { get; set; }
    public string WorkTitle { get; set; }
    public string Impersonator { get; set; }
    public string Gender { get; set; }
    /// <summary>
    /// JsonIgnore keeps the password, and PasswordSalt below, out of System.Text.Json output, as
    /// with PersonID.
    /// </summary>
    [JsonIgnore]
    public string Password { get; set; }
    [JsonIgnore]
    public string PasswordSalt { get; set; }
    public string StudentCode { get; set; }
    public string TeacherCode { get; set; }
    public string ElevioUserHash { get; set; }
    public string ElevioUserEmail { get; set; }
    public int ElevioUserRegisteredAt { get; set; }
    public string EncryptionKey { get; set; }
    public string ProfilePath { get; set; }
    public IEnumerable<string> Fido2Credentials { get; set; }
    public bool Active { get; set; }
    public bool IsAdmin { get; set; }
    public bool IsSupport { get; set; }
    public bool IsLimited { get; set; }
    public bool GeneratePassword { get; set; }
    public bool EmailPassword { get; set; }
    /// <summary>
    /// The constructor starts Roles and Schools as empty lists; Apps and the contact collections
    /// stay null until set.
    /// </summary>
    public List<string> Roles { get; set; }
    public List<string> Apps { get; set; }
    public List<long> Schools { get; set; }

    /// <summary>
    /// GetSAMLDigest reads Emails directly, so it must be set before that call.
    /// </summary>
    public IEnumerable<EmailAddress> Emails { get; set; }
    public IEnumerable<StreetAddress> Addresses { get; set; }
    public IEnumerable<PhoneNumber> Numbers { get; set; }

    public User()
    {
        Roles = new List<string>();
        Schools = new List<long>();
    }

    /// <summary>
    /// Nine attributes are emitted. Email takes the primary address, else the first one, else an
    /// empty string; a null Gender becomes "Unknown"; IsAdmin is lowercased to "true" or "false"
    /// from bool's "True" or "False".
    /// </summary>
    public ResponseDigest GetSAMLDigest()
    {
        return new ResponseDigest()
        {
            ID = ID.ToString(),
            Attributes =
            [
                new ()
                {
                    Name = "userId",
                    FriendlyName = "UserID",
                    Value = ID.ToString()
                },
                    new ()
                    {
                        Name = "title",
                        FriendlyName = "Title",
                        Value = Title
                    },
                    new ()
                    {
                        Name = "firstName",
                        FriendlyName = "First Name",
                        Value = FirstName
                    },
                    new ()
                    {
                        Name = "middleName",
                        FriendlyName = "Middle Name",
                        Value = MiddleName
                    },
                    new ()
                    {
                        Name = "lastName",
                        FriendlyName = "Last Name",
                        Value = LastName
                    },
                    new ()
                    {
                        Name = "email",
                        FriendlyName = "Email Address",
                        Value = (Emails.FirstOrDefault(a => a.Primary) ?? Emails.FirstOrDefault())?.Address ?? ""
                    },
                    new ()
                    {
                        Name = "gender",
                        FriendlyName = "Gender",
                        Value = Gender != null? Gender.GenderToLong() : "Unknown"
                    },
                    new ()
                    {
                        Name = "userName",
                        FriendlyName = "Username",
                        Value = Username
                    },
                    new ()
                    {
                        Name = "isSystemAdmin",
                        FriendlyName = "Is System Admin",
                        Value = IsAdmin.ToString().ToLower()
                    }
                ]
        };
    }

    /// <summary>
    /// Ignores a null user and a user with this user's own ID, so self-impersonation leaves
    /// Impersonator unchanged; otherwise it stores "First Last (username)".
    /// </summary>
    public void SetImpersonator(UserDigest user)
    {
        if (user != null && user.ID != ID) Impersonator = user.FirstName + " " + user.LastName + " (" + user.Username + ")";
    }

    /// <summary>
    /// Copies only the identity and picture fields, dropping contact, role and password data.
    /// </summary>
    public UserDigest ToDigest()
    {
        return new UserDigest()
        {
            ID = ID,
            Username = Username,
            Title = Title,
            FirstName = FirstName,
            MiddleName = MiddleName,
            LastName = LastName,
            ProfilePicture = ProfilePicture
        };
    }

    /// <summary>
    /// ID is cast to int to fit UserInfo.UserID.
    /// </summary>
    public UserInfo ToInfo()
    {
        return new UserInfo
        {
            UserID = (int)ID,
            Username = Username,
            FirstName = FirstName,
            LastName = LastName
        };
    }
}

/// <summary>
/// One UserType value covers every user in the Users array.
/// </summary>
[DataContract]
public class UserImportPackage
{
    [DataMember]
    public User.UserType UserType { get; set; }
    [DataMember]
    public User[] Users { get; set; }
}
