/*
 * Record of a client system: identity tokens, school link, application paths, certificate
 * fingerprint and expiry, audit fields, and six long permission values with a list-form copy in
 * Permissions. The longs and Permissions are separate state. InitialisePermissionSet rebuilds
 * Permissions from the longs, and nothing here writes back the other way.
 */
using System;
using ZenvaFen.Security;

namespace ZenvaFen.Security
{
    public class ClientClientSystem
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public Guid IdentificationToken { get; set; }
        public Guid AuthenticationToken { get; set; }
        public int SchoolID { get; set; }
        public bool Standard { get; set; }

        public long ReadSinglePermissions { get; set; }
        public long ReadMultiPermissions { get; set; }
        public long ReadAdminPermissions { get; set; }
        public long WriteSinglePermissions { get; set; }
        public long WriteMultiPermissions { get; set; }
        public long WriteAdminPermissions { get; set; }
        /// <summary>
        /// Until InitialisePermissionSet runs, this holds the default set with the first area
        /// granted in each list, even though all six longs start at 0.
        /// </summary>
        public ClientPermissionSet Permissions { get; set; }

        public string ApplicationPath { get; set; }
        public string ApplicationLoginPath { get; set; }
        public string ApplicationResponsePath { get; set; }
        public bool EnforceStrictPaths { get; set; }
        public string CertificateFingerprint { get; set; }
        public DateTime CertificateExpiry { get; set; }
        public string LogoFile { get; set; }

        public int CreatedBy { get; set; }
        public DateTime CreatedOn { get; set; }

        public int EditedBy { get; set; }
        public DateTime EditedOn { get; set; }

        public int? RecycledBy { get; set; }
        public DateTime? RecycledOn { get; set; }

        public ClientClientSystem()
        {
            Id = 0;
            Name = string.Empty;
            AuthenticationToken = Guid.Empty;
            ReadSinglePermissions = 0;
            ReadMultiPermissions = 0;
            ReadAdminPermissions = 0;
            WriteSinglePermissions = 0;
            WriteMultiPermissions = 0;
            WriteAdminPermissions = 0;
            Permissions = new ClientPermissionSet();
        }

        /// <summary>
        /// Call this after loading the six longs; later changes to them are not seen until it runs
        /// again. The three trailing false arguments go to PermissionSet unchanged.
        /// </summary>
        public void InitialisePermissionSet()
        {
            Permissions = new ClientPermissionSet(new PermissionSet(ReadSinglePermissions, ReadMultiPermissions,  ReadAdminPermissions, WriteSinglePermissions, WriteMultiPermissions, WriteAdminPermissions, false, false, false));
        }
    }
}
