/*
 * Holds a user's account record: identity and contact details, stored salt and password strings,
 * lockout and activity flags, and collections for roles, two-factor methods, sessions, school
 * links, tokens, password history and access logs. FullName joins the name parts into one string,
 * and GetSAMLDigest turns the same profile fields into a digest of named attributes carrying the
 * user ID.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using ZenvaFen.Security;
using ZenvaFen.Security.SAML;

namespace SelteRia.DBData.Authentication.Model
{
    /// <summary>
    /// A users record
    /// </summary>
    public class User
    {
        /// <summary>
        /// Every navigation collection starts as an empty HashSet, so calls such as GetSAMLDigest's
        /// AdminUser.Any() work on a new User with no related rows and report false.
        /// </summary>
        public User()
        {
            this.AdminUser = new HashSet<AdminUser>();
            this.SupportUser = new HashSet<SupportUser>();
            this.MultiSiteUser = new HashSet<MultiSiteUser>();
            this.UserTwoFactor = new HashSet<UserTwoFactor>();
            this.UserFido2 = new HashSet<UserFido2>();
            UserSessions = new HashSet<UserSession>();
            Schools = new HashSet<UserSchoolLink>();
            RecoveryTokens = new HashSet<RecoveryToken>();
            ActivationTokens = new HashSet<ActivationToken>();
            PasswordHistory = new HashSet<UserPasswordHistory>();
            AccessLogs = new HashSet<AccessLog>();
        }

        [Key]
        public long UserID { get; set; }
        public string Username { get; set; }
        public string EmailAddress { get; set; }
        public string MobileNumber { get; set; }
        public string Title { get; set; }
        public string WorkTitle { get; set; }
        public string FirstName { get; set; }
        public string MiddleName { get; set; }
        public string LastName { get; set; }
        public string Gender { get; set; }
        public string PasswordSalt { get; set; }
        public string Password { get; set; }
        public int FailAttempts { get; set; }
        public float? TimeoutApplied { get; set; }
        public DateTime? Timeout { get; set; }
        public bool Active { get; set; }
        public bool Locked { get; set; }
        public bool PasswordUpdate { get; set; }
        public string ProfilePicture { get; set; }

        /// <summary>
        /// Takes Title as is and appends each of FirstName, MiddleName and LastName with a leading
        /// space only when it is non-null; Title "Dr", FirstName "Ann", MiddleName null, LastName
        /// "Lee" gives "Dr Ann Lee", while a null Title gives " Ann Lee" with a leading space, and
        /// an empty MiddleName adds a double space.
        /// </summary>
        public string FullName => Title + (FirstName != null ? (" " + FirstName) : "") + (MiddleName != null ? (" " + MiddleName) : "") + (LastName != null ? (" " + LastName) : "");


        public ICollection<AdminUser> AdminUser { get; set; }
        public ICollection<SupportUser> SupportUser { get; set; }
        public ICollection<MultiSiteUser> MultiSiteUser { get; set; }
        public ICollection<UserTwoFactor> UserTwoFactor { get; set; }
        public ICollection<UserFido2> UserFido2 { get; set; }
        public ICollection<UserSession> UserSessions { get; set; }
        public ICollection<UserSchoolLink> Schools { get; set; }
        public ICollection<RecoveryToken> RecoveryTokens { get; set; }
        public ICollection<ActivationToken> ActivationTokens { get; set; }
        public ICollection<UserPasswordHistory> PasswordHistory { get; set; }
        public ICollection<AccessLog> AccessLogs { get; set; }

        /// <summary>
        /// Builds a fresh digest on each call from the current property values; nothing is cached,
        /// so later changes to the user show only in digests built afterwards.
        /// </summary>
        public ResponseDigest GetSAMLDigest()
        {
            ResponseDigest digest = new ResponseDigest();

            digest.ID = this.UserID.ToString();
            // Nine attributes, each with a machine name and a friendly name, and profile values
            // pass through unchanged, nulls included. Gender maps exactly "M" to "Male" and "F" to
            // "Female", while null or any other value, lowercase "m" included, gives "Unknown".
            // isSystemAdmin is "true" or "false" depending on whether AdminUser holds any entries,
            // lowercased from bool.ToString.
            digest.Attributes = new ZenvaFen.Security.Attribute[] {
                new ZenvaFen.Security.Attribute()
                {
                    // userId repeats the digest ID as an attribute, so both carry the same UserID
                    // string.
                    Name = "userId",
                    FriendlyName = "UserID",
                    Value = this.UserID.ToString()
                },
                new ZenvaFen.Security.Attribute()
                {
                    Name = "title",
                    FriendlyName = "Title",
                    Value = this.Title
                },
                new ZenvaFen.Security.Attribute()
                {
                    Name = "firstName",
                    FriendlyName = "First Name",
                    Value = this.FirstName
                },
                new ZenvaFen.Security.Attribute()
                {
                    Name = "middleName",
                    FriendlyName = "Middle Name",
                    Value = this.MiddleName
                },
                new ZenvaFen.Security.Attribute()
                {
                    Name = "lastName",
                    FriendlyName = "Last Name",
                    Value = this.LastName
                },
                new ZenvaFen.Security.Attribute()
                {
                    Name = "email",
                    FriendlyName = "Email Address",
                    Value = this.EmailAddress
                },
                new ZenvaFen.Security.Attribute()
                {
                    Name = "gender",
                    FriendlyName = "Gender",
                    Value = (this.Gender != null ? (this.Gender == "M" ? "Male" : (this.Gender == "F" ? "Female" : "Unknown")) : "Unknown")
                },
                new ZenvaFen.Security.Attribute()
                {
                    Name = "userName",
                    FriendlyName = "Username",
                    Value = this.Username
                },
                new ZenvaFen.Security.Attribute()
                {
                    Name = "isSystemAdmin",
                    FriendlyName = "Is System Admin",
                    Value = this.AdminUser.Any().ToString().ToLower()
                }
            };

            return digest;
        }
    }
}
