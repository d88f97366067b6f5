/*
 * Runs the database layer against SQLite files inside the folder m_sDir inherited from
 * TempFolderTests. The flow mirrors the MSSQL facts but shows where SQLite differs: integers read
 * back as long, bulk insertion is unavailable, and files are protected by a password. A last fact
 * checks the DatabaseConnectionSpec string keys and the argument checks of its constructors.
 */
using System;
using System.IO;
using StdLib.Database;
using Xunit;

namespace StdLib.Tests
{
    public class DatabaseSQLiteTests : TempFolderTests
    {
        private IDatabaseConnection Open(string sFile, string sPassword = null)
        {
            // Without a password argument, "unused" is passed, so every file here has some
            // password and must be reopened with the same one.
            return new DatabaseConnectionSpec(DatabaseConnectionSpec.DatabaseTypeEnum.SQLite, Path.Combine(m_sDir, sFile), sPassword ?? "unused").CreateConnection();
        }

        [Fact]
        public void Connection_QueriesReadsAndChangesRows()
        {
            IDatabaseConnection oDb = Open("a.db");
            // A create statement affects no rows, so 0 is returned.
            Assert.Equal(0, oDb.ExecuteNonQuery("create table T (Id integer primary key, Name nvarchar(20), Val float)"));
            Assert.Equal(2, oDb.ExecuteNonQuery("insert into T (Name, Val) values ('a', 1.5), ('b', 2.5)"));
            Assert.Equal(4.0, oDb.ExecuteScalar("select sum(Val) from T"));
            // A uint column holding 3000000000, above int.MaxValue, reads back as the long
            // 3000000000L. The integer Id likewise reads as 2L here, where MSSQL gave an int.
            oDb.ExecuteNonQuery("create table U (V uint)");
            oDb.ExecuteNonQuery("insert into U values (3000000000)");
            Assert.Equal(3000000000L, oDb.ExecuteScalar("select V from U"));
            Assert.Null(oDb.ExecuteScalar("select Name from T where Id = 99"));

            IDatabaseForwardReader oReader = oDb.CreateForwardReader("select Id, Name from T order by Id");
            Assert.Equal(new[] { "Id", "Name" }, oReader.ColumnNames);
            Assert.True(oReader.ReadNext());
            Assert.Equal("a", oReader["Name"]);
            Assert.True(oReader.ReadNext());
            Assert.Equal(2L, oReader[0]);
            Assert.False(oReader.ReadNext());
            oReader.Dispose();

            IDatabaseTableAccessor oTable = oDb.CreateTableAccessor("select * from T order by Id");
            // NumRows is known right after the accessor is created. A deleted row stays in the
            // accessor marked Deleted until UpdateSourceTable sends it.
            Assert.Equal(2, oTable.NumRows);
            oTable.RepositionCursor(0);
            oTable["Val"] = 10.0;
            oTable.RepositionCursor(1);
            oTable.DeleteCurRow();
            Assert.Equal(System.Data.DataRowState.Deleted, oTable.CurRowState);
            oTable.AppendNewRow();
            oTable["Name"] = "c";
            oTable["Val"] = 3.0;
            // A batch size of 1 sends each of the three changes in its own round trip.
            oTable.UpdateSourceTableBatchSize = 1;
            oTable.UpdateSourceTable();
            oTable.Dispose();
            Assert.Equal("a:10.0,c:3.0", oDb.ExecuteScalar("select group_concat(Name || ':' || Val, ',') from (select * from T order by Id)"));
            oTable = oDb.CreateTableAccessor("select * from T where 1=2");
            Assert.False(oTable.ReadNext());
            oTable.Dispose();

            oDb.TransactionBegin();
            oDb.ExecuteNonQuery("insert into T (Name, Val) values ('d', 4)");
            oDb.TransactionRollBack();
            oDb.TransactionBegin();
            oDb.ExecuteNonQuery("insert into T (Name, Val) values ('e', 5)");
            oDb.TransactionCommit();
            Assert.Equal("a,c,e", oDb.ExecuteScalar("select group_concat(Name, ',') from (select Name from T order by Id)"));
            // Committing with no open transaction throws.
            Assert.Throws<Exception>(() => oDb.TransactionCommit());

            DateTime oTime = new DateTime(2021, 3, 4, 5, 6, 7, 890);
            // Precision 2 cuts 890 ms to ".89", and 8 is refused.
            Assert.Equal("2021-03-04 05:06:07.89", oDb.ToStringDBTime(oTime, 2));
            TextTimeTests.InThaiCulture(() => Assert.Equal("2021-03-04 05:06:07", oDb.ToStringDBTime(oTime, 0)));
            Assert.Throws<Exception>(() => oDb.ToStringDBTime(oTime, 8));
            // There is no bulk inserter for SQLite, and once the connection is disposed even a
            // plain query throws.
            Assert.Throws<Exception>(() => oDb.CreateDatabaseBulkRowsInserter("T"));
            oDb.Dispose();
            Assert.Throws<Exception>(() => oDb.ExecuteScalar("select 1"));
            Assert.Contains("null/disposed", Assert.Throws<Exception>(() => oDb.TransactionBegin()).Message);
        }

