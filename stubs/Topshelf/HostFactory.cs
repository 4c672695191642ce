// Stand-in for the Topshelf library (Windows service host): no Windows service is installed here.
// HostFactory.Run builds the service the way the configuration says and runs it in the console:
// construct, start, wait for Ctrl+C or SIGTERM, stop.
using System;
using System.Threading;
using Topshelf.Logging;

namespace Topshelf
{
    public static class HostFactory
    {
        public static int Run(Action<HostConfigurator> configure)
        {
            var host = new HostConfigurator();
            configure(host);
            // Command-line arguments such as install or uninstall are not read, whereas Topshelf
            // parses them.
            return host.RunInConsole();
        }
    }

    public class HostConfigurator
    {
        private Func<Action> _starter;

        public string ServiceName { get; private set; }
        public string DisplayName { get; private set; }

        public void Service<T>(Action<ServiceConfigurator<T>> configure) where T : class
        {
            var service = new ServiceConfigurator<T>();
            configure(service);
            _starter = service.Start;
        }

        /// <summary>
        /// Does nothing here, as does StartAutomatically; Topshelf applies the account and start
        /// mode when it installs the service.
        /// </summary>
        public void RunAsLocalSystem() { }

        public void StartAutomatically() { }

        public void SetServiceName(string name) => ServiceName = name;

        public void SetDisplayName(string name) => DisplayName = name;

        internal int RunInConsole()
        {
            var stopped = new ManualResetEvent(false);
            Console.CancelKeyPress += (s, e) => { e.Cancel = true; stopped.Set(); };
            AppDomain.CurrentDomain.ProcessExit += (s, e) => stopped.Set();
            SignalWatcher.OnTerminate(() => stopped.Set());

            var stop = _starter();
            HostLogger.Write($"{DisplayName ?? ServiceName} running; press Ctrl+C to stop.");
            stopped.WaitOne();
            stop();
            HostLogger.Write($"{DisplayName ?? ServiceName} stopped.");
            return 0;
        }
    }

    public class ServiceConfigurator<T> where T : class
    {
        private Func<T> _factory;
        private Action<T> _start, _stop, _shutdown;

        public void ConstructUsing(Func<T> factory) => _factory = factory;
        public void WhenStarted(Action<T> start) => _start = start;
        public void WhenStopped(Action<T> stop) => _stop = stop;
        public void WhenShutdown(Action<T> shutdown) => _shutdown = shutdown;

        internal Action Start()
        {
            var service = _factory();
            _start?.Invoke(service);
            // When no stop action is set, the shutdown action runs on stop, whereas Topshelf calls
            // WhenShutdown only on a system shutdown.
            return () => (_stop ?? _shutdown)?.Invoke(service);
        }
    }

    /// <summary>SIGTERM, through Mono's UnixSignal where the runtime has it (Mono does not raise ProcessExit on it).</summary>
    internal static class SignalWatcher
    {
        private const string MonoPosix = ", Mono.Posix, Version=4.0.0.0, Culture=neutral, PublicKeyToken=0738eb9f132ed756";

        public static void OnTerminate(Action handler)
        {
            var signalType = Type.GetType("Mono.Unix.UnixSignal" + MonoPosix);
            var signumType = Type.GetType("Mono.Unix.Native.Signum" + MonoPosix);
            if (signalType == null || signumType == null)
                return;
            var signal = (WaitHandle)Activator.CreateInstance(signalType, Enum.Parse(signumType, "SIGTERM"));
            new Thread(() => { signal.WaitOne(); handler(); }) { IsBackground = true }.Start();
        }
    }
}

namespace Topshelf.Logging
{
    /// <summary>The host writes what it does to the console.</summary>
    public static class HostLogger
    {
        public static void Write(string message) => System.Console.WriteLine(message);
    }
}
