using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Threading;
using Print.Shared.Common.Injection;
using Print.Shared.Common.Serialization;
using Print.Shared.Config;
using Print.Shared.OS.IPC;
using Print.Shared.OS.IPC.Messages;
using Print.UI;
using Print.UI.Services.Local;
using Xunit;

namespace Print.Tests
{
  /// <summary>
  /// A pipe server on StaticConfig.PipeName that parses the lines of one client with the factory.
  /// </summary>
  internal sealed class TestPipeServer : IDisposable
  {
    private readonly NamedPipeServerStream mServer = new NamedPipeServerStream(StaticConfig.PipeName, PipeDirection.In);
    private readonly BlockingCollection<ISerializable> mMessages = new BlockingCollection<ISerializable>();

    public TestPipeServer()
    {
      var factory = new IPCMessageFactoryImpl();
      new Thread(() =>
      {
        try
        {
          mServer.WaitForConnection();
          var reader = new StreamReader(mServer);
          string line;
          while ((line = reader.ReadLine()) != null)
          {
            var message = factory.Parse(line);
            if (message != null)
              mMessages.Add(message);
          }
        }
        catch (Exception)
        {
        }
      }) { IsBackground = true }.Start();
    }

    public T Next<T>() where T : class, ISerializable
    {
      ISerializable message;
      Assert.True(mMessages.TryTake(out message, TimeSpan.FromSeconds(10)), "no message on the pipe");
      return Assert.IsType<T>(message);
    }

    public void Dispose()
    {
      mServer.Dispose();
    }
  }

  public class LocalServiceTests
  {
    [Fact]
    public void EachMessageReachesThePipeServerAndReadsBackEqual()
    {
      Program.Register();
      var local = CompositionRoot.Get<ILocalService>();
      using (var server = new TestPipeServer())
      {
        local.Start();
        local.OnAppStarted(4242);
        Assert.Equal(4242, server.Next<AppStartedMessage>().Pid);
        local.OnUpdatesReceived("/tmp/update.pkg");
        Assert.Equal("/tmp/update.pkg", server.Next<UpdatesReceivedMessage>().Path);
        local.OnAppExited();
        server.Next<AppExitedMessage>();
        Assert.True(local.IsConnected);
        local.Stop();
      }
    }

    [Fact]
    public void WithoutAServerNothingIsConnectedAndNothingThrows()
    {
      Program.Register();
      var local = CompositionRoot.Get<ILocalService>();
      var watch = Stopwatch.StartNew();
      Assert.False(local.IsConnected);
      local.OnAppStarted(1);
      Assert.False(local.IsConnected);
      Assert.True(watch.Elapsed < TimeSpan.FromSeconds(5));
    }
  }
}
