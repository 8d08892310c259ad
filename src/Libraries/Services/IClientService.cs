/*
 * Declares a client session. SetCredentials takes a username and password, and
 * AuthenticateAndFetchDataAsync returns an ApiResponse wrapping an ApiRootObject. Per-type events
 * report changes to plans, links, servers, services, messages, flash messages and software
 * updates. UserLoginState, OnLoggedIn and OnLoggedOut expose the login state.
 */
using CalmeRel.Libraries.Models.API;
using CalmeRel.Models;
using CalmeRel.Models.API;
using System;
using System.Threading.Tasks;

namespace CalmeRel.Libraries.Services
{
    public interface IClientService
    {
        void SetCredentials(string username, string password);
        Task<ApiResponse<ApiRootObject>> AuthenticateAndFetchDataAsync();
        event Action<Plan> OnPlanChanged;
        event Action<Link> OnLinkChanged;
        event Action<IServer> OnServerChanged;
        event Action<ServiceInfo> OnServiceChanged;
        event Action<Message> OnMessageReceived;
        event Action<Message> OnFlashMessageReceived;
        event Action<SoftwareUpdate> OnSoftwareUpdateChanged;


        /// <summary>
        /// The LogoutReason parameter defaults to UserAction when a caller passes none.
        /// OnLoggedOut's signature pairs an Account with a LogoutReason.
        /// </summary>
        Task LogoutAsync(LogoutReason logoutReason=LogoutReason.UserAction);
        Task StopAndDisposeConnectionAsync();
        event Action OnLoggedIn;
        event Action<Account, LogoutReason> OnLoggedOut;
        UserLoginStates UserLoginState { get; }

    }
}
