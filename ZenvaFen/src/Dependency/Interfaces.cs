/*
 * Declares contracts with no implementations. Data services carry a link id, and most of their
 * operations also take a client id. Other sources supply interface files, menus, the current
 * school and the current user. A status service is driven by a context id and an optional date.
 * Further hooks cover spreadsheet import, AutoMapper maps, rate-limit tiers, settings and typed
 * configuration.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Security.Claims;
using System.Threading.Tasks;
using ZenvaFen.WebAPIExtensions;

namespace ZenvaFen.Dependency {
    /// <summary>
    /// T is the item type and U the id type, so Get takes one U and Delete takes a collection of U
    /// ids rather than whole items.
    /// </summary>
    public interface ILinkedDataService<T, U> {
        Task<int> Count(long linkId);
        /// <summary>
        /// Unlike the overload above, this count is also scoped by a client id.
        /// </summary>
        Task<int> Count(string clientId, long linkId);
        Task<IEnumerable<T>> List(string clientId, long linkId);
        Task<IEnumerable<T>> PagedList(long linkId, int page, int pageSize);
        Task<T> Get(U id, long linkId);
        Task<T> New(string name, long linkId);
        Task<IEnumerable<T>> Add(string clientId, [FromBody] IEnumerable<T> items, long linkId);
        Task<IEnumerable<T>> Update(string clientId, [FromBody] IEnumerable<T> items, long linkId);
        Task Delete(string clientId, [FromBody] IEnumerable<U> ids, long linkId);
        Task Release(string clientId);
        /// <summary>
        /// Besides the client-only overload, this one narrows the release by link id and an
        /// optional date, and passes a skipState flag.
        /// </summary>
        Task Release(string clientId, long linkId, DateTime? date, bool skipState);
        bool IsCached();
    }
    /// <summary>
    /// Matches ILinkedDataService except that ids are fixed to long and Delete receives whole items
    /// instead of ids.
    /// </summary>
    public interface ILinkedDataObjectService<T> { 
        Task<int> Count(long linkId);
        Task<int> Count(string clientId, long linkId);
        Task<IEnumerable<T>> List(string clientId, long linkId);
        Task<IEnumerable<T>> PagedList(long linkId, int page, int pageSize);
        Task<T> Get(long id, long linkId);
        Task<T> New(string name, long linkId);
        Task<IEnumerable<T>> Add(string clientId, [FromBody] IEnumerable<T> items, long linkId);
        Task<IEnumerable<T>> Update(string clientId, [FromBody] IEnumerable<T> items, long linkId);
        Task Delete(string clientId, [FromBody] IEnumerable<T> items, long linkId);
        Task Release(string clientId);
        Task Release(string clientId, long linkId, DateTime? date, bool skipState);
        bool IsCached();
    }

    public interface IInterfaceFileSource {
        string BuildDirectory { get; }
        System.IO.Stream Load(string fileName);
        IEnumerable<string> GetManifest();
        IEnumerable<string> GetMiscFiles();
    }

    public interface IMenuItem {
        /// <summary>
        /// Seven nullable permission values, split by read or write and by single, multi or admin
        /// scope, sit beside the general Permission.
        /// </summary>
        long? Permission { get; set; }
        long? SingleReadPermission { get; set; }
        long? MultiReadPermission { get; set; }
        long? AdminReadPermission { get; set; }
        long? SingleWritePermission { get; set; }
        long? MultiWritePermission { get; set; }
        long? AdminWritePermission { get; set; }

        bool? SysAdminOnly { get; set; }
        bool? Emphasize { get; set; }
        /// <summary>
        /// Nullable, so an item may set neither Any nor All.
        /// </summary>
        PermissionsMode? PermissionsMode { get; set; }
        int OrderNo { get; set; }
        /// <summary>
        /// Children holds further IMenuItem values, so items nest into a tree of any depth.
        /// </summary>
        ICollection<IMenuItem> Children { get; set; }
        string Path { get; set; }
        string UiClasses { get; set; }
        string IconVal { get; set; }
        string IconImage { get; set; }
        string Name { get; set; }
        string CustomAttributes { get; set; }
        string ClientDisplayAction { get; set; }
        string AdditionalText { get; set; }
        bool Disabled { get; set; }
    }

    public enum PermissionsMode {
        Any,
        All
    }

    public interface IMenuSource {
        Task<IEnumerable<IMenuItem>> List();
        /// <summary>
        /// A menu item is looked up by a file id, while List takes no arguments.
        /// </summary>
        Task<IMenuItem> Get(long fileId);
    }

    public interface ISchool {
        long Id { get; set; }
        string Name { get; set; }
    }

    public interface ISchoolSource {
        Task<ISchool> CurrentSchool();
    }

    public interface IUser {
        long UserID { get; set; }
        string Username { get; set; }
        string EncryptionKey { get; set; }
    }
    public interface IUserSource {
        Task<IUser> CurrentUser();
    }

    /// <summary>
    /// All five members carry ServerOnly, and every method except IsPeriodicCheck takes a context
    /// id and an optional date.
    /// </summary>
    public interface IStatusService {

        [ServerOnly]
        bool IsPeriodicCheck();

        [ServerOnly]
        Task Initialize(long contextId, DateTime? date);

        [ServerOnly]
        Task<bool> StateChanged(long contextId, DateTime? date);

        [ServerOnly]
        Task<Object> StateChangeData(long contextId, DateTime? date);

        [ServerOnly]
        Task Finalize(long contextId, DateTime? date);


    }

    public interface IServiceProtectionConfig {        
        bool ProtectFile { get; }
        bool ProtectDate { get; }
        /// <summary>
        /// Both path lists are plain string arrays alongside the two protection flags.
        /// </summary>
        string[] AllowedPaths { get; }
        string[] AllowedSubPaths { get; }
    }

    public interface ISpreadsheetImport {
        /// <summary>
        /// The rows come in as a DataTable together with a type string and the file id they belong
        /// to.
        /// </summary>
        Task<ISpreadsheetImportResult> ImportType(long fileId, string type, DataTable data);
    }

    public interface IUserSpreadsheetmport {
        /// <summary>
        /// Unlike ISpreadsheetImport, user import takes no file id.
        /// </summary>
        Task<ISpreadsheetImportResult> ImportUsers(string type, DataTable import);
    }

    public interface ILogInfo {
        IEnumerable<int> GetLogTypes();
    }

    public interface IPDFRendererClientBase {
        void ConfigureBasePath(string baseAddress);
    }

    public interface IMapperConfig {
        /// <summary>
        /// Implementers receive the AutoMapper configuration expression so they can register their
        /// own maps on it.
        /// </summary>
        void AddMaps(global::AutoMapper.IMapperConfigurationExpression cfg);
    }

    public interface INgApp {
        string[] GetAppAddIns();
    }

    public interface ISessionInitialiser {
        Task<IEnumerable<Claim>> InitialiseSession();
    }

    public interface IRateLimitRuleLoader {
        /// <summary>
        /// Tiers come back as a string-to-string dictionary.
        /// </summary>
        IDictionary<string, string> GetClientTiers();
    }

    public interface ISettingsProvider {
        void ConfigureProvider(Microsoft.Extensions.Configuration.IConfiguration configuration);
    }

    public interface ITypedConfigurationSource<T> : IConfigurationSource {
        /// <summary>
        /// The typed configuration is fetched per ASP.NET Core session, file id and optional date.
        /// </summary>
        Task<IConfiguration<T>> GetTypedConfiguration(Microsoft.AspNetCore.Http.ISession session, long fileId, DateTime? date);
    }
}
