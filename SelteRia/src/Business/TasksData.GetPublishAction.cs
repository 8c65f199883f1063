/*
 * Fetches a single publish action by ID once the requestor's access has been checked, honouring
 * the recycled filter.
 */
using Microsoft.EntityFrameworkCore;
using System;
using System.Linq;
using System.Threading.Tasks;
using SelteRia.DBData.Primary.Model;
using SelteRia.Model.ScheduledTasks;

namespace SelteRia.Business
{
    public partial class TasksData
    {
        /// <summary>
        /// Gets PublishAction and validates access to it
        /// </summary>
        /// <param name="actionId"></param>
        /// <param name="requestorId"></param>
        /// <returns></returns>
        public static async Task<PublishAction> GetPublishAction(int actionId, bool notRecycled, int requestorId)
        {
            await DataAccessSecurity.RequestorCanAccessPublishActions_Throw(actionId, requestorId);

            PublishAction action = null;
            using (var ctx = new DBData.Primary.TDSContext(DBData.Primary.TDSContext.ConnectionType.Primary, false, false))
            {
                // The inner join skips actions whose TaskID matches no task. With notRecycled true
                // only rows lacking RecycledOn pass, with false only recycled ones. Take(1) then
                // LastOrDefault gives that row's wrapper, or null when nothing matches.
                action = (from p in ctx.Tasks_PublishActions join q in ctx.Tasks_Tasks on p.TaskID equals q.ID
                            where p.ID.Equals(actionId) && p.RecycledOn.HasValue != notRecycled select p).Take(1).ToList().Select(p => new PublishAction(p)).LastOrDefault();
            };
            return action;
        }
    }
}
