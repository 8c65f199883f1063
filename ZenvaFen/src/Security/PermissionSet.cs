/*
 * Holds a user's permissions as six boolean tables keyed by Permission, one for each pairing of
 * read or write with the single, multi and admin tiers, and answers access questions from them.
 * The tables start all false and are then filled from six bit masks, where bit 2^n stands for the
 * Permission with value n, or from a ClientPermissionSet. The mask getters turn the tables back
 * into that bit layout. The GetSingle, GetMulti and GetAdminPermission methods fold each tier's
 * read and write flags into one AccessLevel, and all the Can checks rest on them. The checks
 * cascade upward: a single-tier check also accepts a multi or admin grant, and a multi-tier check
 * also accepts an admin grant.
 */
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using ZenvaFen.Dependency;
using static ZenvaFen.Security.Security;

namespace ZenvaFen.Security;

/// <summary>
/// Every table must hold a key for each Permission value, because all lookups use the indexer,
/// which throws KeyNotFoundException for a missing key. Each constructor keeps this by starting
/// from the all-false fill.
/// </summary>
[DataContract]
[Serializable]
public class PermissionSet
{
    /// <summary>
    /// Per-tier grant flags keyed by Permission, where true means granted. Read and write are kept
    /// apart and are combined only when an AccessLevel is asked for.
    /// </summary>
    private Dictionary<Permission, bool> _readSinglePermissions;
    private Dictionary<Permission, bool> _readMultiPermissions;
    private Dictionary<Permission, bool> _readAdminPermissions;
    private Dictionary<Permission, bool> _writeSinglePermissions;
    private Dictionary<Permission, bool> _writeMultiPermissions;
    private Dictionary<Permission, bool> _writeAdminPermissions;

    /// <summary>
    /// Only the mask constructor sets these to true; the ClientPermissionSet constructor leaves all
    /// three false, and none of the access checks in this class read them.
    /// </summary>
    [DataMember]
    public bool IsSystemAdmin { get; private set; }
    [DataMember]
    public bool IsSupport { get; private set; }
    [DataMember]
    public bool IsStudent { get; private set; }

    /// <summary>
    /// For all six table properties, the getter wraps the live table in a read-only view, so
    /// callers see later changes but cannot write through it. The setter stores a new dictionary
    /// built from the given pairs, so the caller's instance is not kept and later edits to it have
    /// no effect here.
    /// </summary>
    [DataMember]
    public IDictionary<Permission, bool> ReadSinglePermissions
    {
        get => new ReadOnlyDictionary<Permission, bool>(_readSinglePermissions);
        protected internal set => _readSinglePermissions = value.ToDictionary();
    }

    [DataMember]
    public IDictionary<Permission, bool> ReadMultiPermissions
    {
        get => new ReadOnlyDictionary<Permission, bool>(_readMultiPermissions);
        protected internal set => _readMultiPermissions = value.ToDictionary();
    }

    [DataMember]
    public IDictionary<Permission, bool> ReadAdminPermissions
    {
        get => new ReadOnlyDictionary<Permission, bool>(_readAdminPermissions);
        protected internal set => _readAdminPermissions = value.ToDictionary();
    }

    [DataMember]
    public IDictionary<Permission, bool> WriteSinglePermissions
    {
        get => new ReadOnlyDictionary<Permission, bool>(_writeSinglePermissions);
        protected internal set => _writeSinglePermissions = value.ToDictionary();
    }

    [DataMember]
    public IDictionary<Permission, bool> WriteMultiPermissions
    {
        get => new ReadOnlyDictionary<Permission, bool>(_writeMultiPermissions);
        protected internal set => _writeMultiPermissions = value.ToDictionary();
    }

    [DataMember]
    public IDictionary<Permission, bool> WriteAdminPermissions
    {
        get => new ReadOnlyDictionary<Permission, bool>(_writeAdminPermissions);
        protected internal set => _writeAdminPermissions = value.ToDictionary();
    }

    /// <summary>
    /// Rebuilds a bit mask from the table: each granted Permission with value n sets bit 2^n, so
    /// grants on values 0 and 3 give 1 + 8 = 9. It is the inverse of the mask constructor, and the
    /// other five mask getters work the same way on their own tables.
    /// </summary>
    public long GetReadSinglePermissionsMask()
    {
        long permMask = 0;
        // Enum.GetValues yields boxed values, so each one is cast to Permission for the lookup and
        // to int for the bit position.
        foreach (var permInt in Enum.GetValues(typeof(Permission)))
            if (_readSinglePermissions[(Permission)permInt])
                permMask |= (long)Math.Pow(2, (int)permInt);
        return permMask;
    }

