/*
 * Kinds of dialog: warning, server error, internet error, premium account and flash message.
 */
namespace CalmeRel
{
    public enum DialogTypes
    {
        Warning,

        ServerError,

        InternetError,

        PremiumAccount,

        FlashMessage
    }
}
