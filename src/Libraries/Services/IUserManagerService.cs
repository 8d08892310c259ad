/*
 * Holds the current Account, which Sync takes in and ClearAccount clears. It exposes DaysLeft and
 * RemainingSubscriptionPercentage as ints, and DaysLeftUpdated carries an int day count.
 */
using CalmeRel.Models;
using CalmeRel.Models.API;

using System;

namespace CalmeRel.Libraries.Services
{
    public interface IUserManagerService
    {
        Account Account { get; }
        void ReInitialize();
        event Action<int> DaysLeftUpdated;

        int RemainingSubscriptionPercentage { get; }
        int DaysLeft { get; }

        void Sync(Account account);
        string GetUsername();
        void ClearAccount();
    }
}
