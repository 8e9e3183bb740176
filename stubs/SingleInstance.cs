// Replacement for Microsoft.Shell's single instance helper: the first start of a program owns a named
// mutex and listens on a named pipe; a later start hands its command line to the first, whose application
// gets it in SignalExternalCommandLineArgs on its dispatcher, and is told to stop.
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

    public static class SingleInstance<TApplication> where TApplication : Application, ISingleInstanceApp
    {
        private static Mutex _mutex;
        private static string _channel;

        /// <summary>
        /// True for the first instance of uniqueName for this user; false, after handing over this
        /// command line, when one runs already.
        /// </summary>
        public static bool InitializeAsFirstInstance(string uniqueName)
        {
            _channel = uniqueName + "_" + Environment.UserName;
            bool first;
            _mutex = new Mutex(true, _channel, out first);
            if (!first)
            {
                SignalFirstInstance(Environment.GetCommandLineArgs());
                return false;
            }
            new Thread(Listen) { IsBackground = true }.Start();
            return true;
        }

        public static void Cleanup()
        {
            if (_mutex == null)
                return;
            _mutex.ReleaseMutex();
            _mutex.Dispose();
            _mutex = null;
        }

        private static void Listen()
        {
            while (true)
            {
                var args = new List<string>();
                using (var server = new NamedPipeServerStream(_channel, PipeDirection.In))
                {
                    server.WaitForConnection();
                    using (var reader = new StreamReader(server))
                    {
                        string line;
                        while ((line = reader.ReadLine()) != null)
                            args.Add(line);
                    }
                }
                var app = Application.Current as TApplication;
                app?.Dispatcher.BeginInvoke(new Action(() => app.SignalExternalCommandLineArgs(args)));
            }
        }

        private static void SignalFirstInstance(IEnumerable<string> args)
        {
            try
            {
                using (var client = new NamedPipeClientStream(".", _channel, PipeDirection.Out))
                {
                    client.Connect(3000);
                    using (var writer = new StreamWriter(client))
                    {
                        foreach (var arg in args)
                            writer.WriteLine(arg);
                    }
                }
            }
            catch (Exception)
            {
                // the first instance is closing
            }
        }
    }
}
