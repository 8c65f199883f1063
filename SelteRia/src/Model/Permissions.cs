/*
 * Holds six long permission values, for read and for write, each split into single, multi and
 * admin.
 */
namespace SelteRia.Model
{
    public class Permissions
    {
        public long ReadSinglePermissions { get; set; }
        public long ReadMultiPermissions { get; set; }
        public long ReadAdminPermissions { get; set; }
        public long WriteSinglePermissions { get; set; }
        public long WriteMultiPermissions { get; set; }
        public long WriteAdminPermissions { get; set; }
    }
}
