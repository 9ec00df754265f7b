using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Print.Shared.Config;

namespace Print.Tests
{
  /// <summary>
  /// Runs the print server's stand-in (stubs/PrintServer, built beside the tests) on a free port of 127.0.0.1.
  /// </summary>
  public sealed class PrintServerFixture : IDisposable
  {
    private static readonly string mBinDir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "..", "..",
      "stubs", "PrintServer", "bin", new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory).Parent.Name, "net48");
    private readonly StringBuilder mOutput = new StringBuilder();
    private Process mProcess;

    /// <summary>http://127.0.0.1:port, kept after Stop (then nothing answers there).</summary>
    public string BaseUrl { get; private set; }

    /// <summary>What the stand-in printed so far, one line per request.</summary>
    public string Output { get { lock (mOutput) return mOutput.ToString(); } }

    /// <summary>Copies the shipped data file and its update package into a new temp folder; gives the data file's path.</summary>
    public static string CopyDataFile()
    {
      var dir = Path.Combine(Path.GetTempPath(), "printserver-" + Guid.NewGuid().ToString("N"));
      Directory.CreateDirectory(dir);
      foreach (var name in new[] { "server-data.json", "update.pkg" })
        File.Copy(Path.Combine(mBinDir, name), Path.Combine(dir, name));
      return Path.Combine(dir, "server-data.json");
    }

    /// <summary>Starts the stand-in with the data file and waits until it listens; gives BaseUrl.</summary>
    public string Start(string dataFile)
    {
      var probe = new TcpListener(IPAddress.Loopback, 0);
      probe.Start();
      var port = ((IPEndPoint)probe.LocalEndpoint).Port;
      probe.Stop();
      BaseUrl = "http://127.0.0.1:" + port;
      mProcess = new Process
      {
        StartInfo = new ProcessStartInfo("mono", string.Format("\"{0}\" {1} \"{2}\"",
          Path.GetFullPath(Path.Combine(mBinDir, "PrintServer.exe")), port, dataFile))
        { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true }
      };
      mProcess.OutputDataReceived += (s, e) => { lock (mOutput) mOutput.AppendLine(e.Data); };
      mProcess.ErrorDataReceived += (s, e) => { lock (mOutput) mOutput.AppendLine(e.Data); };
      mProcess.Start();
      mProcess.BeginOutputReadLine();
      mProcess.BeginErrorReadLine();
      for (var i = 0; i < 300 && !Output.Contains("listening"); i++)
      {
        if (mProcess.HasExited)
          break;
        Thread.Sleep(50);
      }
      if (!Output.Contains("listening"))
      {
        Stop();
        throw new InvalidOperationException("PrintServer did not start: " + Output);
      }
      return BaseUrl;
    }

    /// <summary>Points DevConfig.Instance.Default at the stand-in, and saves it to path when one is given.</summary>
    public void WriteDevConfig(string path = null)
    {
      var config = DevConfig.Instance.Default;
      config.ProtoApiUrl = BaseUrl + "/api";
      config.CardInApiUrl = BaseUrl + "/card/in";
      config.CardOutApiUrl = BaseUrl + "/card/out";
      config.UpdateApiUrl = BaseUrl + "/updates";
      if (path != null)
        config.SaveTo(path);
    }

    /// <summary>Kills the stand-in.</summary>
    public void Stop()
    {
      if (mProcess == null)
        return;
      if (!mProcess.HasExited)
        mProcess.Kill();
      mProcess.WaitForExit(5000);
      mProcess.Dispose();
      mProcess = null;
    }

    public void Dispose()
    {
      Stop();
    }
  }
}
