/*
 * Wraps System.Diagnostics.Process to start, wait on, find and kill processes, and most methods
 * turn any exception into -1 or false rather than throwing. Elevated launches set the "runas"
 * verb. Restart runs a command line through a hidden cmd.exe script, then kills the current
 * process.
 */
using System.IO;
using System.Diagnostics;
using System.Text;

namespace Print.Shared.Common.Processes
{
	public static class ProcessControl
	{
		public static int RunProcessAndWait(string exePath, string args = "", bool elevated = false)
		{
			try
			{

                ProcessStartInfo psi = new ProcessStartInfo(exePath, args);
				if (elevated)
				{
					psi.Verb = "runas";
				}
				using var proc = Process.Start(psi);
				proc.WaitForExit();
				return proc.ExitCode;
			}
			catch
			{

				// A failed start yields -1, which a started process could also return as its own
				// exit code.
				return -1;
			}
		}

		public static int RunProcess(string exePath, string args = "", bool elevated = false)
		{
			try
			{
				ProcessStartInfo psi = new ProcessStartInfo(exePath, args);
				if (elevated)
				{
					psi.Verb = "runas";
				}

				using var proc = Process.Start(psi);

				// Disposing the Process object only releases the handle; the started process keeps
				// running under the returned Id.
				return proc.Id;
			}
			catch
			{
				return -1;
			}
		}

		public static bool IsProcessExists(string processName)
		{
			try
			{
				var processes = Process.GetProcessesByName(processName);
				foreach (var item in processes)
				{
					// Processes that have already exited count as absent.
					if (!item.HasExited)
						return true;
				}

				return false;
			}
			catch
			{
			}

			return false;
		}

		public static void KillSelf()
		{
			try
			{
				var thisProc = Process.GetCurrentProcess();
				thisProc.Kill();
			}
			catch
			{ }
		}

		public static void KillProcess(string processName)
		{
			try
			{
				var processes = Process.GetProcessesByName(processName);
				foreach (var proc in processes)
				{
					try
					{
						proc.Kill();
					}
					catch
					{}
				}
			}
			catch
			{}
		}

		public static void Restart(string commandLine, bool elevated = false)
		{
			ProcessStartInfo psi = new ProcessStartInfo();
			string execArgs = commandLine + "\r\nexit";
			// Appending .cmd gives a new path, so cmd treats the written file as a batch script.
			string tmpBatPath = Path.GetTempFileName() + ".cmd";

			File.WriteAllText(tmpBatPath, execArgs, Encoding.Default);
		
			// With /S, cmd strips only the outer quote pair, leaving the path quoted so spaces in
			// it survive.
			psi.Arguments = "/S /C \"\"" + tmpBatPath + "\"\"";
			psi.WindowStyle = ProcessWindowStyle.Hidden;
			if (elevated)
			{
				psi.Verb = "runas";
			}
			psi.CreateNoWindow = true;

			psi.FileName = "cmd.exe";

			Process.Start(psi)?.Dispose();

            // Killing this process after starting the script lets the launched command replace it.
            var thisProc = Process.GetCurrentProcess();
			thisProc.Kill();
		}

		public static int CreateNoWindowProcess(string path, string args, int waitTimeout)
		{
			try
			{

				ProcessStartInfo psi = new ProcessStartInfo(path, args);
				psi.CreateNoWindow = true;
				psi.WindowStyle = ProcessWindowStyle.Hidden;
				psi.UseShellExecute = false;

				using Process proc = new Process();
				proc.StartInfo = psi;

				proc.Start();
                // If the process outlives the timeout, reading ExitCode throws and the catch
                // returns -1; with 5000 ms and a 10 s process, the result is -1.
                proc.WaitForExit(waitTimeout);
				return proc.ExitCode;

			}
			catch
			{

				return -1;

			}
		}

		public static int CreateNoWindowProcess(string path, string args, bool waitForExit = true, bool elevated = false)
		{
			try
			{

				ProcessStartInfo psi = new ProcessStartInfo(path, args);
				psi.CreateNoWindow = true;
				psi.WindowStyle = ProcessWindowStyle.Hidden;
				psi.UseShellExecute = false;
				if (elevated)
				{
					psi.Verb = "runas";
					// Verbs such as "runas" take effect only through shell execution.
					psi.UseShellExecute = true;
				}

				using Process proc = new Process();
				proc.StartInfo = psi;

				proc.Start();

				if (waitForExit)
				{
					proc.WaitForExit();
					return proc.ExitCode;
				}
				else
				{
					// Without waiting, 0 means only that the start succeeded.
					return 0;
				}

			}
			catch
			{

				return -1;

			}
		}

	}
}
