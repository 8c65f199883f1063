// Generated from the operations BrataZo.Client calls; route and wire format: ServiceClientBase.cs.
namespace BrataZo.Services
{
    /// <summary>
    /// Apart from the name "Users" the class holds nothing. Batch operations take long ids, while
    /// single-user operations take an int userId.
    /// </summary>
    public class UsersClient : ServiceClientBase
    {
        public UsersClient() : base("Users") { }

        public Task<ICollection<User>> Users_AddAsync(IEnumerable<User> users) => Call<ICollection<User>>(new { users });
        public Task Users_ClearProfilePictureAsync(int userId) => Call(new { userId });
        public Task<int> Users_CountAsync() => Call<int>(null);
        /// <summary>
        /// Delete, Digest, Recycle, Restore and SendActivations take long ids, so callers holding
        /// int ids must project them, since IEnumerable&lt;int&gt; does not convert to
        /// IEnumerable&lt;long&gt;.
        /// </summary>
        public Task Users_DeleteAsync(IEnumerable<long> userIds) => Call(new { userIds });
        public Task<ICollection<UserDigest>> Users_DigestAsync(IEnumerable<long> userIds) => Call<ICollection<UserDigest>>(new { userIds });
        public Task<User> Users_GetAsync(int userId) => Call<User>(new { userId });
        public Task<ICollection<UserDigest>> Users_GetUserDigestSchoolListAsync(string userGroup) => Call<ICollection<UserDigest>>(new { userGroup });
        /// <summary>
        /// The Mapping is sent under the property name mappingConfig.
        /// </summary>
        public Task<TDS_ImportLog> Users_ImportFromAzureADAsync(Mapping mappingConfig) => Call<TDS_ImportLog>(new { mappingConfig });
        /// <summary>
        /// Sends tdfId together with the import options in one object.
        /// </summary>
        public Task<TDS_ImportLog> Users_ImportFromTDFAsync(int tdfId, User_ImportOptions options) => Call<TDS_ImportLog>(new { tdfId, options });
        public Task<ICollection<User>> Users_ListAsync() => Call<ICollection<User>>(null);
        public Task Users_RecycleAsync(IEnumerable<long> userIds) => Call(new { userIds });
        public Task Users_RestoreAsync(IEnumerable<long> userIds) => Call(new { userIds });
        public Task Users_SendActivationsAsync(IEnumerable<long> userIds) => Call(new { userIds });
        public Task<ICollection<User>> Users_UpdateAsync(IEnumerable<User> users) => Call<ICollection<User>>(new { users });
        /// <summary>
        /// Passes null, so no user ids or passwords are part of the argument object.
        /// </summary>
        public Task Users_UpdatePasswordsAsync() => Call(null);
        /// <summary>
        /// The byte array is placed by reference, so writing into it after this call but before
        /// Call reads it changes what Call receives.
        /// </summary>
        public Task Users_UpdateProfilePictureAsync(int userId, byte[] data) => Call(new { userId, data });
        /// <summary>
        /// Takes and returns one User, where Users_UpdateAsync works on batches.
        /// </summary>
        public Task<User> Users_UpdateSelfAsync(User user) => Call<User>(new { user });
        /// <summary>
        /// The parameter order is username, then userId, the reverse of the code checks that put
        /// the id first. Because the types differ, swapped arguments will not compile.
        /// </summary>
        public Task<bool> Users_UsernameInUseAsync(string username, int userId) => Call<bool>(new { username, userId });
    }
}
