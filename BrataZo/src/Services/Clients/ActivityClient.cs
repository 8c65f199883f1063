// Generated from the operations BrataZo.Client calls; route and wire format: ServiceClientBase.cs.
namespace BrataZo.Services
{
    /// <summary>
    /// Passes "Activity" to ServiceClientBase. Each method wraps its parameters in an anonymous
    /// object whose property names are the parameter names, so renaming a parameter renames the
    /// property handed to Call.
    /// </summary>
    public class ActivityClient : ServiceClientBase
    {
        public ActivityClient() : base("Activity") { }

        /// <summary>
        /// A null schoolId is still sent as a schoolId property holding null, unlike the _Admin
        /// variants, which pass no argument object at all.
        /// </summary>
        public Task<ActivitySummaryEntry_Aggregate> Activity_GetActivityLoginsAsync(int? schoolId) => Call<ActivitySummaryEntry_Aggregate>(new { schoolId });
        public Task<ActivitySummaryEntry_Aggregate> Activity_GetActivityLogins_AdminAsync() => Call<ActivitySummaryEntry_Aggregate>(null);
        public Task<ICollection<ActivitySummaryEntry_Publishing>> Activity_GetActivityPublishingAsync() => Call<ICollection<ActivitySummaryEntry_Publishing>>(null);
        public Task<ICollection<ActivitySummaryEntry>> Activity_GetActivitySummaryAsync(int? schoolId) => Call<ICollection<ActivitySummaryEntry>>(new { schoolId });
        public Task<ICollection<ActivitySummaryEntry>> Activity_GetActivitySummary_AdminAsync() => Call<ICollection<ActivitySummaryEntry>>(null);
        public Task Activity_RestartActivityPublishingAsync(int schoolId, SystemFileType fileType, long id) => Call(new { schoolId, fileType, id });
    }
}
