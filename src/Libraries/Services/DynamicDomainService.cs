/*
 * Wraps an IFlurlService stored by its constructor, with a System.Threading timer and a
 * cancellation token source as further state.
 */
using CalmeRel.Services;
using System.Threading;

namespace CalmeRel.Libraries.Services
{
    public class DynamicDomainService
    {
        private Timer _timer;
        private CancellationTokenSource _cancellationTokenSource;
        private readonly IFlurlService _flurlService;

        public DynamicDomainService(IFlurlService flurlService)
        {
            _flurlService = flurlService;
        }
    }
}
