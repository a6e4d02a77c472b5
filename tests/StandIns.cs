using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows.Threading;

namespace VALTARA.Tests
{
    /// <summary>
    /// Starts a stand-in from stubs/ for one test and stops it afterwards.
    /// </summary>
    public class StandIn : IDisposable
    {
        public static readonly string Root = FindRoot();
        private readonly Process process;

        public StandIn(string script, string arguments)
        {
            process = Process.Start(new ProcessStartInfo("python3", "\"" + Path.Combine(Root, "stubs", script) + "\" " + arguments)
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true
            });
            if (process.StandardOutput.ReadLine() != "ready")
            {
                throw new InvalidOperationException(script + " did not start");
            }
        }

        /// <summary>
        /// A line on the stand-in's standard input, e.g. a weight in kg for the scale.
        /// </summary>
        public void Send(string line)
        {
            process.StandardInput.WriteLine(line);
            process.StandardInput.Flush();
        }

        public void Dispose()
        {
            process.StandardInput.Close();
            if (!process.WaitForExit(500))
            {
                process.Kill();
            }
        }

        private static string FindRoot()
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(dir, "stubs", "scale.py")))
            {
                dir = Path.GetDirectoryName(dir.TrimEnd(Path.DirectorySeparatorChar));
            }
            return dir;
        }

        /// <summary>
        /// Runs the calling thread's dispatcher, as a host's UI thread does, until done holds or
        /// the seconds pass.
        /// </summary>
        public static bool Pump(Func<bool> done, double seconds)
        {
            DispatcherFrame frame = new DispatcherFrame();
            DateTime deadline = DateTime.Now.AddSeconds(seconds);
            DispatcherTimer timer = new DispatcherTimer(TimeSpan.FromMilliseconds(20), DispatcherPriority.Background,
                (s, e) => { if (done() || DateTime.Now > deadline) frame.Continue = false; }, Dispatcher.CurrentDispatcher);
            timer.Start();
            OnDispatcher(() => Dispatcher.PushFrame(frame));
            timer.Stop();
            return done();
        }

        /// <summary>
        /// Runs the action as on a host's UI thread, where BackgroundWorker completions come back
        /// to the dispatcher; xunit's own context is put back afterwards.
        /// </summary>
        public static void OnDispatcher(Action action)
        {
            SynchronizationContext previous = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(new DispatcherContext(Dispatcher.CurrentDispatcher));
            try
            {
                action();
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(previous);
            }
        }
    }

    /// <summary>
    /// The stand-in SQL Server on a port of this machine with a data folder of its own, named in
    /// the library's setting (Configuration.LocalServer).
    /// </summary>
    public class SqlStandIn : IDisposable
    {
        public const int PORT = 14330;
        private readonly string folder = Path.Combine(Path.GetTempPath(), "valtara-sql-" + Guid.NewGuid().ToString("N"));
        private readonly StandIn server;

        public SqlStandIn()
        {
            server = new StandIn("sqlserver.py", PORT + " \"" + folder + "\"");
            SetLocalServer("127.0.0.1," + PORT);
        }

        /// <summary>
        /// Stores the server the library's classes connect to.
        /// </summary>
        public static void SetLocalServer(string localServer)
        {
            new Configuration { LocalServer = localServer }.Save();
        }

        public void Dispose()
        {
            // Pooled connections and pooled login errors belong to this stand-in only.
            System.Data.SqlClient.SqlConnection.ClearAllPools();
            server.Dispose();
            Directory.Delete(folder, true);
        }
    }

    /// <summary>
    /// What WPF's DispatcherSynchronizationContext does for a host (Mono lacks it).
    /// </summary>
    internal class DispatcherContext : SynchronizationContext
    {
        private readonly Dispatcher dispatcher;

        public DispatcherContext(Dispatcher dispatcher)
        {
            this.dispatcher = dispatcher;
        }

        public override void Post(SendOrPostCallback callback, object state)
        {
            dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)(() => callback(state)));
        }

        public override SynchronizationContext CreateCopy()
        {
            return this;
        }
    }
}
