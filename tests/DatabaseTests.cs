/*
 * Drives DatabaseCreator, TransactionService and TestLocalConnection against SqlStandIn. xUnit
 * builds a new instance for each test and disposes it afterwards, so each test gets its own
 * SqlStandIn. CreateDatabase and TestLocal turn the asynchronous completion events into return
 * values by pumping until the event has arrived. The tests cover creating the database twice,
 * storing and reading transactions, CRC checks, deleting by age, and the local connection check.
 */
using System;
using System.Collections.Generic;
using System.IO;
using VALTARA;
using Xunit;

namespace VALTARA.Tests
{
    /// <summary>
    /// The database jobs through the library's classes against the stand-in SQL Server, which the
    /// library finds through its own setting (Configuration.LocalServer).
    /// </summary>
    public class DatabaseTests : IDisposable
    {
        /// <summary>
        /// Released in Dispose. Each test here expects to start without the database.
        /// </summary>
        private readonly SqlStandIn server = new SqlStandIn();

        public void Dispose()
        {
            server.Dispose();
        }

        public static DatabaseCreatedEventArgs CreateDatabase(List<int> progress)
        {
            DatabaseCreator creator = new DatabaseCreator();
            DatabaseCreatedEventArgs created = null;
            // The creator posts its events to this thread's dispatcher, so these handlers only run
            // while StandIn.Pump pumps it.
            creator.ProgressChanged += (s, e) => progress.Add(e.ProgressPercentage);
            creator.CreationDatabaseCompleted += (s, e) => created = e;
            creator.CreateAsync("127.0.0.1," + SqlStandIn.PORT);
            // Fails the test when no completion arrives within the limit of 30, instead of
            // returning null.
            Assert.True(StandIn.Pump(() => created != null, 30));
            return created;
        }

        private static TestLocalConnectionCompletedEventArgs TestLocal()
        {
            TestLocalConnection test = new TestLocalConnection();
            TestLocalConnectionCompletedEventArgs completed = null;
            test.TestLocalConnectionCompleted += (s, e) => completed = e;
            test.TestAsync();
            // Same pattern as CreateDatabase, with a limit of 40.
            Assert.True(StandIn.Pump(() => completed != null, 40));
            return completed;
        }

        [Fact]
        public void DatabaseCreatorCreatesOnceAndThenReportsItExists()
        {
            List<int> progress = new List<int>();
            Assert.True(CreateDatabase(progress).Ok);
            // The embedded script has three batches, so progress reaches 33, 66 and 100 as whole
            // percentages.
            Assert.Equal(new[] { 33, 66, 100 }, progress);

            // A second creation fails, with the server number mapped to LaBaseDatosYaExiste.
            DatabaseCreatedEventArgs again = CreateDatabase(new List<int>());
            Assert.False(again.Ok);
            Assert.Equal(TipoErrorSQL.LaBaseDatosYaExiste, again.TypeError);
        }

        [Fact]
        public void StoresReadsChecksAndDeletesTransactions()
        {
            TransactionService service = new TransactionService();
            // Before creation the server refuses with 4060, which ErrorSQL maps to
            // BaseDatosNoExiste.
            Assert.Equal(4060, Assert.ThrowsAny<System.Data.SqlClient.SqlException>(() => service.TestConnection()).Number);
            // Empties the client's connection pools, so connections after the creation are opened
            // fresh rather than reused from the failed attempt.
            System.Data.SqlClient.SqlConnection.ClearAllPools();
            CreateDatabase(new List<int>());
            Assert.True(service.TestConnection());

            // Import 3.13 is stored as given, not as Weight × Price (3.125). The CRC covers it:
            // changing it to 3.14 below makes TestCRC fail.
            Transaction sale = new Transaction { Date = new DateTime(2026, 12, 18, 10, 20, 30), Weight = 1.25m, Units = 0, Price = 2.5m, Import = 3.13m, Tare = 0.1m, IdSeller = 4, IdItem = 7 };
            Assert.True(service.InsertTransaction(sale));
            // InsertTransaction is expected to fill IdTransaction, which is then used to read the
            // row back.
            Transaction stored = service.GetTransaction(sale.IdTransaction);
            Assert.Equal(sale.Date, stored.Date);
            Assert.Equal(new object[] { 1.25m, 2.5m, 3.13m, 0.1m, 4, 7, false }, new object[] { stored.Weight, stored.Price, stored.Import, stored.Tare, stored.IdSeller, stored.IdItem, stored.IsReturn });
            Assert.True(service.TestCRC(stored));
            // The CRC must also match under a culture whose decimal separator is a comma.
            ProtocolTests.InCulture("es-ES", () => Assert.True(service.TestCRC(stored)));
            stored.Import = 3.14m;
            Assert.False(service.TestCRC(stored));

            // A negative import is expected to be stored as a return. The date three months back
            // serves the age checks below.
            Transaction refund = new Transaction { Date = DateTime.Today.AddMonths(-3), Weight = 1m, Price = 2.5m, Import = -2.5m, IdSeller = 4, IdItem = 7 };
            Assert.True(service.InsertTransaction(refund));
            Transaction storedRefund = service.GetTransaction(refund.IdTransaction);
            Assert.True(storedRefund.IsReturn);
            Assert.True(service.TestCRC(storedRefund));

            // Two months catches the refund and four does not. DeleteTransactions(2) is expected
            // to remove the refund and leave the sale in place.
            Assert.True(service.ExistsOldTransactions(2));
            Assert.False(service.ExistsOldTransactions(4));
            service.DeleteTransactions(2);
            Assert.Null(service.GetTransaction(refund.IdTransaction));
            Assert.False(service.ExistsOldTransactions(2));
            service.DeleteTransaction(sale.IdTransaction);
            Assert.Null(service.GetTransaction(sale.IdTransaction));
        }

        [Fact]
        public void TestLocalConnectionCreatesTheMissingDatabaseThenFindsIt()
        {
            TestLocalConnectionCompletedEventArgs created = TestLocal();
            // On failure, the assertion message shows the exception.
            Assert.True(created.Ok, created.Exception?.ToString());
            // The first call is expected to create the missing database, which TransactionService
            // can then reach.
            Assert.True(new TransactionService().TestConnection());

            // A second call finds the database and reports SinError.
            TestLocalConnectionCompletedEventArgs found = TestLocal();
            Assert.True(found.Ok);
            Assert.Equal(TipoErrorSQL.SinError, found.TypeError);
        }

        [Fact]
        public void TestLocalConnectionReportsNoServerAndNoAnswer()
        {
            // Without the settings file, Configuration.LocalServer loads empty, and the check is
            // expected to report ServidorLocalNoEncontrado.
            File.Delete(AppDomain.CurrentDomain.BaseDirectory + "VALTARA.settings");
            Assert.Equal(TipoErrorSQL.ServidorLocalNoEncontrado, TestLocal().TypeError);

            // Pointing the setting at port 1 is expected to fail the connection, mapped to
            // ErrorConexion.
            SqlStandIn.SetLocalServer("127.0.0.1,1");
            TestLocalConnectionCompletedEventArgs refused = TestLocal();
            Assert.False(refused.Ok);
            Assert.Equal(TipoErrorSQL.ErrorConexion, refused.TypeError);
        }
    }
}
