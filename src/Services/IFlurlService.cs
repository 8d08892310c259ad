/*
 * Wraps HTTP calls built on Flurl. PostSecureAsync posts data to a full URL and returns an
 * ApiResponse<T>, and GetStringAsync takes a body object and returns a string. Both accept an
 * optional timeout and a CancellationToken.
 */
using CalmeRel.Libraries.Wrappers;
using CalmeRel.Models.API;
using Flurl.Util;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace CalmeRel.Services
{
    public interface IFlurlService
    {
        Task<ApiResponse<T>> PostSecureAsync<T>(string url, object data, INameValueList<string> headers = null, TimeSpan? timeOut = null, CancellationToken ct = default);
        Task<string> GetStringAsync(string url, object body, TimeSpan? timeOut = null, CancellationToken ct = default);
    }
}
