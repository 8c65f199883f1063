using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.SPModels;

namespace SelteRia.Business;

public partial class SystemIO
{
    /// <summary>
    /// The school's emergency teachers of the calendar with their contact details, recycled ones
    /// left out, for the export sheets to project.
    /// </summary>
    public static IQueryable<DO_GetEmergencyTeacherDetailsResult> GetEmergencyTeacherData(int schoolId, int calendarId, TDSContext db)
    {
        return db.StoredProcedures.DO_GetEmergencyTeacherDetails(calendarId).GetAwaiter().GetResult()
            .Where(a => a.SchoolID == schoolId && !a.RecycledOn.HasValue)
            .OrderBy(a => a.Order)
            .AsQueryable();
    }
}
