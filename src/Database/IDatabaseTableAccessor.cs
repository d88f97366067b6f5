/*
 * Extends the forward reader with writable indexers that hide the read-only ones, cursor
 * positioning, row append and delete, and UpdateSourceTable to write changes back.
 */
using System.Data;

namespace StdLib.Database
{
    public interface IDatabaseTableAccessor : IDatabaseForwardReader
    {
        new object this[string sColName] { get; set; }
        new object this[int iColIdx] { get; set; }
        DataRowState CurRowState { get; }
        int NumRows { get; }
        int UpdateSourceTableBatchSize { get; set; }

        void RepositionCursor( int iIdx );
        void AppendNewRow();
        void DeleteCurRow();
        void UpdateSourceTable();
        DataRow CreateRow();
    }
}
