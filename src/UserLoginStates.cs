/*
 * Whether the user is currently logged in or logged out.
 */
namespace CalmeRel
{
    public enum UserLoginStates
    {
        LoggedIn,

        LoggedOut
    }
}
