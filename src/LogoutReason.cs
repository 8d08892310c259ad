/*
 * Reasons a user session ends, from user action to account expiry.
 */
namespace CalmeRel
{
    /// <summary>
    /// Logout reason.
    /// </summary>
    public enum LogoutReason
    {
        UserAction,

        MultiLoginExceeded,

        WrongUsernamePassword,

        AccountExpired
    }
}
