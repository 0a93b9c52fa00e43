// Small replacement of Lidgren.Network: the status of a peer's socket and thread.
namespace Lidgren.Network
{
    public enum NetPeerStatus
    {
        NotRunning = 0,
        Starting = 1,
        Running = 2,
        ShutdownRequested = 3,
    }
}
