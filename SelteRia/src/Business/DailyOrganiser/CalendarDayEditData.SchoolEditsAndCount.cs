using Microsoft.EntityFrameworkCore;
using System.Collections;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;
using SelteRia.Model;
using SelteRia.Model.Daily;
using static SelteRia.DBData.Primary.TDSContext;

namespace SelteRia.Business.DailyOrganiser
{
    /// <summary>
    /// Specification: CalendarDayEdit
    /// Description: All team calendar edit data access methods done in c# and contained in an external dll
    /// </summary>
    public partial class CalendarDayEditData
    {
        /// <summary>
        /// Method to retrieve the Calendar Day Edits of a school
        /// </summary>
        /// <param name="schoolId">School Id of the team</param>
        /// <param name="requestorId">User Id of the requestor</param>
        /// <returns>CalendarDayEdit[]</returns>
        public async Task<IEnumerable<CalendarDayEdit>> GetCalendarDayEdit(int schoolId, int requestorId)
        {
            // Awaited before the context is opened, so the check finishes before any edit is read.
            await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);

            var calData = new List<CalendarDayEdit>();
            using (var dbContext = new TDSContext(ConnectionType.Primary, commandLog: false))
            {
                // The inner join drops edits whose CalendarID matches no calendar. The array is
                // filled here, while the context is still open.
                var itms = await (from p in dbContext.DO_CalendarDayEdits
                            join q in dbContext.DO_Calendars on p.CalendarID equals q.Id
                            where q.DOF.SchoolID.Equals(schoolId)
                            select p)
                .ToArrayAsync();

                foreach (var edit in itms)
                {
                    calData.Add(new CalendarDayEdit(edit));
                }
            }

            // Empty array when the school has no edits.
            return calData.ToArray();
        }

        public async Task<int> GetCalendarDayEditCount(int schoolId, int requestorId)
        {
            await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);

            using var dbContext = new TDSContext(ConnectionType.Primary, commandLog: false);

            // Uses the same join and school filter as GetCalendarDayEdit, so this count matches
            // that list's length; change both together.
            return await (from p in dbContext.DO_CalendarDayEdits
                              join q in dbContext.DO_Calendars on p.CalendarID equals q.Id
                              where q.DOF.SchoolID.Equals(schoolId)
                              select p).CountAsync();
        }
    }
}
