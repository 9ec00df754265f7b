/*
 * Stand-in for the local service at the other end of the named pipe: serves one client after another
 * on StaticConfig.PipeName, reads each "name json" line with IPCMessageFactoryImpl and prints the message.
 */
using System;
using System.IO;
using System.IO.Pipes;
using Print.Shared.Config;
using Print.Shared.OS.IPC;
using Print.Shared.OS.IPC.Messages;

namespace LocalService
{
    public static class Program
    {
        public static void Main()
        {
            var factory = new IPCMessageFactoryImpl();
            Console.WriteLine("Listening on pipe " + StaticConfig.PipeName);
            while (true)
            {
                using (var server = new NamedPipeServerStream(StaticConfig.PipeName, PipeDirection.In))
                {
                    server.WaitForConnection();
                    try
                    {
                        var reader = new StreamReader(server);
                        string line;
                        while ((line = reader.ReadLine()) != null)
                            print(factory.Parse(line));
                    }
                    catch (IOException ex)
                    {
                        Console.WriteLine("Client lost: " + ex.Message);
                    }
                }
            }
        }

        private static void print(object message)
        {
            if (message is AppStartedMessage started)
                Console.WriteLine("AppStarted pid=" + started.Pid);
            else if (message is AppExitedMessage)
                Console.WriteLine("AppExited");
            else if (message is UpdatesReceivedMessage updates)
                Console.WriteLine("UpdatesReceived path=" + updates.Path);
        }
    }
}
