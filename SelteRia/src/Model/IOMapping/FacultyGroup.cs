/*
 * Converts faculty group models into archive faculty group records, singly or as a list in input
 * order.
 */
using System;
using System.Collections.Generic;
using SelteRia.DBData.Primary.Model;

namespace SelteRia.Model.IOMapping;

public class FacultyGroup
{
    public Guid MyGuid { get; set; }

    public string FacultyGroupCode { get; set; }

    public string FacultyGroupName { get; set; }

    #region Mapping This MODEL with SELTERIA

    /// <summary>
    /// Only the code and name are copied into the archive record; MyGuid is not carried over.
    /// </summary>
    public static Archive_FacultyGroup Map(FacultyGroup data, int userId)
    {
        return new Archive_FacultyGroup()
        {
            Code = data.FacultyGroupCode,
            Name = data.FacultyGroupName
        };
    }

    /// <summary>
    /// Builds one archive record per input item.
    /// </summary>
    public static IEnumerable<Archive_FacultyGroup> Map(IEnumerable<FacultyGroup> data, int userId)
    {
        var result = new List<Archive_FacultyGroup>();

        foreach (var a in data)
        {
            result.Add(Map(a, userId));
        }

        return result;
    }

    #endregion Mapping This MODEL with SELTERIA
}
