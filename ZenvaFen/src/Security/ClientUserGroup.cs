/*
 * User group record with the same permission layout as ClientClientSystem: six long permission
 * values and a list-form Permissions copy. Permissions starts as the default set with the first
 * area granted, and only InitialisePermissionSet rebuilds it from the longs, so call it after the
 * longs are loaded.
 */
namespace ZenvaFen.Security
{
    public class ClientUserGroup
    {
        public int ID { get; set; }
        public string GroupName { get; set; }

        public long ReadSinglePermissions { get; set; }
        public long ReadMultiPermissions { get; set; }
        public long ReadAdminPermissions { get; set; }
        public long WriteSinglePermissions { get; set; }
        public long WriteMultiPermissions { get; set; }
        public long WriteAdminPermissions { get; set; }
        public bool Standard { get; set; }
        public ClientPermissionSet Permissions { get; set; }

        public ClientUserGroup()
        {
            ID = 0;
            GroupName = string.Empty;
            ReadSinglePermissions = 0;
            ReadMultiPermissions = 0;
            ReadAdminPermissions = 0;
            WriteSinglePermissions = 0;
            WriteMultiPermissions = 0;
            WriteAdminPermissions = 0;
            Standard = false;
            Permissions = new ClientPermissionSet();
        }

        public void InitialisePermissionSet()
        {
            Permissions = new ClientPermissionSet(new PermissionSet(ReadSinglePermissions, ReadMultiPermissions,  ReadAdminPermissions, WriteSinglePermissions, WriteMultiPermissions, WriteAdminPermissions, false, false, false));
        }
    }
}
