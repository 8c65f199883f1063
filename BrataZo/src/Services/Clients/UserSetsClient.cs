// Generated from the operations BrataZo.Client calls; route and wire format: ServiceClientBase.cs.
namespace BrataZo.Services
{
    public class UserSetsClient : ServiceClientBase
    {
        public UserSetsClient() : base("UserSets") { }

        public Task UserSets_ActionUserSetAsync(Guid setId, bool response) => Call(new { setId, response });
        public Task<ICollection<User>> UserSets_GetUserSetAsync(Guid setId) => Call<ICollection<User>>(new { setId });
        public Task<User> UserSets_GetUserSetRequestorAsync(Guid setId) => Call<User>(new { setId });
    }
}
