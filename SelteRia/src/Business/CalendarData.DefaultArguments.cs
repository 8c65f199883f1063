/*
 * Finds a school's published calendar and maps a date to an archive ID within it, running access
 * checks for the requestor. GetValidArchiveID checks school access, then calls
 * GetPublishedCalendarID. That method checks calendar access before returning the ID.
 */
using SelteRia.DBData.Primary;
using Microsoft.EntityFrameworkCore;

namespace SelteRia.Business
{

    public class CalendarData
    {
        public static async Task<int> GetPublishedCalendarID(int schoolId, int requestorId) {

            int calendarId = 0;

            using (TDSContext db = new TDSContext()) {
                // FirstOrDefaultAsync yields 0 when the school has no published calendar; the
                // access check below still runs with that 0.
                calendarId = await db.DO_CalendarPublisheds.Where(p => p.SchoolID.Equals(schoolId)).Select(p => p.CalendarID).FirstOrDefaultAsync();
            }

            // now check if user has access to the kids in the calendar...
            await DataAccessSecurity.CheckCalendarAccess(calendarId, requestorId);

            return calendarId;
        }

        public static async Task<int> GetValidArchiveID(int schoolId, DateTime date, int requestorId) {

            await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);

            int result = 0;

            int calendarId = await GetPublishedCalendarID(schoolId, requestorId);
            // A 0 calendar ID means none was found, so the archive lookup is skipped and 0 is
            // returned.
            if (calendarId > 0)
            {
                result = await TDArchiveData.GetValidArchiveID(calendarId, date);
            }
            return result;
        }
    }
}
