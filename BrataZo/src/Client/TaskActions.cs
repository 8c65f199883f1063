/*
 * Static wrappers that forward publish-action, alert-action and combined action requests for a
 * scheduled task to the generated TaskActionsClient service proxy. Every method opens its own
 * ServicesClient<TaskActionsClient> in a using block, awaits one service call through GetClient(),
 * and returns the awaited result. No client or state is shared between calls, so callers may
 * invoke them in any order. The Task alias makes the bare name Task mean the threading type, which
 * is why the scheduled-task Action model is written with its full namespace.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using BrataZo.Services;
using Task = System.Threading.Tasks.Task;

namespace BrataZo.Client
{
    public class TaskActions
    {
        public static async Task<IEnumerable<PublishAction>> ListPublishActionForTask(int taskId)
        {
            // The empty array is only a starting value. It is replaced by whatever the awaited
            // call returns, and if the call throws, the exception leaves the method before the
            // empty sequence can be returned.
            var actions = new PublishAction[0] as IEnumerable<PublishAction>;
            // Disposal at the end of the using block happens after the await has finished, so the
            // proxy stays open for the whole request.
            using (var client = new ServicesClient<TaskActionsClient>())
            {
                actions = await client.GetClient().TaskActions_ListPublishActionForTaskAsync(taskId);
            }
            return actions;
        }



        /// <summary>
        /// Fetches one publish action by the action's own id, unlike the list method, which takes
        /// the owning task's id.
        /// </summary>
        public static async Task<PublishAction> GetPublishAction(int actionId)
        {
            PublishAction action;
            using (var client = new ServicesClient<TaskActionsClient>())
            {
                action = await client.GetClient().TaskActions_GetPublishActionAsync(actionId);
            }
            return action;
        }



        /// <summary>
        /// Asks the service for a new publish action for taskId and returns the service's object as
        /// it arrives.
        /// </summary>
        public static async Task<PublishAction> NewPublishAction(int taskId)
        {
            PublishAction action;
            using (var client = new ServicesClient<TaskActionsClient>())
            {
                action = await client.GetClient().TaskActions_NewPublishActionAsync(taskId);
            }
            return action;
        }



        /// <summary>
        /// Sends the whole batch in one service call and returns the records the service sends
        /// back, not the input sequence.
        /// </summary>
        public static async Task<IEnumerable<PublishAction>> AddPublishAction(IEnumerable<PublishAction> actions)
        {
            var records = new PublishAction[0] as IEnumerable<PublishAction>;
            using (var client = new ServicesClient<TaskActionsClient>())
            {
                records = await client.GetClient().TaskActions_AddPublishActionAsync(actions);
            }
            return records;
        }



        public static async Task<IEnumerable<PublishAction>> UpdatePublishAction(IEnumerable<PublishAction> actions)
        {
            var records = new PublishAction[0] as IEnumerable<PublishAction>;
            using (var client = new ServicesClient<TaskActionsClient>())
            {
                records = await client.GetClient().TaskActions_UpdatePublishActionAsync(actions);
            }
            return records;
        }



        /// <summary>
        /// Returns a plain Task, so callers only learn of a failure through an exception from the
        /// awaited call.
        /// </summary>
        public static async Task DeletePublishAction(int id)
        {
            using (var client = new ServicesClient<TaskActionsClient>())
            {
                await client.GetClient().TaskActions_DeletePublishActionAsync(id);
            }
        }



        public static async Task<IEnumerable<AlertAction>> ListForAlertAction(int taskId)
        {
            var actions = new AlertAction[0] as IEnumerable<AlertAction>;
            using (var client = new ServicesClient<TaskActionsClient>())
            {
                actions = await client.GetClient().TaskActions_ListAlertActionForTaskAsync(taskId);
            }
            return actions;
        }



        public static async Task<AlertAction> GetAlertAction(int actionId)
        {
            AlertAction action;
            using (var client = new ServicesClient<TaskActionsClient>())
            {
                action = await client.GetClient().TaskActions_GetAlertActionAsync(actionId);
            }
            return action;
        }



        /// <summary>
        /// Unlike NewPublishAction, an alert action needs a queryId as well as the taskId, and both
        /// are passed through in that order.
        /// </summary>
        public static async Task<AlertAction> NewAlertAction(int taskId, int queryId)
        {
            AlertAction action;
            using (var client = new ServicesClient<TaskActionsClient>())
            {
                action = await client.GetClient().TaskActions_NewAlertActionAsync(taskId, queryId);
            }
            return action;
        }



        public static async Task<IEnumerable<AlertAction>> AddAlertAction(IEnumerable<AlertAction> actions)
        {
            var records = new AlertAction[0] as IEnumerable<AlertAction>;
            using (var client = new ServicesClient<TaskActionsClient>())
            {
                records = await client.GetClient().TaskActions_AddAlertActionAsync(actions);
            }
            return records;
        }



        public static async Task<IEnumerable<AlertAction>> UpdateAlertAction(IEnumerable<AlertAction> actions)
        {
            var records = new AlertAction[0] as IEnumerable<AlertAction>;
            using (var client = new ServicesClient<TaskActionsClient>())
            {
                records = await client.GetClient().TaskActions_UpdateAlertActionAsync(actions);
            }
            return records;
        }



        public static async Task DeleteAlertAction(int id)
        {
            using (var client = new ServicesClient<TaskActionsClient>())
            {
                await client.GetClient().TaskActions_DeleteAlertActionAsync(id);
            }
        }



        /// <summary>
        /// Lists the task's actions through the combined endpoint, typed as the general Action
        /// model rather than PublishAction or AlertAction.
        /// </summary>
        public static async Task<IEnumerable<SelteRia.Model.ScheduledTasks.Action>> ListForAllAction(int taskId)
        {
            var actions = new SelteRia.Model.ScheduledTasks.Action[0] as IEnumerable<SelteRia.Model.ScheduledTasks.Action>;
            using (var client = new ServicesClient<TaskActionsClient>())
            {
                actions = await client.GetClient().TaskActions_ListAllActionsForTaskAsync(taskId);
            }
            return actions;
        }



        /// <summary>
        /// Sends taskId and the full action sequence together in one call and returns the service's
        /// resulting records; the input sequence is passed as given.
        /// </summary>
        public static async Task<IEnumerable<SelteRia.Model.ScheduledTasks.Action>> ApplyAllActions(int taskId, IEnumerable<SelteRia.Model.ScheduledTasks.Action> actions)
        {
            var records = new SelteRia.Model.ScheduledTasks.Action[0] as IEnumerable<SelteRia.Model.ScheduledTasks.Action>;
            using (var client = new ServicesClient<TaskActionsClient>())
            {
                records = await client.GetClient().TaskActions_ApplyAllActionsAsync(taskId, actions);
            }
            return records;
        }
    }
}
