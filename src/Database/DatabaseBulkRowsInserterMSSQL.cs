using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;

namespace StdLib.Database
{
    /// <summary>
    /// Bulk rows inserter for Microsoft SQL Server.
    /// </summary>
    public class DatabaseBulkRowsInserterMSSQL : IDatabaseBulkRowsInserter
    {
        /// <summary>
        /// Database connection object.
        /// Should be not null.
        /// </summary>
        private readonly DatabaseConnectionMSSQL m_oDBConnection;

        /// <summary>
        /// Defines table to insert into.
        /// Should be not null, TableName should be not null and not blank/empty.
        /// </summary>
        private readonly DataTable m_oTableTemplate;

        /// <summary>
        /// Bulk rows inserter constructor.
        /// </summary>
        /// <param name="oDBConnection">MSSQL Database Connection object.</param>
        /// <param name="oTableTemplate">Table to insert into.</param>
        public DatabaseBulkRowsInserterMSSQL(DatabaseConnectionMSSQL oDBConnection, DataTable oTableTemplate)
        {
            // Only the template's TableName and its column layout are used. The table's rows are
            // never sent.
            if (oDBConnection == null ||
                oTableTemplate == null)
            {
                throw new Exception("Error in DatabaseBulkRowsInserterMSSQL constructor: Invalid (null) argument(s).");
            }
            else if (String.IsNullOrWhiteSpace(oTableTemplate.TableName))
            {
                throw new Exception("Error in DatabaseBulkRowsInserterMSSQL constructor: Invalid (empty) TableName in the table-template argument.");
            }
            else
            {
                m_oDBConnection = oDBConnection;
                m_oTableTemplate = oTableTemplate;
            }
        }

        /// <summary>
        /// Inserts given array of rows into the table defined by the object.
        /// </summary>
        /// <param name="aoRows">Array of rows to insert into the table defined by the object.</param>
        public void Insert(DataRow[] aoRows) 
        {
            SqlBulkCopy oSqlBulkCopy = null;
            try
            {
                // Each call gets a new SqlBulkCopy bound to the connection's current transaction,
                // if any. Without column mappings, columns are matched by ordinal, so the rows
                // must follow the template's column order.
                oSqlBulkCopy = m_oDBConnection.CreateSQLBulkCopyObject();
                oSqlBulkCopy.DestinationTableName = m_oTableTemplate.TableName;
                oSqlBulkCopy.WriteToServer(aoRows);
            }
            catch (Exception ex)
            {
                // Only the inner message is kept; the original exception type and stack trace are
                // not carried.
                throw new Exception("Error in DatabaseBulkRowsInserterMSSQL.Insert(): " + ex.Message);
            }
            finally
            {
                if (oSqlBulkCopy != null)
                {
                    // The copier is closed on every path, including when creation itself succeeded
                    // and the write failed.
                    oSqlBulkCopy.Close();
                }
            }
        }

        /// <summary>
        /// Inserts all rows from the given datatable into the table defined by the object.
        /// </summary>
        /// <param name="oTblRows">Table wth rows to insert into the table defined by the object.</param>
        public void Insert(DataTable oTblRows)
        {
            SqlBulkCopy oSqlBulkCopy = null;
            try
            {
                oSqlBulkCopy = m_oDBConnection.CreateSQLBulkCopyObject();
                oSqlBulkCopy.DestinationTableName = m_oTableTemplate.TableName;
                oSqlBulkCopy.WriteToServer(oTblRows);
            }
            catch (Exception ex)
            {
                throw new Exception("Error in DatabaseBulkRowsInserterMSSQL.Insert(): " + ex.Message);
            }
            finally
            {
                if (oSqlBulkCopy != null)
                {
                    oSqlBulkCopy.Close();
                }
            }
        }

        /// <summary>
        /// Creates a new, independent row matching the table layout.
        /// </summary>
        /// <returns>Independent row matching the table layout.</returns>
        public DataRow CreateRow()
        {
            // The new row is detached: it is not added to the template. It reaches the database
            // only through Insert(DataRow[]).
            return m_oTableTemplate.NewRow();
        }
    }
}
