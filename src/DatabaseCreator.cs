/*
 * CreateAsync queues Create on the thread pool. Create loads the script batches, opens one
 * connection with Windows or SQL Server login, runs the batches in order and reports progress
 * after each one. Success, or the first exception, ends in one CreationDatabaseCompleted. Send
 * posts every event to the dispatcher captured in the constructor, so handlers run on the creating
 * thread, and only while that thread pumps its dispatcher.
 */
using System;
using System.Data.SqlClient;
using System.Text;
using System.Windows.Threading;

namespace VALTARA
{
    /// <summary>
    /// Creates the VALTARA database on a SQL Server by running the embedded script, batch by
    /// batch, on a worker thread. Its events are posted to the dispatcher of the thread that made
    /// it.
    /// </summary>
    public class DatabaseCreator : IDatabaseCreator
    {
        /// <summary>
        /// Passed to LoadScripts as both of its first two arguments.
        /// </summary>
        private const string DATABASE_NAME = "HiOScaleDocs";

        private Dispatcher dispatcher;

        public event EventHandler<DatabaseCreatedEventArgs> CreationDatabaseCompleted;
        public event EventHandler<ProgressEventArgs> ProgressChanged;

        public DatabaseCreator()
        {
            // Dispatcher.CurrentDispatcher makes a dispatcher for this thread if it has none. If
            // the object is built on a thread that never pumps, the posted events never run.
            this.dispatcher = Dispatcher.CurrentDispatcher;
        }

        /// <summary>
        /// Creates the database with Windows authentication.
        /// </summary>
        public void CreateAsync(string server)
        {
            CreateAsync(server, null, null);
        }

        /// <summary>
        /// Creates the database with the given SQL Server login.
        /// </summary>
        public void CreateAsync(string server, string user, string password)
        {
            // Returns at once; results arrive only through the two events.
            System.Threading.ThreadPool.QueueUserWorkItem(param => Create(server, user, password));
        }

        private void Create(string server, string user, string password)
        {
            try
            {
                // A null user or password becomes an empty string for the script. A failure while
                // loading the script goes to the catch below like any other error.
                string[] scripts = new ScriptLoader().LoadScripts(DATABASE_NAME, DATABASE_NAME, user ?? "", password ?? "");

                StringBuilder builder = new StringBuilder();
                builder.AppendFormat("Data Source={0};", server);
                // A null user selects Windows authentication, and the password is then not used.
                if (user == null)
                {
                    builder.Append("Integrated Security=True;");
                }
                else
                {
                    builder.AppendFormat("User ID={0};Password={1};", user, password);
                }

                using (SqlConnection conn = new SqlConnection(builder.ToString()))
                {
                    conn.Open();
                    // Batches run in order on the one open connection. With three batches the
                    // progress events carry 1 of 3, 2 of 3 and 3 of 3.
                    for (int i = 0; i < scripts.Length; i++)
                    {
                        new SqlCommand(scripts[i], conn).ExecuteNonQuery();
                        // Sent only after its batch succeeds. If batch k fails, k-1 progress
                        // events come before the failed completion.
                        Send(ProgressChanged, new ProgressEventArgs(i + 1, scripts.Length));
                    }
                }

                Send(CreationDatabaseCompleted, new DatabaseCreatedEventArgs(true, null, TipoErrorSQL.SinError));
            }
            catch (Exception ex)
            {
                // Only a SqlException carries a server number to map; any other exception is
                // reported as ErrorNoDefinido.
                TipoErrorSQL typeError = ex is SqlException ? ErrorSQL.GetTipoErrorByErrorNumber((ex as SqlException).Number) : TipoErrorSQL.ErrorNoDefinido;
                Send(CreationDatabaseCompleted, new DatabaseCreatedEventArgs(false, ex, typeError));
            }
        }

        /// <summary>
        /// The handler is the event's delegate as read at the moment of the call, so a handler
        /// added after posting is not called for that event. The null check covers the case of no
        /// subscribers.
        /// </summary>
        private void Send<T>(EventHandler<T> handler, T args) where T : EventArgs
        {
            this.dispatcher.BeginInvoke(DispatcherPriority.Normal,
                new System.Threading.ThreadStart(() =>
                {
                    if (handler != null)
                    {
                        handler(this, args);
                    }
                }));
        }
    }
}
