using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace StdLib.Database
{
    /// <summary>
    /// Writes rows by a pipe-alike manner into a table using database connection backend.
    /// Useful for high-performance writing large amounts of rows into a table.
    /// May cache the rows up-to the *cache* size specified in the object constructor.
    /// </summary>
    public class DatabaseTablePipeWriter
    {
        /// <summary>
        /// Database connection object that establishes connection to some DB.
        /// </summary>
        private IDatabaseConnection m_oConnection;

        /// <summary>
        /// Database - specific object for bulk row insertion into tables.
        /// </summary>
        private IDatabaseBulkRowsInserter m_oBulkRowsInserter; 

        /// <summary>
        /// Column names of the destination table to insert rows into.
        /// </summary>
        private readonly string[] m_asColumnNamesSeq;

        /// <summary>
        /// Number of rows in cache to trigger flush to database.
        /// </summary>
        private readonly int m_iCacheSizeToTriggerFlush; 
        /// <summary>
        /// Limitation for number of rows in cache to trigger flush to database.
        /// </summary>
        private const int m_iCacheSizeToTriggerFlushLim = 10000;

        /// <summary>
        /// Number of currently cached rows to insert into table.
        /// </summary>
        private int m_iNumCachedRows; 

        /// <summary>
        /// Rows to be written into a table.
        /// It serves as both cache and buffer alike.
        /// </summary>
        private DataRow[] m_aoRowsBuffer;

        /// <summary>
        /// Returns database connection object of the instance.
        /// </summary>
        public IDatabaseConnection DatabaseConnection
        {
            get { return m_oConnection; }
        }

        /// <summary>
        /// Number of active columns.
        /// Actual number of columns that are written (some other might be omitted).
        /// </summary>
        public int NumActiveColumns
        {
            get 
            {
                return m_asColumnNamesSeq.Length;
            }
        }

        /// <summary>
        /// Object constructor.
        /// </summary>
        /// <param name="oConnection">Database connection object to use to connect to the server and write rows to the table.</param>
        /// <param name="sTableName">Database the table to write rows to.</param>
        /// <param name="asColumnNamesSeq">Columns in the table to write to. Necessarily ordered.</param>
        /// <param name="iCacheSizeToTriggerFlush">Number of rows in cache to trigger flush to database.</param>
        public DatabaseTablePipeWriter(IDatabaseConnection oConnection, string sTableName, IList<string> asColumnNamesSeq, int iCacheSizeToTriggerFlush)
        {
            // Accepted cache sizes are 2 to 10000 rows. The buffer is preallocated at exactly this
            // size, so this value also fixes how many rows the writer holds for its whole
            // lifetime.
            if (iCacheSizeToTriggerFlush < 2 ||
                iCacheSizeToTriggerFlush > m_iCacheSizeToTriggerFlushLim)
            {
                throw new Exception("Invalid number of cache size to triger flush parameter in constructor of DatabaseTablePipeInput.");
            }
            m_iCacheSizeToTriggerFlush = iCacheSizeToTriggerFlush;

            m_oConnection = oConnection;
            IDatabaseTableAccessor oTableAccessor = null;
            try
            {
                // The always-false filter returns no rows, so the accessor only supplies the
                // column schema and blank rows shaped like the table.
                oTableAccessor = m_oConnection.CreateTableAccessor("select * from " + sTableName + " where 1=2");

                // The names are copied, so later changes to the caller's list do not affect the
                // writer.
                m_asColumnNamesSeq = new String[asColumnNamesSeq.Count];
                asColumnNamesSeq.CopyTo(m_asColumnNamesSeq, 0);

                List<string> asTableColumnNames = new List<string>(oTableAccessor.ColumnNames);
                for (int i = 0; i < asColumnNamesSeq.Count; i++)
                {
                    // The match is exact and case-sensitive, and an unknown name aborts
                    // construction. Table columns that are not listed are never assigned by
                    // Insert.
                    if (!asTableColumnNames.Contains(asColumnNamesSeq[i]))
                    {
                        throw new Exception("Specified column name does not exist in the destination table.");
                    }
                }

                // These rows are created once and reused for every batch. Insert overwrites the
                // listed columns each time a slot is refilled.
                m_aoRowsBuffer = new DataRow[iCacheSizeToTriggerFlush];
                for (int i = 0; i < m_aoRowsBuffer.Length; i++)
                {
                    m_aoRowsBuffer[i] = oTableAccessor.CreateRow();
                }

                m_oBulkRowsInserter = m_oConnection.CreateDatabaseBulkRowsInserter(sTableName);
                m_iNumCachedRows = 0;
            }
            catch (Exception ex)
            {
                throw new Exception("Error when creating DatabaseTablePipeWriter: " + ex.Message);
            }
            finally
            {
                // This runs on both success and failure. The buffered rows and the bulk inserter
                // are kept after the accessor is gone.
                if (oTableAccessor != null) { oTableAccessor.Dispose(); }
            }
        }
        
        /// <summary>
        /// Flushes cached rows to the table.
        /// </summary>
        public void Flush()
        {                               
            try
            {
                // Only the filled prefix is passed. For example, 3 cached rows in a buffer of 100
                // give an array of 3, and with nothing cached an empty array is passed.
                DataRow[] aoCachedRows = new DataRow[m_iNumCachedRows];
                Array.Copy(m_aoRowsBuffer, aoCachedRows, m_iNumCachedRows);
                m_oBulkRowsInserter.Insert(aoCachedRows);
            }
            catch (Exception ex)
            {
                throw new Exception("Error when flushing cached rows to the table by DatabaseTablePipeInput: " + ex.Message);
            }
            finally
            {
                // The count is reset even when the insert throws. A failed batch is therefore
                // dropped, and later inserts refill its slots.
                m_iNumCachedRows = 0;
            }
        }

        /// <summary>
        /// Inserts (caches) the given row into the table.
        /// </summary>
        /// <param name="aoRow">Array represents row values to cache and insert into the table; values should be in order of the column names given to the constructor.</param>
        public void Insert(Object[] aoRow)
        {
            // Values map by position to the constructor's column list. For example, with columns
            // {"Id","Name"} the array {7,"x"} sets Id=7 and Name="x".
            if (aoRow.Length != m_asColumnNamesSeq.Length)
            {
                throw new Exception("Invalid number of fields in the input row to insert into cached of DatabaseTablePipeInput.");
            }

            for (int j = 0; j < m_asColumnNamesSeq.Length; j++)
            {
                m_aoRowsBuffer[m_iNumCachedRows][m_asColumnNamesSeq[j]] = aoRow[j];
            }

            m_iNumCachedRows++;

            // Flushing as soon as the buffer fills keeps m_iNumCachedRows below the buffer length,
            // so the next write slot always exists. Rows still cached are written only by an
            // explicit Flush.
            if (m_iNumCachedRows == m_iCacheSizeToTriggerFlush)
            {
                this.Flush();
            }
        }
    }
}