    public long GetReadMultiPermissionsMask()
    {
        long permMask = 0;
        foreach (var permInt in Enum.GetValues(typeof(Permission)))
            if (_readMultiPermissions[(Permission)permInt])
                permMask |= (long)Math.Pow(2, (int)permInt);
        return permMask;
    }

    public long GetReadAdminPermissionsMask()
    {
        long permMask = 0;
        foreach (var permInt in Enum.GetValues(typeof(Permission)))
            if (_readAdminPermissions[(Permission)permInt])
                permMask |= (long)Math.Pow(2, (int)permInt);
        return permMask;
    }

    public long GetWriteSinglePermissionsMask()
    {
        long permMask = 0;
        foreach (var permInt in Enum.GetValues(typeof(Permission)))
            if (_writeSinglePermissions[(Permission)permInt])
                permMask |= (long)Math.Pow(2, (int)permInt);
        return permMask;
    }

    public long GetWriteMultiPermissionsMask()
    {
        long permMask = 0;
        foreach (var permInt in Enum.GetValues(typeof(Permission)))
            if (_writeMultiPermissions[(Permission)permInt])
                permMask |= (long)Math.Pow(2, (int)permInt);
        return permMask;
    }

    public long GetWriteAdminPermissionsMask()
    {
        long permMask = 0;
        foreach (var permInt in Enum.GetValues(typeof(Permission)))
            if (_writeAdminPermissions[(Permission)permInt])
                permMask |= (long)Math.Pow(2, (int)permInt);
        return permMask;
    }

    /// <summary>
    /// Passes this instance to the ClientPermissionSet constructor. Converting the result back with
    /// the constructor at the end of this class sets IsSystemAdmin and IsSupport to false, whatever
    /// they were here.
    /// </summary>
    public ClientPermissionSet GetClientPermissionSet()
    {
        return new ClientPermissionSet(this);
    }


    /// <summary>
    /// True only when the permission is both readable and writable through some tier. The two may
    /// come from different tiers, such as read from single and write from admin.
    /// </summary>
    public bool CanReadAndWrite(Permission permission)
        => CanRead(permission) && CanWrite(permission);

    /// <summary>
    /// CanSingleRead already falls back to the multi and admin tiers, so its answer alone equals
    /// this result; the admin and multi checks come first and short-circuit.
    /// </summary>
    public bool CanRead(Permission permission)
    {
        return CanAdminRead(permission) || CanMultiRead(permission) || CanSingleRead(permission);
    }

    public bool CanSingleRead(Permission permission)
    {
        var singleAccess = GetSinglePermission(permission);
        var multiAccess = GetMultiPermission(permission);
        var adminAccess = GetAdminPermission(permission);

        // Checks the tiers from narrowest to widest: single, then multi, then admin. A
        // WriteAccess-only level on one tier does not count as read, but the next tier can still
        // grant it.
        return singleAccess switch
        {
            AccessLevel.ReadWriteAccess or AccessLevel.ReadAccess => true,
            _ => multiAccess switch
            {
                AccessLevel.ReadWriteAccess or AccessLevel.ReadAccess => true,
                _ => adminAccess is AccessLevel.ReadWriteAccess or AccessLevel.ReadAccess
            }
        };
    }

    /// <summary>
    /// Ignores the single tier, so a read grant held only on the single tier does not pass here.
    /// </summary>
    public bool CanMultiRead(Permission permission)
    {
        var multiAccess = GetMultiPermission(permission);
        var adminAccess = GetAdminPermission(permission);

        return multiAccess switch
        {
            AccessLevel.ReadWriteAccess or AccessLevel.ReadAccess => true,
            _ => adminAccess is AccessLevel.ReadWriteAccess or AccessLevel.ReadAccess
        };
    }

    /// <summary>
    /// Only the admin tier counts; grants on the lower tiers are not enough.
    /// </summary>
    public bool CanAdminRead(Permission permission)
    {
        var adminAccess = GetAdminPermission(permission);

        return adminAccess is AccessLevel.ReadWriteAccess or AccessLevel.ReadAccess;
    }
    
