/*
 * Posts data to URL segments, rather than the full URL that IFlurlService takes, and returns an
 * ApiResponse<T>. Headers, timeout and cancellation are optional. FinalApiEndpoint exposes an
 * ApiEndpoint.
 */
using CalmeRel.Models;
using CalmeRel.Models.API;

using Flurl.Http;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace CalmeRel.Services
{
    public interface IApiService
    {
        Task<ApiResponse<T>> PostSecureAsync<T>(string urlSegments, object data, Flurl.Util.INameValueList<string> headers = null, TimeSpan? timeOut = null, CancellationToken ct = default);
        ApiEndpoint FinalApiEndpoint { get; }
    }
}
