// Stand-in for Microsoft SQL Server, for StdLib's MS SQL Server jobs on machines where no SQL Server can be had.
// It is not SQL Server: a small TDS 7.4 listener on 127.0.0.1 that keeps each database (the login's database name)
// as an SQLite file in a folder, and runs the statements that StdLib's MSSQL classes send through System.Data.SqlClient
// on SQLite. It answers PRELOGIN (no encryption), LOGIN7 (no authentication), SQL batches, sp_executesql RPCs,
// transaction-manager requests, SqlBulkCopy's metadata query and BULK_LOAD, and ATTENTION; nothing else.
// Usage: mono MssqlServer.exe PORT FOLDER
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace StdLib.Stubs.MssqlServer {
	public static class Program {
		public static void Main( string[] asArgs ) {
			if (asArgs.Length != 2)
				throw new Exception( "Usage: MssqlServer.exe PORT FOLDER" );
			Directory.CreateDirectory( asArgs[1] );
			// Listens only on the loopback address, whereas SQL Server listens on the addresses it
			// is configured for.
			TcpListener oListener = new TcpListener( IPAddress.Loopback, int.Parse( asArgs[0] ) );
			oListener.Start();
			Console.WriteLine( "MssqlServer stand-in listening on 127.0.0.1:" + asArgs[0] );
			while (true) {
				TcpClient oClient = oListener.AcceptTcpClient();
				Thread oThread = new Thread( new Session( oClient, asArgs[1] ).Run );
				oThread.IsBackground = true;
				oThread.Start();
			}
		}
	}

	/// <summary>Column types that the stand-in sends: SQLite's declared types map onto them.</summary>
	internal enum ColumnType { Int, BigInt, Bit, Float, NVarChar, DateTime, VarBinary }

	internal class Column {
		public string m_sName;
		public ColumnType m_eType;
		public bool m_bKey;
		public bool m_bIdentity;
	}

	/// <summary>One client connection: reads TDS messages, runs them on the database's SQLite file, writes the answers.</summary>
	internal class Session {
		private const int mc_iPacketSize = 4096;
		private static readonly byte[] mc_abCollation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };   //SQL_Latin1_General_CP1_CI_AS
		private const byte mc_bCmdSelect = 0xC1, mc_bCmdInsert = 0xC3, mc_bCmdDelete = 0xC4, mc_bCmdUpdate = 0xC5;
		private const ushort mc_usDoneMore = 0x01, mc_usDoneError = 0x02, mc_usDoneCount = 0x10, mc_usDoneAttention = 0x20;

		private readonly TcpClient m_oClient;
		private readonly NetworkStream m_oStream;
		private readonly string m_sFolder;
		private SQLiteConnection m_oDb;
		private SQLiteTransaction m_oTransaction;
		private long m_lTransactionId;
		private string m_sBulkTable;
		private BinaryWriter m_oOut;

		public Session( TcpClient oClient, string sFolder ) {
			m_oClient = oClient;
			m_oStream = oClient.GetStream();
			m_sFolder = sFolder;
		}

		public void Run() {
			try {
				byte bType;
				byte[] abMessage;
				while (ReadMessage( out bType, out abMessage )) {
					m_oOut = new BinaryWriter( new MemoryStream(), Encoding.Unicode );
					switch (bType) {
						case 0x12: WritePreLogin(); break;
						case 0x10: Login( abMessage ); break;
						case 0x01: SqlBatch( abMessage ); break;
						case 0x03: Rpc( abMessage ); break;
						case 0x0E: TransactionManager( abMessage ); break;
						case 0x07: BulkLoad( abMessage ); break;
						case 0x06: WriteDone( 0xFD, mc_usDoneAttention, 0, 0 ); break;
						// Any other message type ends the whole connection, whereas SQL Server
						// handles further TDS message types.
						default: throw new Exception( "unsupported TDS message type " + bType );
					}
					SendMessage( ((MemoryStream) m_oOut.BaseStream).ToArray() );
				}
			} catch (Exception e) {
				Console.Error.WriteLine( "MssqlServer session ended: " + e.Message );
			} finally {
				if (m_oDb != null)
					m_oDb.Dispose();
				m_oClient.Close();
			}
		}

		#region packets
		private bool ReadMessage( out byte bType, out byte[] abMessage ) {
			MemoryStream oMessage = new MemoryStream();
			byte[] abHeader = new byte[8];
			bType = 0;
			abMessage = null;
			while (true) {
				if (!ReadExactly( abHeader, 8 ))
					return false;
				bType = abHeader[0];
				int iLength = (abHeader[2] << 8) | abHeader[3];
				byte[] abData = new byte[iLength - 8];
				if (!ReadExactly( abData, abData.Length ))
					return false;
				oMessage.Write( abData, 0, abData.Length );
				if ((abHeader[1] & 0x01) != 0)
					break;
			}
			abMessage = oMessage.ToArray();
			return true;
		}

		private bool ReadExactly( byte[] abBuffer, int iCount ) {
			int iRead = 0;
			while (iRead < iCount) {
				int i = m_oStream.Read( abBuffer, iRead, iCount - iRead );
				if (i <= 0)
					return false;
				iRead += i;
			}
			return true;
		}

		private void SendMessage( byte[] abData ) {
			int iOffset = 0;
			byte bPacketId = 1;
			do {
				int iChunk = System.Math.Min( mc_iPacketSize - 8, abData.Length - iOffset );
				bool bLast = iOffset + iChunk >= abData.Length;
				byte[] abPacket = new byte[iChunk + 8];
				abPacket[0] = 0x04;
				abPacket[1] = (byte) (bLast ? 0x01 : 0x00);
				abPacket[2] = (byte) (abPacket.Length >> 8);
				abPacket[3] = (byte) abPacket.Length;
				abPacket[6] = bPacketId++;
				Array.Copy( abData, iOffset, abPacket, 8, iChunk );
				m_oStream.Write( abPacket, 0, abPacket.Length );
				iOffset += iChunk;
			} while (iOffset < abData.Length);
		}
		#endregion

		#region login
		private void WritePreLogin() {
			//option tokens: VERSION, ENCRYPTION (2: not supported), INSTOPT, THREADID, MARS (0: off)
			byte[] abTokens = { 0x00, 0x01, 0x02, 0x03, 0x04 };
			byte[] abLengths = { 6, 1, 1, 4, 1 };
			int iOffset = abTokens.Length * 5 + 1;
			for (int i = 0; i < abTokens.Length; i++) {
				m_oOut.Write( abTokens[i] );
				m_oOut.Write( (byte) (iOffset >> 8) );
				m_oOut.Write( (byte) iOffset );
				m_oOut.Write( (byte) 0 );
				m_oOut.Write( abLengths[i] );
				iOffset += abLengths[i];
			}
			m_oOut.Write( (byte) 0xFF );
			m_oOut.Write( new byte[] { 15, 0, 0x07, 0xD0, 0, 0 } );
			// Announces encryption as not supported and MARS as off, so clients must connect
			// without TLS, whereas SQL Server can offer encryption.
			m_oOut.Write( (byte) 2 );
			m_oOut.Write( (byte) 0 );
			m_oOut.Write( Thread.CurrentThread.ManagedThreadId );
			m_oOut.Write( (byte) 0 );
		}

		/// <summary>
		/// Only the database name is read from LOGIN7; user name and password are ignored, so every
		/// login succeeds, unlike SQL Server, which authenticates the login.
		/// </summary>
		private void Login( byte[] abLogin ) {
			int iDbOffset = BitConverter.ToUInt16( abLogin, 68 );
			int iDbLength = BitConverter.ToUInt16( abLogin, 70 );
			string sDatabase = Encoding.Unicode.GetString( abLogin, iDbOffset, iDbLength * 2 );
			if (sDatabase == "" || sDatabase.IndexOfAny( Path.GetInvalidFileNameChars() ) >= 0)
				throw new Exception( "invalid database name [" + sDatabase + "]" );
			// Opening the SQLite file creates it when absent, so any valid name gives a new empty
			// database, whereas SQL Server refuses a login to a database that does not exist.
			m_oDb = new SQLiteConnection( "Data Source=\"" + Path.Combine( m_sFolder, sDatabase + ".db" ) + "\";Default Timeout=30" );
			m_oDb.Open();

			byte[] abProgName = Encoding.Unicode.GetBytes( "MssqlServer" );
			m_oOut.Write( (byte) 0xAD );
			m_oOut.Write( (ushort) (1 + 4 + 1 + abProgName.Length + 4) );
			m_oOut.Write( (byte) 1 );
			m_oOut.Write( new byte[] { 0x74, 0x00, 0x00, 0x04 } );
			WriteBVarChar( "MssqlServer" );
			m_oOut.Write( new byte[] { 15, 0, 0x07, 0xD0 } );
			byte[] abDbName = Encoding.Unicode.GetBytes( sDatabase );
			m_oOut.Write( (byte) 0xE3 );
			m_oOut.Write( (ushort) (1 + 1 + abDbName.Length + 1) );
			m_oOut.Write( (byte) 1 );
			WriteBVarChar( sDatabase );
			m_oOut.Write( (byte) 0 );
			WriteEnvChangeBinary( 7, mc_abCollation, null );
			WriteDone( 0xFD, 0, 0, 0 );
		}
		#endregion

		#region requests
		private static int SkipAllHeaders( byte[] abMessage ) {
			return (int) BitConverter.ToUInt32( abMessage, 0 );
		}

		private void SqlBatch( byte[] abMessage ) {
			int iStart = SkipAllHeaders( abMessage );
			string sText = Encoding.Unicode.GetString( abMessage, iStart, abMessage.Length - iStart );
			try {
				bool bFormatOnly = Regex.IsMatch( sText, @"SET\s+FMTONLY\s+ON", RegexOptions.IgnoreCase );
				bool bKeyInfo = Regex.IsMatch( sText, @"SET\s+NO_BROWSETABLE\s+ON", RegexOptions.IgnoreCase );
				sText = Regex.Replace( sText, @"SET\s+(FMTONLY|NO_BROWSETABLE)\s+(ON|OFF)\s*;?", " ", RegexOptions.IgnoreCase );

				Match oBulk = Regex.Match( sText, @"^\s*insert\s+bulk\s+(\S+)", RegexOptions.IgnoreCase );
				if (oBulk.Success) {
					m_sBulkTable = TrimName( oBulk.Groups[1].Value );
					WriteDone( 0xFD, 0, 0, 0 );
					return;
				}
				// Answers 1 when a transaction is open and 0 otherwise, so nested transactions are
				// never counted as SQL Server counts them.
				if (Regex.IsMatch( sText, @"select\s+@@trancount\s*;?", RegexOptions.IgnoreCase )) {
					sText = Regex.Replace( sText, @"select\s+@@trancount\s*;?", " ", RegexOptions.IgnoreCase );
					WriteColumnMetadata( new[] { new Column { m_sName = "", m_eType = ColumnType.Int } } );
					WriteRow( new[] { new Column { m_eType = ColumnType.Int } }, new object[] { m_oTransaction != null ? 1 : 0 } );
					WriteDone( 0xFD, mc_usDoneMore | mc_usDoneCount, mc_bCmdSelect, 1 );
				}
				string sCollationsTable = null;
				Match oCollations = Regex.Match( sText, @"exec\s+\.\.sp_tablecollations_100\s+N'([^']*)'", RegexOptions.IgnoreCase );
				if (oCollations.Success) {
					sCollationsTable = TrimName( oCollations.Groups[1].Value );
					sText = sText.Remove( oCollations.Index, oCollations.Length );
				}
				// The text goes to SQLite as it stands, so syntax that only T-SQL knows fails with
				// SQLite's message instead of running as on SQL Server.
				long lCount = Execute( sText.Trim(), null, bFormatOnly, bKeyInfo );
				if (sCollationsTable != null)
					WriteTableCollations( sCollationsTable );
				byte bCmd = DmlCommand( sText );
				if (bCmd != 0)
					WriteDone( 0xFD, mc_usDoneCount, bCmd, lCount );
				else
					WriteDone( 0xFD, 0, 0, 0 );
			} catch (Exception e) {
				WriteError( e.Message );
				WriteDone( 0xFD, mc_usDoneError, 0, 0 );
			}
		}

		private void Rpc( byte[] abMessage ) {
			int iPos = SkipAllHeaders( abMessage );
			while (iPos < abMessage.Length) {
				ushort usNameLength = BitConverter.ToUInt16( abMessage, iPos );
				iPos += 2;
				string sProc;
				if (usNameLength == 0xFFFF) {
					ushort usProcId = BitConverter.ToUInt16( abMessage, iPos );
					sProc = usProcId == 10 ? "sp_executesql" : "#" + usProcId;
					iPos += 2;
				} else {
					sProc = Encoding.Unicode.GetString( abMessage, iPos, usNameLength * 2 );
					iPos += usNameLength * 2;
				}
				iPos += 2;   //option flags
				List<KeyValuePair<string, object>> aoParams = new List<KeyValuePair<string, object>>();
				while (iPos < abMessage.Length && abMessage[iPos] != 0xFF && abMessage[iPos] != 0x80) {
					int iNameLength = abMessage[iPos++];
					string sName = Encoding.Unicode.GetString( abMessage, iPos, iNameLength * 2 );
					iPos += iNameLength * 2 + 1;   //name, status flags
					TypeInfo oType = TypeInfo.Read( abMessage, ref iPos, false );
					aoParams.Add( new KeyValuePair<string, object>( sName, oType.ReadValue( abMessage, ref iPos ) ) );
				}
				bool bLast = iPos >= abMessage.Length;
				if (!bLast)
					iPos++;   //batch separator between RPCs
				try {
					// Only sp_executesql is run; every other stored procedure, including system
					// procedures SQL Server provides, gets the not-found error.
					if (sProc != "sp_executesql" || aoParams.Count < 1)
						throw new Exception( "Could not find stored procedure '" + sProc + "'." );
					string sStatement = (string) aoParams[0].Value;
					aoParams.RemoveAt( 0 );
					if (aoParams.Count > 0 && aoParams[0].Key == "")
						aoParams.RemoveAt( 0 );   //@params: the declarations, not needed by SQLite
					long lCount = Execute( sStatement, aoParams, false, false );
					byte bCmd = DmlCommand( sStatement );
					WriteDone( 0xFF, (ushort) (mc_usDoneMore | (bCmd != 0 ? mc_usDoneCount : 0)), bCmd, lCount );
					m_oOut.Write( (byte) 0x79 );
					m_oOut.Write( 0 );
					WriteDone( 0xFE, (ushort) (bLast ? 0 : mc_usDoneMore), 0xE0, 0 );
				} catch (Exception e) {
					WriteError( e.Message );
					WriteDone( 0xFE, (ushort) (mc_usDoneError | (bLast ? 0 : mc_usDoneMore)), 0xE0, 0 );
				}
			}
		}

		private void TransactionManager( byte[] abMessage ) {
			int iPos = SkipAllHeaders( abMessage );
			ushort usRequest = BitConverter.ToUInt16( abMessage, iPos );
			byte[] abDescriptor = BitConverter.GetBytes( m_lTransactionId );
			try {
				// Only begin, commit and rollback are handled, and the isolation level sent with
				// begin is not read; SQL Server also serves other transaction-manager requests.
				switch (usRequest) {
					case 5:   //begin
						m_oTransaction = m_oDb.BeginTransaction();
						abDescriptor = BitConverter.GetBytes( ++m_lTransactionId );
						WriteEnvChangeBinary( 8, abDescriptor, null );
						break;
					case 7:   //commit
					case 8:   //rollback
						if (m_oTransaction == null)
							throw new Exception( "The COMMIT/ROLLBACK TRANSACTION request has no corresponding BEGIN TRANSACTION." );
						if (usRequest == 7)
							m_oTransaction.Commit();
						else
							m_oTransaction.Rollback();
						m_oTransaction = null;
						WriteEnvChangeBinary( (byte) (usRequest == 7 ? 9 : 10), null, abDescriptor );
						break;
					default:
						throw new Exception( "unsupported transaction-manager request " + usRequest );
				}
				WriteDone( 0xFD, 0, 0, 0 );
			} catch (Exception e) {
				WriteError( e.Message );
				WriteDone( 0xFD, mc_usDoneError, 0, 0 );
			}
		}

		private void BulkLoad( byte[] abMessage ) {
			int iPos = 0;
			List<string> asColumns = new List<string>();
			List<TypeInfo> aoTypes = new List<TypeInfo>();
			long lCount = 0;
			try {
				if (m_sBulkTable == null)
					throw new Exception( "bulk load without an 'insert bulk' statement" );
				SQLiteCommand oInsert = null;
				while (iPos < abMessage.Length) {
					byte bToken = abMessage[iPos++];
					if (bToken == 0x81) {
						int iNumColumns = BitConverter.ToUInt16( abMessage, iPos );
						iPos += 2;
						for (int i = 0; i < iNumColumns; i++) {
							iPos += 6;   //user type, flags
							aoTypes.Add( TypeInfo.Read( abMessage, ref iPos, true ) );
							int iNameLength = abMessage[iPos++];
							asColumns.Add( Encoding.Unicode.GetString( abMessage, iPos, iNameLength * 2 ) );
							iPos += iNameLength * 2;
						}
						string sValues = "";
						for (int i = 0; i < asColumns.Count; i++)
							sValues += (i > 0 ? ", @c" : "@c") + i;
						oInsert = new SQLiteCommand( "insert into [" + m_sBulkTable + "] ([" + string.Join( "], [", asColumns ) + "]) values (" + sValues + ")", m_oDb, m_oTransaction );
					} else if (bToken == 0xD1) {
						oInsert.Parameters.Clear();
						for (int i = 0; i < aoTypes.Count; i++)
							oInsert.Parameters.AddWithValue( "@c" + i, aoTypes[i].ReadValue( abMessage, ref iPos ) ?? DBNull.Value );
						lCount += oInsert.ExecuteNonQuery();
					} else if (bToken == 0xFD) {
						break;
					} else {
						throw new Exception( "unsupported token in bulk load: " + bToken );
					}
				}
				WriteDone( 0xFD, mc_usDoneCount, 0xF0, lCount );
			} catch (Exception e) {
				WriteError( e.Message );
				WriteDone( 0xFD, mc_usDoneError, 0, 0 );
			} finally {
				m_sBulkTable = null;
			}
		}
		#endregion

		#region statements on SQLite
		private static string TrimName( string sName ) {
			sName = sName.Trim().TrimStart( '.' );
			int iDot = sName.LastIndexOf( "].[" );
			if (iDot >= 0)
				sName = sName.Substring( iDot + 2 );
			return sName.Trim( '[', ']' );
		}

		private static byte DmlCommand( string sStatement ) {
			Match oMatch = Regex.Match( sStatement, @"^\s*(insert|update|delete)\b", RegexOptions.IgnoreCase );
			if (!oMatch.Success)
				return 0;
			switch (oMatch.Groups[1].Value.ToLowerInvariant()) {
				case "insert": return mc_bCmdInsert;
				case "update": return mc_bCmdUpdate;
				default: return mc_bCmdDelete;
			}
		}

		/// <summary>Runs the statement(s) on SQLite and writes each result set; returns the number of changed rows.</summary>
		private long Execute( string sStatement, List<KeyValuePair<string, object>> aoParams, bool bFormatOnly, bool bKeyInfo ) {
			if (sStatement == "")
				return 0;
			Dictionary<string, Column> oTableColumns = null;
			Match oTable = Regex.Match( sStatement, @"^\s*select\b.*?\bfrom\s+(\[[^\]]+\]|\w+)", RegexOptions.IgnoreCase | RegexOptions.Singleline );
			string sTable = oTable.Success ? TrimName( oTable.Groups[1].Value ) : null;
			if (sTable != null)
				oTableColumns = TableColumns( sTable );
			using (SQLiteCommand oCommand = new SQLiteCommand( sStatement, m_oDb, m_oTransaction )) {
				if (aoParams != null)
					foreach (KeyValuePair<string, object> oParam in aoParams)
						oCommand.Parameters.AddWithValue( oParam.Key, oParam.Value ?? DBNull.Value );
				using (SQLiteDataReader oReader = oCommand.ExecuteReader()) {
					do {
						if (oReader.FieldCount == 0)
							continue;
						List<object[]> aoRows = new List<object[]>();
						while (!bFormatOnly && oReader.Read()) {
							object[] aoRow = new object[oReader.FieldCount];
							for (int i = 0; i < aoRow.Length; i++)
								aoRow[i] = oReader.IsDBNull( i ) ? null : oReader.GetValue( i );
							aoRows.Add( aoRow );
						}
						Column[] aoColumns = new Column[oReader.FieldCount];
						for (int i = 0; i < aoColumns.Length; i++) {
							Column oKnown;
							aoColumns[i] = new Column { m_sName = oReader.GetName( i ) };
							if (oTableColumns != null && oTableColumns.TryGetValue( aoColumns[i].m_sName, out oKnown )) {
								aoColumns[i].m_bKey = oKnown.m_bKey;
								aoColumns[i].m_bIdentity = oKnown.m_bIdentity;
							}
							aoColumns[i].m_eType = MapType( oReader.GetDataTypeName( i ), aoRows, i );
						}
						WriteColumnMetadata( aoColumns );
						if (bKeyInfo && sTable != null)
							WriteTableNameAndColumnInfo( sTable, aoColumns );
						foreach (object[] aoRow in aoRows)
							WriteRow( aoColumns, aoRow );
						WriteDone( 0xFD, mc_usDoneMore | mc_usDoneCount, mc_bCmdSelect, aoRows.Count );
					} while (oReader.NextResult());
					oReader.Close();
					return System.Math.Max( oReader.RecordsAffected, 0 );
				}
			}
		}

		private Dictionary<string, Column> TableColumns( string sTable ) {
			Dictionary<string, Column> oColumns = new Dictionary<string, Column>( StringComparer.OrdinalIgnoreCase );
			List<Column> aoKeys = new List<Column>();
			string sKeyType = null;
			using (SQLiteCommand oCommand = new SQLiteCommand( "pragma table_info([" + sTable + "])", m_oDb, m_oTransaction ))
			using (SQLiteDataReader oReader = oCommand.ExecuteReader()) {
				while (oReader.Read()) {
					Column oColumn = new Column { m_sName = oReader.GetString( 1 ), m_eType = MapType( oReader.GetString( 2 ), null, 0 ) };
					oColumn.m_bKey = Convert.ToInt32( oReader.GetValue( 5 ) ) > 0;
					if (oColumn.m_bKey) {
						aoKeys.Add( oColumn );
						sKeyType = oReader.GetString( 2 );
					}
					oColumns[oColumn.m_sName] = oColumn;
				}
			}
			//a single "integer primary key" column is SQLite's rowid: it numbers new rows itself
			if (aoKeys.Count == 1 && sKeyType.Equals( "integer", StringComparison.OrdinalIgnoreCase ))
				aoKeys[0].m_bIdentity = true;
			return oColumns;
		}

		private static ColumnType MapType( string sDeclared, List<object[]> aoRows, int iColumn ) {
			string s = (sDeclared ?? "").ToLowerInvariant();
			if (s.Contains( "bigint" )) return ColumnType.BigInt;
			if (s.Contains( "int" )) return ColumnType.Int;
			if (s.Contains( "bit" ) || s.Contains( "bool" )) return ColumnType.Bit;
			if (s.Contains( "float" ) || s.Contains( "real" ) || s.Contains( "double" )) return ColumnType.Float;
			if (s.Contains( "char" ) || s.Contains( "text" ) || s.Contains( "clob" )) return ColumnType.NVarChar;
			if (s.Contains( "date" ) || s.Contains( "time" )) return ColumnType.DateTime;
			if (s.Contains( "blob" ) || s.Contains( "binary" )) return ColumnType.VarBinary;
			//no declared type (an expression): take it from the values
			ColumnType eType = ColumnType.Int;
			if (aoRows != null)
				foreach (object[] aoRow in aoRows) {
					object o = aoRow[iColumn];
					if (o is string) return ColumnType.NVarChar;
					if (o is byte[]) return ColumnType.VarBinary;
					if (o is double || o is float || o is decimal) eType = ColumnType.Float;
					else if (o is long && ((long) o > int.MaxValue || (long) o < int.MinValue) && eType == ColumnType.Int) eType = ColumnType.BigInt;
				}
			return eType;
		}

		private void WriteTableCollations( string sTable ) {
			Column[] aoColumns = {
				new Column { m_sName = "colid", m_eType = ColumnType.Int },
				new Column { m_sName = "name", m_eType = ColumnType.NVarChar },
				new Column { m_sName = "tds_collation", m_eType = ColumnType.VarBinary },
				new Column { m_sName = "collation_name", m_eType = ColumnType.NVarChar } };
			WriteColumnMetadata( aoColumns );
			int iColumn = 0;
			foreach (Column oColumn in TableColumns( sTable ).Values) {
				bool bText = oColumn.m_eType == ColumnType.NVarChar;
				WriteRow( aoColumns, new object[] { ++iColumn, oColumn.m_sName, bText ? mc_abCollation : null, null } );
			}
			WriteDone( 0xFD, mc_usDoneMore | mc_usDoneCount, mc_bCmdSelect, iColumn );
		}
		#endregion

		#region tokens
		private void WriteBVarChar( string s ) {
			m_oOut.Write( (byte) s.Length );
			m_oOut.Write( Encoding.Unicode.GetBytes( s ) );
		}

		private void WriteUsVarChar( string s ) {
			m_oOut.Write( (ushort) s.Length );
			m_oOut.Write( Encoding.Unicode.GetBytes( s ) );
		}

		private void WriteEnvChangeBinary( byte bType, byte[] abNew, byte[] abOld ) {
			abNew = abNew ?? new byte[0];
			abOld = abOld ?? new byte[0];
			m_oOut.Write( (byte) 0xE3 );
			m_oOut.Write( (ushort) (3 + abNew.Length + abOld.Length) );
			m_oOut.Write( bType );
			m_oOut.Write( (byte) abNew.Length );
			m_oOut.Write( abNew );
			m_oOut.Write( (byte) abOld.Length );
			m_oOut.Write( abOld );
		}

		private void WriteDone( byte bToken, ushort usStatus, byte bCmd, long lCount ) {
			m_oOut.Write( bToken );
			m_oOut.Write( usStatus );
			m_oOut.Write( (ushort) bCmd );
			m_oOut.Write( lCount );
		}

		private void WriteError( string sMessage ) {
			MemoryStream oBody = new MemoryStream();
			BinaryWriter oOut = m_oOut;
			m_oOut = new BinaryWriter( oBody, Encoding.Unicode );
			m_oOut.Write( 50000 );
			m_oOut.Write( (byte) 1 );
			m_oOut.Write( (byte) 16 );
			WriteUsVarChar( sMessage.Length > 4000 ? sMessage.Substring( 0, 4000 ) : sMessage );
			WriteBVarChar( "MssqlServer" );
			WriteBVarChar( "" );
			m_oOut.Write( 1 );
			m_oOut = oOut;
			m_oOut.Write( (byte) 0xAA );
			m_oOut.Write( (ushort) oBody.Length );
			m_oOut.Write( oBody.ToArray() );
		}

		private void WriteColumnMetadata( Column[] aoColumns ) {
			m_oOut.Write( (byte) 0x81 );
			m_oOut.Write( (ushort) aoColumns.Length );
			foreach (Column oColumn in aoColumns) {
				m_oOut.Write( 0 );   //user type
				//nullable; read/write, or read-only with the identity flag
				m_oOut.Write( (ushort) (0x01 | (oColumn.m_bIdentity ? 0x10 : 0x0C)) );
				switch (oColumn.m_eType) {
					case ColumnType.Int: m_oOut.Write( new byte[] { 0x26, 4 } ); break;
					case ColumnType.BigInt: m_oOut.Write( new byte[] { 0x26, 8 } ); break;
					case ColumnType.Bit: m_oOut.Write( new byte[] { 0x68, 1 } ); break;
					case ColumnType.Float: m_oOut.Write( new byte[] { 0x6D, 8 } ); break;
					case ColumnType.DateTime: m_oOut.Write( new byte[] { 0x6F, 8 } ); break;
					// Every text column is described as nvarchar of 8000 bytes and every binary
					// one as varbinary of 8000 bytes, whatever its declared size, unlike SQL
					// Server, which reports the declared length.
					case ColumnType.NVarChar: m_oOut.Write( (byte) 0xE7 ); m_oOut.Write( (ushort) 8000 ); m_oOut.Write( mc_abCollation ); break;
					case ColumnType.VarBinary: m_oOut.Write( (byte) 0xA5 ); m_oOut.Write( (ushort) 8000 ); break;
				}
				WriteBVarChar( oColumn.m_sName );
			}
		}

		private void WriteTableNameAndColumnInfo( string sTable, Column[] aoColumns ) {
			byte[] abTable = Encoding.Unicode.GetBytes( sTable );
			m_oOut.Write( (byte) 0xA4 );
			m_oOut.Write( (ushort) (1 + 2 + abTable.Length) );
			m_oOut.Write( (byte) 1 );
			WriteUsVarChar( sTable );
			m_oOut.Write( (byte) 0xA5 );
			m_oOut.Write( (ushort) (3 * aoColumns.Length) );
			for (int i = 0; i < aoColumns.Length; i++) {
				m_oOut.Write( (byte) (i + 1) );
				m_oOut.Write( (byte) 1 );
				m_oOut.Write( (byte) (aoColumns[i].m_bKey ? 0x08 : 0x00) );
			}
		}

		private void WriteRow( Column[] aoColumns, object[] aoValues ) {
			m_oOut.Write( (byte) 0xD1 );
			for (int i = 0; i < aoColumns.Length; i++) {
				object o = aoValues[i];
				switch (aoColumns[i].m_eType) {
					case ColumnType.Int:
						if (o == null) m_oOut.Write( (byte) 0 ); else { m_oOut.Write( (byte) 4 ); m_oOut.Write( Convert.ToInt32( o ) ); }
						break;
					case ColumnType.BigInt:
						if (o == null) m_oOut.Write( (byte) 0 ); else { m_oOut.Write( (byte) 8 ); m_oOut.Write( Convert.ToInt64( o ) ); }
						break;
					case ColumnType.Bit:
						if (o == null) m_oOut.Write( (byte) 0 ); else { m_oOut.Write( (byte) 1 ); m_oOut.Write( (byte) (Convert.ToBoolean( o ) ? 1 : 0) ); }
						break;
					case ColumnType.Float:
						if (o == null) m_oOut.Write( (byte) 0 ); else { m_oOut.Write( (byte) 8 ); m_oOut.Write( Convert.ToDouble( o, CultureInfo.InvariantCulture ) ); }
						break;
					case ColumnType.DateTime:
						if (o == null) { m_oOut.Write( (byte) 0 ); break; }
						DateTime oTime = Convert.ToDateTime( o, CultureInfo.InvariantCulture );
						m_oOut.Write( (byte) 8 );
						m_oOut.Write( (int) (oTime.Date - new DateTime( 1900, 1, 1 )).TotalDays );
						m_oOut.Write( (int) System.Math.Round( oTime.TimeOfDay.Ticks * 300.0 / TimeSpan.TicksPerSecond ) );
						break;
					case ColumnType.NVarChar:
						if (o == null) { m_oOut.Write( (ushort) 0xFFFF ); break; }
						byte[] abText = Encoding.Unicode.GetBytes( o is byte[] ? Encoding.UTF8.GetString( (byte[]) o ) : Convert.ToString( o, CultureInfo.InvariantCulture ) );
						m_oOut.Write( (ushort) abText.Length );
						m_oOut.Write( abText );
						break;
					case ColumnType.VarBinary:
						if (o == null) { m_oOut.Write( (ushort) 0xFFFF ); break; }
						byte[] abBytes = o as byte[] ?? Encoding.UTF8.GetBytes( Convert.ToString( o, CultureInfo.InvariantCulture ) );
						m_oOut.Write( (ushort) abBytes.Length );
						m_oOut.Write( abBytes );
						break;
				}
			}
		}
		#endregion
	}

	/// <summary>TYPE_INFO of a parameter or a bulk-load column, and the reading of its values.</summary>
	internal class TypeInfo {
		private byte m_bType;
		private int m_iLengthSize;   //size of each value's length prefix: 1, 2 or 4; 8 for PLP

		public static TypeInfo Read( byte[] ab, ref int iPos, bool bBulkColumn ) {
			TypeInfo o = new TypeInfo { m_bType = ab[iPos++] };
			switch (o.m_bType) {
				case 0x26: case 0x68: case 0x6D: case 0x6F:                        //intn, bitn, floatn, datetimen
					iPos++;   //maximal length
					o.m_iLengthSize = 1;
					break;
				case 0xE7: case 0xA5:                                              //nvarchar, varbinary
					o.m_iLengthSize = BitConverter.ToUInt16( ab, iPos ) == 0xFFFF ? 8 : 2;
					iPos += 2;
					if (o.m_bType == 0xE7)
						iPos += 5;   //collation
					break;
				case 0x63:                                                         //ntext (a long @stmt)
					iPos += 9;   //maximal length, collation
					if (bBulkColumn)
						throw new Exception( "ntext columns are not supported in bulk load" );
					o.m_iLengthSize = 4;
					break;
				default:
					throw new Exception( "unsupported TDS type 0x" + o.m_bType.ToString( "X2" ) );
			}
			return o;
		}

		public object ReadValue( byte[] ab, ref int iPos ) {
			int iLength;
			byte[] abValue;
			if (m_iLengthSize == 8) {
				if (BitConverter.ToUInt64( ab, iPos ) == ulong.MaxValue) {
					iPos += 8;
					return null;
				}
				iPos += 8;
				MemoryStream oChunks = new MemoryStream();
				int iChunk;
				while ((iChunk = BitConverter.ToInt32( ab, iPos )) > 0) {
					oChunks.Write( ab, iPos + 4, iChunk );
					iPos += 4 + iChunk;
				}
				iPos += 4;
				abValue = oChunks.ToArray();
			} else {
				if (m_iLengthSize == 1) iLength = ab[iPos];
				else if (m_iLengthSize == 2) iLength = BitConverter.ToUInt16( ab, iPos );
				else iLength = BitConverter.ToInt32( ab, iPos );
				iPos += m_iLengthSize;
				if ((m_iLengthSize == 1 && iLength == 0) || (m_iLengthSize == 2 && iLength == 0xFFFF) || iLength < 0)
					return null;
				abValue = new byte[iLength];
				Array.Copy( ab, iPos, abValue, 0, iLength );
				iPos += iLength;
			}
			switch (m_bType) {
				case 0x68: return abValue[0] != 0;
				case 0x26:
					return abValue.Length == 1 ? abValue[0] : abValue.Length == 2 ? BitConverter.ToInt16( abValue, 0 ) : abValue.Length == 4 ? BitConverter.ToInt32( abValue, 0 ) : (object) BitConverter.ToInt64( abValue, 0 );
				case 0x6D:
					return abValue.Length == 4 ? BitConverter.ToSingle( abValue, 0 ) : BitConverter.ToDouble( abValue, 0 );
				case 0x6F:
					if (abValue.Length == 4)
						return new DateTime( 1900, 1, 1 ).AddDays( BitConverter.ToUInt16( abValue, 0 ) ).AddMinutes( BitConverter.ToUInt16( abValue, 2 ) );
					return new DateTime( 1900, 1, 1 ).AddDays( BitConverter.ToInt32( abValue, 0 ) ).AddTicks( (long) System.Math.Round( BitConverter.ToUInt32( abValue, 4 ) * (double) TimeSpan.TicksPerSecond / 300.0 ) );
				case 0xE7: case 0x63: return Encoding.Unicode.GetString( abValue );
				default: return abValue;
			}
		}
	}
}
