/*
 * Process-wide logger reached through Singleton's Instance. Each call joins its arguments with
 * spaces after a timestamp, a level and the thread id. The line is then written under a lock, so
 * lines from different threads don't interleave in the file.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Print.Shared.Common.Generics;
using Print.Shared.Config;

namespace Print.Shared.Log
{
    /// <summary>
    /// Writes each line to the console and to the log file in the data folder.
    /// </summary>
    public sealed class Logger : Singleton<Logger>
    {
        private readonly object mLock = new object();

        static Logger()
        {
            Factory = () => new Logger();
        }

        private Logger()
        {
        }

        public void Info(params object[] args) { write("INFO", args); }
        public void Warn(params object[] args) { write("WARN", args); }
        public void Error(params object[] args) { write("ERROR", args); }
        public void Debug(params object[] args) { write("DEBUG", args); }

        private static string format(object arg)
        {
            if (arg == null)
                return "null";
            var bytes = arg as byte[];
            // Byte arrays print as hyphen-separated hex, so bytes 1 and 255 give 01-FF. A null
            // argument prints as the word null.
            return bytes != null ? BitConverter.ToString(bytes) : arg.ToString();
        }

        private void write(string level, object[] args)
        {
            // The line is formatted outside the lock. A null args array logs an empty message.
            var line = string.Format("{0:yyyy-MM-dd HH:mm:ss.fff} {1} [{2}] {3}", DateTime.Now, level,
                Thread.CurrentThread.ManagedThreadId, string.Join(" ", (args ?? new object[0]).Select(format)));
            lock (mLock)
            {
                // Logging never fails its caller, also from a finalizer after the console has closed.
                try
                {
                    Console.WriteLine(line);
                    // The folder is created before each append so the write doesn't fail when the
                    // folder is missing.
                    Directory.CreateDirectory(StaticConfig.DataPath);
                    File.AppendAllText(StaticConfig.LogPath, line + Environment.NewLine);
                }
                catch (Exception)
                {
                }
            }
        }
    }
}
