using System.Collections.Generic;

namespace SelteRia.Model;

/// <summary>
/// Represents a User Role and its properties.
/// </summary>
public class UserRole
{
    /// <summary>
    /// The unique ID of the Role.
    /// </summary>
    public int ID { get; set; }

    /// <summary>
    /// The name of the Role.
    /// </summary>
    public string Name { get; set; }

    /// <summary>
    /// A brief description of the role.
    /// </summary>
    public string Description { get; set; }

    /// <summary>
    /// Indicates whether the role is currently licenced.
    /// </summary>
    public bool Licenced {  get; set; }
    /// <summary>
    /// Number of licences held for the role.
    /// </summary>
    public int LicenceCount { get; set; }

    /// <summary>
    /// The Apps which the Role can access.
    /// </summary>
    public int[] Apps { get; set; }

    /// <summary>
    /// The IDs of the Users who are a part of the Role.
    /// </summary>
    public List<int> Users { get; set; }
}
/// <summary>
/// Role details with licence counts held in a dictionary, one count per key.
/// </summary>
public class UserRoleDetails
{
    public int ID { get; set; }
    public string Name { get; set; }
    public string Description { get; set; }
    public List<int> Users { get; set; }
    public Dictionary<int, int> LicenceCount { get; set; }
}