    /// <summary>
    /// Each tier check runs without a mode, so one tier check must pass for every permission in the
    /// mask. The single check falls back per permission, so reads spread across tiers still pass. A
    /// mask of 0 names no permissions and passes.
    /// </summary>
    public bool CanMaskRead(long permissionMask)
    {
        return CanAdminMaskRead(permissionMask) || CanMultiMaskRead(permissionMask) ||
               CanSingleMaskRead(permissionMask);
    }
    
    /// <summary>
    /// Splits a mask into the Permission values whose bit 2^n is set, in enum order; mask 5 gives
    /// the values 0 and 2, if those are defined. Bits with no matching value are dropped, and a
    /// mask of 0 gives an empty list.
    /// </summary>
    public ICollection<Permission> ExtractPermissions(long permissionMask)
    {
        List<Permission> items = [];
        foreach (var permInt in Enum.GetValues(typeof(Permission)))
        {
            // Math.Pow returns a double, which is cast to long to get the single-bit value 2^n.
            long prm = (long)Math.Pow(2, (int)permInt);
            if ((prm & permissionMask) > 0)
                items.Add((Permission)permInt);
        }
        return items;
    }

    /// <summary>
    /// Reads each permission in the mask through the same single, multi, admin fallback that
    /// CanSingleRead uses.
    /// </summary>
    public bool CanSingleMaskRead(long permissionMask, PermissionsMode? mode = null)
    {
        // The start value decides the result for an empty mask. It is true for null or any mode
        // other than Any, where every permission must pass, and false for Any, where one must. So
        // mask 0 passes unless the mode is Any.
        bool can = mode != PermissionsMode.Any;
        foreach (var perm in ExtractPermissions(permissionMask))
        {
            bool cr = GetSinglePermission(perm) is AccessLevel.ReadAccess or AccessLevel.ReadWriteAccess;
            if (!cr) cr = GetMultiPermission(perm) is AccessLevel.ReadAccess or AccessLevel.ReadWriteAccess;
            if (!cr) cr = GetAdminPermission(perm) is AccessLevel.ReadAccess or AccessLevel.ReadWriteAccess;
            
            // In Any mode the loop stops at the first granted permission; otherwise it stops at
            // the first denied one. Example: mask 6, with value 1 granted and value 2 denied, is
            // true in Any mode and false otherwise.
            if (mode == PermissionsMode.Any)
            {
                can = cr;
                if (can)
                    break;
            }
            else
            {
                can &= cr;
                if (!can)
                    break;
            }
        }

        return can;
    }

    /// <summary>
    /// Same loop and start value as CanSingleMaskRead, but a permission counts only through the
    /// multi or admin tier.
    /// </summary>
    public bool CanMultiMaskRead(long permissionMask, PermissionsMode? mode = null)
    {
        bool can = mode != PermissionsMode.Any;
        foreach (var perm in ExtractPermissions(permissionMask))
        {
            bool cr = GetMultiPermission(perm) is AccessLevel.ReadAccess or AccessLevel.ReadWriteAccess;
            if (!cr) cr = GetAdminPermission(perm) is AccessLevel.ReadAccess or AccessLevel.ReadWriteAccess;

            if (mode == PermissionsMode.Any)
            {
                can = cr;
                if (can)
                    break;
            }
            else
            {
                can &= cr;
                if (!can)
                    break;
            }
        }

        return can;
    }

    /// <summary>
    /// Same loop and start value, with only the admin tier counting.
    /// </summary>
    public bool CanAdminMaskRead(long permissionMask, PermissionsMode? mode = null)
    {
        bool can = mode != PermissionsMode.Any;
        foreach (var perm in ExtractPermissions(permissionMask))
        {
            bool cr = GetAdminPermission(perm) is AccessLevel.ReadAccess or AccessLevel.ReadWriteAccess;

            if (mode == PermissionsMode.Any)
            {
                can = cr;
                if (can)
                    break;
            }
            else
            {
                can &= cr;
                if (!can)
                    break;
            }
        }

        return can;
    }

    /// <summary>
    /// Write-side twin of CanRead: WriteAccess or ReadWriteAccess on any tier grants it.
    /// </summary>
    public bool CanWrite(Permission permission)
    {
        return CanAdminWrite(permission) || CanMultiWrite(permission) || CanSingleWrite(permission);
    }

