/*
 * Runs the database layer against a server process that MssqlServerFixture starts once for the
 * whole DatabaseMSSQLTests class, through IClassFixture. Each fact works in its own database name
 * ("rows", "bulk", "pipe", "lock"), so facts sharing the process do not see each other's tables.
 * The facts cover scalar and non-query execution, forward readers, cursor-based table accessors,
 * transactions, time formatting, bulk row insertion, the cached pipe writer and DatabaseLock.
 * DatabaseLock runs the same sequence against both this server and a SQLite file.
 */
using System;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using StdLib.Database;
using Xunit;

namespace StdLib.Tests
{
    /// <summary>Starts the MS SQL Server stand-in (stubs/MssqlServer) on a free port of 127.0.0.1 with a temporary folder.</summary>
    public class MssqlServerFixture : IDisposable
    {
        private readonly Process m_oServer;
        /// <summary>
        /// A fresh GUID in "N" format (32 hex digits, no dashes) gives each fixture its own folder,
        /// which is handed to the server and deleted recursively in Dispose.
        /// </summary>
        private readonly string m_sDir = Path.Combine(Path.GetTempPath(), "StdLibMssql" + Guid.NewGuid().ToString("N"));
        public readonly int Port;

        public MssqlServerFixture()
        {
            // Binding to port 0 lets the OS choose a free loopback port. The port is read, then
            // the listener is released so the server process can bind it.
            TcpListener oListener = new TcpListener(IPAddress.Loopback, 0);
            oListener.Start();
            Port = ((IPEndPoint)oListener.LocalEndpoint).Port;
            oListener.Stop();
            string sExe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "MssqlServer.exe");
            // Starts MssqlServer.exe from the test output folder under mono, passing the port and
            // the data folder. The paths are quoted so spaces in them survive.
            m_oServer = Process.Start(new ProcessStartInfo("mono", "\"" + sExe + "\" " + Port + " \"" + m_sDir + "\"") { UseShellExecute = false });
            // Polls every 100 ms until a TCP connect succeeds. Once 30 s have passed, the
            // SocketException is rethrown, so a server that never listens fails the fixture
            // instead of hanging it.
            for (DateTime oEnd = DateTime.UtcNow.AddSeconds(30); ; Thread.Sleep(100))
            {
                try { new TcpClient("127.0.0.1", Port).Close(); break; }
                catch (SocketException) { if (DateTime.UtcNow > oEnd) throw; }
            }
        }

        /// <summary>
        /// The source name uses the "host,port" form that SQL Server clients accept. The last
        /// argument is the 10-second connect timeout.
        /// </summary>
        public DatabaseConnectionSpec Spec(string sDatabase)
        {
            return new DatabaseConnectionSpec(DatabaseConnectionSpec.DatabaseTypeEnum.MSSQL, "127.0.0.1," + Port, sDatabase, "tester", "secret", 10);
        }

