using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using SelteRia.DBData.Primary;

namespace SelteRia.Business
{
    public partial class TDArchiveData
    {
        /// <summary>
        /// True when a timetable archive of the archive group has a day with that order number,
        /// as the daily organiser's calendar day edits require.
        /// </summary>
        public static async Task<bool> Days_CheckOrderInGroup(int archiveGroupId, int dayOrderNo, int requestorId)
        {
            await DataAccessSecurity.CheckArchiveGroupAccess(archiveGroupId, requestorId);

            using TDSContext db = new(TDSContext.ConnectionType.Primary);
            return await db.Archive_Days.AnyAsync(d => d.Order == dayOrderNo && db.Archive_TDs.Any(t => t.ID == d.Archive_TDID && t.ArchiveGroupID == archiveGroupId));
        }
    }
}
