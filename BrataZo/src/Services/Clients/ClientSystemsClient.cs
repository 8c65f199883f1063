// Generated from the operations BrataZo.Client calls; route and wire format: ServiceClientBase.cs.
namespace BrataZo.Services
{
    /// <summary>
    /// ClientSystem collections are sent under the property name applications, so that name, not
    /// the type name, is part of the argument shape for Add and Update.
    /// </summary>
    public class ClientSystemsClient : ServiceClientBase
    {
        public ClientSystemsClient() : base("ClientSystems") { }

        public Task<ICollection<ClientSystem>> ClientSystems_AddAsync(IEnumerable<ClientSystem> applications) => Call<ICollection<ClientSystem>>(new { applications });
        public Task<ICollection<ClientSystem>> ClientSystems_AllAsync() => Call<ICollection<ClientSystem>>(null);
        public Task<int> ClientSystems_CountAsync() => Call<int>(null);
        public Task ClientSystems_DeleteAsync(IEnumerable<int> ids) => Call(new { ids });
        public Task<ClientSystem> ClientSystems_GetAsync(int id) => Call<ClientSystem>(new { id });
        /// <summary>
        /// Returns the int ids for one system; the Select variant takes many ids and returns a
        /// string-keyed dictionary of id collections.
        /// </summary>
        public Task<ICollection<int>> ClientSystems_GetClientSystemMembershipsAsync(int id) => Call<ICollection<int>>(new { id });
        public Task<IDictionary<string, ICollection<int>>> ClientSystems_GetSelectClientSystemMembershipsAsync(IEnumerable<int> ids) => Call<IDictionary<string, ICollection<int>>>(new { ids });
        public Task<ICollection<ClientSystem>> ClientSystems_ListAsync() => Call<ICollection<ClientSystem>>(null);
        public Task<ICollection<ClientSystem>> ClientSystems_LiveAsync() => Call<ICollection<ClientSystem>>(null);
        public Task<ClientSystem> ClientSystems_NewAsync() => Call<ClientSystem>(null);
        /// <summary>
        /// Sends only the id and returns a ClientSystem.
        /// </summary>
        public Task<ClientSystem> ClientSystems_ReissueCertificateAsync(int id) => Call<ClientSystem>(new { id });
        /// <summary>
        /// SetAppAccessMemberships and SetClientSystemMemberships send the same id and userIds
        /// shape; only the operation called tells them apart.
        /// </summary>
        public Task ClientSystems_SetAppAccessMembershipsAsync(int id, IEnumerable<int> userIds) => Call(new { id, userIds });
        public Task ClientSystems_SetClientSystemMembershipsAsync(int id, IEnumerable<int> userIds) => Call(new { id, userIds });
        public Task<ICollection<ClientSystem>> ClientSystems_UpdateAsync(IEnumerable<ClientSystem> applications) => Call<ICollection<ClientSystem>>(new { applications });
        /// <summary>
        /// Returns ClientSystemVersion entries and sends no argument object.
        /// </summary>
        public Task<ICollection<ClientSystemVersion>> ClientSystems_VersionListAsync() => Call<ICollection<ClientSystemVersion>>(null);
    }
}
