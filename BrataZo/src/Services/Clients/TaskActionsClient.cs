// Generated from the operations BrataZo.Client calls; route and wire format: ServiceClientBase.cs.
namespace BrataZo.Services
{
    /// <summary>
    /// Alert actions and publish actions each have their own Add, Delete, Get, List, New and Update
    /// operations. ApplyAllActionsAsync and ListAllActionsForTaskAsync work instead on the shared
    /// model Action type for a whole task.
    /// </summary>
    public class TaskActionsClient : ServiceClientBase
    {
        public TaskActionsClient() : base("TaskActions") { }

        public Task<ICollection<AlertAction>> TaskActions_AddAlertActionAsync(IEnumerable<AlertAction> actions) => Call<ICollection<AlertAction>>(new { actions });
        public Task<ICollection<PublishAction>> TaskActions_AddPublishActionAsync(IEnumerable<PublishAction> actions) => Call<ICollection<PublishAction>>(new { actions });
        /// <summary>
        /// The model Action is written fully qualified so it cannot be confused with System.Action.
        /// The task id and the complete action set travel in one object, so the set for a task is
        /// submitted in a single call.
        /// </summary>
        public Task<ICollection<SelteRia.Model.ScheduledTasks.Action>> TaskActions_ApplyAllActionsAsync(int taskId, IEnumerable<SelteRia.Model.ScheduledTasks.Action> actions) => Call<ICollection<SelteRia.Model.ScheduledTasks.Action>>(new { taskId, actions });
        /// <summary>
        /// Delete sends a parameter named id, while Get sends actionId. Renaming either one changes
        /// the property name Call receives.
        /// </summary>
        public Task TaskActions_DeleteAlertActionAsync(int id) => Call(new { id });
        public Task TaskActions_DeletePublishActionAsync(int id) => Call(new { id });
        public Task<AlertAction> TaskActions_GetAlertActionAsync(int actionId) => Call<AlertAction>(new { actionId });
        public Task<PublishAction> TaskActions_GetPublishActionAsync(int actionId) => Call<PublishAction>(new { actionId });
        public Task<ICollection<AlertAction>> TaskActions_ListAlertActionForTaskAsync(int taskId) => Call<ICollection<AlertAction>>(new { taskId });
        public Task<ICollection<SelteRia.Model.ScheduledTasks.Action>> TaskActions_ListAllActionsForTaskAsync(int taskId) => Call<ICollection<SelteRia.Model.ScheduledTasks.Action>>(new { taskId });
        public Task<ICollection<PublishAction>> TaskActions_ListPublishActionForTaskAsync(int taskId) => Call<ICollection<PublishAction>>(new { taskId });
        /// <summary>
        /// A new alert action needs both taskId and queryId, whereas a new publish action needs
        /// only taskId.
        /// </summary>
        public Task<AlertAction> TaskActions_NewAlertActionAsync(int taskId, int queryId) => Call<AlertAction>(new { taskId, queryId });
        public Task<PublishAction> TaskActions_NewPublishActionAsync(int taskId) => Call<PublishAction>(new { taskId });
        public Task<ICollection<AlertAction>> TaskActions_UpdateAlertActionAsync(IEnumerable<AlertAction> actions) => Call<ICollection<AlertAction>>(new { actions });
        /// <summary>
        /// Like the alert update, this takes a batch and returns the collection Call yields.
        /// </summary>
        public Task<ICollection<PublishAction>> TaskActions_UpdatePublishActionAsync(IEnumerable<PublishAction> actions) => Call<ICollection<PublishAction>>(new { actions });
    }
}
