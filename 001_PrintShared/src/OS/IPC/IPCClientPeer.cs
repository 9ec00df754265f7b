using Print.Shared.Common.Serialization;

namespace Print.Shared.OS.IPC
{
    /// <summary>
    /// Client end of the named pipe to the local service.
    /// </summary>
    public sealed class IPCClientPeer
    {
        public IPCClientPeer(string pipeName, IPCMessageFactoryImpl factory)
        {
        }

        public bool IsConnected { get; private set; }

        public void Connect()
        {
        }

        public void Disconnect()
        {
        }

        public bool Write(ISerializable message)
        {
            return false;
        }
    }
}
