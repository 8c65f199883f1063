/*
 * Gathers the timetabling collections into one container of settable sequences, so they can be
 * handed over together as a single object.
 */
using System.Collections.Generic;
using SelteRia.DBData.Primary.Model;

namespace SelteRia.Model.Timetabling;

public class TT_CourseClashBaseData
{ 
    /// <summary>
    /// Every property starts null and is only filled by the caller. TT_Course, TT_Day, TT_Class and
    /// TT_Faculty resolve to this namespace's wrapper types, which take precedence over the
    /// imported database types of the same name.
    /// </summary>
    public IEnumerable<TT_Course> Courses { get; set; }
    public IEnumerable<TT_RollClass> RollClasses { get; set; }
    public IEnumerable<TT_RollClassGroup> RollClassGroups { get; set; }
    public IEnumerable<TT_Day> Days { get; set; }
    public IEnumerable<TT_Period> Periods { get; set; }
    public IEnumerable<TT_MultiRollClassGroup> MRCGs { get; set; }
    public IEnumerable<TT_Meeting> Meetings { get; set; }
    public IEnumerable<TT_Room> Rooms { get; set; }
    public IEnumerable<TT_Teacher> Teachers { get; set; }
    public IEnumerable<TT_Class> Classes { get; set; }
    public IEnumerable<TT_Subject> Subjects { get; set; }
    public IEnumerable<TT_Faculty> Faculties { get; set; }
    public IEnumerable<TT_YearLevel> YearLevels { get; set; }
}
