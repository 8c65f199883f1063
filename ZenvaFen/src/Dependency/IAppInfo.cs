/*
 * Describes an app: its display names, assembly, version, cookie name, and flags for file-based,
 * date-based and server-cache behaviour.
 */
namespace ZenvaFen.Dependency
{
    public interface IAppInfo
    {
        string FriendlyName { get; }
        string Description { get; }
        string NgAppName { get; }
        string SharedCookieName { get; }
        string AssemblyName { get; }
        string Version { get; }
        bool IsFileBased { get; }
        bool IsSingleFileBased { get; }
        bool IsDateBased { get; }
        bool NoServerCache { get; }
    }
}
