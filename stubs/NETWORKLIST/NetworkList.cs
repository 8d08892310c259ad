// Stand-in for the Network List Manager COM interop types (NETWORKLIST, from netprofm.dll): a network
// that tells whether it is connected, and a connection on it. Plain interfaces, no COM binding.
namespace NETWORKLIST
{
    public interface INetwork
    {
        bool IsConnected { get; }
    }

    public interface INetworkConnection
    {
    }
}
