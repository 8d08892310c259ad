using System;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Threading;
using System.Threading.Tasks;
using CalmeRel.Models.API;
using Flurl.Http;
using Flurl.Util;
using Newtonsoft.Json;

namespace CalmeRel.Services
{
    /// <summary>
    /// The HTTP layer: a time-out and cancellation on every request, and a missing network
    /// reported as NoInternetException.
    /// </summary>
    public class FlurlService : IFlurlService
    {
        private static readonly TimeSpan DefaultTimeOut = TimeSpan.FromSeconds(30);

        /// <summary>
        /// A string body is sent as it is, anything else as JSON; a string result is the raw reply
        /// text. Failures come back in the response's Error, with StatusCode when the server
        /// answered.
        /// </summary>
        public async Task<ApiResponse<T>> PostSecureAsync<T>(string url, object data, INameValueList<string> headers = null, TimeSpan? timeOut = null, CancellationToken ct = default)
        {
            var response = new ApiResponse<T> { Endpoint = url };
            try
            {
                var request = CreateRequest(url, headers, timeOut);
                var reply = await request.PostStringAsync(data as string ?? JsonConvert.SerializeObject(data), ct);
                response.StatusCode = reply.StatusCode;

                var text = await reply.GetStringAsync();
                response.Result = typeof(T) == typeof(string) ? (T)(object)text : JsonConvert.DeserializeObject<T>(text);
            }
            catch (OperationCanceledException ex) when (ct.IsCancellationRequested)
            {
                response.IsCanceled = true;
                response.Error = ex;
            }
            catch (FlurlHttpException ex)
            {
                response.StatusCode = ex.StatusCode;
                response.Error = ToNetworkError(ex);
            }
            return response;
        }

        public async Task<string> GetStringAsync(string url, object body, TimeSpan? timeOut = null, CancellationToken ct = default)
        {
            var request = CreateRequest(url, null, timeOut);
            try
            {
                if (body == null)
                    return await request.GetStringAsync(ct);
                return await request.SendJsonAsync(HttpMethod.Get, body, ct).ReceiveString();
            }
            catch (FlurlHttpException ex)
            {
                throw ToNetworkError(ex);
            }
        }

        private static IFlurlRequest CreateRequest(string url, INameValueList<string> headers, TimeSpan? timeOut)
        {
            var request = url.WithTimeout(timeOut ?? DefaultTimeOut);
            if (headers != null)
            {
                foreach (var (name, value) in headers)
                    request = request.WithHeader(name, value);
            }
            return request;
        }

        /// <summary>
        /// A request that got no reply while no network is up failed for want of a network.
        /// </summary>
        private static Exception ToNetworkError(FlurlHttpException ex)
        {
            if (ex.StatusCode == null && !NetworkInterface.GetIsNetworkAvailable())
                return new NoInternetException(ex);
            return ex;
        }
    }

    /// <summary>
    /// A request failed because no network connection is up.
    /// </summary>
    public class NoInternetException : Exception
    {
        public NoInternetException(Exception innerException) : base("No internet connection is available.", innerException)
        {
        }
    }
}
