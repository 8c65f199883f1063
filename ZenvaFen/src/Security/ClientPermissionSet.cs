/*
 * Holds six permission lists of area-key and flag items, for read and write at single, multi and
 * admin level, and converts to and from PermissionSet. The parameterless constructor seeds every
 * list with one false item per Security.Permission value, then grants the first item. The other
 * constructor copies each PermissionSet collection entry by entry. GetPermissionSet hands the
 * lists back to PermissionSet for the reverse conversion.
 */
using System;
using System.Collections.Generic;
using ZenvaFen.Security;

namespace ZenvaFen.Security
{
    public class ClientPermissionSet
    {
        public List<ClientPermissionSetItem> ReadSinglePermissions { get; set; }
        public List<ClientPermissionSetItem> ReadMultiPermissions { get; set; }
        public List<ClientPermissionSetItem> ReadAdminPermissions { get; set; }
        public List<ClientPermissionSetItem> WriteSinglePermissions { get; set; }
        public List<ClientPermissionSetItem> WriteMultiPermissions { get; set; }
        public List<ClientPermissionSetItem> WriteAdminPermissions { get; set; }

        public PermissionSet GetPermissionSet()
        {
            return new PermissionSet(this);
        }

        public ClientPermissionSet()
        {
            ReadSinglePermissions = new List<ClientPermissionSetItem>();
            ReadMultiPermissions = new List<ClientPermissionSetItem>();
            ReadAdminPermissions = new List<ClientPermissionSetItem>();
            WriteSinglePermissions = new List<ClientPermissionSetItem>();
            WriteMultiPermissions = new List<ClientPermissionSetItem>();
            WriteAdminPermissions = new List<ClientPermissionSetItem>();

            // Enum.GetValues orders members by unsigned underlying value, so index i of each list
            // is the i-th smallest area value. The (int) cast unboxes the boxed enum, which needs
            // an int underlying type or throws InvalidCastException.
            foreach (var area in Enum.GetValues(typeof(Security.Permission)))
            {
                ReadSinglePermissions.Add(new ClientPermissionSetItem((int)area, false));
                ReadMultiPermissions.Add(new ClientPermissionSetItem((int)area, false));
                ReadAdminPermissions.Add(new ClientPermissionSetItem((int)area, false));
                WriteSinglePermissions.Add(new ClientPermissionSetItem((int)area, false));
                WriteMultiPermissions.Add(new ClientPermissionSetItem((int)area, false));
                WriteAdminPermissions.Add(new ClientPermissionSetItem((int)area, false));
            }

            // Index 0 is the area with the lowest underlying value and is granted in all six
            // lists; an enum with no members makes this throw ArgumentOutOfRangeException.
            ReadSinglePermissions[0].Value = true;
            ReadMultiPermissions[0].Value = true;
            ReadAdminPermissions[0].Value = true;
            WriteSinglePermissions[0].Value = true;
            WriteMultiPermissions[0].Value = true;
            WriteAdminPermissions[0].Value = true;
        }

        /// <summary>
        /// Each list follows the source's enumeration order and holds only the keys the source
        /// holds, so it need not line up with the default constructor's layout. Null data throws
        /// NullReferenceException.
        /// </summary>
        public ClientPermissionSet(PermissionSet data)
        {
            ReadSinglePermissions = new List<ClientPermissionSetItem>();
            ReadMultiPermissions = new List<ClientPermissionSetItem>();
            ReadAdminPermissions = new List<ClientPermissionSetItem>();
            WriteSinglePermissions = new List<ClientPermissionSetItem>();
            WriteMultiPermissions = new List<ClientPermissionSetItem>();
            WriteAdminPermissions = new List<ClientPermissionSetItem>();

            foreach (var area in data.ReadSinglePermissions)
            {
                ReadSinglePermissions.Add(new ClientPermissionSetItem((int)area.Key, area.Value));
            }

            foreach (var area in data.ReadMultiPermissions)
            {
                ReadMultiPermissions.Add(new ClientPermissionSetItem((int)area.Key, area.Value));
            }

            foreach (var area in data.ReadAdminPermissions)
            {
                ReadAdminPermissions.Add(new ClientPermissionSetItem((int)area.Key, area.Value));
            }

            foreach (var area in data.WriteSinglePermissions)
            {
                WriteSinglePermissions.Add(new ClientPermissionSetItem((int)area.Key, area.Value));
            }

            foreach (var area in data.WriteMultiPermissions)
            {
                WriteMultiPermissions.Add(new ClientPermissionSetItem((int)area.Key, area.Value));
            }

            foreach (var area in data.WriteAdminPermissions)
            {
                WriteAdminPermissions.Add(new ClientPermissionSetItem((int)area.Key, area.Value));
            }
        }
    }
}
