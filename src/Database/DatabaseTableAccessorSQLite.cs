using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Linq;

namespace StdLib.Database
{
    /// <summary>
    /// Table accessor for SQLite.
    /// </summary>
    public class DatabaseTableAccessorSQLite : IDatabaseTableAccessor, IDatabaseForwardReader
    {
        /// <summary>
        /// SQLite dataadapter representing the underlying table.
        /// </summary>
        private SQLiteDataAdapter m_oDataAdapter;

        /// <summary>
        /// DataTable representing the underlying table.
        /// </summary>
        private DataTable m_oDataTable;

        /// <summary>
        /// Loaded row index, serves as a pointer of the current row.
        /// </summary>
        private int m_iCurRow;

        /// <summary>
        /// Checks if the accessor object is ready for use.
        /// </summary>
        private void CheckReady()
        {
            // Only the table is checked because Dispose clears it together with the adapter.
            if (m_oDataTable == null)
            {
                throw new Exception("Trying to operate on the null/disposed database TableAccessor.");
            }
        }

        /// <summary>
        /// Accessor constructor.
        /// </summary>
        /// <param name="oConnection">SQLite Connection object.</param>
        /// <param name="sCommand">Database command doing select (table or view) of the data.</param>
        internal DatabaseTableAccessorSQLite(SQLiteConnection oConnection, string sCommand)
        {
            // Fill below loads the whole result into memory; edits act on that copy until
            // UpdateSourceTable. No transaction is attached to the select.
            m_oDataAdapter = new SQLiteDataAdapter(sCommand, oConnection);
            // The builder attaches itself to the adapter and supplies the insert, update and
            // delete commands, so no variable is kept; it needs the select to cover one table with
            // a key column.
            new SQLiteCommandBuilder(m_oDataAdapter);
            m_oDataTable = new DataTable();
            m_oDataAdapter.Fill(m_oDataTable);
            // -1 is the before-first-row position, so the first ReadNext lands on row 0.
            m_iCurRow = -1;
        }

        /// <summary>
        /// Releases connections and system resources.
        /// </summary>
        public void Dispose()
        {
            if (m_oDataAdapter != null)
            {
                // Both fields are set and cleared together, so checking the adapter alone is
                // enough.
                m_oDataTable.Dispose();
                m_oDataAdapter.Dispose();
                m_oDataAdapter = null;
                m_oDataTable = null;
            }
        }

        /// <summary>
        /// Accessing column specified by its name.
        /// </summary>
        /// <param name="sColName"></param>
        /// <returns></returns>
        public object this[string sColName]
        {
            get
            {
                this.CheckReady();
                // Rows.Count still counts rows marked deleted until UpdateSourceTable, and reading
                // values of such a row throws from DataRow.
                if (m_iCurRow < 0 || m_iCurRow >= m_oDataTable.Rows.Count)
                {
                    throw new Exception("Error in DatabaseTableAccessorSQLite.this[string].get: the current row is not pointing to a valid row within the table.");
                }
                return DataTypeTransformator.ToMajorType(m_oDataTable.Rows[m_iCurRow][sColName]);
            }
            set
            {
                this.CheckReady();
                if (m_iCurRow < 0 || m_iCurRow >= m_oDataTable.Rows.Count)
                {
                    throw new Exception("Error in DatabaseTableAccessorSQLite.this[string].set: the current row is not pointing to a valid row within the table.");
                }
                // Changes only the in-memory row; the database sees it after UpdateSourceTable.
                m_oDataTable.Rows[m_iCurRow][sColName] = value;
            }
        }

        /// <summary>
        /// Accessing column specified by its index.
        /// </summary>
        /// <param name="iColIdx"></param>
        /// <returns></returns>
        public object this[int iColIdx]
        {
            get
            {
                this.CheckReady();
                if (m_iCurRow < 0 || m_iCurRow >= m_oDataTable.Rows.Count)
                {
                    throw new Exception("Error in DatabaseTableAccessorSQLite.this[int].get: the current row is not pointing to a valid row within the table.");
                }
                return DataTypeTransformator.ToMajorType(m_oDataTable.Rows[m_iCurRow][iColIdx]);
            }
            set
            {
                this.CheckReady();
                if (m_iCurRow < 0 || m_iCurRow >= m_oDataTable.Rows.Count)
                {
                    throw new Exception("Error in DatabaseTableAccessorSQLite.this[int].set: the current row is not pointing to a valid row within the table.");
                }
                m_oDataTable.Rows[m_iCurRow][iColIdx] = value;
            }
        }

        /// <summary>
        /// Current row state (example: deleted).
        /// </summary>
        public DataRowState CurRowState
        {
            get
            {
                this.CheckReady();
                if (m_iCurRow < 0 || m_iCurRow >= m_oDataTable.Rows.Count)
                {
                    throw new Exception("Error in DatabaseTableAccessorSQLite.CurRowState: the current row is not pointing to a valid row within the table.");
                }
                // Loaded rows start Unchanged, become Modified when edited, appended rows are
                // Added, and DeleteCurRow makes loaded rows Deleted.
                return m_oDataTable.Rows[m_iCurRow].RowState;
            }
        }

