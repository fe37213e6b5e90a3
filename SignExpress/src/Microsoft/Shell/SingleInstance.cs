using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Threading;

namespace Microsoft.Shell
{
    /// <summary>
    /// The window-message number NativeMethods.MessageHandler takes; no message is named in the code.
    /// </summary>
    public enum WM
    {
    }

    /// <summary>
    /// Keeps one instance of the application per user. The first instance owns a named mutex and
    /// listens on a named pipe; a later launch finds the mutex taken, sends its command line over
    /// the pipe and returns false, and the first instance hands the arguments to
    /// ISingleInstanceApp.SignalExternalCommandLineArgs on its UI thread.
    /// </summary>
    public static class SingleInstance<TApplication>
        where TApplication : Application, ISingleInstanceApp
    {
        private const string Delimiter = "_";
        private const string ChannelNameSuffix = "SingeInstanceIPCChannel";
        private const int ConnectTimeoutMs = 3000;

        private static Mutex singleInstanceMutex;
        private static string channelName;
        private static Thread listenThread;
        private static volatile bool stopping;

        /// <summary>
        /// The command line of this process, split the way the shell splits it.
        /// </summary>
        public static IList<string> CommandLineArgs { get; private set; }

        /// <summary>
        /// True for the first instance, which then listens for later launches. A later instance
        /// sends its arguments to the first one and gets false.
        /// </summary>
        public static bool InitializeAsFirstInstance(string uniqueName)
        {
            CommandLineArgs = GetCommandLineArgs();

            // The user name is part of the names, so each signed-in user gets one instance.
            string applicationIdentifier = uniqueName + Environment.UserName;
            channelName = string.Concat(applicationIdentifier, Delimiter, ChannelNameSuffix);

            bool firstInstance;
            singleInstanceMutex = new Mutex(true, applicationIdentifier, out firstInstance);
            if (firstInstance)
            {
                CreateRemoteService(channelName);
            }
            else
            {
                SignalFirstInstance(channelName, CommandLineArgs);
            }
            return firstInstance;
        }

        /// <summary>
        /// Stops listening and releases the mutex, so a new launch becomes the first instance.
        /// </summary>
        public static void Cleanup()
        {
            stopping = true;
            if (listenThread != null)
            {
                // A dummy connection wakes the listener blocked in WaitForConnection.
                try
                {
                    using (var client = new NamedPipeClientStream(".", channelName, PipeDirection.Out))
                    {
                        client.Connect(200);
                    }
                }
                catch (Exception)
                {
                }
                listenThread = null;
            }
            if (singleInstanceMutex != null)
            {
                try
                {
                    singleInstanceMutex.ReleaseMutex();
                }
                catch (ApplicationException)
                {
                }
                singleInstanceMutex.Close();
                singleInstanceMutex = null;
            }
        }

        private static IList<string> GetCommandLineArgs()
        {
            string[] args;
            try
            {
                args = NativeMethods.CommandLineToArgvW(Environment.CommandLine);
            }
            catch (Exception)
            {
                args = Environment.GetCommandLineArgs();
            }
            return new List<string>(args ?? new string[0]);
        }

        private static void CreateRemoteService(string pipeName)
        {
            stopping = false;
            listenThread = new Thread(() => Listen(pipeName))
            {
                IsBackground = true,
                Name = "SingleInstance listener"
            };
            listenThread.Start();
        }

        /// <summary>
        /// Each connection carries one launch: the argument count, then each argument.
        /// </summary>
        private static void Listen(string pipeName)
        {
            while (!stopping)
            {
                try
                {
                    using (var server = new NamedPipeServerStream(pipeName, PipeDirection.In, 1))
                    {
                        server.WaitForConnection();
                        if (stopping)
                        {
                            return;
                        }
                        var args = new List<string>();
                        using (var reader = new BinaryReader(server, Encoding.UTF8))
                        {
                            int count = reader.ReadInt32();
                            for (int i = 0; i < count; i++)
                            {
                                args.Add(reader.ReadString());
                            }
                        }
                        ActivateFirstInstance(args);
                    }
                }
                catch (EndOfStreamException)
                {
                }
                catch (IOException)
                {
                }
            }
        }

        private static void SignalFirstInstance(string pipeName, IList<string> args)
        {
            try
            {
                using (var client = new NamedPipeClientStream(".", pipeName, PipeDirection.Out))
                {
                    client.Connect(ConnectTimeoutMs);
                    using (var writer = new BinaryWriter(client, Encoding.UTF8))
                    {
                        writer.Write(args.Count);
                        foreach (var arg in args)
                        {
                            writer.Write(arg ?? string.Empty);
                        }
                        writer.Flush();
                    }
                }
            }
            catch (TimeoutException)
            {
            }
            catch (IOException)
            {
            }
        }

        /// <summary>
        /// The arguments reach the application on its UI thread; before the application runs they
        /// are dropped.
        /// </summary>
        private static void ActivateFirstInstance(IList<string> args)
        {
            var app = Application.Current;
            if (app == null)
            {
                return;
            }
            app.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
            {
                var singleInstanceApp = Application.Current as TApplication;
                if (singleInstanceApp != null)
                {
                    singleInstanceApp.SignalExternalCommandLineArgs(args);
                }
            }));
        }
    }
}
