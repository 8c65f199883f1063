/*
 * Property-only type joining user names, a ClientSystemID, a database name, two Guid tokens, role
 * flags and six permission values. UserID, ImpersonatingID and SchoolID are nullable, so a result
 * can carry no user or school.
 */
using System;

namespace SelteRia.DBData.Primary.SPModels;

public partial class CORE_GetSessionDetails
{
    public int? UserID { get; set; }

    public string Username { get; set; }

    public string FirstName { get; set; }

    public string LastName { get; set; }

    public int? ImpersonatingID { get; set; }

    public int? SchoolID { get; set; }

    public int ClientSystemID { get; set; }

    public string Database { get; set; }

    public Guid IdentificationToken { get; set; }

    public Guid AuthenticationToken { get; set; }

    public bool IsAdmin { get; set; }

    public bool IsSupport { get; set; }

    /// <summary>
    /// The six permission values are 64-bit longs, split into read and write across single, multi
    /// and admin.
    /// </summary>
    public long ReadSinglePermissions { get; set; }

    public long ReadMultiPermissions { get; set; }

    public long ReadAdminPermissions { get; set; }

    public long WriteSinglePermissions { get; set; }

    public long WriteMultiPermissions { get; set; }

    public long WriteAdminPermissions { get; set; }
}
