/*
 * Resolves an ApiEndpoint asynchronously. It takes a CancellationTokenSource, which, unlike a bare
 * token, also lets the callee trigger cancellation.
 */
using System.Threading;
using System.Threading.Tasks;

namespace CalmeRel.Models
{
    public interface IEndpointFinder
    {
        Task<ApiEndpoint> GetAsync(CancellationTokenSource cts);
    }
}
