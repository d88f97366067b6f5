/*
 * Contract for inserting many rows, from an array or a DataTable.
 */
using System.Data;

namespace StdLib.Database
{
    public interface IDatabaseBulkRowsInserter
    {
        void Insert( DataRow[] aoRows );
        void Insert( DataTable oTblRows );
        DataRow CreateRow();
    }
}
