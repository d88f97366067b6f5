using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Linq;

namespace StdLib.Database
{
    /// <summary>
    /// Reader object to do read-only select of rows from a SQLite table or view.
    /// </summary>
    public class DatabaseForwardReaderSQLite : IDatabaseForwardReader
    {
        /// <summary>
        /// SQLite datareader object.
        /// </summary>
        private SQLiteDataReader m_oDataReader;

        /// <summary>
        /// Lazily-initialized column names list.
        /// </summary>
        private IReadOnlyList<string> m_asColumnNamesList;

        /// <summary>
        /// Lazily-initialized column names set.
        /// </summary>
        private HashSet<string> m_oColumnNamesSet;

        /// <summary>
        /// Checks if the data reader is ready for use.
        /// </summary>
        private void CheckReady()
        {
            // Null means Dispose has run; IsClosed catches a reader that was closed without going
            // through this wrapper.
            if (m_oDataReader == null)
            {
                throw new Exception("Trying to operate on the null/disposed database ForwardReader.");
            }
            else if (m_oDataReader.IsClosed)
            {
                throw new Exception("Trying to operate on database ForwardReader which is closed.");
            }
        }

        /// <summary>
        /// Data reader constructor.
        /// </summary>
        /// <param name="oConnection">SQLite Connection object.</param>
        /// <param name="sCommand">Database command doing select (table or view) of the data.</param>
        internal DatabaseForwardReaderSQLite(SQLiteConnection oConnection, string sCommand)
        {
            // The command is disposed right after the reader opens; the reader remains and holds
            // the result set until Dispose.
            using (SQLiteCommand oCommand = new SQLiteCommand(sCommand, oConnection))
            {
                m_oDataReader = oCommand.ExecuteReader();
            }
        }

        /// <summary>
        /// Releases connections and system resources.
        /// </summary>
        public void Dispose()
        {
            // Null marks the disposed state, so repeated Dispose calls do nothing. The cached
            // column names are left in place, but CheckReady blocks every path that would read
            // them.
            if (m_oDataReader != null)
            {
                m_oDataReader.Close();
                m_oDataReader.Dispose();
                m_oDataReader = null;
            }
        }

        /// <summary>
        /// Accessing column of the data row specified by the column name.
        /// </summary>
        /// <param name="sColName">Name of the column to access.</param>
        /// <returns>Value of the column in the row; null - if a null-value is stored in the database (or if no value is present).</returns>
        public object this[string sColName]
        {
            get
            {
                this.CheckReady();
                // Values are available only after ReadNext has returned true; before the first
                // call there is no current row.
                return DataTypeTransformator.ToMajorType(m_oDataReader[sColName]);
            }
        }

        /// <summary>
        /// Accessing column of the data row specified by the column index.
        /// </summary>
        /// <param name="iColIdx">Index of the column to access (0-based).</param>
        /// <returns>Value of the column in the row; null - if a null-value is stored in the database (or if no value is present).</returns>
        public object this[int iColIdx]
        {
            get
            {
                this.CheckReady();
                return DataTypeTransformator.ToMajorType(m_oDataReader[iColIdx]);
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
                return m_oDataReader.FieldCount;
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
                // Built once and reused for the rest of the reader's life, since its columns do
                // not change after it opens.
                if (m_asColumnNamesList == null)
                {
                    List<string> asColumnNames = new List<string>(this.NumColumns);
                    // Capacity equals NumColumns right after construction, so this loops exactly
                    // NumColumns times without reallocating.
                    for (int i = 0; i < asColumnNames.Capacity; i++)
                    {
                        asColumnNames.Add(m_oDataReader.GetName(i));
                    }

                    m_asColumnNamesList = asColumnNames;
                }

                return m_asColumnNamesList;
            }
        }

        /// <summary>
        /// Checks if a column named so is present in the view.
        /// </summary>
        /// <param name="sColumnName">View column name to check presence in.</param>
        /// <returns>True if the column named so is exists in the table, otherwise - false.</returns>
        public bool ContainsColumn(string sColumnName)
        {
            this.CheckReady();
            if (m_oColumnNamesSet == null)
            {
                // Ordinal, case-insensitive comparison: "NAME" matches "Name". Names differing
                // only in case collapse into one entry.
                m_oColumnNamesSet = new HashSet<string>(this.ColumnNames, StringComparer.OrdinalIgnoreCase);
            }

            return m_oColumnNamesSet.Contains(sColumnName);
        }

        /// <summary>
        /// Moves current row-pointer to the next row; returns true if such row is exists, false otherwise. 
        /// </summary>
        /// <returns>True if the current row-pointer points to the next row within the table; false if the final row was reached.</returns>
        public bool ReadNext()
        {
            this.CheckReady();
            // Returns false once the rows are exhausted; the indexers must not be used after that.
            return m_oDataReader.Read();
        }
    }
}