    /// <summary>
    /// Mirrors CanSingleRead with WriteAccess in place of ReadAccess, so a ReadAccess-only tier
    /// falls through to the next one.
    /// </summary>
    public bool CanSingleWrite(Permission permission)
    {
        var singleAccess = GetSinglePermission(permission);
        var multiAccess = GetMultiPermission(permission);
        var adminAccess = GetAdminPermission(permission);

        return singleAccess switch
        {
            AccessLevel.ReadWriteAccess or AccessLevel.WriteAccess => true,
            _ => multiAccess switch
            {
                AccessLevel.ReadWriteAccess or AccessLevel.WriteAccess => true,
                _ => adminAccess is AccessLevel.ReadWriteAccess or AccessLevel.WriteAccess
            }
        };
    }

    /// <summary>
    /// Mirrors CanMultiRead for write, ignoring the single tier.
    /// </summary>
    public bool CanMultiWrite(Permission permission)
    {
        var multiAccess = GetMultiPermission(permission);
        var adminAccess = GetAdminPermission(permission);

        return multiAccess switch
        {
            AccessLevel.ReadWriteAccess or AccessLevel.WriteAccess => true,
            _ => adminAccess is AccessLevel.ReadWriteAccess or AccessLevel.WriteAccess
        };
    }

    public bool CanAdminWrite(Permission permission)
    {
        var adminAccess = GetAdminPermission(permission);

        return adminAccess is AccessLevel.ReadWriteAccess or AccessLevel.WriteAccess;
    }

    /// <summary>
    /// Mirrors CanMaskRead: some tier check must grant write on every permission in the mask, and a
    /// mask of 0 passes.
    /// </summary>
    public bool CanMaskWrite(long permissionMask)
    {
        return CanAdminMaskWrite(permissionMask) || CanMultiMaskWrite(permissionMask) ||
               CanSingleMaskWrite(permissionMask);
    }

    /// <summary>
    /// Same loop and start value as CanSingleMaskRead, testing write levels on the single, multi
    /// and admin tiers in turn.
    /// </summary>
    public bool CanSingleMaskWrite(long permissionMask, PermissionsMode? mode = null)
    {
        bool can = mode != PermissionsMode.Any;
        foreach (var perm in ExtractPermissions(permissionMask))
        {
            bool cr = GetSinglePermission(perm) is AccessLevel.WriteAccess or AccessLevel.ReadWriteAccess;
            if (!cr) cr = GetMultiPermission(perm) is AccessLevel.WriteAccess or AccessLevel.ReadWriteAccess;
            if (!cr) cr = GetAdminPermission(perm) is AccessLevel.WriteAccess or AccessLevel.ReadWriteAccess;
            
            if (mode == PermissionsMode.Any)
            {
                can = cr;
                if (can)
                    break;
            }
            else
            {
                can &= cr;
                if (!can)
                    break;
            }
        }

        return can;
    }

    /// <summary>
    /// Write-side twin of CanMultiMaskRead; only the multi and admin tiers count.
    /// </summary>
    public bool CanMultiMaskWrite(long permissionMask, PermissionsMode? mode = null)
    {
        bool can = mode != PermissionsMode.Any;
        foreach (var perm in ExtractPermissions(permissionMask))
        {
            bool cr = GetMultiPermission(perm) is AccessLevel.WriteAccess or AccessLevel.ReadWriteAccess;
            if (!cr) cr = GetAdminPermission(perm) is AccessLevel.WriteAccess or AccessLevel.ReadWriteAccess;

            if (mode == PermissionsMode.Any)
            {
                can = cr;
                if (can)
                    break;
            }
            else
            {
                can &= cr;
                if (!can)
                    break;
            }
        }

        return can;
    }

    /// <summary>
    /// Write-side twin of CanAdminMaskRead; only the admin tier counts.
    /// </summary>
    public bool CanAdminMaskWrite(long permissionMask, PermissionsMode? mode = null)
    {
        bool can = mode != PermissionsMode.Any;
        foreach (var perm in ExtractPermissions(permissionMask))
        {
            bool cr = GetAdminPermission(perm) is AccessLevel.WriteAccess or AccessLevel.ReadWriteAccess;

            if (mode == PermissionsMode.Any)
            {
                can = cr;
                if (can)
                    break;
            }
            else
            {
                can &= cr;
                if (!can)
                    break;
            }
        }

        return can;
    }

