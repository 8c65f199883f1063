using System.Data;
using Microsoft.EntityFrameworkCore;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;
using SelteRia.Model;
using SelteRia.Model.Daily;
using ZenvaFen;

namespace SelteRia.Business.DailyOrganiser;

/// <summary>
/// Daily Organiser Archive Data Business Class
/// </summary>
public class DailyOrganiserArchiveData
{
    /// <summary>
    /// Retrieve a list of DOF records
    /// </summary>
    /// <param name="schoolId">The school to retrieve associated calendars for</param>
    /// <param name="userId">The user requesting this information</param>
    public static async Task<DOCalendarArchive[]> GetDOCalendarArchiveList(int schoolId, int userId)
    {
		// Check user has access to this school
		await DataAccessSecurity.CheckSchoolAccess(schoolId, userId); 

		// Filled only after the access check returns, so a refused user never triggers the
		// calendar query.
		List<DOCalendarArchive> result = [];

        // The context is disposed when the block ends, before the list is returned.
        using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary, false, true))
        {
           
            // Get the DOF calendars for a school
            foreach (var item in await db.DO_Calendars
                          .Include(a => a.DOF)
                          .Where(a => a.SchoolID == schoolId && a.DOF.RecycledOn == null && !a.DOF.Deleted)
                          .ToArrayAsync())
            {
                // Each calendar becomes an archive entry; calendars whose DOF is recycled or
                // deleted are excluded by the filter.
                result.Add(new DOCalendarArchive(item));
            }
        }

        // Return the list
        return result.ToArray();

    }

}
