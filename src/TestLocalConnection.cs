/*
 * Checks on a background thread that the local SQL Server instance is reachable and that the
 * application database exists, creating the database when it is missing. Each run reports one
 * result through TestLocalConnectionCompleted. Test takes the server name from the stored
 * configuration or, failing that, from the registry. It opens a connection without a catalog,
 * counts databases with the wanted name and then opens a connection to that database. When the
 * database is missing, the outcome arrives later through DatabaseCreator's completion event. Every
 * path clears isExecutingTest right before reporting, and the report is posted to the dispatcher
 * captured at construction.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows.Threading;
using System.Data.SqlClient;
using System.Windows;

namespace VALTARA
{
    /// <summary>
    /// Servicio para realizar el test de la conexión local con SQLEXPRESS y testear si la base de datos de VALTARA está creada e inicializada
    /// </summary>
    public class TestLocalConnection
    {
        #region private members
        /// <summary>
        /// True from TestAsync until a result is reported; while it is set, further TestAsync calls
        /// return without starting a run. On the creation path it stays set until the creator's
        /// completion handler reports.
        /// </summary>
        private bool isExecutingTest;
        private DatabaseCreator databaseCreator = new DatabaseCreator();
        /// <summary>
        /// Loaded at the start of every run. Its LocalServer carries the resolved server name
        /// between the steps, and it is saved only after the database has been reached or created.
        /// </summary>
        private Configuration configuration = new Configuration();
        private Dispatcher dispatcher;
        #endregion

        #region events
        /// <summary>
        /// Test de la conexión local finalizado
        /// </summary>
        public event EventHandler<TestLocalConnectionCompletedEventArgs> TestLocalConnectionCompleted;
        #endregion

        #region Constructors
        public TestLocalConnection()
        {
            this.isExecutingTest = false;
            // Captured from the constructing thread, so the instance must be built on the thread
            // whose handlers should receive TestLocalConnectionCompleted.
            this.dispatcher = Dispatcher.CurrentDispatcher;
        }
        #endregion

        #region Methods

        /// <summary>
        /// Returns immediately, and the caller learns the outcome only through
        /// TestLocalConnectionCompleted. A call made while a run is in progress is dropped and
        /// raises no event of its own.
        /// </summary>
        public void TestAsync()
        {
            //Si ya se estaba ejecutando salimos
            if(this.isExecutingTest)
            {
                return;
            }
            //Marca como test en ejecución
            this.isExecutingTest = true;

            // The work item's state argument is ignored. Test runs on a pool thread, which is why
            // every report goes through the dispatcher.
            System.Threading.ThreadPool.QueueUserWorkItem(new System.Threading.WaitCallback(param =>
            {
                Test();
            }));
        }

        private void Test()
        {
            // Exceptions from loading the configuration, reading the registry, opening a
            // connection or running the count query all land in the catch below. This is how
            // connection failures surface.
            try
            {
                //Carga en memoria la configuración
                this.configuration.Load();

                //Comprueba si hay servidor local almacenado
                bool foundSQLServer = !string.IsNullOrEmpty(this.configuration.LocalServer);

                //Si no tiene almacenado el servidor local, lo busca en el registro
                if (!foundSQLServer)
                {
                    // The registry is consulted only when nothing is stored. A name found there is
                    // saved only once the database has been reached.
                    this.configuration.LocalServer = GetLocalSQLServer();
                }

                //Si al final no tiene Localserver, envía el evento
                if (string.IsNullOrEmpty(this.configuration.LocalServer))
                {
                    //Marca que ya no está ejecutando test, pues estámos en el hilo de test
                    this.isExecutingTest = false;

                    //Envía mensaje al hilo principal
                    SendTestLocalConnectionCompleted(false, TipoErrorSQL.ServidorLocalNoEncontrado, null);
                    // Each exit clears the flag before posting, so a handler reacting to the event
                    // finds no run in progress and can start a new one.
                    return;
                }

                //Conexion con la base de datos master del servidor
                if (!TestConnection(this.configuration.LocalServer, null))
                {
                    //Marca que ya no está ejecutando test, pues estámos en el hilo de test
                    this.isExecutingTest = false;

                    //Envía mensaje al hilo principal
                    SendTestLocalConnectionCompleted(false, TipoErrorSQL.ErrorConexion, null);
                    return;
                }

                //Comprueba si existe la base de datos, y se conecta
                if (ExistsDatabase(this.configuration.LocalServer, "HiOScaleDocs"))
                {
                    //Conexión con la base de datos
                    bool testOk = TestConnection(this.configuration.LocalServer, "HiOScaleDocs");

                    //Si conecta correctamente con la base de datos
                    if (testOk)
                    {
                        //Guarda la configuración
                        if (!foundSQLServer)
                        {
                            // Saved only when the server name came from the registry in this run;
                            // a stored name is already in the configuration.
                            this.configuration.Save();
                        }

                        //Marca que ya no está ejecutando test, pues estámos en el hilo de test
                        this.isExecutingTest = false;

                        //Envía mensaje ok al hilo principal
                        SendTestLocalConnectionCompleted(true, TipoErrorSQL.SinError, null);
                    }
                    else
                    {
                        //Marca que ya no está ejecutando test, pues estámos en el hilo de test
                        this.isExecutingTest = false;

                        //Envía mensaje al hilo principal
                        SendTestLocalConnectionCompleted(false, TipoErrorSQL.ErrorConexion, null);
                    }
                }
                else
                {
                    //La base de datos no existe, la crea
                    this.databaseCreator.CreationDatabaseCompleted += new System.EventHandler<DatabaseCreatedEventArgs>(databaseCreator_CreationDatabaseCompleted);
                    // Hands off to DatabaseCreator, and this thread returns without reporting.
                    // isExecutingTest stays set until databaseCreator_CreationDatabaseCompleted
                    // runs.
                    this.databaseCreator.CreateAsync(this.configuration.LocalServer);
                }
            }
            catch(Exception ex)
            {
                //Marca que ya no está ejecutando test, pues estámos en el hilo de test
                this.isExecutingTest = false;

                TipoErrorSQL typeError = TipoErrorSQL.ErrorNoDefinido;

                if (ex is SqlException)
                {
                    // SQL errors are mapped from their error number to a TipoErrorSQL category
                    // through ErrorSQL. Any other exception is reported as ErrorNoDefinido, and
                    // the exception is attached in both cases.
                    typeError = ErrorSQL.GetTipoErrorByErrorNumber((ex as SqlException).Number);
                    SendTestLocalConnectionCompleted(false, typeError, ex);
                }
                else
                {
                    SendTestLocalConnectionCompleted(false, TipoErrorSQL.ErrorNoDefinido, ex);
                }
            }
        }

        /// <summary>
        /// Completes the creation path. It detaches itself first, so the next run attaches exactly
        /// one handler. On success it saves the configuration. When creation reports
        /// LaBaseDatosYaExiste, it opens a connection to the database directly and reports success
        /// if that works.
        /// </summary>
        private void databaseCreator_CreationDatabaseCompleted(object sender, DatabaseCreatedEventArgs e)
        {
            // Removing with a new delegate instance works because delegates compare equal by
            // target and method.
            this.databaseCreator.CreationDatabaseCompleted -= new System.EventHandler<DatabaseCreatedEventArgs>(databaseCreator_CreationDatabaseCompleted);

            try
            {
                if (e.Ok)
                {
                    //Guarda la configuración
                    this.configuration.Save();

                    //Marca que ya no está ejecutando test, pues estámos en el hilo de test
                    this.isExecutingTest = false;

                    //Envía mensaje ok al hilo principal
                    SendTestLocalConnectionCompleted(true, TipoErrorSQL.SinError, null);
                }
                else
                {
                    //Comprueba si es error de C.T.FSW.BD.SQL.1-36
                    TipoErrorSQL typeError = e.TypeError;

                    //Error C.T.FSW.BD.SQL.1-36: BD ya existía, en este caso lo vuelve a testear y si conecta, se deja acceder sin crearla otra vez
                    if (typeError == TipoErrorSQL.LaBaseDatosYaExiste)
                    {
                        bool testOk = TestConnection(this.configuration.LocalServer, "HiOScaleDocs");

                        //Si conecta correctamente con la base de datos
                        if (testOk)
                        {
                            //Guarda la configuración
                            this.configuration.Save();

                            //Marca que ya no está ejecutando test, pues estámos en el hilo de test
                            this.isExecutingTest = false;

                            //Envía mensaje ok al hilo principal
                            SendTestLocalConnectionCompleted(true, TipoErrorSQL.SinError, null);
                        }
                        else
                        {
                            //Marca que ya no está ejecutando test, pues estámos en el hilo de test
                            this.isExecutingTest = false;

                            //Envía mensaje al hilo principal
                            SendTestLocalConnectionCompleted(false, TipoErrorSQL.ErrorConexion, null);
                        }
                    }
                    else
                    {
                        //Marca que ya no está ejecutando test, pues estámos en el hilo de test
                        this.isExecutingTest = false;

                        // Other creation failures are passed on unchanged, with the creator's
                        // error type and exception.
                        SendTestLocalConnectionCompleted(e.Ok, e.TypeError, e.Error);
                    }
                }
            }
            catch(Exception ex)
            {
                //Marca que ya no está ejecutando test, pues estámos en el hilo de test
                this.isExecutingTest = false;

                TipoErrorSQL typeError = TipoErrorSQL.ErrorNoDefinido;

                // Same mapping as in Test, here for a failure while saving the configuration or
                // reconnecting.
                if (ex is SqlException)
                {
                    typeError = ErrorSQL.GetTipoErrorByErrorNumber((ex as SqlException).Number);
                    SendTestLocalConnectionCompleted(false, typeError, ex);
                }
                else
                {
                    SendTestLocalConnectionCompleted(false, TipoErrorSQL.ErrorNoDefinido, ex);
                }
            }
        }

        /// <summary>
        /// Scans the subkeys of the SQL Server registry branch for names starting with MSSQL. and
        /// builds a server name from each one's default value. Every match overwrites the previous
        /// one, so the last matching subkey in enumeration order wins. Returns null when the branch
        /// or any such subkey is missing.
        /// </summary>
        private string GetLocalSQLServer()
        {
            string localServer = null;
            //Se abre la rama del registro
            using (Microsoft.Win32.RegistryKey hklmOpenKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Microsoft SQL Server"))
            {
                if (hklmOpenKey != null)
                {
                    //Devuelve un array de cadenas: SqlServer2000, Software, Shared Tools, ... , MSSQL.1 , ...
                    string[] subKeyNames = hklmOpenKey.GetSubKeyNames();
                    if (subKeyNames.Length != 0)
                    {
                        //Busca por MSSQL.1. 2. 3. 
                        foreach (string subKeyName in subKeyNames)
                        {
                            if (subKeyName.StartsWith("MSSQL."))
                            {
                                //Abre la subcarpeta
                                using (Microsoft.Win32.RegistryKey regKey = hklmOpenKey.OpenSubKey(subKeyName, false))
                                {
                                    if (regKey != null)
                                    {
                                        //Obtiene el valor SQLEXPRESS, PASOARROBA o MSSQLSERVER
                                        string instanceName = (string)regKey.GetValue("");                               
                                        // The default instance is addressed by machine name alone.
                                        // Example: on machine PC1, MSSQLSERVER gives PC1 and
                                        // SQLEXPRESS gives PC1\SQLEXPRESS.
                                        if (instanceName == "MSSQLSERVER")
                                        {
                                            //Forma la cadena, se obtiene: <machinename> o <machinename>\SQLEXPRESS 
                                            localServer = Environment.MachineName;
                                        }
                                        else
                                        {
                                            //Forma la cadena, se obtiene: <machinename> o <machinename>\SQLEXPRESS 
                                            localServer = Environment.MachineName + @"\" + instanceName;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return localServer;
        }

        /// <summary>
        /// Indica si existe la base de datos en el servidor SQL indicado como parámetro
        /// </summary>
        /// <param name="server"></param>
        /// <param name="databaseName"></param>
        /// <returns></returns>
        private bool ExistsDatabase(string server, string databaseName)
        {
            bool ok = true;

            //La base de datos inicialmente hay que conectarse a la master
            string connectionString = GetConnectionString(server, null);

            //Conexión contra el servidor
            using (SqlConnection conn = new SqlConnection(connectionString))
            {
                conn.Open();

                //Consulta si existe la base de datos
                StringBuilder consulta = new StringBuilder();
                consulta.AppendLine("SELECT COUNT(*) FROM SYSDATABASES");
                // Lower on both sides makes the name comparison ignore case whatever the server's
                // collation is.
                consulta.AppendLine("WHERE Lower(name) = Lower(@databaseName)");

                //Ejecuta la sentencia
                SqlCommand cmd = new SqlCommand(consulta.ToString(), conn);
                // A null name is sent as DBNull, so the WHERE clause matches nothing and the
                // method returns false.
                cmd.Parameters.AddWithValue("@databaseName", (object)databaseName ?? DBNull.Value);
                object oValue = cmd.ExecuteScalar();
                // COUNT(*) comes back boxed; parsing its text and testing for more than zero
                // treats any match as an existing database.
                ok = oValue != null && int.Parse(oValue.ToString()) > 0;
            }

            return ok;
        }

        /// <summary>
        /// Indica sí si se ha podido conectar con el servidor sql server
        /// </summary>
        /// <param name="server"></param>
        /// <param name="database"></param>
        /// <returns></returns>
        private bool TestConnection(string server, string database)
        {
            // Open throws when the server or database cannot be reached, so this method either
            // returns true or lets the exception propagate to the caller's catch.
            bool ok = false; //Asume que no hay conexión

            string connectionString = GetConnectionString(server, database);

            //Conexión contra el servidor
            using (SqlConnection conn = new SqlConnection(connectionString))
            {
                conn.Open();
                conn.Close();
                ok = true;
            }

            return ok;
        }

        /// <summary>
        /// Without a catalog, the connection opens the login's default database. Example: server
        /// PC1\SQLEXPRESS with database null gives Data Source=PC1\SQLEXPRESS; followed by the
        /// fixed options: multiple active result sets, a 15 second connect timeout and Windows
        /// integrated authentication.
        /// </summary>
        private string GetConnectionString(string server, string database)
        {
            StringBuilder builder = new StringBuilder();
            builder.AppendFormat("Data Source={0};", server);
            if(!string.IsNullOrEmpty(database))
            {
                builder.AppendFormat("Initial Catalog={0};", database);
            }
            builder.Append("MultipleActiveResultSets=true;Connection TimeOut=15;Integrated Security=True;");
            return builder.ToString();
        }

        private void SendTestLocalConnectionCompleted(bool ok, TipoErrorSQL errorSQL, Exception ex)
        {
            // BeginInvoke queues the raise on the captured dispatcher and returns at once.
            // Handlers therefore run on that thread after the worker has moved on, and the null
            // check happens there when the delegate runs.
            this.dispatcher.BeginInvoke(DispatcherPriority.Normal,
                         new System.Threading.ThreadStart(() =>
                         {
                             if (this.TestLocalConnectionCompleted != null)
                             {
                                 this.TestLocalConnectionCompleted(this, new TestLocalConnectionCompletedEventArgs(ok, errorSQL, ex));
                             }
                         }));
        }
        #endregion
    }
}
