/*
 * Contract for releasing the cached data of a link id once it is stale.
 */
namespace ZenvaFen.Dependency
{
    public interface ICacheWatch
    {
        System.Threading.Tasks.Task ReleaseCacheIfStale(long linkId);
    }
}
