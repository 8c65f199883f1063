/*
 * Projects archive tables into flat anonymous rows with fixed property names. The period, roll
 * class and teacher methods filter by archiveId and return untyped deferred queries. The student
 * method works on models the caller has already loaded and builds its rows at once.
 */
using System.Collections;
using SelteRia.DBData.Primary;

namespace SelteRia.Business;

/// <summary>
/// Detail sheets of the timetable export: one row per period, roll class and teacher of the
/// archive, and one per student. The queries are deferred, so db must still be open when the
/// caller enumerates them.
/// </summary>
public partial class SystemIO
{
    public static IQueryable GetPeriodDetails(int archiveId, TDSContext db)
    {
        // This is an inner join on day, so a period whose DayID matches no archived day is left
        // out. Rows come in day order, then in period order within each day.
        return from p in db.Archive_Periods
               join d in db.Archive_Days on p.DayID equals d.ID
               where p.Archive_TDID == archiveId
               orderby d.Order, p.Order
               select new
               {
                   Day_Code = d.Code,
                   Day_Name = d.Name,
                   Period_Code = p.Code,
                   Period_Name = p.Name,
                   Start_Time = p.StartTime,
                   End_Time = p.EndTime,
                   Load = p.Load,
                   No = p.Number,
               };
    }

    public static IQueryable GetRollClassDetails(int archiveId, TDSContext db)
    {
        // This is a left join, so roll classes with no year level stay in and get a null
        // Year_Level_Code.
        return from r in db.Archive_RollClasses
               join y in db.Archive_YearLevels on r.YearLevelID equals y.ID into y2
               from y in y2.DefaultIfEmpty()
               where r.Archive_TDID == archiveId
               orderby r.Order
               select new
               {
                   No = r.Order,
                   Roll_Class_Code = r.Code,
                   Roll_Class_Name = r.Name,
                   Year_Level_Code = y == null ? null : y.Code,
               };
    }

    public static IQueryable GetTeacherDetails(int archiveId, TDSContext db)
    {
        // The fields come from the linked Teacher row, and its Order gives both the sort order and
        // No.
        return from t in db.Archive_Teachers
               where t.Archive_TDID == archiveId
               orderby t.Teacher.Order
               select new
               {
                   No = t.Teacher.Order,
                   Teacher_Code = t.Teacher.Code,
                   Proposed_Load = t.Teacher.ProposedLoad,
                   Final_Load = t.Teacher.FinalLoad,
               };
    }

    public static IEnumerable GetStudentDetails(IEnumerable<Model.TDArchive.TDS_StudentsArchive> students)
    {
        // ToArray runs the projection now, so the result does not depend on students being
        // enumerated again later.
        return students.Select(s => new
        {
            Student_Code = s.Code,
            Last_Name = s.LastName,
            First_Name = s.FirstName,
            Preferred_Name = s.PreferredName,
            Gender = s.Gender,
            Roll_Class = s.RollClass,
            Year_Level = s.YearLevel,
            House = s.House,
            Email = s.Email,
        }).ToArray();
    }
}
