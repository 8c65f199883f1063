/*
 * Reads calendar day edit records from the primary database and wraps each in a CalendarDayEdit
 * model. GetForSchool checks school access before querying, while Get loads matching rows first
 * and checks access to the found calendar only when a row exists. Each method opens and disposes
 * its own context.
 */
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;
using SelteRia.Model.Daily;

namespace SelteRia.Business.DailyOrganiser
{
    public partial class CalendarDayEditData
    {
        public async Task<IEnumerable<CalendarDayEdit>> GetForSchool(int schoolId, bool notRecycled, int requestorId)
        {
            // securable class
            await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);
            List<CalendarDayEdit> res = new List<CalendarDayEdit>();
            using (TDSContext context = new TDSContext(TDSContext.ConnectionType.Primary, false, false))
            {
                // The join reaches the school through each edit's calendar; HasValue !=
                // notRecycled means true keeps rows with no RecycledOn and false keeps only
                // recycled ones.
                foreach (DO_CalendarDayEdit cde in await context.DO_CalendarDayEdits.Join(context.DO_Calendars, p => p.CalendarID, q => q.Id, (p, q) => new { p, q })
                    .Where(p => p.q.DOF.SchoolID.Equals(schoolId) && p.p.RecycledOn.HasValue != notRecycled).Select(p => p.p).ToArrayAsync())
                {
                    res.Add(new CalendarDayEdit(cde));
                }
            }

            return res.ToArray();
        }
        
        public async Task<CalendarDayEdit?> Get(int calendarId, DateTime date, int type, int requestorId)
        {
            using (TDSContext context = new TDSContext(TDSContext.ConnectionType.Primary, false, false))
            {
                DO_CalendarDayEdit[] objs = await context.DO_CalendarDayEdits.Where(p=>p.CalendarID.Equals(calendarId) && p.Type.Equals(type) && p.Date.Equals(date)).ToArrayAsync();
                // No match returns null without any access check.
                if (objs.Length == 0)
                    return null;

                // Only the first matching row is used.
                CalendarDayEdit res = new CalendarDayEdit(objs[0]);
            
                // security
                await DataAccessSecurity.CheckCalendarAccess(res.CalendarID, requestorId);
            
                return res;
            }
        }
    }
}