        /// <summary>
        /// Number of columns.
        /// </summary>
        public int NumColumns
        {
            get
            {
                this.CheckReady();
                return m_oDataTable.Columns.Count;
            }
        }

        /// <summary>
        /// Names of the columns.
        /// </summary>
        public IReadOnlyList<string> ColumnNames
        {
            get
            {
                this.CheckReady();
                // A fresh array is built on every call.
                string[] asColumnNames = new string[this.NumColumns];
                for (int i = 0; i < asColumnNames.Length; i++)
                {
                    asColumnNames[i] = m_oDataTable.Columns[i].ColumnName;
                }

                return asColumnNames;
            }
        }

        /// <summary>
        /// Checks if a column named so is present in the table.
        /// </summary>
        /// <param name="sColumnName">Table column name to check presence in.</param>
        /// <returns>True if the column named so is exists in the table, otherwise - false.</returns>
        public bool ContainsColumn(string sColumnName)
        {
            this.CheckReady();
            return m_oDataTable.Columns.Contains(sColumnName);
        }

        /// <summary>
        /// Number of rows.
        /// </summary>
        public int NumRows 
        {
            get
            {
                this.CheckReady();
                // Includes rows marked deleted until UpdateSourceTable accepts the changes.
                return m_oDataTable.Rows.Count;
            }
        }

        /// <summary>
        /// Maximum number of rows in the batch sent to the database.
        /// </summary>
        public int UpdateSourceTableBatchSize
        {
            get
            {
                this.CheckReady();
                return m_oDataAdapter.UpdateBatchSize;
            }
            set
            {
                this.CheckReady();
                m_oDataAdapter.UpdateBatchSize = value;
            }
        }

        /// <summary>
        /// Repositions pointed row index to the row specified by its index.
        /// </summary>
        /// <param name="iIdx">Index of the selcted row.</param>
        public void RepositionCursor(int iIdx)
        {
            this.CheckReady();
            // An empty table gets its own message; with 5 rows the valid range is 0 to 4.
            if (m_oDataTable.Rows.Count <= 0)
            {
                throw new Exception("Cannot reposition current row of a database table because the table is empty.");
            }
            if (iIdx < 0 || iIdx >= m_oDataTable.Rows.Count)
            {
                throw new Exception("Cannot reposition current row of a database table because new position-index is outside the range.");
            }

            m_iCurRow = iIdx;
        }

        /// <summary>
        /// Moves current row-pointer to the next row; returns true if such row is exists, false otherwise. 
        /// </summary>
        /// <returns>True if the current row-pointer points to the next row within the table; false if the final row was reached.</returns>
        public bool ReadNext()
        {
            this.CheckReady();
            // An empty table returns false and leaves the cursor at its current value.
            if (m_oDataTable.Rows.Count <= 0) 
            {
                return false;
            }
            // Past the last row further calls throw rather than returning false again. With 3
            // rows: 0, 1, 2 return true, 3 returns false, then the next call throws.
            if (m_iCurRow >= m_oDataTable.Rows.Count)
            {
                throw new Exception("Cannot move current row-pointer to the next row of a database table because the pointer is not currently points to a valid row.");
            }

            m_iCurRow++;
            return (m_iCurRow < m_oDataTable.Rows.Count);
        }

        /// <summary>
        /// Appends a new row and repositions the current one to it.
        /// </summary>
        public void AppendNewRow()
        {
            this.CheckReady();
            // The detached row takes the table's columns and defaults; inserting at Rows.Count
            // appends it and moves the cursor onto it.
            DataRow oNewRow = m_oDataTable.NewRow();
            m_iCurRow = m_oDataTable.Rows.Count;
            m_oDataTable.Rows.InsertAt(oNewRow, m_iCurRow);
        }
        
        /// <summary>
        /// Marks the current row as deleted.
        /// </summary>
        public void DeleteCurRow()
        {
            this.CheckReady();
            // The row collection itself rejects an invalid cursor. A row added since the last load
            // or update is removed outright, shifting later rows down by one; other rows are only
            // marked deleted.
            m_oDataTable.Rows[m_iCurRow].Delete();
        }

        /// <summary>
        /// Applies all actions with rows (insert, update, delete) into source table in the database..
        /// Current row pointer repositions to an uninitialized state.
        /// </summary>
        public void UpdateSourceTable()
        {
            this.CheckReady();
            // Writes all pending inserts, updates and deletes; the adapter then accepts the
            // changes by default, removing deleted rows and shifting indexes, so the cursor is
            // reset. A failing Update leaves the cursor unchanged.
            m_oDataAdapter.Update(m_oDataTable);
            m_iCurRow = -1;
        }

        /// <summary>
        /// Creates a new, independent row matching the table structure.
        /// </summary>
        /// <returns>Independend row matching the table structure</returns>
        public DataRow CreateRow()
        {
            // The new row is not part of the table, so UpdateSourceTable ignores it unless the
            // caller adds it.
            return m_oDataTable.NewRow();
        }
    }
}
