using System;
using System.Data;
using System.Data.SQLite;
using System.Globalization;
using System.Linq;

namespace StdLib.Database
{
    /// <summary>
    /// Database connection with SQLite.
    /// </summary>
    public class DatabaseConnectionSQLite : IDatabaseConnection
    {
        /// <summary>
        /// SQLite Database connection object.
        /// </summary>
        private SQLiteConnection m_oConnection;

        /// <summary>
        /// Database transaction object.
        /// </summary>
        private SQLiteTransaction m_oTransaction;

        /// <summary>
        /// Checks if the database connection is ready for querrying etc.
        /// Throws exception if it is not.
        /// </summary>
        private void CheckReady()
        {
            // Every command entry point except CreateDatabaseBulkRowsInserter checks this first,
            // so a disposed or closed connection fails with this message rather than deep inside
            // the provider.
            if (m_oConnection == null)
            {
                throw new Exception("Trying to operate on the null/disposed database connection.");
            }
            if (m_oConnection.State != ConnectionState.Open)
            {
                throw new Exception("Trying to operate on database connection which is not open/ready.");
            }
        }

        /// <summary>
        /// Database connection constructor.
        /// </summary>
        /// <param name="oDatabaseConnectionSpec">Object specifying connection credentials and parameters.</param>
        internal DatabaseConnectionSQLite(DatabaseConnectionSpec oDatabaseConnectionSpec)
        {
            // The spec must not be null; it is dereferenced before any check.
            if (oDatabaseConnectionSpec.DatabaseType != DatabaseConnectionSpec.DatabaseTypeEnum.SQLite)
            {
                throw new Exception("Error in DatabaseConnectionSQLite constructor: ConnectionSpec.DatabaseType mismatch in the argument.");
            }
            
            // Only SourceName is required; it names the database file. DatabaseName, UserName, the
            // OS-credentials flag and the timeouts are not read here.
            if (String.IsNullOrWhiteSpace(oDatabaseConnectionSpec.SourceName))
            {
                throw new Exception("Error in DatabaseConnectionSQLite constructor: ConnectionSpec.SourceName (server, file, etc.) argument is blank/empty.");
            }

            SQLiteConnectionStringBuilder oConnString = new SQLiteConnectionStringBuilder();
            // Without this, the builder selects the older file format.
            oConnString.LegacyFormat = false;
            oConnString.DataSource = oDatabaseConnectionSpec.SourceName;
            // A null Password leaves the key out of the connection string entirely.
            if (oDatabaseConnectionSpec.Password != null)
            {
                oConnString.Password = oDatabaseConnectionSpec.Password;
            }

            // The second argument, true, makes the provider parse the connection string with the
            // framework's parser.
            m_oConnection = new SQLiteConnection(oConnString.ConnectionString, true);
            try
            {
                m_oConnection.Open();
            }
            catch
            {
                // The connection is released before the original exception is rethrown unchanged.
                this.Dispose();
                throw;
            }
        }

        /// <summary>
        /// Releases all system resources of the object. Connections and active readers are closed.
        /// </summary>
        public void Dispose()
        {
            // Close comes before Dispose. Setting the field to null makes repeated calls harmless
            // and makes CheckReady report the object as disposed.
            if (m_oConnection != null)
            {
                m_oConnection.Close();
                m_oConnection.Dispose();
                m_oConnection = null;
            }
        }

