/*
 * Builds deferred EF Core queries over archived timetable data: the year levels, student class
 * lessons and person phone numbers. Each method only composes a query against the passed
 * TDSContext, and the query runs when the caller enumerates it, so the context must stay open
 * until then. The class-list queries project to anonymous rows, so callers see the element type
 * only at run time.
 */
using System;
using Microsoft.EntityFrameworkCore;
using System.Linq;
using System.Threading.Tasks;
using SelteRia.DBData.Primary;

namespace SelteRia.Business
{
    public partial class SystemIO
    {
        #region Get YearLevel Details
        public static IQueryable GetYearLevelDetails(int schoolId, int archiveId, TDSContext db)
        {
            // The join on Archive_TDs with both conditions yields nothing when the archive belongs
            // to a different school.
            return from y in db.Archive_YearLevels
                        join t in db.Archive_TDs on y.Archive_TDID equals t.ID
                        where t.SchoolID == schoolId
                        && t.ID == archiveId
                        select new
                        {
                            Year_Level_Name = y.Code,
                            Year_Level_Code = y.Code
                        };
        } 
        #endregion

        #region Get ClassList Cycle
        public static IQueryable GetClassListCycle(int schoolId, int archiveId, TDSContext db)
        {
            // Filtering by the school through the archive navigation as well as by archive ID
            // gives an empty result for another school's archive.
            return from l in db.Archive_StudentLessons.Where(l => l.Archive_TD.SchoolID == schoolId && l.Archive_TDID == archiveId).OrderBy(l => l.Class.ID)
                        select new
                        {
                            No = l.Class.Order,
                            Roll_Class_Code = l.RollClassCode,
                            Class_Code = l.ClassCode,
                            Student_Code = l.Student.Code,
                            Student_Guid = AddCurlyBraces(Convert.ToString(l.Student.StudentKey))
                        };
        }
        #endregion
        #region Getting Phone Numbers for Person
        public async static Task<IQueryable> GetClassListToday(int calendarId, int archiveId, int userId, DateTime date, TDSContext db)
        {
            // Task.FromResult wraps the unexecuted query, so awaiting completes at once. Lessons
            // are joined only on the archive, so every lesson is paired with each matching
            // calendar day, and the result is empty unless that calendar has the date, compared
            // without time of day.
            return await Task.FromResult(from cl in db.DO_CalendarDays.Where(cl => cl.CalendarID == calendarId && cl.Archive_TDID == archiveId && cl.Date.Date == date.Date)
                                              join l in db.Archive_StudentLessons on cl.Archive_TDID equals l.Archive_TDID
                                              orderby l.Class.ID
                                              select new
                                              {
                                                  No = l.Class.Order,
                                                  Roll_Class_Code = l.RollClassCode,
                                                  Class_Code = l.ClassCode,
                                                  Student_Code = l.Student.Code,
                                                  Student_Guid = AddCurlyBraces(Convert.ToString(l.Student.StudentKey)),
                                                  Student_Key = l.Student.StudentKey
                                              }
                              );
        }

        /// <summary>
        /// A person holding two live numbers of the requested type yields two rows; numbers with
        /// RecycledOn set are excluded.
        /// </summary>
        static IQueryable<PersonPhone> GetPhoneNums(int schoolId, TDSContext db, int numType)
        {
            return from x in db.PersonNumbers
                   join y in db.Numbers on x.NumberID equals y.ID
                   where y.Type == numType && y.RecycledOn == null
                   select new PersonPhone
                   {
                       PersonID = x.PersonID,
                       PhoneNumber = y.PhoneNumber
                   };
        }
        #endregion

    }
}
