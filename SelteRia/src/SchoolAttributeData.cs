using System.Globalization;
using Microsoft.EntityFrameworkCore;
using SelteRia.Business;

namespace SelteRia
{
    /// <summary>
    /// Reads a school's named attributes (SchoolAttribute rows, e.g. "CampusLimit").
    /// </summary>
    public class SchoolAttributeData
    {
        /// <summary>
        /// The school's attribute converted to T, or defaultValue when the school has no row of that
        /// name.
        /// </summary>
        public static async Task<T> GetAttribute<T>(int schoolId, string name, int requestorId, T defaultValue)
        {
            await DataAccessSecurity.CheckSchoolAccess((long)schoolId, requestorId);

            using (var ctx = new DBData.Primary.TDSContext(DBData.Primary.TDSContext.ConnectionType.Primary, false, true))
            {
                var attribute = await ctx.SchoolAttributes.FirstOrDefaultAsync(a => a.SchoolID == schoolId && a.Name == name);
                if (attribute == null)
                    return defaultValue;

                return (T)Convert.ChangeType(attribute.Value, typeof(T), CultureInfo.InvariantCulture);
            }
        }
    }
}
