/*
 * Maps archive faculty records into this faculty model, one at a time or as a list that keeps
 * input order.
 */
using System;
using System.Collections.Generic;

namespace SelteRia.Model.IOMapping;

public class Faculty
{
    public Guid MyGuid { get; set; }

    public string FacultyCode { get; set; }

    public string FacultyName { get; set; }

    public int LoadLimit { get; set; }

    public Guid? FacultyGroupID { get; set; }

    public IEnumerable<FacultyTeacher> FacultyTeachers { get; set; }

    #region Mapping

    /// <summary>
    /// Copies key, code and name, always setting LoadLimit to 0. FacultyGroupID and FacultyTeachers
    /// are left unset.
    /// </summary>
    public static Faculty MapFaculty(NORLAVEX_Faculty faculty)
    {
        return new Faculty
        {
            MyGuid = faculty.FacultyKey,
            FacultyCode = faculty.Code,
            FacultyName = faculty.Name,
            LoadLimit = 0
        };
    }

    public static IEnumerable<Faculty> MapFaculties(IEnumerable<NORLAVEX_Faculty> faculties)
    {
        var result = new List<Faculty>();

        foreach (var t in faculties)
        {
            result.Add(MapFaculty(t));
        }

        return result;
    }

    #endregion Mapping
}
