/*
 * Builds a small anonymous payload for each server call and posts it through the injected API
 * service to a path under "v1/windows", always with a 20-second timeout, returning the service's
 * typed response unchanged. The captcha, test-account and authentication calls carry the machine's
 * device id from Config; terminate and active-sessions send only the session id or username.
 * Authentication also reports the OS description, current UI culture and the running assembly's
 * version.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System;
using CalmeRel.Models.API;
using CalmeRel.Services;
using CalmeRel.Libraries;
using System.Reflection;

namespace CalmeRel.Controllers
{
    public class ApiController : IApiController
    {
        private readonly IApiService _apiService;

        public ApiController(IApiService apiService)
        {
            _apiService = apiService;
        }

        /// <summary>
        /// This call takes no cancellation token, so only the 20-second timeout bounds it. An
        /// optional last sync time is forwarded as given, including null.
        /// </summary>
        public async Task<ApiResponse<ApiRootObject>> AuthenticateAndFetchDataAsync(string username, string password, DateTime? lastSyncDateTime = null)
        {
            var data = new { username, password, deviceId = Config.DeviceId.ToString(), deviceOs = Config.GetOperatingSystemInfo(), protocol = 1, culture = LanguageManager.CurrentLanguage.Culture.Name, version = Assembly.GetExecutingAssembly().GetName().Version.ToString(), lastSyncDateTime };
            return await _apiService.PostSecureAsync<ApiRootObject>("v1/windows", data, timeOut: TimeSpan.FromSeconds(20));
        }

        public async Task<ApiResponse<CaptchaSession>> RequestCaptchaAsync(CancellationToken ct = default)
        {
            var data = new { deviceId = Config.DeviceId.ToString() };
            return await _apiService.PostSecureAsync<CaptchaSession>("v1/windows/requestCaptcha", data, null, TimeSpan.FromSeconds(20), ct);
        }

        public async Task<ApiResponse<Libraries.Models.API.TestAccount>> RequestTestAccountAsync(int captchaId, string code, CancellationToken ct = default)
        {
            // The captcha id travels as a string, not a number, next to the device id and the
            // user's answer.
            var data = new { captchaId = captchaId.ToString(), deviceId=Config.DeviceId.ToString(), code };
            return await _apiService.PostSecureAsync<Libraries.Models.API.TestAccount>("v1/windows/requestTestAccount", data, null, TimeSpan.FromSeconds(20), ct);
        }
        
        /// <summary>
        /// Only the session id is sent; the reply is read as the same root object that
        /// authentication returns.
        /// </summary>
        public async Task<ApiResponse<ApiRootObject>> Terminate(string sessionId, CancellationToken ct = default)
        {
            var data= new { sessionId };
            return await _apiService.PostSecureAsync<ApiRootObject>("v1/windows/terminate", data, null, TimeSpan.FromSeconds(20), ct);
        }

        public async Task<ApiResponse<List<ActiveSession>>> GetActiveSessionsAsync(string username, CancellationToken ct = default)
        {
            var data = new { username};
            return await _apiService.PostSecureAsync<List<ActiveSession>>("v1/windows/activeSessions", data, null, TimeSpan.FromSeconds(20), ct);
        }
    }
}
