/*
 * Finds the emergency teacher records that are not yet recycled and whose teacher code matches a
 * teacher detail among the given ids, then recycles them through EmergencyTeacherData; the
 * requestor's access is checked first, and the query's context is closed before recycling starts.
 */
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Data;

using System.Linq;
using System.Threading.Tasks;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;
using SelteRia.Logging;
using SelteRia.Model;
using SelteRia.Model.Daily;
using ZenvaFen;

namespace SelteRia.Business.DailyOrganiser
{
    public partial class TeacherDetailsData
    {

        #region Bulk Delete


        /// <summary>
        /// Recycles the active emergency teachers whose teacher matches one of the given teacher detail items
        /// </summary>
        public static async Task BulkDelete(IEnumerable<int> itemIds, int requestorId)
        {
            // The check is awaited before any data is read.
            await DataAccessSecurity.CheckTeacherBatch(itemIds, requestorId);

            List<int> emergencyIds = new List<int>();

            using (var context = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                // Matching is on teacher code, not id, so two selected details with the same code
                // yield the same emergency id twice.
                emergencyIds.AddRange(await
                    (from p in context.DO_TeacherDetails
                     join t in context.DO_EmergencyTeachers.Where(v => v.RecycledOn == null)
                          on p.Teacher.Code equals t.Teacher.Code
                     where itemIds.Contains(p.Id)
                     select t.Id).ToArrayAsync());
            }


            // This is reached even when no records matched and the list is empty.
            await EmergencyTeacherData.RecycleEmergencyTeachers(emergencyIds, requestorId);
        }

        #endregion
    }
}
