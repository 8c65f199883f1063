/*
 * Settable IMenuItem carrying a menu entry's order, route, label, icon, permission numbers and
 * children. Every nullable permission and flag stays null unless a creator sets it.
 */
using System.Collections.Generic;

namespace ZenvaFen.Dependency
{
    public class DefaultMenuItem : IMenuItem
    {
        public int? IdNo { get; set; }
        public int? ParentNo { get; set; }
        public long? Permission { get; set; }
        public long? SingleReadPermission { get; set; }
        public long? MultiReadPermission { get; set; }
        public long? AdminReadPermission { get; set; }
        public long? SingleWritePermission { get; set; }
        public long? MultiWritePermission { get; set; }
        public long? AdminWritePermission { get; set; }
        public bool? SysAdminOnly { get; set; }
        public bool? Emphasize { get; set; }
        public PermissionsMode? PermissionsMode { get; set; }
        public int OrderNo { get; set; }
        public string Path { get; set; }
        public string Name { get; set; }
        public string UiClasses { get; set; }
        public string IconVal { get; set; }
        public string IconImage { get; set; }
        /// <summary>
        /// Set explicitly so items start enabled.
        /// </summary>
        public bool Disabled { get; set; } = false;
        /// <summary>
        /// Left null unless assigned. DefaultMenuSource sets an empty array, while the
        /// DefaultConfigSource items leave it null.
        /// </summary>
        public ICollection<IMenuItem> Children { get; set; }
        public string CustomAttributes { get; set; }
        public string ClientDisplayAction { get; set; }
        public string AdditionalText { get; set; }
    }
}