        /// <summary>
        /// Executes non-query command in SQLite database.
        /// </summary>
        /// <param name="sCommand">Command to exectute.</param>
        /// <returns>Number of affected rows.</returns>
        public int ExecuteNonQuery(string sCommand)
        {
            this.CheckReady();
            // Commands here are given no transaction object, unlike in the MSSQL class. Each
            // command is disposed before returning.
            using (SQLiteCommand oCommand = new SQLiteCommand(sCommand, m_oConnection))
            {
                return oCommand.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Executes single-value-query against SQLite database.
        /// </summary>
        /// <param name="sCommand">Command to exectute.</param>
        /// <returns>Result of executed querry.</returns>
        public object ExecuteScalar(string sCommand)
        {
            this.CheckReady();
            using (SQLiteCommand oCommand = new SQLiteCommand(sCommand, m_oConnection))
            {
                // A query that finds no row yields null, which stays null after conversion.
                return DataTypeTransformator.ToMajorType(oCommand.ExecuteScalar());
            }
        }

        /// <summary>
        /// Creates independant forward reader to read values from tables or views within SQLite database.
        /// </summary>
        /// <param name="sCommand">Database command doing select (table or view) of the data.</param>
        /// <returns>Forward reader object.</returns>
        public IDatabaseForwardReader CreateForwardReader(string sCommand)
        {
            this.CheckReady();
            return new DatabaseForwardReaderSQLite(m_oConnection, sCommand);
        }

        /// <summary>
        /// Creates table accessor.
        /// </summary>
        /// <param name="sCommand">Database command doing select (table or view) to initialize data tables.</param>
        /// <returns>Acessor for a data table.</returns>
        public IDatabaseTableAccessor CreateTableAccessor(string sCommand)
        {
            this.CheckReady();
            return new DatabaseTableAccessorSQLite(m_oConnection, sCommand);
        }

        /// <summary>
        /// Creates bulk row inserter for a specified database table.
        /// </summary>
        /// <param name="sTable">Table to insert into.</param>
        /// <returns>Database bulk row inserter object.</returns>
        public IDatabaseBulkRowsInserter CreateDatabaseBulkRowsInserter(string sTable)
        {
            throw new Exception("Programing error: DatabaseConnectionSQLite.CreateDatabaseBulkRowsInserter() is not implemented.");
        }

        /// <summary>
        /// Begins transaction.
        /// </summary>
        public void TransactionBegin()
        {
            this.CheckReady();
            // Only one transaction at a time. Nesting is refused rather than left to the provider.
            if (m_oTransaction != null)
            {
                throw new Exception("Error in DatabaseConnectionSQLite.TransactionBegin: transaction is already begun.");
            }

            m_oTransaction = m_oConnection.BeginTransaction();
        }

        /// <summary>
        /// Commits the transaction.
        /// </summary>
        public void TransactionCommit()
        {
            if (m_oTransaction == null)
            {
                throw new Exception("Error in DatabaseConnectionSQLite.TransactionCommit: there is no transaction to commit.");
            }
            
            try
            {
                m_oTransaction.Commit();
            }
            finally
            {
                // Cleared even when Commit throws, so the object never keeps a finished or failed
                // transaction.
                m_oTransaction = null;
            }
        }

        /// <summary>
        /// Rolls-back the transaction.
        /// </summary>
        public void TransactionRollBack()
        {
            if (m_oTransaction == null)
            {
                throw new Exception("Error in DatabaseConnectionSQLite.TransactionRollBack: there is no transaction to roll-back.");
            }

            try
            {
                m_oTransaction.Rollback();
            }
            finally
            {
                m_oTransaction = null;
            }
        }

        /// <summary>
        /// Creates a string from date-time object to be inserted into database by SQLite database technology.
        /// </summary>
        /// <param name="oTimeStart">Date-time value to be converted into string.</param>
        /// <param name="iNumSecondDecimals">Number of second-decimals to include in the transformed string.</param>
        /// <returns>String-representation of the specified time with the specified second-decimals.</returns>
        public string ToStringDBTime(DateTime oTimeStart, int iNumSecondDecimals)
        {
            // Same text format as the MSSQL class. With the same digit count, these strings sort
            // in time order. Fraction digits are truncated: 12.3456789 s with 3 decimals gives
            // 12.345.
            switch (iNumSecondDecimals)
            {
                case 0: return oTimeStart.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
                case 1: return oTimeStart.ToString("yyyy-MM-dd HH:mm:ss.f", CultureInfo.InvariantCulture);
                case 2: return oTimeStart.ToString("yyyy-MM-dd HH:mm:ss.ff", CultureInfo.InvariantCulture);
                case 3: return oTimeStart.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture);
                case 4: return oTimeStart.ToString("yyyy-MM-dd HH:mm:ss.ffff", CultureInfo.InvariantCulture);
                case 5: return oTimeStart.ToString("yyyy-MM-dd HH:mm:ss.fffff", CultureInfo.InvariantCulture);
                case 6: return oTimeStart.ToString("yyyy-MM-dd HH:mm:ss.ffffff", CultureInfo.InvariantCulture);
                case 7: return oTimeStart.ToString("yyyy-MM-dd HH:mm:ss.fffffff", CultureInfo.InvariantCulture);
                default:
                    throw new Exception("Error in DatabaseConnectionSQLite.ToStringDBTime: invalid NumSecondDecimals argument, must be in [0...7].");
            }
        }
    }
}
