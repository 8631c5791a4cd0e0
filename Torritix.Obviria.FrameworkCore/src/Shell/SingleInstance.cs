using System;
using System.IO;
using System.IO.Pipes;
using System.Threading;

namespace Torritix.Obviria.FrameworkCore.Shell
{
    /// <summary>
    /// Outcome of <see cref="SingleInstance.Startup"/>.
    /// </summary>
    public enum StartupResult
    {
        Success,
        AlreadyActive,
        InvalidSystem,
        CCTKReboot
    }

    /// <summary>
    /// The arguments of one start of the application.
    /// </summary>
    public class SingleInstanceEventArgs : EventArgs
    {
        public SingleInstanceEventArgs(bool isInFirstRun, string[] arguments)
        {
            IsInFirstRun = isInFirstRun;
            Arguments = arguments;
        }

        /// <summary>
        /// True for the arguments of the first instance itself; false for those forwarded by a
        /// later start.
        /// </summary>
        public bool IsInFirstRun { get; }

        public string[] Arguments { get; }

        /// <summary>
        /// Set by a handler to stop processing these arguments.
        /// </summary>
        public bool Cancel { get; set; }
    }

    /// <summary>
    /// Keeps one instance of an application: a later start hands its arguments to the first
    /// instance (over a named pipe called after the instance id) and ends.
    /// </summary>
    public sealed class SingleInstance : IDisposable
    {
        private readonly Mutex _Mutex;
        private readonly string _PipeName;
        private Thread _ListenThread;
        private volatile bool _Disposed;

        public SingleInstance(string mutexName, string instanceId)
        {
            _Mutex = new Mutex(true, mutexName, out bool createdNew);
            IsFirstInstance = createdNew;
            _PipeName = instanceId;
        }

        public bool IsFirstInstance { get; }

        public event EventHandler<SingleInstanceEventArgs> ValidateArguments;

        public event EventHandler<SingleInstanceEventArgs> ProcessArguments;

        public void OnValidateArguments(SingleInstanceEventArgs e)
        {
            ValidateArguments?.Invoke(this, e);
        }

        /// <summary>
        /// The first instance starts listening for later starts; a later start forwards args to it.
        /// </summary>
        public StartupResult Startup(string[] args)
        {
            if (!IsFirstInstance)
            {
                using (var client = new NamedPipeClientStream(".", _PipeName, PipeDirection.Out))
                {
                    client.Connect(5000);
                    using (var writer = new StreamWriter(client))
                    {
                        writer.WriteLine(args.Length);
                        foreach (var arg in args)
                        {
                            writer.WriteLine(arg);
                        }
                    }
                }
                return StartupResult.AlreadyActive;
            }

            if (_ListenThread == null)
            {
                _ListenThread = new Thread(Listen) { IsBackground = true, Name = "SingleInstance" };
                _ListenThread.Start();
            }
            return StartupResult.Success;
        }

        private void Listen()
        {
            while (!_Disposed)
            {
                string[] args;
                try
                {
                    using (var server = new NamedPipeServerStream(_PipeName, PipeDirection.In))
                    {
                        server.WaitForConnection();
                        using (var reader = new StreamReader(server))
                        {
                            args = new string[int.Parse(reader.ReadLine())];
                            for (int index = 0; index < args.Length; index++)
                            {
                                args[index] = reader.ReadLine();
                            }
                        }
                    }
                }
                catch (Exception) when (!_Disposed)
                {
                    continue;
                }
                catch (Exception)
                {
                    return;
                }

                var e = new SingleInstanceEventArgs(false, args);
                OnValidateArguments(e);
                if (!e.Cancel)
                {
                    ProcessArguments?.Invoke(this, e);
                }
            }
        }

        public void Dispose()
        {
            if (_Disposed)
            {
                return;
            }
            _Disposed = true;
            if (IsFirstInstance)
            {
                _Mutex.ReleaseMutex();
                if (_ListenThread != null)
                {
                    // Wakes the listener so that it sees _Disposed and ends.
                    try
                    {
                        using (var client = new NamedPipeClientStream(".", _PipeName, PipeDirection.Out))
                        {
                            client.Connect(500);
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            _Mutex.Dispose();
        }
    }
}