    /// <summary>
    /// Folds the two single-tier flags into one level: write and read give ReadWriteAccess, write
    /// alone gives WriteAccess, read alone gives ReadAccess, and neither gives NoAccess. Throws
    /// KeyNotFoundException if either table lacks the key.
    /// </summary>
    public AccessLevel GetSinglePermission(Permission permission)
    {
        if (_writeSinglePermissions[permission])
            return _readSinglePermissions[permission] ? AccessLevel.ReadWriteAccess : AccessLevel.WriteAccess;
        return _readSinglePermissions[permission] ? AccessLevel.ReadAccess : AccessLevel.NoAccess;
    }

    /// <summary>
    /// Same mapping, over the multi-tier tables.
    /// </summary>
    public AccessLevel GetMultiPermission(Permission permission)
    {
        if (_writeMultiPermissions[permission])
            return _readMultiPermissions[permission] ? AccessLevel.ReadWriteAccess : AccessLevel.WriteAccess;
        return _readMultiPermissions[permission] ? AccessLevel.ReadAccess : AccessLevel.NoAccess;
    }

    /// <summary>
    /// Same mapping, over the admin-tier tables.
    /// </summary>
    public AccessLevel GetAdminPermission(Permission permission)
    {
        if (_writeAdminPermissions[permission])
            return _readAdminPermissions[permission] ? AccessLevel.ReadWriteAccess : AccessLevel.WriteAccess;
        return _readAdminPermissions[permission] ? AccessLevel.ReadAccess : AccessLevel.NoAccess;
    }

    /// <summary>
    /// Passes if every permission in the mask is readable, or if every one is writable. Reads and
    /// writes are not mixed per permission, so a mask where one permission is only readable and
    /// another only writable fails.
    /// </summary>
    public bool CanMaskAny(long permissionMask) => CanMaskRead(permissionMask) || CanMaskWrite(permissionMask);

    /// <summary>
    /// Each argument is checked against its own tier and kind, read or write. The mode decides
    /// whether all the supplied masks must pass or only one of them.
    /// </summary>
    public bool CanMask(long? singleReadMask = null, long? multiReadMask = null, long? adminReadMask = null,
        long? singleWriteMask = null, long? multiWriteMask = null,  long? adminWriteMask = null,
        PermissionsMode? mode = null)
    {
        if (mode == PermissionsMode.Any)
        {
            // In Any mode the call passes if every mask is 0 or null. Otherwise it passes if any
            // one check passes. Those checks run without a mode, so each mask must be granted in
            // full. A null mask is not checked, so it never makes the result true on its own.
            return ((singleReadMask ?? 0) == 0 && (multiReadMask ?? 0) == 0 && (adminReadMask ?? 0) == 0 &&
                    (singleWriteMask ?? 0) == 0 && (multiWriteMask ?? 0) == 0 && (adminWriteMask ?? 0) == 0) ||
                   (singleReadMask.HasValue && CanSingleMaskRead(singleReadMask.Value)) ||
                   (multiReadMask.HasValue && CanMultiMaskRead(multiReadMask.Value)) ||
                   (adminReadMask.HasValue && CanAdminMaskRead(adminReadMask.Value)) ||
                   (singleWriteMask.HasValue && CanSingleMaskWrite(singleWriteMask.Value)) ||
                   (multiWriteMask.HasValue && CanMultiMaskWrite(multiWriteMask.Value)) ||
                   (adminWriteMask.HasValue && CanAdminMaskWrite(adminWriteMask.Value));
        }

        // For null or any other mode, every mask must pass. A mask of 0 skips its check. A null
        // mask is not equal to 0, so its check runs on 0, finds no permissions and returns true
        // because the mode is not Any. So null and 0 both pass, and a call with no masks returns
        // true. Example: singleReadMask 4 with adminWriteMask 2 needs value 2 readable on any tier
        // and value 1 writable on the admin tier.
        return ((singleReadMask == 0 || CanSingleMaskRead(singleReadMask ?? 0, mode)) &&
                (multiReadMask == 0 || CanMultiMaskRead(multiReadMask ?? 0, mode)) &&
                (adminReadMask == 0 || CanAdminMaskRead(adminReadMask ?? 0, mode)) &&
                (singleWriteMask == 0 || CanSingleMaskWrite(singleWriteMask ?? 0, mode)) &&
                (multiWriteMask == 0 || CanMultiMaskWrite(multiWriteMask ?? 0, mode)) &&
                (adminWriteMask == 0 || CanAdminMaskWrite(adminWriteMask ?? 0, mode)));
    }
    
