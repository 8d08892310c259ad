using CalmeRel.Libraries.Models.API;
using CalmeRel.Models.API;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace CalmeRel.Controllers
{
    /// <summary>
    /// Every call returns ApiResponse. Callers check Error before Result. All calls except
    /// authentication take an optional CancellationToken.
    /// </summary>
    public interface IApiController
    {
        /// <summary>
        /// lastSyncDateTime defaults to null when no earlier sync time is given.
        /// </summary>
        Task<ApiResponse<ApiRootObject>> AuthenticateAndFetchDataAsync(
            string username,
            string password, 
            DateTime? lastSyncDateTime = null);

        Task<ApiResponse<CaptchaSession>> RequestCaptchaAsync(CancellationToken ct = default(CancellationToken));

        Task<ApiResponse<TestAccount>> RequestTestAccountAsync(
            int captchaId,
            string code,
            CancellationToken ct = default(CancellationToken));

        /// <summary>
        /// Requests the api controller to get list of active sessions of the user.
        /// Useful when <see cref="LogoutReason.MultiLoginExceeded"/> occurs.
        /// </summary>
        /// <param name="username">Username of the user.</param>
        /// <param name="ct">Control Cancellation.</param>
        /// <returns>List of active sessions of on action for the user.</returns>
        Task<ApiResponse<List<ActiveSession>>> GetActiveSessionsAsync(
            string username,
            CancellationToken ct = default(CancellationToken));

        /// <summary>
        /// Requests the api controller to terminate the active session.
        /// Useful when <see cref="LogoutReason.MultiLoginExceeded"/> occurs.
        /// </summary>
        /// <param name="sessionId">Session Id identifier that is desired to be terminated.</param>
        /// <param name="ct">Control Cancellation.</param>
        Task<ApiResponse<ApiRootObject>> Terminate(string sessionId, CancellationToken ct = default(CancellationToken));
    }
}
