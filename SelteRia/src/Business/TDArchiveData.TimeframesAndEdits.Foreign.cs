/*
 * Lists a calendar's published file links for a user after a calendar access check, ordered by
 * week start and then by link type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;
using SelteRia.Model.Daily;
using SelteRia.Model.TDArchive;

namespace SelteRia.Business
{
    public partial class TDArchiveData
    {
        /// <summary>
        /// Links List.
        /// </summary>
        /// <param name="calendarId">ID of Calendar.</param>
        /// <param name="userId">User ID.</param>
        /// <returns>List of Links</returns>
        public static async Task<IEnumerable<PublishLink>> Links_ListForCalendar(int calendarId, int userId)
        {
            await DataAccessSecurity.CheckCalendarAccess(calendarId, userId);

            var result = new List<PublishLink>();
            using (var db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                // Each row is projected through FileLinkArchive.LoadData inside the query, and the
                // resulting array is copied into the returned list.
                var links = await db.FileLinks.Where(l => l.CalendarID == calendarId)
                    .OrderBy(a => a.WeekStart)
                    .ThenBy(a => a.LinkType)
                    .Select(FileLinkArchive.LoadData)
                    .ToArrayAsync();

                result.AddRange(links);
            }

            return result;
        }
    }
}