    /// <summary>
    /// Adds a false entry for every Permission value to all six tables, giving the full key set
    /// that each lookup relies on. The other constructors call this first and then only overwrite
    /// entries.
    /// </summary>
    public PermissionSet()
    {
        _readSinglePermissions = new Dictionary<Permission, bool>();
        _readMultiPermissions = new Dictionary<Permission, bool>();
        _readAdminPermissions = new Dictionary<Permission, bool>();
        _writeSinglePermissions = new Dictionary<Permission, bool>();
        _writeMultiPermissions = new Dictionary<Permission, bool>();
        _writeAdminPermissions = new Dictionary<Permission, bool>();

        foreach (var perm in Enum.GetValues(typeof(Permission)))
        {
            _readSinglePermissions.Add((Permission)perm, false);
            _readMultiPermissions.Add((Permission)perm, false);
            _readAdminPermissions.Add((Permission)perm, false);
            _writeSinglePermissions.Add((Permission)perm, false);
            _writeMultiPermissions.Add((Permission)perm, false);
            _writeAdminPermissions.Add((Permission)perm, false);
        }
    }

    /// <summary>
    /// Each argument is a bit mask in the layout the mask getters produce, where a set bit 2^n
    /// grants the Permission with value n. Example: readSinglePermissions 6 sets values 1 and 2 to
    /// true and leaves the rest false from this().
    /// </summary>
    public PermissionSet(long readSinglePermissions,
        long readMultiPermissions,
        long readAdminPermissions,
        long writeSinglePermissions,
        long writeMultiPermissions,
        long writeAdminPermissions,
        bool isSysAdmin,
        bool isSupport,
        bool isStudent) : this()
    {
        foreach (var perm in Enum.GetValues(typeof(Permission)))
        {
            // A Permission is granted when its bit is set in the matching mask, and left false
            // otherwise.
            _readSinglePermissions[(Permission)perm] = (((long)Math.Pow(2, (int)perm)) & readSinglePermissions) > 0;
            _readMultiPermissions[(Permission)perm] = (((long)Math.Pow(2, (int)perm)) & readMultiPermissions) > 0;
            _readAdminPermissions[(Permission)perm] = (((long)Math.Pow(2, (int)perm)) & readAdminPermissions) > 0;
            _writeSinglePermissions[(Permission)perm] = (((long)Math.Pow(2, (int)perm)) & writeSinglePermissions) > 0;
            _writeMultiPermissions[(Permission)perm] = (((long)Math.Pow(2, (int)perm)) & writeMultiPermissions) > 0;
            _writeAdminPermissions[(Permission)perm] = (((long)Math.Pow(2, (int)perm)) & writeAdminPermissions) > 0;
        }
        // The three flags are stored as given and are not derived from the masks.
        IsSystemAdmin = isSysAdmin;
        IsSupport = isSupport;
        IsStudent = isStudent;
    }

    /// <summary>
    /// Copies the client's grants over the all-false defaults, so a permission missing from the
    /// client lists stays false. Each key is converted through int to Permission before the lookup.
    /// </summary>
    public PermissionSet(ClientPermissionSet data) : this()
    {
        foreach (ClientPermissionSetItem item in data.ReadSinglePermissions)
            _readSinglePermissions[(Permission)(int)item.Key] = item.Value;
        foreach (ClientPermissionSetItem item in data.ReadMultiPermissions)
            _readMultiPermissions[(Permission)(int)item.Key] = item.Value;
        foreach (ClientPermissionSetItem item in data.ReadAdminPermissions)
            _readAdminPermissions[(Permission)(int)item.Key] = item.Value;
        foreach (ClientPermissionSetItem item in data.WriteSinglePermissions)
            _writeSinglePermissions[(Permission)(int)item.Key] = item.Value;
        foreach (ClientPermissionSetItem item in data.WriteMultiPermissions)
            _writeMultiPermissions[(Permission)(int)item.Key] = item.Value;
        foreach (ClientPermissionSetItem item in data.WriteAdminPermissions)
            _writeAdminPermissions[(Permission)(int)item.Key] = item.Value;

        // The admin and support flags are always cleared here rather than taken from the client
        // data, and IsStudent keeps its default of false.
        IsSystemAdmin = false;
        IsSupport = false;
    }
}
