/*
 * Wraps the user repository and works out subscription figures. Sync and ClearAccount write to the
 * repository. ReInitialize reloads the account, derives plan length, days left and percentage
 * remaining from server time, and starts a dispatcher timer that runs until the next midnight.
 * GetUsername reads the "Username" entry that ClientService.LoggedIn puts in the memory cache.
 */
using CalmeRel.Models;
using CalmeRel.Models.API;
using CalmeRel.Repositories;
using Microsoft.Extensions.Caching.Memory;
using System;
using System.Timers;
using System.Windows.Threading;

namespace CalmeRel.Libraries.Services
{
    public class UserManagerService : IUserManagerService
    {
        private readonly IUserRepository _userRepository;
        private readonly IMemoryCache _memoryCache;
        private DispatcherTimer _timer;

        public event Action<int> DaysLeftUpdated;

        public Account Account { get; private set; }
        public int DaysLeft { get; private set; }
        public int PlanDays { get; private set; }
        public string Username { get; private set; }
        public int RemainingSubscriptionPercentage { get; private set; }

        public UserManagerService(IUserRepository userRepository, IMemoryCache memoryCache)
        {
            _userRepository = userRepository;
            _memoryCache = memoryCache;
        }

        public void Sync(Account account)
        {
            _userRepository.Sync(account);
        }

        public void ClearAccount()
        {
            _userRepository.DeleteAll(false);
        }

        public string GetUsername() => _memoryCache.Get<string>("Username");

        /// <summary>
        /// The repository must return an account with ExpiryDate set. A GroupName not listed here
        /// leaves PlanDays at its previous value.
        /// </summary>
        public void ReInitialize()
        {
            Account = _userRepository.GetUserAccount();

            switch (Account.GroupName)
            {
                case "1m":
                    PlanDays = 30;
                    break;

                case "3m":
                    PlanDays = 90;
                    break;

                case "6m":
                    PlanDays = 180;
                    break;

                case "1y":
                    PlanDays = 365;
                    break;

                case "Test":
                    PlanDays = 3;
                    break;
            }

            var currentTime = ServerTime.DateTime;
            var expirationTime = Account.ExpiryDate.Value;
            // Partial days are cut off and past expiry gives 0, so 2.9 days left shows as 2.
            DaysLeft = (int)Math.Max(0, (expirationTime - currentTime).TotalDays);
            // For example, with GroupName "3m" and 45 days left, 100 × 45 / 90 gives 50.
            RemainingSubscriptionPercentage = (int)Math.Round((100 * DaysLeft) / (double)PlanDays);

            // The interval runs from now until the next midnight of server time, so at 18:30 it is
            // 5 h 30 min.
            var endOfDay = new DateTime(currentTime.Year, currentTime.Month, currentTime.Day, 0, 0, 0).AddDays(1);
            var timeSpan = endOfDay - currentTime;

            _timer = new DispatcherTimer();
            _timer.Interval = timeSpan;
            _timer.Tick += Timer_Tick;
            _timer.Start();
        }

        private void Timer_Tick(object sender, EventArgs e)
        {
        }
    }
}
