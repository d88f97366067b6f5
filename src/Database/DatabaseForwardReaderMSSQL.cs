using System;
using System.Collections.Generic;
using System.Data.SqlClient;

namespace StdLib.Database {
	/// <summary>MS SQL-Server specific realization of IDatabaseForwardReader</summary>
	public class DatabaseForwardReaderMSSQL : IDatabaseForwardReader {
		
		SqlDataReader m_oDataReader = null;
		IReadOnlyList<string> m_asColumnNamesList = null;		//NB: Null indicates that the list hasn't been initilized yet to minimize # memory alllocations (esp. garbage-collection invocations)
		HashSet<string> m_oColumnNamesSet = null;				//NB: Null indicates that the set hasn't been initilized yet to minimize # memory alllocations (esp. garbage-collection invocations)
		void CheckReady() {
			if (m_oDataReader == null)
				throw new System.Exception( "Trying to operate on the null/disposed database ForwardReader." );
			if (m_oDataReader.IsClosed)
				throw new System.Exception( "Trying to operate on database ForwardReader which is closed." );
		}

		/// <summary>
		/// The command is disposed as soon as the reader is open; only the reader is kept, so this
		/// object must be disposed to close it.
		/// </summary>
		internal DatabaseForwardReaderMSSQL( SqlConnection oConnection, string sCommand, SqlTransaction oTransaction ) {
			using (SqlCommand oDataCommand = new SqlCommand(sCommand, oConnection, oTransaction))
				m_oDataReader = oDataCommand.ExecuteReader();
		}
		public void Dispose() {
			// Null doubles as the disposed marker, so a second Dispose does nothing and CheckReady
			// rejects any later use.
			if (m_oDataReader != null) {
				m_oDataReader.Close();
				m_oDataReader.Dispose();
				m_oDataReader = null;
				m_asColumnNamesList = null;
				m_oColumnNamesSet = null;
			}
		}

		public object this[ string sColName ] {
			get {
				CheckReady();
				//NB: Value from indexer of SqlDataReader is an Object whose real type is converted to the major type
				return DataTypeTransformator.ToMajorType( m_oDataReader[ sColName ] );
			}
		}
		public object this[ int iColIdx ] {
			get {
				CheckReady();
				//NB: See note for "this[ string sColName ]" property
				return DataTypeTransformator.ToMajorType( m_oDataReader[ iColIdx ] );
			}
		}
		public int NumColumns {
			get {
				CheckReady();
				return m_oDataReader.FieldCount;
			}
		}
		public IReadOnlyList<string> ColumnNames {
			get {
				CheckReady();
				if (m_asColumnNamesList == null) {
					List<string> asListTemp = new List<string>( NumColumns );
					// Capacity equals NumColumns right after construction and adding within it
					// never grows the list, so the loop runs exactly NumColumns times.
					for (int i = 0; i < asListTemp.Capacity; i++)
						asListTemp.Add( m_oDataReader.GetName( i ) );
					m_asColumnNamesList = asListTemp;
				}
				return m_asColumnNamesList;
			}
		}
		public bool ContainsColumn( string sColumnName ) {
			CheckReady();
			if (m_oColumnNamesSet == null)
				m_oColumnNamesSet = new HashSet<string>( this.ColumnNames, StringComparer.OrdinalIgnoreCase );
			return m_oColumnNamesSet.Contains( sColumnName );
		}
		public bool ReadNext() {
			CheckReady();
			// Column values are readable only after this has returned true.
			return m_oDataReader.Read();
		}

	}
}
