using Microsoft.EntityFrameworkCore;
using System.Linq;
using SelteRia.DBData.Primary;
using static SelteRia.Base.Utils;

namespace SelteRia.Business
{
    public class CalendarData
    {

        /// <summary>
        /// Given a school ID, returns the CalendarID of the assigned PUBLISHED calendar ID
        /// </summary>
        /// <param name="schoolId"></param>
        /// <returns></returns>
        public static async Task<int> GetPublishedCalendarID(int schoolId, int requestorId)
        {
            int result = 0;
            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary, false, false))
            {
                // FirstOrDefaultAsync yields 0 when the school has no published calendar, and 0 is
                // then passed to the access check.
                result = await db.DO_CalendarPublisheds
                    .Where(p => p.SchoolID.Equals(schoolId))
                    .Select(p => p.CalendarID)
                    .FirstOrDefaultAsync();
            }

            // Access is checked after the lookup, so a failing check still follows a database
            // query.
            await DataAccessSecurity.CheckCalendarAccess(result, requestorId);

            return result;
        }

        /// <summary>
        /// Given a school ID and date, returns the assigned ArchiveID 
        /// </summary>
        /// <param name="schoolId"></param>
        /// <returns></returns>
        public static async Task<int> GetValidArchiveID(int schoolId, DateTime date, int requestorId)
        {
            // School access is checked before any calendar lookup, and the calendar is then
            // checked again inside GetPublishedCalendarID.
            await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);

            int result = 0;

            int calendarId = await GetPublishedCalendarID(schoolId, requestorId);

            // A calendar ID of 0 means none is published, so the archive lookup is skipped and 0
            // is returned.
            if (calendarId > 0)
            {
                result = await TDArchiveData.GetValidArchiveID(calendarId, date, false);
            }
            return result;
        }
    }
}
