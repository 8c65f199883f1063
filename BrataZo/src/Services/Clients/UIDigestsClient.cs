// Generated from the operations BrataZo.Client calls; route and wire format: ServiceClientBase.cs.
namespace BrataZo.Services
{
    /// <summary>
    /// Every operation returns a plain string. Only the folder digest takes an argument; the rest
    /// pass null.
    /// </summary>
    public class UIDigestsClient : ServiceClientBase
    {
        public UIDigestsClient() : base("UIDigests") { }

        public Task<string> UIDigests_CMFilesAsync() => Call<string>(null);
        /// <summary>
        /// folderId is the only property in the argument object.
        /// </summary>
        public Task<string> UIDigests_FolderDigestAsync(int folderId) => Call<string>(new { folderId });
        public Task<string> UIDigests_OrganiserDigestAsync() => Call<string>(null);
        public Task<string> UIDigests_PMFilesAsync() => Call<string>(null);
        public Task<string> UIDigests_PublishedTimetableDigestAsync() => Call<string>(null);
        public Task<string> UIDigests_TimetableDigestAsync() => Call<string>(null);
        public Task<string> UIDigests_UsersDigestAsync() => Call<string>(null);
    }
}
