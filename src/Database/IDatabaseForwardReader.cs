/*
 * Contract for a forward-only reader: ReadNext moves to the next row, then columns are read by
 * name or index.
 */
using System.Collections.Generic;

namespace StdLib.Database
{
    public interface IDatabaseForwardReader
    {
        void Dispose();
        object this[string sColName] { get; }
        object this[int iColIdx] { get; }
        int NumColumns { get; }
        IReadOnlyList<string> ColumnNames { get; }
        bool ContainsColumn( string sColumnName );
        bool ReadNext();
    }
}
