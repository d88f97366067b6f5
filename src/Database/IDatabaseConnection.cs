/*
 * Contract for a database connection that runs commands, opens readers, accessors and bulk
 * inserters, and controls transactions. DatabaseLock relies on ExecuteNonQuery returning the
 * affected-row count.
 */
using System;

namespace StdLib.Database
{
    public interface IDatabaseConnection
    {
        void Dispose();

        int ExecuteNonQuery( string sCommand );
        object ExecuteScalar( string sCommand );
        IDatabaseForwardReader CreateForwardReader( string sCommand );
        IDatabaseTableAccessor CreateTableAccessor( string sCommand );
        IDatabaseBulkRowsInserter CreateDatabaseBulkRowsInserter( string sTable );

        void TransactionBegin();
        void TransactionCommit();
        void TransactionRollBack();

        string ToStringDBTime( DateTime oTimeStart, int iNumSecondDecimals );
    }
}
