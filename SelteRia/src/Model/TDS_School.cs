/*
 * Serializable view of a school, filled from a primary-store School entity, from an
 * authentication-model school, or through three LINQ projection expressions. The entity
 * constructor keeps the entity; SchoolData reuses it or creates one, writes every mapped property
 * including ID, and returns it; RefreshIds reads the ID back. The authentication-model paths take
 * no logo or expiry month, use Name as DisplayName and set Status to true. Of all these mappings,
 * only AuthSchool fills the two-factor flags.
 */
using System;
using System.Linq.Expressions;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using SelteRia.DBData.Primary.Model;

namespace SelteRia.Model
{
    [DataContract]
    public class TDS_School
    {
        #region Properties
        [DataMember]
        public int ID { get; protected internal set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string DisplayName { get; set; }

        [DataMember]
        public int ExpiryMonth { get; set; }

        [DataMember]
        public bool Status { get; set; }

        [DataMember]
        public byte[] LogoFile { get; set; }

        [DataMember]
        public string Key { get; set; }

        [DataMember]
        public AuthenticationModes AuthenticationMode { get; set; }

        [DataMember]
        public string AuthenticationDomain { get; set; }

        [DataMember]
        public bool AutoAccountCreation { get; set; }

        [DataMember]
        public string Timezone { get; set; }

        [DataMember]
        public bool RequireTwoFactor { get; set; }

        [DataMember]
        public bool RequireTwoFactorFido2 { get; set; }

        [DataMember]
        public int? RecycledBy { get; internal set; }

        [DataMember]
        public DateTime? RecycledOn { get; internal set; }

        /// <summary>
        /// The explicit numbers match the int stored in the entity, and JSON writes the names, so 1
        /// is written as SAML.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public enum AuthenticationModes
        {
            TDS = 0,
            SAML = 1,
            OpenID = 2,
            Passwordless = 3,
        }
        #endregion

        #region Constructors
        public TDS_School()
        {

        }

        internal TDS_School(School school)
        {
            ID = school.ID;
            Name = school.Name;
            DisplayName = school.DisplayName;
            ExpiryMonth = school.ExpiryMonth;
            Status = school.Status;
            if (school.LogoFile != null)
            {
                LogoFile = school.LogoFile;
            }
            Key = school.Key;
            AuthenticationMode = (AuthenticationModes)school.AuthenticationMode;
            AuthenticationDomain = school.AuthenticationDomain;
            AutoAccountCreation = school.AutoAccountCreation;
            Timezone = school.Timezone;
            RecycledBy = school.RecycledBy;
            // A null value stays null; any other value is relabeled UTC without moving the clock
            // time.
            RecycledOn = school.RecycledOn != null
                         ? DateTime.SpecifyKind((DateTime) school.RecycledOn, DateTimeKind.Utc)
                         : null;

            this.school = school;
        }

        /// <summary>
        /// Keeps no entity, so a later SchoolData read builds a new School; SchoolID is cast to int
        /// for ID.
        /// </summary>
        internal TDS_School(SelteRia.DBData.Authentication.Model.School school)
        {
            ID = (int)school.SchoolID;
            Name = school.Name;
            DisplayName = school.Name;
            Status = true;
            Key = school.SchoolKey;
            AuthenticationMode = (AuthenticationModes)school.AuthenticationMode;
            Timezone = school.Timezone;
        }
        #endregion

        #region Data Model
        private School school;
        internal School SchoolData
        {
            get
            {
                if (school == null)
                {
                    school = new();
                }

                // ID is written as well, so a newly created School takes this object's ID.
                school.ID = ID;
                school.Name = Name;
                school.DisplayName = DisplayName;
                school.ExpiryMonth = ExpiryMonth;
                school.Status = Status;
                school.LogoFile = LogoFile;
                school.Key = Key;
                school.AuthenticationMode = (int) AuthenticationMode;
                school.AuthenticationDomain = AuthenticationDomain;
                school.AutoAccountCreation = AutoAccountCreation;
                school.Timezone = Timezone;
                school.RecycledBy = RecycledBy;
                school.RecycledOn = RecycledOn;
                return school;
            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Throws NullReferenceException while school is null, that is, before the entity
        /// constructor has run or SchoolData has been read.
        /// </summary>
        internal void RefreshIds()
        {
            ID = school.ID;
        }

        /// <summary>
        /// Returned as an expression tree rather than a delegate, so a LINQ query provider can turn
        /// it into the query's column selection; this one includes LogoFile, and the two-factor
        /// flags stay false.
        /// </summary>
        public static Expression<Func<School, TDS_School>> WithImageLoadModel
        {
            get
            {
                return a => new TDS_School()
                {
                    ID = a.ID,
                    Name = a.Name,
                    DisplayName = a.DisplayName,
                    ExpiryMonth = a.ExpiryMonth,
                    Status = a.Status,
                    Key = a.Key,
                    LogoFile = a.LogoFile,
                    AuthenticationMode = (AuthenticationModes) a.AuthenticationMode,
                    AuthenticationDomain = a.AuthenticationDomain,
                    AutoAccountCreation = a.AutoAccountCreation,
                    Timezone = a.Timezone,
                    RecycledBy = a.RecycledBy,
                    RecycledOn = a.RecycledOn != null
                                 ? DateTime.SpecifyKind((DateTime) a.RecycledOn, DateTimeKind.Utc)
                                 : null
            };
            }
        }

        /// <summary>
        /// Same projection without LogoFile, which lets a query skip the logo bytes; LogoFile stays
        /// null.
        /// </summary>
        public static Expression<Func<School, TDS_School>> WithoutImageLoadModel
        {
            get
            {
                return a => new TDS_School()
                {
                    ID = a.ID,
                    Name = a.Name,
                    DisplayName = a.DisplayName,
                    ExpiryMonth = a.ExpiryMonth,
                    Status = a.Status,
                    Key = a.Key,
                    AuthenticationMode = (AuthenticationModes)a.AuthenticationMode,
                    AuthenticationDomain = a.AuthenticationDomain,
                    AutoAccountCreation = a.AutoAccountCreation,
                    Timezone = a.Timezone,
                    RecycledBy = a.RecycledBy,
                    RecycledOn = a.RecycledOn != null
                                 ? DateTime.SpecifyKind((DateTime) a.RecycledOn, DateTimeKind.Utc)
                                 : null
                };
            }
        }

        /// <summary>
        /// Projection for authentication-model schools: DisplayName repeats Name and Status is
        /// fixed at true, while ExpiryMonth and LogoFile keep their defaults.
        /// </summary>
        public static Expression<Func<SelteRia.DBData.Authentication.Model.School, TDS_School>> AuthSchool
        {
            get
            {
                return a => new TDS_School()
                {
                    ID = (int)a.SchoolID,
                    Name = a.Name,
                    DisplayName = a.Name,
                    Status = true,
                    Key = a.SchoolKey,
                    AuthenticationMode = (AuthenticationModes)a.AuthenticationMode,
                    AuthenticationDomain = a.Domain,
                    Timezone = a.Timezone,
                    RequireTwoFactor = a.RequireTwoFactor,
                    RequireTwoFactorFido2 = a.RequireTwoFactorFido2
                };
            }
        }
        #endregion
    }
}
