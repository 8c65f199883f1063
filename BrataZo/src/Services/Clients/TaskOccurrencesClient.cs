// Generated from the operations BrataZo.Client calls; route and wire format: ServiceClientBase.cs.
namespace BrataZo.Services
{
    /// <summary>
    /// Single-id and batch forms sit side by side for Delete, Recycle and Restore. The single forms
    /// send occurrenceId, and the batch forms send occurrenceIds as a sequence held by reference.
    /// </summary>
    public class TaskOccurrencesClient : ServiceClientBase
    {
        public TaskOccurrencesClient() : base("TaskOccurrences") { }

        /// <summary>
        /// Adds a batch of occurrences and returns the collection Call produces, not the input
        /// sequence.
        /// </summary>
        public Task<ICollection<Occurrence>> TaskOccurrences_AddAsync(IEnumerable<Occurrence> occurrences) => Call<ICollection<Occurrence>>(new { occurrences });
        public Task TaskOccurrences_DeleteAllAsync(IEnumerable<int> occurrenceIds) => Call(new { occurrenceIds });
        public Task TaskOccurrences_DeleteAsync(int occurrenceId) => Call(new { occurrenceId });
        public Task<Occurrence> TaskOccurrences_GetAsync(int occurrenceId) => Call<Occurrence>(new { occurrenceId });
        public Task<ICollection<Occurrence>> TaskOccurrences_ListForTaskAsync(int taskId) => Call<ICollection<Occurrence>>(new { taskId });
        /// <summary>
        /// The argument object is identical to the one ListForTaskAsync sends, a lone taskId. Only
        /// the method chosen distinguishes recycled occurrences from current ones.
        /// </summary>
        public Task<ICollection<Occurrence>> TaskOccurrences_ListRecycledForTaskAsync(int taskId) => Call<ICollection<Occurrence>>(new { taskId });
        /// <summary>
        /// Takes only a taskId and returns a single Occurrence.
        /// </summary>
        public Task<Occurrence> TaskOccurrences_NewAsync(int taskId) => Call<Occurrence>(new { taskId });
        public Task TaskOccurrences_RecycleAllAsync(IEnumerable<int> occurrenceIds) => Call(new { occurrenceIds });
        public Task TaskOccurrences_RecycleAsync(int occurrenceId) => Call(new { occurrenceId });
        public Task TaskOccurrences_RestoreAllAsync(IEnumerable<int> occurrenceIds) => Call(new { occurrenceIds });
        public Task TaskOccurrences_RestoreAsync(int occurrenceId) => Call(new { occurrenceId });
        public Task<ICollection<Occurrence>> TaskOccurrences_UpdateAsync(IEnumerable<Occurrence> occurrences) => Call<ICollection<Occurrence>>(new { occurrences });
    }
}
