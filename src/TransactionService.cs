/*
 * Stores and reads sale transaction records in the Transactions table of a SQL Server database
 * whose server name comes from Configuration. Each public method opens its own connection, runs
 * one parameterized statement and disposes the connection, so no state is kept between calls. On
 * insert, SetTransactionParameters first rounds Units and sets IsReturn from the sign of Import.
 * It then computes a CRC from the record's fields with CalculateHash and stores it, and TestCRC
 * later recomputes that hash and compares it with the stored value. Old records are counted and
 * removed by a cutoff date counted in months back from today.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.Text;

namespace VALTARA
{
    public class TransactionService : ITransactionService
    {
        #region Private methods

        /// <summary>
        /// Get a SqlConnection to the database
        /// </summary>
        private SqlConnection GetConnection()
        {
            // Configuration is loaded again on every call, so a changed LocalServer applies to the
            // next operation without a restart.
            Configuration configuration = new Configuration();
            configuration.Load();

            // Build the conntection string
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat("Data Source={0};", configuration.LocalServer);
            // The database name is fixed and Windows integrated authentication is used, so the
            // process account needs access to that database.
            sb.AppendFormat("Initial Catalog=HiOScaleDocs; Integrated Security=true; MultipleActiveResultSets=true");

            return new SqlConnection(sb.ToString());
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Test the connection to the database
        /// </summary>
        /// <returns>True if the connection is established</returns>
        public bool TestConnection()
        {
            using (SqlConnection connection = GetConnection())
            {
                // Open throws when the server cannot be reached, so failures surface as exceptions
                // rather than a false return.
                connection.Open();
                return connection.State == System.Data.ConnectionState.Open;
            }
        }

        /// <summary>
        /// Get a specific transaction
        /// </summary>
        public Transaction GetTransaction(long transactionId)
        {
            // Returns null when no row has this id; the column indexes in the reader calls below
            // must follow the SELECT list order.
            using (SqlConnection connection = GetConnection())
            {
                connection.Open();

                // Build sql command
                StringBuilder cmd = new StringBuilder();
                cmd.AppendLine("SELECT Date, Weight, Units, ");
                cmd.AppendLine("Price, Import, Tare, IsReturn, IsVoid, IdSeller, IdItem, CRC");
                cmd.AppendLine("FROM Transactions WHERE IdTransaction = @IdTransaction");

                SqlCommand sqlCommand = new SqlCommand(cmd.ToString(), connection);
                sqlCommand.Parameters.AddWithValue("@IdTransaction", transactionId);

                using (IDataReader reader = sqlCommand.ExecuteReader())
                {
                    if (reader.Read())
                    {
                        // IdTransaction is taken from the argument, since the query does not
                        // select it.
                        return new Transaction
                        {
                            IdTransaction = transactionId,
                            Date = DataReaderHelper.GetDateTime(reader, 0),
                            Weight = DataReaderHelper.GetDecimal(reader, 1),
                            Units = DataReaderHelper.GetInt(reader, 2),
                            Price = DataReaderHelper.GetDecimal(reader, 3),
                            Import = DataReaderHelper.GetDecimal(reader, 4),
                            Tare = DataReaderHelper.GetDecimal(reader, 5),
                            IsReturn = DataReaderHelper.GetBoolean(reader, 6),
                            IsVoid = DataReaderHelper.GetBoolean(reader, 7),
                            IdSeller = DataReaderHelper.GetInt(reader, 8),
                            IdItem = DataReaderHelper.GetInt(reader, 9),
                            CRC = DataReaderHelper.GetInt(reader, 10),
                        };
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Insert new transaction
        /// </summary>
        public bool InsertTransaction(Transaction transaction)
        {
            // The transaction is changed in place before the insert runs: Units is rounded and
            // IsReturn and CRC are set, and these changes stay even if the statement later throws.
            using (SqlConnection connection = GetConnection())
            {
                connection.Open();

                // Build sql command
                StringBuilder cmd = new StringBuilder();
                cmd.AppendLine("INSERT INTO Transactions ");
                cmd.AppendLine("( Date, Weight, Units, Price, Import, Tare, IsReturn, IsVoid, IdSeller, IdItem, CRC )");
                cmd.AppendLine("VALUES");
                cmd.AppendLine("( @Date, @Weight, @Units, @Price, @Import, @Tare, @IsReturn, @IsVoid, @IdSeller, @IdItem, @CRC );");
                // SELECT @@IDENTITY returns the identity value created in this session, and
                // ExecuteScalar reads it as the first column of the first result row.
                cmd.AppendLine("SELECT @@IDENTITY");

                SqlCommand sqlCommand = new SqlCommand(cmd.ToString(), connection);

                // Prepare the parameters
                SetTransactionParameters(sqlCommand, transaction);
                
                // Execute the insert statement
                object result = sqlCommand.ExecuteScalar();

                // Get the new record identity and use it to update the transaction
                if (result != null && result != DBNull.Value) {
                    // @@IDENTITY is a numeric value that arrives boxed as decimal, so it must be
                    // unboxed to decimal before converting. A boxed decimal 42 becomes 42L, while
                    // a direct cast to long would throw InvalidCastException.
                    transaction.IdTransaction = (long) (decimal) result;
                    return true;
                }
                
                return false;
            }
        }

        /// <summary>
        /// Test the CRC of the transaction
        /// </summary>
        /// <param name="transaction">The transaction to test</param>
        /// <returns>True if the crc match</returns>
        public bool TestCRC(Transaction transaction)
        {
            // Recomputes the hash from the current field values. IdTransaction and CRC are not
            // part of it, so any change to the other hashed fields after insert makes this return
            // false.
            int calculatedCrc = CalculateHash(transaction);
            return calculatedCrc == transaction.CRC;
        }

        /// <summary>
        /// Calculates the hash, with the same text on any machine's regional settings
        /// </summary>
        private int CalculateHash(Transaction transaction)
        {
            StringBuilder hash = new StringBuilder();
            // Fixed formats with the invariant culture keep the text independent of regional
            // settings: Weight 1.5 always becomes "1.500" and Price 2 becomes "2.00", never
            // "1,500".
            hash.Append(transaction.Date.ToString("dd-MM-yyyy HH:mm:ss", CultureInfo.InvariantCulture));
            hash.Append(transaction.Weight.ToString("#0.000", CultureInfo.InvariantCulture));
            hash.Append(transaction.Units.ToString("#0.000", CultureInfo.InvariantCulture));
            // A fixed literal sits between Units and Tare. Changing it, the field order or any
            // format here changes every CRC, and records already stored would fail TestCRC.
            hash.Append("N.O.R.D.A.X.");
            hash.Append(transaction.Tare.ToString("#0.000", CultureInfo.InvariantCulture));
            hash.Append(transaction.Import.ToString("#0.00", CultureInfo.InvariantCulture));
            hash.Append(transaction.Price.ToString("#0.00", CultureInfo.InvariantCulture));
            hash.Append(transaction.IsReturn ? "TRUE" : "FALSE");
            hash.Append(transaction.IsVoid ? "TRUE" : "FALSE");
            hash.Append(transaction.IdSeller.ToString());
            hash.Append(transaction.IdItem.ToString());

            // The int hash of the concatenated text is the value stored in the CRC column.
            return hash.ToString().GetHashCode();
        }

        /// <summary>
        /// Set the parameters for the query to insert a transaction
        /// </summary>
        private void SetTransactionParameters(SqlCommand command, Transaction transaction)
        {
            // Types are declared explicitly rather than inferred from the values, so the Bit and
            // DateTime columns get matching SQL types.
            command.Parameters.Add(new SqlParameter("@Date", SqlDbType.DateTime));
            command.Parameters.Add(new SqlParameter("@Weight", SqlDbType.Decimal));
            command.Parameters.Add(new SqlParameter("@Units", SqlDbType.Int));
            command.Parameters.Add(new SqlParameter("@Price", SqlDbType.Decimal));
            command.Parameters.Add(new SqlParameter("@Import", SqlDbType.Decimal));
            command.Parameters.Add(new SqlParameter("@Tare", SqlDbType.Decimal));
            command.Parameters.Add(new SqlParameter("@IsReturn", SqlDbType.Bit));
            command.Parameters.Add(new SqlParameter("@IsVoid", SqlDbType.Bit));
            command.Parameters.Add(new SqlParameter("@IdSeller", SqlDbType.Int));
            command.Parameters.Add(new SqlParameter("@IdItem", SqlDbType.Int));
            command.Parameters.Add(new SqlParameter("@CRC", SqlDbType.Int));

            command.Parameters["@Date"].Value = ParamsHelper.GetDateOrDBNull(transaction.Date);
            command.Parameters["@Weight"].Value = transaction.Weight;
            // The column holds whole units, so the CRC is calculated on the value stored
            transaction.Units = Math.Round(transaction.Units);
            command.Parameters["@Units"].Value = transaction.Units;
            command.Parameters["@Price"].Value = transaction.Price;
            command.Parameters["@Import"].Value = transaction.Import;

            command.Parameters["@Tare"].Value = transaction.Tare;

            // Return is calculated from the import
            transaction.IsReturn = transaction.Import < 0;
            // The caller's IsReturn is ignored: Import -3.50 gives true, while 0 or any positive
            // amount gives false.
            command.Parameters["@IsReturn"].Value = transaction.IsReturn;

            command.Parameters["@IsVoid"].Value = transaction.IsVoid;

            command.Parameters["@IdSeller"].Value = transaction.IdSeller;
            command.Parameters["@IdItem"].Value = transaction.IdItem;

            // Calculate the CRC once IsReturn is set, before inserting the record
            transaction.CRC = CalculateHash(transaction);
            // Units is also hashed, so the rounding above has to happen before this call as well;
            // otherwise the stored CRC would not match the stored values.
            command.Parameters["@CRC"].Value = transaction.CRC;
        }

        /// <summary>
        /// Delete a transaction from the data base
        /// </summary>
        public void DeleteTransaction(long transactionId)
        {
            // Deleting an id that does not exist is not an error; the affected row count is not
            // checked.
            using (SqlConnection connection = GetConnection())
            {
                connection.Open();

                // Build sql command
                StringBuilder cmd = new StringBuilder();
                cmd.AppendLine("DELETE Transactions WHERE IdTransaction =@IdTransaction");

                SqlCommand sqlCommand = new SqlCommand(cmd.ToString(), connection);
                sqlCommand.Parameters.AddWithValue("@IdTransaction", transactionId);

                sqlCommand.ExecuteNonQuery();
            }
        }

        /// <summary>
        ///  Test if exists old transactions
        /// </summary>
        public bool ExistsOldTransactions(int months)
        {
            bool exists = false;

            using (SqlConnection connection = GetConnection())
            {
                connection.Open();

                // The cutoff is midnight today moved back by months. AddMonths clamps the day, so
                // from the 31st one month back lands on the last day of the shorter month. Rows
                // dated on or before the cutoff count, and months 0 uses today at midnight.
                DateTime dateBefore = DateTime.Today.AddMonths(-months);

                StringBuilder sb = new StringBuilder();
                sb.AppendLine("SELECT COUNT(IdTransaction)");
                sb.AppendLine("FROM Transactions");
                sb.AppendLine("WHERE Date <= @DateBefore");

                SqlCommand sqlCommand = new SqlCommand(sb.ToString(), connection);
                // The parameter is set through index 0 because it is the only one on the command.
                sqlCommand.Parameters.Add("DateBefore", SqlDbType.DateTime);
                sqlCommand.Parameters[0].Value = dateBefore;

                object result = sqlCommand.ExecuteScalar();
                // COUNT yields an int and always returns one row, so the unboxing cast matches the
                // returned type.
                exists = result != null && (int)result > 0;
            }

            return exists;
        }

        /// <summary>
        /// Delete transactions
        /// </summary>
        public void DeleteTransactions(int months)
        {
            using (SqlConnection connection = GetConnection())
            {
                connection.Open();

                // Same cutoff rule as ExistsOldTransactions, so with the same months on the same
                // day it removes the rows that method counts.
                DateTime dateBefore = DateTime.Today.AddMonths(-months);

                StringBuilder sb = new StringBuilder();
                sb.AppendLine("DELETE Transactions");
                sb.AppendLine("WHERE Date <= @DateBefore");

                SqlCommand sqlCommand = new SqlCommand(sb.ToString(), connection);
                sqlCommand.Parameters.Add("DateBefore", SqlDbType.DateTime);
                sqlCommand.Parameters[0].Value = dateBefore;

                // Every row dated on or before the cutoff is removed in one statement; the number
                // removed is not returned.
                sqlCommand.ExecuteNonQuery();
            }
        }

        #endregion
    }
}
