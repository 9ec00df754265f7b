namespace Print.Shared.OS.IPC
{
    /// <summary>
    /// A name for each message type, and the message for a name.
    /// </summary>
    public sealed class IPCMessageFactoryImpl
    {
    }
}
