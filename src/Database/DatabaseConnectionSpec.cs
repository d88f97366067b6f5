using System;

namespace StdLib.Database
{
    /// <summary>
    /// Specifies database connection credentials and parameters.
    /// </summary>
    public class DatabaseConnectionSpec
    {
        /// <summary>
        /// Specifies database technology to use.
        /// </summary>
        public readonly DatabaseTypeEnum DatabaseType;

        /// <summary>
        /// Name of the database source (server, file-path, etc).
        /// </summary>
        public readonly string SourceName;

        /// <summary>
        /// Name of the database.
        /// </summary>
        public readonly string DatabaseName;

        /// <summary>
        /// User name to establish connection with.
        /// </summary>
        public readonly string UserName;

        /// <summary>
        /// User password to establish connection with.
        /// </summary>
        public readonly string Password;

        /// <summary>
        /// Indicates if OS current process identity of the user should be used to establish connection with server.
        /// </summary>
        public readonly bool UseOSCurProcCredentials;

        /// <summary>
        /// Specifies how long to wait until connection is established.
        /// Zero - infinitely long.
        /// </summary>
        public readonly TimeSpan TimeOutToConnect;

        /// <summary>
        /// Transforms given enum-value of the database type into its string representation.
        /// </summary>
        /// <param name="eType">Database type enum-value to transform into string key.</param>
        /// <returns>String key for a give enum-value.</returns>
        public static string DatabaseTypeEnumToStringKey(DatabaseTypeEnum eType)
        {
            // Returns the enum member name, e.g. MSSQL gives "MSSQL"; DatabaseTypeStringKeyToEnum
            // accepts exactly these names back.
            return eType.ToString();
        }

        /// <summary>
        /// Transforms given string-key into its enum-value of the database type.
        /// </summary>
        /// <param name="sKey">String-key to be converted into enum-value.</param>
        /// <returns>Enum-value representing the specified string key.</returns>
        public static DatabaseTypeEnum DatabaseTypeStringKeyToEnum(string sKey)
        {
            // Every failure, a null key included, is rethrown as a plain Exception that keeps only
            // the inner message text.
            try
            {
                // IsDefined matches member names exactly and case-sensitively, so "SQLite" passes
                // while "sqlite", " SQLite" or a numeric string such as "0" are rejected, even
                // though Enum.Parse alone would accept the numeric form.
                if (!Enum.IsDefined(typeof(DatabaseTypeEnum), sKey))
                { throw new Exception("unknown string-key."); }
                return (DatabaseTypeEnum)Enum.Parse(typeof(DatabaseTypeEnum), sKey);
            }
            catch (Exception ex)
            {
                throw new Exception("Cannot parse string-key to DatabaseConnectionSpec.DatabaseTypeEnum: " + ex.Message);
            }
        }

        /// <summary>
        /// Number of seconds for connection time-out to specify.
        /// </summary>
        public int TimeOutToConnectSeconds
        {
            get
            {
                // The cast truncates toward zero: 2.9 seconds gives 2, and the zero default (wait
                // without limit) gives 0.
                return (int)(this.TimeOutToConnect.TotalSeconds);
            }
        }

        /// <summary>
        /// Connection Specification Object Constructor for Using Specified Database Login/Password.
        /// Connring to server using the specified database technology, with the specified user name and password.
        /// </summary>
        /// <param name="eDatabaseType">Database technology to use.</param>
        /// <param name="sSourceName">Name of the database source (server, file-path, etc).</param>
        /// <param name="sPassword">User password to use.</param>
        public DatabaseConnectionSpec(DatabaseTypeEnum eDatabaseType, string sSourceName, string sPassword)
        {
            // The source name is checked before the password, so when both are blank only the
            // source-name error is reported.
            if (String.IsNullOrWhiteSpace(sSourceName))
            {
                throw new Exception("Error in DatabaseConnectionSpec constructor: SourceName (server, file, etc.) argument is blank/empty.");
            }
            else if (String.IsNullOrWhiteSpace(sPassword))
            {
                throw new Exception("Error in DatabaseConnectionSpec constructor: Password argument is blank/empty.");
            }
            else
            {
                // DatabaseName and UserName are not assigned here; the six-argument overload sets
                // them after this body runs, while direct callers of this overload get null for
                // both.
                this.DatabaseType = eDatabaseType;
                this.SourceName = sSourceName;
                this.Password = sPassword;
                this.UseOSCurProcCredentials = false;
                // Zero means waiting without limit, per the field's contract.
                this.TimeOutToConnect = TimeSpan.Zero;
            }
        }

        /// <summary>
        /// Connection Specification Object Constructor for Using Specified Database Login/Password.
        /// Connring to server using the specified database technology, with the specified user name and password.
        /// </summary>
        /// <param name="eDatabaseType">Database technology to use.</param>
        /// <param name="sSourceName">Name of the database source (server, file-path, etc).</param>
        /// <param name="sDatabaseName">Name of the database to use.</param>
        /// <param name="sUserName">User name to log-in with.</param>
        /// <param name="sPassword">User password to use.</param>
        /// <param name="oTimeOutToConnect">Time-out value to establish database connection.</param>
        public DatabaseConnectionSpec(DatabaseTypeEnum eDatabaseType, string sSourceName, string sDatabaseName, string sUserName, string sPassword, TimeSpan oTimeOutToConnect) : this(eDatabaseType, sSourceName, sPassword)
        {
            // Runs after the chained constructor, which has already thrown if the source name or
            // password is blank.
            if (String.IsNullOrWhiteSpace(sDatabaseName))
            {
                throw new Exception("Error in DatabaseConnectionSpec constructor: DatabaseName argument is blank/empty.");
            }
            else if (String.IsNullOrWhiteSpace(sUserName))
            {
                throw new Exception("Error in DatabaseConnectionSpec constructor: UserName argument is blank/empty.");
            }
            else if (oTimeOutToConnect < TimeSpan.Zero)
            {
                // Zero is allowed and means no limit; only values below zero are rejected.
                throw new Exception("Error in DatabaseConnectionSpec constructor: connection establishment tmeout argument is negative.");
            }
            else
            {
                // Readonly fields may be assigned again here because this is still a constructor
                // of the same class.
                this.DatabaseName = sDatabaseName;
                this.UserName = sUserName;
                this.UseOSCurProcCredentials = false;
                this.TimeOutToConnect = oTimeOutToConnect;
            }
        }

