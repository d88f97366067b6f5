/*
 * Provides a cooperative database-wide lock held as a single bit row in a dedicated table. The
 * constructor makes sure the table exists and can take the lock right away. Lock sets the bit from
 * 0 to 1, and the affected-row count shows whether this object got it. UnLock sets the bit back,
 * but only when this object holds it. Dispose and the finalizer release a held lock. Each
 * operation opens its own connection and disposes it before returning.
 */
using System;
using System.Data.Common;
using StdLib.Sys;
using StdLib.Database;

namespace StdLib.Database
{
    public class DatabaseLock
    {
        const string m_sLockTableName = "_Database_Lock";
        const string m_sLockTableColName = "DeadBoltIn";

        DatabaseConnectionSpec m_oLockedDatabase;
        bool m_bLockedByThis; // true when this object has locked the database (cannot unlock otherwise)

        public DatabaseConnectionSpec ConnectionSpec { get { return m_oLockedDatabase; } }

        public DatabaseLock( DatabaseConnectionSpec oConnectionSpec, bool bLock )
        {
            m_oLockedDatabase = oConnectionSpec;
            IDatabaseConnection oConn = null;

            try
            {
                oConn = m_oLockedDatabase.CreateConnection();

                //if database not configured yet configure it
                try
                {
                    // Because of the always-false condition the query returns no rows and only
                    // tests whether the table exists. Any failure here is taken to mean the table
                    // is missing.
                    oConn.ExecuteNonQuery( "select * from " + m_sLockTableName + " where 1=0" );
                }
                catch ( Exception )
                {
                    // Creates the table and seeds exactly one row with 0, so the conditional
                    // updates in Lock and UnLock can affect at most one row.
                    oConn.ExecuteNonQuery( "create table " + m_sLockTableName + " (" + m_sLockTableColName + " bit not null default 0); insert into " + m_sLockTableName + " values (0);" );
                }
                // Closed before Lock runs, because Lock opens its own connection.
                oConn.Dispose();

                // A false result means the bit was already 1. The exception this throws is
                // rewrapped below with the "Cannot create" prefix.
                if ( bLock && ( ! Lock() ) )
                    throw new Exception("Cannot lock database: already locked by other party.");
            }
            catch ( Exception e )
            {
                if ( oConn != null )
                    oConn.Dispose();
                throw new Exception("Cannot create DatabaseLock object: " + e.Message );
            }
        }

        /// <summary>
        /// Releases a lock that was never disposed. Exceptions are swallowed because nothing can
        /// handle them here.
        /// </summary>
        ~DatabaseLock()
        {
            if ( m_oLockedDatabase != null && m_bLockedByThis )
            {
                try
                {
                    UnLock();
                }
                catch ( Exception )
                {
                }
            }
        }

        /// <summary>
        /// m_oLockedDatabase is cleared even when unlocking fails, so every later Lock or UnLock
        /// call throws as disposed. The finalizer is suppressed, so it won't try to unlock again.
        /// </summary>
        public void Dispose()
        {
            try
            {
                if( m_oLockedDatabase != null && m_bLockedByThis )
                    UnLock();
            }
            catch ( Exception e )
            {
                throw new Exception("Problem disposing DatabaseLock object: " + e.Message );
            }
            finally
            {
                m_oLockedDatabase = null;
                GC.SuppressFinalize( this );
            }
        }

        public bool Lock()
        {
            if ( m_oLockedDatabase == null )
                throw new Exception("Trying to execute DatabaseLock.Lock() on disposed object.");

            if ( m_bLockedByThis )
                throw new Exception("Trying to lock database which is already locked by this object." );

            IDatabaseConnection oConn = null;

            try
            {
                oConn = m_oLockedDatabase.CreateConnection();
                // Changes the row only while it is 0. One affected row means this object took the
                // lock. Zero means another party already holds it, and Lock returns false with the
                // flag unchanged.
                int iNumAffected = oConn.ExecuteNonQuery( "update " + m_sLockTableName + " set " + m_sLockTableColName + "=1 where " + m_sLockTableColName + "=0" );

                // A count above one means the table has gained extra rows beyond the single seeded
                // one.
                if ( iNumAffected < 0 )
                    throw new Exception("unexpected error when trying to update locking table [" + m_sLockTableName + "].");
                else if ( iNumAffected > 1 )
                    throw new Exception("database locking table is corrupted - multiple rows detected." );
                else if ( iNumAffected == 1 )
                    m_bLockedByThis = true; // otherwise false
                //nothing to do when iNumAffected == 0
            }
            catch ( Exception e )
            {
                throw new Exception("Cannot lock database: " + e.Message );
            }
            finally
            {
                if ( oConn != null )
                    oConn.Dispose();
            }
            return m_bLockedByThis;
        }

        public void UnLock()
        {
            if ( m_oLockedDatabase == null )
                throw new Exception("Trying to execute DatabaseLock.UnLock() on disposed object.");
            if ( ! m_bLockedByThis )
                throw new Exception("Trying to unlock database which wan not locked by this object.");

            IDatabaseConnection oConn = null;

            try
            {
                oConn = m_oLockedDatabase.CreateConnection();
                // Zero affected rows means the bit was already 0 even though this object recorded
                // holding the lock. That case is reported as corruption.
                int iNumAffected = oConn.ExecuteNonQuery( "update " + m_sLockTableName + " set " + m_sLockTableColName + "=0 where " + m_sLockTableColName + "=1" );
                if ( iNumAffected < 0 )
                    throw new Exception("unexpected error when trying to update locking table [" + m_sLockTableName + "].");
                else if ( iNumAffected > 1 )
                    throw new Exception("database locking table is corrupted - multiple rows detected." );
                else if ( iNumAffected == 0 )
                    throw new Exception("database locking table is corrupted - no locked entry detected." );
                // The flag is cleared only after exactly one row was reset, so a failed unlock
                // leaves the object still able to retry.
                m_bLockedByThis = false;
            }
            catch ( Exception e )
            {
                throw new Exception("Cannot unlock database: " + e.Message );
            }
            finally
            {
                if ( oConn != null )
                    oConn.Dispose();
            }
        }
    }
}
