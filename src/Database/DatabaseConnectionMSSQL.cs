/*
 * Wraps one open SQL Server connection and at most one pending transaction, which every command,
 * reader, table accessor and bulk-copy object it creates is bound to. The constructor checks the
 * spec, builds the connection string and opens the connection. Every later operation that touches
 * the server first calls CheckReady, so use after Dispose or after the connection drops fails with
 * an exception. A transaction must be ended with TransactionCommit or TransactionRollBack before
 * another TransactionBegin.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;

namespace StdLib.Database {
	/// <summary>MS SQL-Server specific realization of IDatabaseConnection</summary>
	public class DatabaseConnectionMSSQL : IDatabaseConnection {

		/// <summary>
		/// Set to null by Dispose, which CheckReady treats as the disposed state.
		/// </summary>
		SqlConnection m_oConnection = null;
		/// <summary>
		/// Null when no transaction is pending; it is passed to every new command so their work
		/// joins the pending transaction.
		/// </summary>
		SqlTransaction m_oTransaction = null;
		/// <summary>
		/// Throws if Dispose has run or the connection is not in the Open state.
		/// </summary>
		private void CheckReady() {
			if (m_oConnection == null)
				throw new System.Exception( "Trying to operate on the null/disposed database connection." );
			if (m_oConnection.State != ConnectionState.Open)
				throw new System.Exception( "Trying to operate on database connection which is not open/ready." );
		}

		/// <summary>
		/// The spec must be for MSSQL, with a non-blank source and database and a non-negative
		/// connect timeout; any failure throws before a connection object exists.
		/// </summary>
		internal DatabaseConnectionMSSQL( DatabaseConnectionSpec oDatabaseConnectionSpec ) {
			if (oDatabaseConnectionSpec.DatabaseType != DatabaseConnectionSpec.DatabaseTypeEnum.MSSQL)
				throw new System.Exception( "Error in DatabaseConnectionMSSQL constructor: ConnectionSpec.DatabaseType mismatch in the argument." );
			if (string.IsNullOrWhiteSpace( oDatabaseConnectionSpec.SourceName ))
				throw new System.Exception( "Error in DatabaseConnectionMSSQL constructor: ConnectionSpec.SourceName (server, file, etc.) argument is blank/empty." );
			if (string.IsNullOrWhiteSpace( oDatabaseConnectionSpec.DatabaseName ))
				throw new System.Exception( "Error in DatabaseConnectionMSSQL constructor: ConnectionSpec.DatabaseName argument is blank/empty." );
			if (oDatabaseConnectionSpec.TimeOutToConnect < TimeSpan.Zero)
				throw new System.Exception( "Error in DatabaseConnectionMSSQL constructor: ConnectionSpec connection establishment tmeout argument is negative." );
			//Notice that ConnectionTimeOut specified counts for TCP-handshake and login to server only, but not for other database activities after connection is established.
			//  (a) Timeout is passed as a connection-string argument (i.e. additional to server and database names, login and password)
			//  (b) TimeOutToConnect is passed in *SECONDS*

			SqlConnectionStringBuilder oConnectionString = new SqlConnectionStringBuilder();
			oConnectionString.DataSource = oDatabaseConnectionSpec.SourceName;
			oConnectionString.InitialCatalog = oDatabaseConnectionSpec.DatabaseName;
			// OS-process credentials and a login/password pair are mutually exclusive: with
			// integrated security both UserName and Password must be null, otherwise both must be
			// non-blank.
			if (oDatabaseConnectionSpec.UseOSCurProcCredentials) {
				if (oDatabaseConnectionSpec.UserName != null || oDatabaseConnectionSpec.Password != null)
					throw new System.Exception( "Error in DatabaseConnectionMSSQL constructor: ConnectionSpec contains conflicting login credentials: both use-OS-proc-current and login/password are specified at the same time." );
				oConnectionString.IntegratedSecurity = true;
			} else {
				if (string.IsNullOrWhiteSpace( oDatabaseConnectionSpec.UserName ))
					throw new System.Exception( "Error in DatabaseConnectionMSSQL constructor: ConnectionSpec.UserName argument is blank/empty." );
				if (string.IsNullOrWhiteSpace( oDatabaseConnectionSpec.Password ))
					throw new System.Exception( "Error in DatabaseConnectionMSSQL constructor: ConnectionSpec.Password argument is blank/empty." );
				oConnectionString.UserID = oDatabaseConnectionSpec.UserName;
				oConnectionString.Password = oDatabaseConnectionSpec.Password;
			}
			oConnectionString.ConnectTimeout = oDatabaseConnectionSpec.TimeOutToConnectSeconds;

			m_oConnection = new SqlConnection( oConnectionString.ConnectionString );
			// If Open fails, the connection is disposed before the exception is rethrown, so a
			// failed constructor leaves no open handle behind.
			try {
				m_oConnection.Open();
			} catch {
				Dispose();
				throw;
			}
		}
		
		/// <summary>
		/// Repeated calls do nothing, because the field is set to null after the first call.
		/// </summary>
		public void Dispose() {
			if (m_oConnection != null) {
				m_oConnection.Dispose();
				m_oConnection = null;
			}
		}
		/// <summary>
		/// Returns the count that SqlCommand.ExecuteNonQuery reports for the statement.
		/// </summary>
		public int ExecuteNonQuery( string sCommand ) {
			CheckReady();
			SqlCommand oDataCommand = new SqlCommand( sCommand, m_oConnection, m_oTransaction );
			try {
				return oDataCommand.ExecuteNonQuery();
			} finally {
				oDataCommand.Dispose();
			}
		}
		public object ExecuteScalar( string sCommand ) {
			CheckReady();
			SqlCommand oDataCommand = new SqlCommand( sCommand, m_oConnection, m_oTransaction );
			try {
				//Result can be null if e.g. the database does not contain any matching values
				return DataTypeTransformator.ToMajorType( oDataCommand.ExecuteScalar() );
			} finally {
				oDataCommand.Dispose();
			}
		}
		/// <summary>
		/// The reader runs on this same connection, and this connection string does not enable
		/// multiple active result sets, so other commands here fail until the reader is disposed.
		/// </summary>
		public IDatabaseForwardReader CreateForwardReader( string sCommand ) {
			CheckReady();
			return new DatabaseForwardReaderMSSQL( m_oConnection, sCommand, m_oTransaction );
		}
		public IDatabaseTableAccessor CreateTableAccessor( string sCommand) {
			CheckReady();
			return new DatabaseTableAccessorMSSQL( m_oConnection, sCommand, m_oTransaction );
		}
		/// <summary>
		/// The query's where clause is never true, so Fill returns no rows and loads only the
		/// table's column schema, which is handed to the inserter together with this connection.
		/// </summary>
		public IDatabaseBulkRowsInserter CreateDatabaseBulkRowsInserter( string sTable ) {
			CheckReady();
			try {
				//Code borrowed form DatabaseTableAccessor to get schema from table specified.
				SqlDataAdapter oSqlDataAdapter = new SqlDataAdapter( "select * from " + sTable + " where 1=2", m_oConnection );
				oSqlDataAdapter.SelectCommand.Transaction = m_oTransaction;
				new SqlCommandBuilder(oSqlDataAdapter);
				DataTable oSchema = new DataTable();
				oSqlDataAdapter.Fill(oSchema);
				oSchema.TableName = sTable;

				//pass the found schema to the insertor
				return new DatabaseBulkRowsInserterMSSQL( this, oSchema );
			}
			catch (Exception e) {
				// Any failure is rethrown as a new exception that carries only the original
				// message.
				throw new Exception( "Error in DatabaseBulkRowsInserterMSSQL constructor: " + e.Message );
			}
		}

		/// <summary>
		/// Only one transaction may be pending; a second begin throws until the first is committed
		/// or rolled back.
		/// </summary>
		public void TransactionBegin() {
			CheckReady();
			if (m_oTransaction != null)
				throw new System.Exception( "Error in DatabaseConnectionMSSQL.TransactionBegin: transaction is already begun." );
			m_oTransaction = m_oConnection.BeginTransaction();
		}
		/// <summary>
		/// The field is cleared in finally, so even a failed commit leaves the connection ready for
		/// a new TransactionBegin.
		/// </summary>
		public void TransactionCommit() {
			if (m_oTransaction == null)
				throw new System.Exception( "Error in DatabaseConnectionMSSQL.TransactionCommit: there is no transaction to commit." );
			try {
				m_oTransaction.Commit();
			} finally {
				m_oTransaction = null;
			}
		}
		public void TransactionRollBack() {
			if (m_oTransaction == null)
				throw new System.Exception( "Error in DatabaseConnectionMSSQL.TransactionRollBack: there is no transaction to roll-back." );
			try {
				m_oTransaction.Rollback();
			} finally {
				m_oTransaction = null;
			}
		}
		/// <summary>
		/// Formats invariantly with 0 to 7 fractional-second digits, and the "f" specifiers cut
		/// digits off rather than round; for example, 13:05:07.1234567 with 3 decimals becomes
		/// "13:05:07.123" after the date part.
		/// </summary>
		public string ToStringDBTime( DateTime oTime, int iNumSecondDecimals ) {
			switch (iNumSecondDecimals) {
				case 0: return oTime.ToString( "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture );
				case 1: return oTime.ToString( "yyyy-MM-dd HH:mm:ss.f", CultureInfo.InvariantCulture );
				case 2: return oTime.ToString( "yyyy-MM-dd HH:mm:ss.ff", CultureInfo.InvariantCulture );
				case 3: return oTime.ToString( "yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture );
				case 4: return oTime.ToString( "yyyy-MM-dd HH:mm:ss.ffff", CultureInfo.InvariantCulture );
				case 5: return oTime.ToString( "yyyy-MM-dd HH:mm:ss.fffff", CultureInfo.InvariantCulture );
				case 6: return oTime.ToString( "yyyy-MM-dd HH:mm:ss.ffffff", CultureInfo.InvariantCulture );
				case 7: return oTime.ToString( "yyyy-MM-dd HH:mm:ss.fffffff", CultureInfo.InvariantCulture );
				default:
					throw new System.Exception( "Error in DatabaseConnectionMSSQL.ToStringDBTime: invalid NumSecondDecimals argument, must be in [0...7]." );
			}
		}
		/// <summary>
		/// The bulk-copy object shares this connection and the pending transaction, if one exists.
		/// </summary>
		internal SqlBulkCopy CreateSQLBulkCopyObject() {
			CheckReady();
			return new SqlBulkCopy(m_oConnection, SqlBulkCopyOptions.Default, m_oTransaction);
		}
	}
}
