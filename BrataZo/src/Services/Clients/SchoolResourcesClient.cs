// Generated from the operations BrataZo.Client calls; route and wire format: ServiceClientBase.cs.
namespace BrataZo.Services
{
    /// <summary>
    /// Resources are reached either by int resourceId or by string resourceName, each with a plain
    /// and a details form.
    /// </summary>
    public class SchoolResourcesClient : ServiceClientBase
    {
        public SchoolResourcesClient() : base("SchoolResources") { }

        /// <summary>
        /// Sends the resources collection under member resources.
        /// </summary>
        public Task<ICollection<TDS_SchoolResource>> SchoolResources_AddAsync(IEnumerable<TDS_SchoolResource> resources) => Call<ICollection<TDS_SchoolResource>>(new { resources });
        /// <summary>
        /// Takes no argument, unlike the add above, and returns a single resource.
        /// </summary>
        public Task<TDS_SchoolResource> SchoolResources_AddNewAsync() => Call<TDS_SchoolResource>(null);
        public Task SchoolResources_DeleteAsync(int resourceId) => Call(new { resourceId });
        /// <summary>
        /// Sends the same resourceName payload as the details lookup below; the two differ only in
        /// which method is called.
        /// </summary>
        public Task<TDS_SchoolResource> SchoolResources_FindAsync(string resourceName) => Call<TDS_SchoolResource>(new { resourceName });
        public Task<TDS_SchoolResource> SchoolResources_FindDetailsAsync(string resourceName) => Call<TDS_SchoolResource>(new { resourceName });
        /// <summary>
        /// Keyed on resourceId, with the same payload shape as the details get below.
        /// </summary>
        public Task<TDS_SchoolResource> SchoolResources_GetAsync(int resourceId) => Call<TDS_SchoolResource>(new { resourceId });
        /// <summary>
        /// Same resourceId payload as the plain get.
        /// </summary>
        public Task<TDS_SchoolResource> SchoolResources_GetDetailsAsync(int resourceId) => Call<TDS_SchoolResource>(new { resourceId });
        /// <summary>
        /// No argument; the recycled list below is likewise argument-free.
        /// </summary>
        public Task<ICollection<TDS_SchoolResource>> SchoolResources_ListAsync() => Call<ICollection<TDS_SchoolResource>>(null);
        /// <summary>
        /// Passes null, like the plain list.
        /// </summary>
        public Task<ICollection<TDS_SchoolResource>> SchoolResources_ListRecycledAsync() => Call<ICollection<TDS_SchoolResource>>(null);
        /// <summary>
        /// Keyed on resourceId, paired with the restore below.
        /// </summary>
        public Task SchoolResources_RecycleAsync(int resourceId) => Call(new { resourceId });
        public Task SchoolResources_RestoreAsync(int resourceId) => Call(new { resourceId });
        /// <summary>
        /// Sends and returns collections, like the add call.
        /// </summary>
        public Task<ICollection<TDS_SchoolResource>> SchoolResources_UpdateAsync(IEnumerable<TDS_SchoolResource> resources) => Call<ICollection<TDS_SchoolResource>>(new { resources });
    }
}
