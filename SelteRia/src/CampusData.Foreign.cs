/*
 * Returns the campuses of one school that a given teacher or student is linked to. Each campus
 * comes from the primary database with its address and its terms, and each term with its ranges
 * and their children. Both methods run one EF query with a subquery that checks the person's link.
 * They then cut each campus's terms to recent years in memory and pass the kept terms to
 * TermDateData.SetTermGeography before returning the array.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Storage;
using SelteRia.Business;
using SelteRia.Business.DailyOrganiser;
using static SelteRia.Business.ImportExport;
using SelteRia.DBData.Primary.Model;
using SelteRia.Logging;
using ZenvaFen.Security.Errors;
using Debug = System.Diagnostics.Debug;
using Environment = System.Environment;

namespace SelteRia
{
    public partial class CampusData
    {
        /// <summary>
        /// Gets teacher campuses assigned for the given teacher
        /// </summary>
        /// <param name="schoolId">The id of the school proced</param>
        ///  <param name="teacherCode"> The teacherscode</param>
        /// <returns>A task</returns>
        public static async Task<IEnumerable<DBData.Primary.Model.Campus>> GetTeacherCampuses(int schoolId, string teacherCode)
        {
            using (var ctx = new DBData.Primary.TDSContext(DBData.Primary.TDSContext.ConnectionType.Primary))
            {
                // A campus is returned when it is in the school and either no teacher in the
                // school has this code, or that teacher's Campuses include it. So a code that
                // matches no teacher returns every campus of the school, and a matched code
                // returns only the campuses linked to that teacher.
                var result = await ctx.Campuses
                    .Include(a => a.Address)
                    .Include(a => a.Terms)
                    .ThenInclude(a => a.Ranges)
                    .ThenInclude(a => a.Children)

                    .Where(a => a.SchoolID == schoolId &&
                        (!ctx.Teachers
                            .Where(c => c.SchoolID == schoolId &&
                                c.Code == teacherCode).Any() ||
                                ctx.Teachers
                                    .Where(c => c.SchoolID == schoolId &&
                                                c.Code == teacherCode &&
                                                c.Campuses.Select(d => d.Id).Contains(a.ID))
                                    .Any()
                                )
                    )
                    
                    .ToArrayAsync();

                foreach (var campus in result)
                {
                    // The year filter runs in memory after loading. If the current UTC year is Y,
                    // terms from year Y minus 7 onward are kept, and a term from Y minus 8 is
                    // dropped.
                    campus.Terms = campus.Terms.Where(a => a.Year >= DateTime.UtcNow.Year - 7).ToList();
                    TermDateData.SetTermGeography(campus.Terms);
                }
                
                return result;
            }

            
        }

        /// <summary>
        /// Gets student campuses assigned for the given student code
        /// </summary>
        /// <param name="schoolId">The id of the school proced</param>
        ///  <param name="studentCode"> The studentscode</param>
        /// <returns>A task</returns>
        public static async Task<IEnumerable<DBData.Primary.Model.Campus>> GetStudentCampuses(int schoolId, string studentCode)
        {
            using (var ctx = new DBData.Primary.TDSContext(DBData.Primary.TDSContext.ConnectionType.Primary))
            {
                // This query has the same shape as the teacher query, but the link goes through
                // period attendances. A student with no attendance in the school gets every
                // campus. Otherwise the student gets only the campuses reached through an
                // attendance's session, rotation and term date.
                var campus = await ctx.Campuses
                    .Include(a => a.Address)
                    .Include(a => a.Terms)
                    .ThenInclude(a => a.Ranges)
                    .ThenInclude(a => a.Children)
                    .Where(a => a.SchoolID == schoolId &&
                        (!ctx.PeriodAttendances
                        .Where(p => p.Session.SchoolYear.SchoolId == schoolId && p.StudentCode == studentCode).Any()
                        ||
                        ctx.PeriodAttendances
                            .Where(p => p.Session.SchoolYear.SchoolId == schoolId && p.StudentCode == studentCode
                                        && p.Session.Rotation.TermDate.Campus.Id == a.ID)
                            .Any())
                        )
                    .ToArrayAsync();

                foreach (var item in campus)
                {
                    item.Terms = item.Terms.Where(a => a.Year >= DateTime.UtcNow.Year - 7).ToList();
                    TermDateData.SetTermGeography(item.Terms);
                }
                
                return campus;
            }

        }
    }
}
