/*
 * Describes a school: its identity, location, domain, database name and timezone, its sign-in
 * rules (two-factor, FIDO2, support access, authentication mode, previous-password setting) and
 * collections of its users, subscriptions, applications and database migrations.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace SelteRia.DBData.Authentication.Model
{
    public class School
    {
        /// <summary>
        /// Every navigation collection starts as an empty HashSet, so a new School can be
        /// enumerated or added to without null checks.
        /// </summary>
        public School()
        {
            Users = new HashSet<UserSchoolLink>();
            Subscriptions = new HashSet<Subscription>();
            Applications = new HashSet<ClientApplication>();
            DatabaseMigrations = new HashSet<DatabaseMigration>();
        }

        [Key]
        public long SchoolID { get; set; }
        public string SchoolKey { get; set; }
        public string Name { get; set; }
        public string AddressCity { get; set; }
        public string AddressState { get; set; }
        public string AddressCountry { get; set; }
        public string Domain { get; set; }
        public string Database { get; set; }
        public string? SSOConfigPath { get; set; }
        public string Timezone { get; set; }
        public int? PreviousPasswords { get; set; }
        public bool RequireTwoFactor { get; set; }
        public bool RequireTwoFactorFido2 { get; set; }
        public bool SupportAccess { get; set; }
        public AuthenticationModes AuthenticationMode { get; set; }


        public ICollection<UserSchoolLink> Users { get; set; }
        public ICollection<Subscription> Subscriptions { get; set; }
        public ICollection<ClientApplication> Applications { get; set; }
        public ICollection<DatabaseMigration> DatabaseMigrations { get; set; }


        /// <summary>
        /// Members take the numbers 0 to 3 in declared order, so an unset AuthenticationMode
        /// defaults to TDS, and reordering members changes the number behind each name.
        /// </summary>
        public enum AuthenticationModes
        {
            TDS,
            SAML,
            OpenID,
            Passwordless
        }
    }
}
