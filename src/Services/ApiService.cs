using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CalmeRel.Libraries;
using CalmeRel.Models;
using CalmeRel.Models.API;
using CalmeRel.Repositories;
using CalmeRel.Utils;
using Flurl;
using Flurl.Util;
using Newtonsoft.Json;

namespace CalmeRel.Services
{
    /// <summary>
    /// Encrypted API calls. The endpoint is settled on the first call, and again whenever it stops
    /// answering: the stored endpoints are tried first, then the backup endpoints of the settings,
    /// then the endpoint finder; the first that answers is kept and stored.
    /// </summary>
    public class ApiService : IApiService
    {
        private readonly IFlurlService _flurlService;
        private readonly IEndpointRepository _endpointRepository;
        private readonly IEndpointFinder _endpointFinder;

        public ApiEndpoint FinalApiEndpoint { get; private set; }

        public ApiService(IFlurlService flurlService, IEndpointRepository endpointRepository, IEndpointFinder endpointFinder)
        {
            _flurlService = flurlService;
            _endpointRepository = endpointRepository;
            _endpointFinder = endpointFinder;
        }

        /// <summary>
        /// The body goes out as the JSON of data encrypted under the API key, and the reply is
        /// decrypted the same way before it is read as T.
        /// </summary>
        public async Task<ApiResponse<T>> PostSecureAsync<T>(string urlSegments, object data, INameValueList<string> headers = null, TimeSpan? timeOut = null, CancellationToken ct = default)
        {
            var body = DataProtection.EncryptAes(JsonConvert.SerializeObject(data), Config.ApiKey);
            var reply = await SendAsync(urlSegments, body, headers, timeOut, ct);

            var response = new ApiResponse<T>
            {
                Endpoint = reply.Endpoint,
                StatusCode = reply.StatusCode,
                IsCanceled = reply.IsCanceled,
                Error = reply.Error
            };
            if (reply.Error != null)
                return response;

            try
            {
                response.Result = JsonConvert.DeserializeObject<T>(DataProtection.DecryptAes(reply.Result, Config.ApiKey));
            }
            catch (Exception ex)
            {
                response.Error = ex;
            }
            return response;
        }

        private async Task<ApiResponse<string>> SendAsync(string urlSegments, string body, INameValueList<string> headers, TimeSpan? timeOut, CancellationToken ct)
        {
            var candidates = new List<ApiEndpoint>();
            if (FinalApiEndpoint != null)
                candidates.Add(FinalApiEndpoint);
            candidates.AddRange(_endpointRepository.All());
            candidates.AddRange(Config.BackupApiEndpoints);

            // The reply names the endpoint it came from, without the segments.
            async Task<ApiResponse<string>> PostToAsync(ApiEndpoint endpoint)
            {
                var endpointReply = await _flurlService.PostSecureAsync<string>(Url.Combine(endpoint.Url, urlSegments), body, headers, timeOut, ct);
                endpointReply.Endpoint = endpoint.Url;
                return endpointReply;
            }

            ApiResponse<string> reply = null;
            foreach (var endpoint in candidates.GroupBy(e => e.Url).Select(g => g.First()))
            {
                reply = await PostToAsync(endpoint);
                if (Answered(reply))
                    return Keep(endpoint, reply);
                if (reply.IsCanceled)
                    return reply;
            }

            // With no sheet key set there is no sheet to ask.
            if (Config.SpreadsheetKey.IsNullOrEmpty())
                return reply ?? new ApiResponse<string> { Error = new InvalidOperationException("No API endpoint is set.") };

            try
            {
                var found = await _endpointFinder.GetAsync(CancellationTokenSource.CreateLinkedTokenSource(ct));
                var foundReply = await PostToAsync(found);
                return Answered(foundReply) ? Keep(found, foundReply) : foundReply;
            }
            catch (Exception ex)
            {
                // The endpoints that were tried tell more than the finder's own failure.
                return reply ?? new ApiResponse<string> { Error = ex };
            }
        }

        /// <summary>
        /// Any HTTP reply, an error status too, means the server is there.
        /// </summary>
        private static bool Answered(ApiResponse<string> reply) => reply.Error == null || reply.StatusCode.HasValue;

        private ApiResponse<string> Keep(ApiEndpoint endpoint, ApiResponse<string> reply)
        {
            if (FinalApiEndpoint?.Url != endpoint.Url)
            {
                FinalApiEndpoint = endpoint;
                _endpointRepository.Sync(endpoint);
            }
            return reply;
        }
    }
}