        [Fact]
        public void PasswordProtectedFile_OpensOnlyWithItsPassword()
        {
            IDatabaseConnection oDb = Open("secret.db", "s3cret");
            oDb.ExecuteNonQuery("create table S (V int)");
            oDb.ExecuteNonQuery("insert into S values (42)");
            oDb.Dispose();

            // The file written with a password holds no plain "create table" text, so its contents
            // are not stored as readable SQL.
            Assert.DoesNotContain("create table", File.ReadAllText(Path.Combine(m_sDir, "secret.db")));
            oDb = Open("secret.db", "s3cret");
            Assert.Equal(42, oDb.ExecuteScalar("select V from S"));
            oDb.Dispose();

            // A wrong password does not fail at Open; the first query is what throws.
            oDb = Open("secret.db", "wrong");
            Assert.ThrowsAny<Exception>(() => oDb.ExecuteScalar("select V from S"));
            oDb.Dispose();

            oDb = Open("semicolon.db", "s3;cret=x");
            oDb.ExecuteNonQuery("create table S (V int)");
            oDb.Dispose();
            // Opening with only the part before ';' fails, so the whole string, semicolon
            // included, serves as the password.
            oDb = Open("semicolon.db", "s3");
            Assert.ThrowsAny<Exception>(() => oDb.ExecuteScalar("select count(*) from S"));
            oDb.Dispose();
        }

        [Fact]
        public void DatabaseConnectionSpec_ConvertsTypeKeysAndChecksArguments()
        {
            Assert.Equal("MSSQL", DatabaseConnectionSpec.DatabaseTypeEnumToStringKey(DatabaseConnectionSpec.DatabaseTypeEnum.MSSQL));
            Assert.Equal(DatabaseConnectionSpec.DatabaseTypeEnum.SQLite, DatabaseConnectionSpec.DatabaseTypeStringKeyToEnum("SQLite"));
            Assert.Contains("unknown string-key", Assert.Throws<Exception>(() => DatabaseConnectionSpec.DatabaseTypeStringKeyToEnum("Oracle")).Message);

            DatabaseConnectionSpec.DatabaseTypeEnum eMSSQL = DatabaseConnectionSpec.DatabaseTypeEnum.MSSQL;
            Assert.Equal(30, new DatabaseConnectionSpec(eMSSQL, "srv", "db", "user", "pw", 30).TimeOutToConnectSeconds);
            // The three-argument form, used for SQLite files, refuses a blank source or an empty
            // password. The six-argument form refuses a blank database, a blank user, a negative
            // timeout, and a negative TimeSpan in the OS-login form.
            Assert.Throws<Exception>(() => new DatabaseConnectionSpec(eMSSQL, " ", "pw"));
            Assert.Throws<Exception>(() => new DatabaseConnectionSpec(eMSSQL, "srv", ""));
            Assert.Throws<Exception>(() => new DatabaseConnectionSpec(eMSSQL, "srv", "", "user", "pw", 1));
            Assert.Throws<Exception>(() => new DatabaseConnectionSpec(eMSSQL, "srv", "db", " ", "pw", 1));
            Assert.Throws<Exception>(() => new DatabaseConnectionSpec(eMSSQL, "srv", "db", "user", "pw", -1));
            Assert.Throws<Exception>(() => new DatabaseConnectionSpec(eMSSQL, "srv", "db", true, TimeSpan.FromSeconds(-1)));
            // With OS-process credentials, no user name is stored.
            DatabaseConnectionSpec oOSLogin = new DatabaseConnectionSpec(eMSSQL, "srv", "db", true, 5);
            Assert.True(oOSLogin.UseOSCurProcCredentials);
            Assert.Null(oOSLogin.UserName);
            // The three-argument form is accepted for MSSQL, and the missing database name is only
            // reported when a connection is created.
            Exception oError = Assert.Throws<Exception>(() => new DatabaseConnectionSpec(eMSSQL, "srv", "pw").CreateConnection());
            Assert.Contains("DatabaseName argument is blank", oError.Message);
        }
    }
}