        /// <summary>
        /// Connection Specification Object Constructor for Using Specified Database Login/Password.
        /// Connring to server using the specified database technology, with the specified user name and password.
        /// </summary>
        /// <param name="eDatabaseType">Database technology to use.</param>
        /// <param name="sSourceName">Name of the database source (server, file-path, etc).</param>
        /// <param name="sDatabaseName">Name of the database to use.</param>
        /// <param name="sUserName">User name to log-in with.</param>
        /// <param name="sPassword">User password to use.</param>
        /// <param name="iTimeOutToConnectSeconds">Time-out (in seconds) value to establish database connection.</param>
        public DatabaseConnectionSpec(DatabaseTypeEnum eDatabaseType, string sSourceName, string sDatabaseName, string sUserName, string sPassword, int iTimeOutToConnectSeconds) : 
                                   this(eDatabaseType, sSourceName, sDatabaseName, sUserName, sPassword, TimeSpan.FromSeconds(iTimeOutToConnectSeconds))
        {
        }
        
        /// <summary>
        /// Connection Specification Object Constructor for Using ODBC OS Process Credentials.
        /// Connring to server using the specified database technology, with the same OD user logged in within the current process.
        /// </summary>
        /// <param name="eDatabaseType">Database technology to use.</param>
        /// <param name="sSourceName">Name of the database source (server, file-path, etc).</param>
        /// <param name="sDatabaseName">Name of the database to use.</param>
        /// <param name="bUseOSCurProcCredentials">Indicates if OS current process identity of the user should be used to establish connection with server.</param>
        /// <param name="oTimeOutToConnect">Time-out value to establish database connection.</param>
        public DatabaseConnectionSpec(DatabaseTypeEnum eDatabaseType, string sSourceName, string sDatabaseName, bool bUseOSCurProcCredentials, TimeSpan oTimeOutToConnect)
        {
            // Password and UserName stay null with this overload; whether the OS identity is used
            // is carried only by bUseOSCurProcCredentials.
            if (String.IsNullOrWhiteSpace(sSourceName))
            {
                throw new Exception("Error in DatabaseConnectionSpec constructor: SourceName (server, file, etc.) argument is blank/empty.");
            }
            else if (String.IsNullOrWhiteSpace(sDatabaseName))
            {
                throw new Exception("Error in DatabaseConnectionSpec constructor: DatabaseName argument is blank/empty.");
            }
            else if (oTimeOutToConnect < TimeSpan.Zero)
            {
                throw new Exception("Error in DatabaseConnectionSpec constructor: connection establishment tmeout argument is negative.");
            }
            else
            {
                this.DatabaseType = eDatabaseType;
                this.SourceName = sSourceName;
                this.DatabaseName = sDatabaseName;
                this.UseOSCurProcCredentials = bUseOSCurProcCredentials;
                this.TimeOutToConnect = oTimeOutToConnect;
            }
        }

        /// <summary>
        /// Connection Specification Object Constructor for Using ODBC OS Process Credentials.
        /// Connring to server using the specified database technology, with the same OD user logged in within the current process.
        /// </summary>
        /// <param name="eDatabaseType">Database technology to use.</param>
        /// <param name="sSourceName">Name of the database source (server, file-path, etc).</param>
        /// <param name="sDatabaseName">Name of the database to use.</param>
        /// <param name="bUseOSCurProcCredentials">Indicates if OS current process identity of the user should be used to establish connection with server.</param>
        /// <param name="iTimeOutToConnectSeconds">Time-out (in seconds) value to establish database connection.</param>
        public DatabaseConnectionSpec(DatabaseTypeEnum eDatabaseType, string sSourceName, string sDatabaseName, bool bUseOSCurProcCredentials, int iTimeOutToConnectSeconds) : 
                                   this(eDatabaseType, sSourceName, sDatabaseName, bUseOSCurProcCredentials, TimeSpan.FromSeconds(iTimeOutToConnectSeconds))
        {
        }
        
        /// <summary>
        /// Creates a database connection object according to the specification.
        /// </summary>
        /// <returns>A database connection object instance.</returns>
        public IDatabaseConnection CreateConnection()
        {
            // Each DatabaseTypeEnum member needs a case here; a member added to the enum without
            // one reaches the default branch and throws on every call.
            switch (this.DatabaseType)
            {
                case DatabaseTypeEnum.MSSQL:
                    return new DatabaseConnectionMSSQL(this);
                case DatabaseTypeEnum.SQLite:
                    return new DatabaseConnectionSQLite(this);
                default: 
                    throw new Exception("Programming error in DatabaseConnectionSpec.CreateConnection(): defined database type is not handled in the GenerateConnectionObject function.");
            }
        }

        /// <summary>
        /// Specification describing which database technology to use
        /// </summary>
        public enum DatabaseTypeEnum { MSSQL, SQLite };
    }
}
