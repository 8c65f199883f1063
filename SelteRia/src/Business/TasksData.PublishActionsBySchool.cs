/*
 * Lists the publish actions that belong to a school's tasks, after an awaited school access check
 * for the requestor. Both overloads join actions to tasks on TaskID and filter by the task's
 * SchoolID, and the second overload also filters by recycled state. Each overload opens its own
 * primary context and returns an array of PublishAction wrappers, which is empty when nothing
 * matches.
 */
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SelteRia.DBData.Primary.Model;
using SelteRia.Model.ScheduledTasks;

namespace SelteRia.Business
{
    public partial class TasksData
    {
        /// <summary>
        /// Gets PublishAction by school and validates access to it
        /// </summary>
        /// <param name="schoolId"></param>
        /// <returns></returns>
        public static async Task<IEnumerable<PublishAction>> GetPublishActionsBySchool(int schoolId, int requestorId)
        {
            await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);

            var actions = new List<PublishAction>();
            using (var ctx = new DBData.Primary.TDSContext(DBData.Primary.TDSContext.ConnectionType.Primary, false, false))
            {
                // AsEnumerable ends the database query, so the PublishAction constructor runs in
                // memory on each fetched row rather than being translated to SQL.
                actions.AddRange(
                    (from p in ctx.Tasks_PublishActions join q in ctx.Tasks_Tasks on p.TaskID equals q.ID
                     where q.SchoolID.Equals(schoolId) select p)
                    .AsEnumerable()
                    .Select(p => new PublishAction(p)));
            };
            return actions.ToArray();
        }

        /// <summary>
        /// With notRecycled true only actions without RecycledOn are kept, and with false only
        /// recycled ones, so neither value returns every action.
        /// </summary>
        public static async Task<IEnumerable<PublishAction>> GetPublishActionsBySchool(int schoolId, bool notRecycled, int requestorId)
        {
            await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);

            var actions = new List<PublishAction>();
            using (var ctx = new DBData.Primary.TDSContext(DBData.Primary.TDSContext.ConnectionType.Primary, false, false))
            {
                actions.AddRange(
                    (from p in ctx.Tasks_PublishActions join q in ctx.Tasks_Tasks on p.TaskID equals q.ID
                    where q.SchoolID.Equals(schoolId) && p.RecycledOn.HasValue != notRecycled select p)
                   .AsEnumerable()
                   .Select(p => new PublishAction(p)));
            };
            return actions.ToArray();
        }
    }
}
