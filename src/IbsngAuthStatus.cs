/*
 * Authentication results with explicit values; AuthServerError is declared first but numbered 5,
 * after ExceededMultiLogin.
 */
namespace CalmeRel
{
    /// <summary>
    /// Authentication status.
    /// </summary>
    public enum IbsngAuthStatus
    {
        AuthServerError = 5,

        OK = 0,

        FirstUse = 1,

        Wrong = 2,

        Expired = 3,

        ExceededMultiLogin = 4
    }
}
