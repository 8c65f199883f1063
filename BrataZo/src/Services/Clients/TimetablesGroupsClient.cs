// Generated from the operations BrataZo.Client calls; route and wire format: ServiceClientBase.cs.
namespace BrataZo.Services
{
    /// <summary>
    /// Every operation works on one TDS_ArchiveGroup or one archiveGroupId at a time; none of them
    /// takes a batch.
    /// </summary>
    public class TimetablesGroupsClient : ServiceClientBase
    {
        public TimetablesGroupsClient() : base("TimetablesGroups") { }

        public Task<TDS_ArchiveGroup> TimetablesGroups_ArchiveGroup_AddAsync(TDS_ArchiveGroup archiveGroup) => Call<TDS_ArchiveGroup>(new { archiveGroup });
        public Task<TDS_ArchiveGroup> TimetablesGroups_ArchiveGroup_GetAsync(int archiveGroupId) => Call<TDS_ArchiveGroup>(new { archiveGroupId });
        /// <summary>
        /// Returns a count for one archive group as an int.
        /// </summary>
        public Task<int> TimetablesGroups_ArchiveGroup_LinkedTdfFileCountsAsync(int archiveGroupId) => Call<int>(new { archiveGroupId });
        public Task<ICollection<TDS_ArchiveGroup>> TimetablesGroups_ArchiveGroup_ListAsync() => Call<ICollection<TDS_ArchiveGroup>>(null);
        /// <summary>
        /// Passes null and returns a group instance; the argument object carries nothing.
        /// </summary>
        public Task<TDS_ArchiveGroup> TimetablesGroups_ArchiveGroup_NewAsync() => Call<TDS_ArchiveGroup>(null);
        public Task TimetablesGroups_ArchiveGroup_RecycleAsync(int archiveGroupId) => Call(new { archiveGroupId });
        /// <summary>
        /// Unlike Add, Update returns no group, so a caller needing the resulting state must call
        /// Get afterwards.
        /// </summary>
        public Task TimetablesGroups_ArchiveGroup_UpdateAsync(TDS_ArchiveGroup archiveGroup) => Call(new { archiveGroup });
    }
}