        /// <summary>
        /// Kills the server only if it is still running, and waits for it to exit before deleting
        /// its folder, so the process no longer holds files in it.
        /// </summary>
        public void Dispose()
        {
            if (!m_oServer.HasExited)
                m_oServer.Kill();
            m_oServer.WaitForExit();
            Directory.Delete(m_sDir, true);
        }
    }

    public class DatabaseMSSQLTests : IClassFixture<MssqlServerFixture>
    {
        private readonly MssqlServerFixture m_oServer;

        public DatabaseMSSQLTests(MssqlServerFixture oServer) { m_oServer = oServer; }

        /// <summary>
        /// The caller owns the returned connection and must dispose it.
        /// </summary>
        private IDatabaseConnection Open(string sDatabase, string sCreateTable)
        {
            IDatabaseConnection oDb = m_oServer.Spec(sDatabase).CreateConnection();
            oDb.ExecuteNonQuery(sCreateTable);
            return oDb;
        }

        [Fact]
        public void Connection_QueriesReadsChangesRowsAndTransactions()
        {
            IDatabaseConnection oDb = Open("rows", "create table T (Id integer primary key, Name nvarchar(20), Val float)");
            // A multi-row insert reports 2 affected rows. Scalars come back as an int for count(*)
            // and as null, not DBNull, when no row matches.
            Assert.Equal(2, oDb.ExecuteNonQuery("insert into T (Name, Val) values ('a', 1.5), ('b', 2.5)"));
            Assert.Equal(4.0, oDb.ExecuteScalar("select sum(Val) from T"));
            Assert.Equal(2, oDb.ExecuteScalar("select count(*) from T"));
            Assert.Null(oDb.ExecuteScalar("select Name from T where Id = 99"));

            IDatabaseForwardReader oReader = oDb.CreateForwardReader("select Id, Name from T order by Id");
            Assert.Equal(new[] { "Id", "Name" }, oReader.ColumnNames);
            // ContainsColumn matches "name" against the column "Name", so the lookup ignores case.
            Assert.True(oReader.ContainsColumn("name"));
            Assert.True(oReader.ReadNext());
            Assert.Equal("a", oReader["Name"]);
            Assert.True(oReader.ReadNext());
            Assert.Equal(2, oReader[0]);
            Assert.False(oReader.ReadNext());
            oReader.Dispose();

            IDatabaseTableAccessor oTable = oDb.CreateTableAccessor("select * from T order by Id");
            // A batch size of 3 lets the edit, the delete and the append reach the server together
            // in UpdateSourceTable. The resulting "a:10.0,c:3.0" shows row b gone and the new row
            // given a fresh Id.
            oTable.UpdateSourceTableBatchSize = 3;
            oTable.RepositionCursor(0);
            oTable["Val"] = 10.0;
            oTable.RepositionCursor(1);
            oTable.DeleteCurRow();
            oTable.AppendNewRow();
            oTable["Name"] = "c";
            oTable["Val"] = 3.0;
            oTable.UpdateSourceTable();
            oTable.Dispose();
            Assert.Equal("a:10.0,c:3.0", oDb.ExecuteScalar("select group_concat(Name || ':' || Val, ',') from (select * from T order by Id)"));

            // Inside the transaction the uncommitted 'd' is counted (3), and the rollback removes
            // it again.
            oDb.TransactionBegin();
            oDb.ExecuteNonQuery("insert into T (Name, Val) values ('d', 4)");
            Assert.Equal(3, oDb.ExecuteScalar("select count(*) from T"));
            oDb.TransactionRollBack();
            oDb.TransactionBegin();
            // "where 1=2" yields an empty accessor used only for appending. The reader opened in
            // the same transaction already counts the uncommitted 'e': a, c, e make 3.
            oTable = oDb.CreateTableAccessor("select * from T where 1=2");
            Assert.False(oTable.ReadNext());
            oTable.AppendNewRow();
            oTable["Name"] = "e";
            oTable.UpdateSourceTable();
            oTable.Dispose();
            oReader = oDb.CreateForwardReader("select count(*) from T");
            Assert.True(oReader.ReadNext());
            Assert.Equal(3, oReader[0]);
            oReader.Dispose();
            oDb.TransactionCommit();
            Assert.Equal("a,c,e", oDb.ExecuteScalar("select group_concat(Name, ',') from (select Name from T order by Id)"));

            // 890 ms plus 1000 ticks (0.1 ms) is .8901 s, and precision 4 prints all four digits.
            Assert.Equal("2021-03-04 05:06:07.8901", oDb.ToStringDBTime(new DateTime(2021, 3, 4, 5, 6, 7, 890).AddTicks(1000), 4));
            // With precision 0 the fraction is left out, and the text is expected unchanged inside
            // TextTimeTests.InThaiCulture.
            TextTimeTests.InThaiCulture(() => Assert.Equal("2021-03-04 05:06:07", oDb.ToStringDBTime(new DateTime(2021, 3, 4, 5, 6, 7), 0)));
            // Server errors reach the caller as SqlException, and the connection stays usable
            // afterwards: the count is still 3.
            Assert.Throws<System.Data.SqlClient.SqlException>(() => oDb.ExecuteNonQuery("select * from NoSuchTable"));
            Assert.Equal(3, oDb.ExecuteScalar("select count(*) from T"));
            oDb.Dispose();
            Assert.Contains("null/disposed", Assert.Throws<Exception>(() => oDb.TransactionBegin()).Message);

            DatabaseConnectionSpec oSpec = m_oServer.Spec("rows");
            // A password holding ';' and '=', which separate connection-string entries, must still
            // give a working connection. Reopening "rows" also shows the committed data persisted.
            oDb = new DatabaseConnectionSpec(oSpec.DatabaseType, oSpec.SourceName, oSpec.DatabaseName, "tester", "se;cret=x", 10).CreateConnection();
            Assert.Equal(3, oDb.ExecuteScalar("select count(*) from T"));
            oDb.Dispose();
        }

        [Fact]
        public void BulkRowsInserter_InsertsRowsAndTables()
        {
            IDatabaseConnection oDb = Open("bulk", "create table B (Id integer primary key, Name nvarchar(20), Val float, At datetime, Flag bit)");
            // CreateRow returns a DataRow shaped like table B. Columns left unset, such as Val on
            // row y, arrive as null, and Id is filled by the table.
            IDatabaseBulkRowsInserter oInserter = oDb.CreateDatabaseBulkRowsInserter("B");
            DataRow oRow1 = oInserter.CreateRow();
            oRow1["Name"] = "x";
            oRow1["Val"] = 1.25;
            oRow1["At"] = new DateTime(2020, 1, 2, 3, 4, 5);
            oRow1["Flag"] = true;
            DataRow oRow2 = oInserter.CreateRow();
            oRow2["Name"] = "y";
            oInserter.Insert(new[] { oRow1, oRow2 });

            // Clone copies the schema of the inserter's table without its rows, so the DataTable
            // overload of Insert can be fed a new table.
            DataTable oTable = oRow1.Table.Clone();
            oTable.Rows.Add(oTable.NewRow());
            oTable.Rows[0]["Name"] = "z";
            oTable.Rows[0]["Val"] = -2.0;
            oInserter.Insert(oTable);

            IDatabaseForwardReader oReader = oDb.CreateForwardReader("select * from B order by Id");
            Assert.True(oReader.ReadNext());
            // The reader returns typed values: int for the key, double for float, DateTime for
            // datetime and bool for bit.
            Assert.Equal(new object[] { 1, "x", 1.25, new DateTime(2020, 1, 2, 3, 4, 5), true }, new[] { oReader[0], oReader[1], oReader[2], oReader[3], oReader[4] });
            Assert.True(oReader.ReadNext());
            Assert.Equal("y", oReader["Name"]);
            Assert.Null(oReader["Val"]);
            Assert.True(oReader.ReadNext());
            Assert.Equal(-2.0, oReader["Val"]);
            Assert.False(oReader.ReadNext());
            oReader.Dispose();

            oDb.TransactionBegin();
            // An inserter created after TransactionBegin takes part in the transaction, so the
            // rollback takes the count from 4 back to 3.
            oInserter = oDb.CreateDatabaseBulkRowsInserter("B");
            oInserter.Insert(new[] { oInserter.CreateRow() });
            Assert.Equal(4, oDb.ExecuteScalar("select count(*) from B"));
            oDb.TransactionRollBack();
            Assert.Equal(3, oDb.ExecuteScalar("select count(*) from B"));

            Exception oError = Assert.Throws<Exception>(() => oDb.CreateDatabaseBulkRowsInserter("NoSuchTable"));
            Assert.StartsWith("Error in DatabaseBulkRowsInserterMSSQL constructor", oError.Message);
            oDb.Dispose();
        }

        [Fact]
        public void TablePipeWriter_FlushesWhenCacheIsFullAndOnFlush()
        {
            IDatabaseConnection oDb = Open("pipe", "create table P (Seq int, Msg nvarchar(50))");
            // With a cache of 2, the first row stays unwritten (count 0). After three inserts only
            // 2 rows are in the table, and the third arrives only on Flush.
            DatabaseTablePipeWriter oWriter = new DatabaseTablePipeWriter(oDb, "P", new[] { "Seq", "Msg" }, 2);
            oWriter.Insert(new object[] { 1, "one" });
            Assert.Equal(0, oDb.ExecuteScalar("select count(*) from P"));
            oWriter.Insert(new object[] { 2, "two" });
            oWriter.Insert(new object[] { 3, "three" });
            Assert.Equal(2, oDb.ExecuteScalar("select count(*) from P"));
            oWriter.Flush();
            Assert.Equal("1one,2two,3three", oDb.ExecuteScalar("select group_concat(Seq || Msg, ',') from (select * from P order by Seq)"));
            // A row with fewer values than columns is refused.
            Assert.Throws<Exception>(() => oWriter.Insert(new object[] { 4 }));
            // Values map to the writer's column list by position, so the reversed list puts "four"
            // into Msg.
            oWriter = new DatabaseTablePipeWriter(oDb, "P", new[] { "Msg", "Seq" }, 2);
            oWriter.Insert(new object[] { "four", 4 });
            oWriter.Flush();
            Assert.Equal("four", oDb.ExecuteScalar("select Msg from P where Seq = 4"));
            // An unknown column and a cache size of 1 are refused when the writer is constructed.
            Assert.Throws<Exception>(() => new DatabaseTablePipeWriter(oDb, "P", new[] { "Nope" }, 2));
            Assert.Throws<Exception>(() => new DatabaseTablePipeWriter(oDb, "P", new[] { "Seq" }, 1));
            oDb.Dispose();

            string sFile = Path.GetTempFileName();
            IDatabaseConnection oSQLite = new DatabaseConnectionSpec(DatabaseConnectionSpec.DatabaseTypeEnum.SQLite, sFile, "pw").CreateConnection();
            oSQLite.ExecuteNonQuery("create table P (Seq int)");
            // The pipe writer depends on the connection's bulk inserter, which SQLite connections
            // lack, so construction fails with that message.
            Exception oError = Assert.Throws<Exception>(() => new DatabaseTablePipeWriter(oSQLite, "P", new[] { "Seq" }, 2));
            Assert.Contains("CreateDatabaseBulkRowsInserter() is not implemented", oError.Message);
            oSQLite.Dispose();
            File.Delete(sFile);
        }

        [Fact]
        public void DatabaseLock_RefusesSecondPartyUntilUnlocked()
        {
            string sFile = Path.GetTempFileName();
            foreach (DatabaseConnectionSpec oSpec in new[] { m_oServer.Spec("lock"), new DatabaseConnectionSpec(DatabaseConnectionSpec.DatabaseTypeEnum.SQLite, sFile, "pw") })
            {
                // Passing true locks at once and throws if another party holds the lock. Passing
                // false only creates the object, and Lock then returns false while the lock is
                // held elsewhere and true once it is free.
                DatabaseLock oLock = new DatabaseLock(oSpec, true);
                Exception oError = Assert.Throws<Exception>(() => new DatabaseLock(oSpec, true));
                Assert.Contains("already locked by other party", oError.Message);
                DatabaseLock oOther = new DatabaseLock(oSpec, false);
                Assert.False(oOther.Lock());
                oLock.UnLock();
                Assert.True(oOther.Lock());
                // Locking again through the instance that already holds the lock throws. Dispose
                // releases the lock so oLock can take it again, and after its own Dispose, oLock
                // refuses to lock.
                Assert.Throws<Exception>(() => oOther.Lock());
                oOther.Dispose();
                Assert.True(oLock.Lock());
                oLock.Dispose();
                Assert.Throws<Exception>(() => oLock.Lock());
            }
            File.Delete(sFile);
        }
    }
}
