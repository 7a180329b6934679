// Stand-in for the Microsoft.Shell single-instance helper for WPF applications: a named mutex
// decides the first instance; a later instance sends its command line to the first one through a
// named pipe, and the first one hands it to the application's SignalExternalCommandLineArgs on its
// UI thread.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Threading;
using System.Windows;

namespace Microsoft.Shell
{
    public interface ISingleInstanceApp
    {
        bool SignalExternalCommandLineArgs(IList<string> args);
    }

    public static class SingleInstance<TApplication>
        where TApplication : Application, ISingleInstanceApp
    {
        private static Mutex mutex;
        private static string pipeName;
        private static NamedPipeServerStream server;
        private static readonly object sync = new object();

        public static bool InitializeAsFirstInstance(string uniqueName)
        {
            string name = (uniqueName + "_" + Environment.UserName).Replace('\\', '_');
            pipeName = name + "_pipe";
            mutex = new Mutex(true, name, out bool firstInstance);
            if (firstInstance)
            {
                Listen();
                return true;
            }
            mutex.Dispose();
            mutex = null;
            SendArgs(Environment.GetCommandLineArgs());
            return false;
        }

        public static void Cleanup()
        {
            lock (sync)
            {
                server?.Dispose();
                server = null;
                if (mutex != null)
                {
                    mutex.ReleaseMutex();
                    mutex.Dispose();
                    mutex = null;
                }
            }
        }

        private static void Listen()
        {
            lock (sync)
            {
                server = new NamedPipeServerStream(pipeName, PipeDirection.In, 1, PipeTransmissionMode.Byte, PipeOptions.Asynchronous);
                server.BeginWaitForConnection(OnConnection, server);
            }
        }

        private static void OnConnection(IAsyncResult result)
        {
            NamedPipeServerStream connected = (NamedPipeServerStream)result.AsyncState;
            List<string> args = new List<string>();
            try
            {
                connected.EndWaitForConnection(result);
                BinaryReader reader = new BinaryReader(connected);
                int count = reader.ReadInt32();
                for (int i = 0; i < count; i++)
                {
                    args.Add(reader.ReadString());
                }
            }
            catch (Exception)
            {
                // A broken connection still asks for the window; a pipe closed by Cleanup is
                // caught by the check below.
            }
            finally
            {
                connected.Dispose();
            }
            lock (sync)
            {
                if (server != connected)
                {
                    return;
                }
                Listen();
            }
            // Queued rather than waited for, so an error in the handler surfaces on the UI thread.
            Application app = Application.Current;
            if (app != null)
            {
                app.Dispatcher.BeginInvoke(new Action(() => ((TApplication)app).SignalExternalCommandLineArgs(args)));
            }
        }

        private static void SendArgs(string[] args)
        {
            try
            {
                using (NamedPipeClientStream client = new NamedPipeClientStream(".", pipeName, PipeDirection.Out))
                {
                    client.Connect(5000);
                    BinaryWriter writer = new BinaryWriter(client);
                    writer.Write(args.Length);
                    foreach (string arg in args)
                    {
                        writer.Write(arg);
                    }
                    writer.Flush();
                }
            }
            catch (TimeoutException)
            {
            }
            catch (IOException)
            {
            }
        }
    }
}
