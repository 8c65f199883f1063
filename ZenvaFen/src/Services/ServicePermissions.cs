/*
 * Method attribute that states what a caller needs: authentication, administrator rights, and
 * optionally a permission area, access level and scope, plus a secure-update flag. It only stores
 * these values.
 */
using System;
using ZenvaFen.Security;

namespace ZenvaFen.Services
{
    [AttributeUsage(AttributeTargets.Method)]
    public class ServicePermissions : System.Attribute
    {
        public bool Authenticated { get; set; }
        public bool Administrator { get; set; }
        public Security.Security.Permission PermissionArea { get; set; }
        public Security.Security.AccessLevel AccessLevel { get; set; }
        public Security.Security.AccessScope AccessScope { get; set; }
        public bool SecureUpdate { get; set; }

        /// <summary>
        /// Only the two flags are required. Omitted arguments default to area Unknown, read-write
        /// access, scope None and no secure update.
        /// </summary>
        public ServicePermissions(bool authenticated, bool administrator, Security.Security.Permission permissionArea = Security.Security.Permission.Unknown, Security.Security.AccessLevel accessLevel = Security.Security.AccessLevel.ReadWriteAccess, Security.Security.AccessScope accessScope = Security.Security.AccessScope.None, bool secureUpdate = false)
        {
            Authenticated = authenticated;
            Administrator = administrator;
            PermissionArea = permissionArea;
            AccessLevel = accessLevel;
            AccessScope = accessScope;
            SecureUpdate = secureUpdate;
        }
    }
}
