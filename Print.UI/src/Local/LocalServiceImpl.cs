/*
 * Sends lifecycle messages to a local process over a named pipe, creating and connecting one IPC
 * client lazily and sharing it under mLock. The start-up notice is written synchronously, while
 * exit and update notices go through the thread pool. Stop disconnects and drops the client, so a
 * later write builds a new one.
 */
using Print.Shared.Common.Generics;
using Print.Shared.Common.Serialization;
using Print.Shared.Common.Serialization.Json;
using Print.Shared.Config;
using Print.Shared.Log;
using Print.Shared.OS.IPC;
using Print.Shared.OS.IPC.Messages;
using Print.Shared.Threading;
using System;

namespace Print.UI.Services.Local
{
  public sealed class LocalServiceImpl : BaseClientService<LocalServiceImpl>, ILocalService
  {
    #region Private members
    private IPCClientPeer mClient;
    private readonly object mLock = new object();
    #endregion

    private class DummyLocalRequest : JsonSerializable<DummyLocalRequest>
    {
      #region JsonSerializable impl
      protected override void onDeserialize(DummyLocalRequest result)
      {
      }
      #endregion
    }

    public bool IsConnected
    {
      get
      {
        try
        {
          // Probes the pipe by sending an empty request; a false result or an exception both count
          // as not connected.
          return write(new DummyLocalRequest());
        }
        catch
        {
          return false;
        }
      }
    }
    public void OnAppStarted(int pid)
    {
      write(new AppStartedMessage { Pid = pid });
    }

    public void OnAppExited()
    {
      // Returns at once; the write runs later on a pool thread and its result is discarded.
      writeAsync(new AppExitedMessage());
    }

    public void OnUpdatesReceived(string path)
    {
      writeAsync(new UpdatesReceivedMessage { Path = path });
    }

    protected override void onStop()
    {
      base.onStop();

      lock (mLock)
      {
        mClient?.Disconnect();
        mClient = null;
      }
    }

    private void writeAsync(ISerializable message)
    {
      ThreadExecutor.ExecuteOnPool(() =>
        {
          write(message);
        });
    }

    private bool write(ISerializable message)
    {
      try
      {
        // The lock keeps concurrent pool writes from creating two clients or interleaving messages
        // on the one pipe.
        lock (mLock)
        {
          if(mClient == null)
            mClient = new IPCClientPeer(StaticConfig.PipeName, new IPCMessageFactoryImpl());
          if(!mClient.IsConnected)
            mClient.Connect();

          return mClient.Write(message);
        }
      }
      catch(Exception ex)
      {
        Logger.Instance.Warn("Failed to write message to pipe", ex);
        // Any failure, whether creating, connecting or writing, is logged and reported as false.
        return false;
      }
    }
  }
}
