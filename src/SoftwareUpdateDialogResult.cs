/*
 * Outcome of the software update dialog; NotSet is the default value.
 */
namespace CalmeRel
{
    public enum SoftwareUpdateDialogResult
    {
        NotSet,

        Success,

        Canceled,

        ErrorOccurred
    }
}
