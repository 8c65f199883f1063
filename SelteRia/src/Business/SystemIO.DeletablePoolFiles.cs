/*
 * Counts the files a school could delete by running one Count query per file table through a
 * primary TDSContext, then adding the length of the list from GetPublishingSchoolFileList. The
 * access check runs first. Each query filters on SchoolID and, unless includeRecycled is true,
 * drops rows whose RecycledBy is set.
 */
#nullable disable
using System;
using System.Linq;
using System.Threading.Tasks;
using SelteRia.DBData.Primary;
using SelteRia.Model;

namespace SelteRia.Business;

public partial class SystemIO
{
    /// <summary>
    /// The access check is awaited first, so no query runs until it completes.
    /// </summary>
    public static async Task<int> GetTotalDeletablePublishingPoolFilesCountOfSchool(int schoolId, bool includeRecycled, int requestorId)
    {
        // Use can only request his/her own school
        await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);

        using TDSContext dbContext = new TDSContext(TDSContext.ConnectionType.Primary, false, false);
        // A file with no linked TDF still counts; one with a linked TDF counts only if that record
        // is not deleted and, unless recycled rows are included, not recycled.
        var totalTTFsCount = dbContext.TT_Files
                .Select(ttf => new { ttf = ttf, tdfx = ttf.TDF })
                .Where(ttf => ttf.ttf.SchoolID == schoolId &&
                        (includeRecycled || ttf.ttf.RecycledBy == null) &&
                        (ttf.tdfx == null || (!ttf.tdfx.Deleted && (includeRecycled || ttf.tdfx.RecycledBy == null)))).Count();

        // Unlike the other joined queries, this filter has no case for a missing TDF and reads its
        // Deleted flag directly.
        var totalArchiveTDsCount = dbContext.Archive_TDs
                .Select(at => new { at = at, tdfx = at.TDF })
                .Where(at => at.at.SchoolID == schoolId &&
                        !at.tdfx.Deleted &&
                        (includeRecycled || at.tdfx.RecycledBy == null)).Count();

        var totalDocumetTDsCount = dbContext.DO_Calendars
                .Select(doc => new { doc = doc, dof = doc.DOF })
                .Where(doc => doc.doc.SchoolID == schoolId &&
                        (includeRecycled || doc.doc.RecycledBy == null) &&
                        (doc.dof == null || (!doc.dof.Deleted && (includeRecycled || doc.dof.RecycledBy == null)))).Count();

        // ST_Files has no linked record to check, only its own RecycledBy.
        var totalSectionSubFilesCount = dbContext.ST_Files
                .Where(stf => stf.SchoolID == schoolId && (includeRecycled || stf.RecycledBy == null)).Count();

        var totalSubOrderFilesCount = dbContext.SO_Files
                .Select(sof => new { sof = sof, sofx = sof.SOF })
                .Where(sof => sof.sof.SchoolID == schoolId &&
                        (includeRecycled || sof.sof.RecycledBy == null) &&
                        (sof.sofx == null || (!sof.sofx.Deleted && (includeRecycled || sof.sofx.RecycledBy == null)))).Count();

        // The list is awaited and then counted in memory.
        var totalNotUsedPublishingPoolFilesCount = (await GetPublishingSchoolFileList(schoolId, !includeRecycled, requestorId)).Count();

        // For example, counts of 2, 0, 3, 1, 4 and 5 give 15.
        return totalArchiveTDsCount + totalDocumetTDsCount + totalTTFsCount + totalSectionSubFilesCount + totalSubOrderFilesCount + totalNotUsedPublishingPoolFilesCount;
    }
}
