// Generated from the operations BrataZo.Client calls; route and wire format: ServiceClientBase.cs.
namespace BrataZo.Services
{
    public class UserRolesClient : ServiceClientBase
    {
        public UserRolesClient() : base("UserRoles") { }

        public Task<int> UserRoles_CountAsync() => Call<int>(null);
        public Task<ICollection<UserRole>> UserRoles_ListAsync() => Call<ICollection<UserRole>>(null);
        public Task<UserRole> UserRoles_UpdateAsync(UserRole role) => Call<UserRole>(new { role });
    }
}
