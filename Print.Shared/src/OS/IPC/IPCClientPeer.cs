/*
 * Sends messages one way to the local service over a named pipe on this machine. Connect must
 * succeed before Write is used. Each Write sends one UTF-8 line made of the message's name, a
 * space and its JSON, then flushes at once. All state sits under one lock, so calls from different
 * threads don't overlap. A failed write drops the connection, so a later Connect starts afresh.
 */
using System;
using System.IO;
using System.IO.Pipes;
using System.Text;
using Print.Shared.Common.Serialization;
using Print.Shared.Log;

namespace Print.Shared.OS.IPC
{
    /// <summary>
    /// Client end of the named pipe to the local service: one line "name json" per message.
    /// </summary>
    public sealed class IPCClientPeer
    {
        private const int ConnectTimeoutMs = 500;

        private readonly object mLock = new object();
        private readonly string mPipeName;
        private readonly IPCMessageFactoryImpl mFactory;
        private NamedPipeClientStream mStream;
        private StreamWriter mWriter;

        public IPCClientPeer(string pipeName, IPCMessageFactoryImpl factory)
        {
            mPipeName = pipeName;
            mFactory = factory;
        }

        public bool IsConnected
        {
            get { lock (mLock) return mStream != null && mStream.IsConnected; }
        }

        /// <summary>
        /// Connects, waiting at most ConnectTimeoutMs; IsConnected tells whether it did.
        /// </summary>
        public void Connect()
        {
            lock (mLock)
            {
                // Any earlier pipe is closed first, so calling Connect again reconnects instead of
                // keeping two streams.
                Disconnect();
                var stream = new NamedPipeClientStream(".", mPipeName, PipeDirection.Out);
                try
                {
                    stream.Connect(ConnectTimeoutMs);
                }
                catch (Exception ex) when (ex is TimeoutException || ex is IOException)
                {
                    stream.Dispose();
                    return;
                }
                mStream = stream;
                // UTF8Encoding(false) writes no byte order mark, so the first line starts directly
                // with the message name.
                mWriter = new StreamWriter(stream, new UTF8Encoding(false));
            }
        }

        public void Disconnect()
        {
            lock (mLock)
            {
                try
                {
                    // Disposing the writer flushes it, which can throw on a broken pipe. That
                    // error is ignored so the stream is still disposed and both fields are
                    // cleared.
                    mWriter?.Dispose();
                }
                catch (IOException)
                {
                }
                mStream?.Dispose();
                mWriter = null;
                mStream = null;
            }
        }

        /// <summary>
        /// Writes the message's line; false when not connected or the pipe has gone.
        /// </summary>
        public bool Write(ISerializable message)
        {
            lock (mLock)
            {
                var name = mFactory.GetName(message);
                // IsConnected takes the same lock again; this works because Monitor locks are
                // re-entrant.
                if (!IsConnected)
                {
                    Logger.Instance.Warn("Failed to write", name, "to pipe", mPipeName, "not connected");
                    return false;
                }

                try
                {
                    mWriter.WriteLine(name + " " + message.Serialize());
                    mWriter.Flush();
                    return true;
                }
                catch (IOException ex)
                {
                    Logger.Instance.Warn("Failed to write", name, "to pipe", mPipeName, ex.Message);
                    // Dropping the broken pipe makes IsConnected false, so later writes fail fast
                    // until Connect succeeds.
                    Disconnect();
                    return false;
                }
            }
        }
    }
}
