/*
 * Property-only type sharing the six long permission fields of CORE_GetSessionDetails. Here
 * AuthenticationToken is a string, and ImpersonatingID and SchoolID are non-nullable ints.
 */
using System;

namespace SelteRia.DBData.Primary.SPModels;

public partial class CORE_PermissionsResult
{
    public int ClientSystemID { get; set; }

    public int UserID { get; set; }

    public int ImpersonatingID { get; set; }

    public string AuthenticationToken { get; set; }

    public Guid SessionID { get; set; }

    public DateTime Created { get; set; }

    public DateTime LastAccess { get; set; }

    public long ReadSinglePermissions { get; set; }

    public long ReadMultiPermissions { get; set; }

    public long ReadAdminPermissions { get; set; }

    public long WriteSinglePermissions { get; set; }

    public long WriteMultiPermissions { get; set; }

    public long WriteAdminPermissions { get; set; }

    public int SchoolID { get; set; }

    /// <summary>
    /// IsSupport and IsAdmin are ints rather than bools, so callers compare them to a number,
    /// unlike IsStudent.
    /// </summary>
    public int IsSupport { get; set; }

    public int IsAdmin { get; set; }

    public bool IsStudent { get; set; }
}
