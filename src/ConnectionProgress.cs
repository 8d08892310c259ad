/*
 * Connection lifecycle stages; TrojanService sets Disconnecting before tearing down.
 */
namespace CalmeRel
{
    public enum ConnectionProgress
    {
        Connected,

        Connecting,

        Disconnecting,

        Disconnected,

        Canceling,

        Canceled
    }
}
