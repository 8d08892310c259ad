using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CalmeRel.Controllers;
using CalmeRel.Libraries;
using CalmeRel.Models;
using CalmeRel.Models.API;
using CalmeRel.Repositories;
using CalmeRel.Services;
using Newtonsoft.Json.Linq;
using Xunit;

namespace CalmeRel.Tests
{
    public class ApiTests : IClassFixture<ApiServerFixture>, IDisposable
    {
        private readonly ApiServerFixture _server;
        /// <summary>
        /// Read when the instance is built, before the constructor overwrites the static list, so
        /// Dispose can put the list back.
        /// </summary>
        private readonly List<ApiEndpoint> _settingsEndpoints = Config.BackupApiEndpoints;
        private readonly TestServices _services;

        public ApiTests(ApiServerFixture server)
        {
            _server = server;
            Config.BackupApiEndpoints = new List<ApiEndpoint> { new ApiEndpoint(server.Url) };
            _services = new TestServices();
        }

        public void Dispose()
        {
            Config.BackupApiEndpoints = _settingsEndpoints;
            _services.Dispose();
        }

        /// <summary>
        /// CaptchaSession carries a WPF image, which Mono can't load, so the captcha is asked for
        /// with the request of ApiController.RequestCaptchaAsync and read as plain JSON.
        /// </summary>
        private async Task<int> RequestCaptchaAsync()
        {
            // The Id in the reply is the captcha id that the fixture later looks up in the
            // server's log.
            var captcha = await _services.Get<IApiService>().PostSecureAsync<JObject>("v1/windows/requestCaptcha", new { deviceId = Config.DeviceId.ToString() });
            Assert.Null(captcha.Error);
            return (int)captcha.Result["Id"];
        }

        [Fact]
        public async Task TestAccountIsGivenForTheDrawnCaptchaCode()
        {
            var api = _services.Get<IApiController>();

            var captchaId = await RequestCaptchaAsync();

            // The code comes from the server's own log, so the call succeeds only if the server
            // accepts the code it drew.
            var testAccount = await api.RequestTestAccountAsync(captchaId, _server.CaptchaCode(captchaId));
            Assert.Null(testAccount.Error);
            Assert.Equal(TestAccountStatus.OK, testAccount.Result.Status);
            Assert.False(string.IsNullOrEmpty(testAccount.Result.Account.Username));

            // The endpoint that answered is kept for the next calls and stored.
            Assert.Equal(_server.Url, _services.Get<IApiService>().FinalApiEndpoint.Url);
            Assert.Equal(_server.Url, _services.Get<IEndpointRepository>().All().Single().Url);
        }

        [Fact]
        public async Task SignedInSessionIsListedAndTerminated()
        {
            // The sign-in body of ApiController.AuthenticateAndFetchDataAsync, whose culture comes
            // from the WPF language dictionaries.
            var signIn = await _services.Get<IApiService>().PostSecureAsync<ApiRootObject>("v1/windows", new
            {
                username = "demo",
                password = "demo123",
                deviceId = Config.DeviceId.ToString(),
                deviceOs = "Tests",
                protocol = 1,
                culture = "en-US",
                version = "1.0.0",
                lastSyncDateTime = (DateTime?)null
            });
            Assert.Null(signIn.Error);
            Assert.Contains(signIn.Result.Account.Status, new[] { IbsngAuthStatus.OK, IbsngAuthStatus.FirstUse });
            Assert.All(signIn.Result.Servers.OpenVPN, server => Assert.IsType<OpenVPN.Server>(server));
            Assert.NotNull(signIn.Result.SoftwareUpdate.Version);

            var api = _services.Get<IApiController>();
            var sessions = await api.GetActiveSessionsAsync("demo");
            // The sign-in above sent deviceOs "Tests", which picks out its session among the demo
            // account's active sessions. Single fails if there are zero such sessions or more than
            // one.
            var session = sessions.Result.Single(s => s.OperatingSystem == "Tests");

            var terminated = await api.Terminate(session.Id.ToString());
            Assert.Null(terminated.Error);
            // Lists the sessions again to check that the terminated id is gone from the server's
            // list.
            Assert.DoesNotContain((await api.GetActiveSessionsAsync("demo")).Result, s => s.Id == session.Id);
        }

        [Fact]
        public async Task UnreachableServerGivesAnErrorInTheResponse()
        {
            // A port just released by FreePort normally has no listener, so the only endpoint
            // refuses the connection. Dispose still restores the saved list afterwards.
            Config.BackupApiEndpoints = new List<ApiEndpoint> { new ApiEndpoint($"http://127.0.0.1:{ApiServerFixture.FreePort()}/") };

            var sessions = await _services.Get<IApiController>().GetActiveSessionsAsync("demo");

            // The controller reports the failure in Error instead of throwing. Because no endpoint
            // answered, FinalApiEndpoint stays null.
            Assert.NotNull(sessions.Error);
            Assert.Null(sessions.Result);
            Assert.False(sessions.IsSuccess);
            Assert.Null(_services.Get<IApiService>().FinalApiEndpoint);
        }
    }
}
