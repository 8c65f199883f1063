/*
 * Contract for a file-scoped request that takes T, returns U and can be cancelled.
 */
using System.Threading;
using System.Threading.Tasks;

namespace ZenvaFen.Dependency
{
    public interface IDeferredRequest<T, U>
    {
        Task<U> MakeRequest(long fileId, T data, CancellationTokenSource cts);
    }
}
