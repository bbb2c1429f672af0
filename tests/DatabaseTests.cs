/*
 * Integration tests for the data-access helpers, run against a SQL Server-compatible server that
 * the fixture builds from stubs/SqlServer, starts on a free local port, and seeds from the schema
 * script and Data.sql. xUnit creates one SqlServerFixture for the DatabaseTests class. The
 * fixture's constructor points the static DBClient.strConnection at that server, so every test
 * here shares both the process and its rows. Because that connection string is static, a test that
 * changes it has to put it back, as the failure test does in its finally block. Dispose stops the
 * server after the class's last test.
 */
using System;
using System.Collections.Specialized;
using System.Configuration;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using Xunit;

namespace Tiger.Common.Tests
{
    /// <summary>The SQL Server stand-in with the shipped schema and the tests' data.</summary>
    public class SqlServerFixture : IDisposable
    {
        /// <summary>
        /// Set once the server is listening. Tests pass it to the overloads that take an explicit
        /// connection string, or build from it a string with extra pool settings.
        /// </summary>
        public readonly string ConnectionString;
        /// <summary>
        /// The server process, kept so that Dispose can stop it.
        /// </summary>
        private readonly Process _server;

        public SqlServerFixture()
        {
            // These checks run before strConnection is overwritten below, so they see the values
            // DBClient loaded from configuration: the SQLConnection app setting and a timeOut of
            // 45.
            Assert.Equal(ConfigurationManager.AppSettings["SQLConnection"], DBClient.strConnection);
            Assert.Equal(45, DBClient.timeOut);
            string bin = Path.Combine(Servers.Root, "stubs", "SqlServer", "bin", "run");
            // The server is compiled into a run folder under Servers.Root first. A non-zero exit
            // code fails fixture creation, and with it every test in the class.
            Process build = Servers.Start("dotnet", "build stubs/SqlServer -o \"" + bin + "\"");
            build.WaitForExit();
            Assert.Equal(0, build.ExitCode);
            // The port is passed as the server's first argument, followed by the schema script and
            // the Data.sql found in the test output folder.
            int port = Servers.FreePort();
            _server = Servers.Start("dotnet", "\"" + Path.Combine(bin, "SqlServer.dll") + "\" " + port
                + " src/Schema.sql \"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data.sql") + "\"");
            // Blocks until the port accepts connections, with 60 as the limit, so no test connects
            // before the server is ready.
            Servers.WaitForPort(_server, port, 60);
            // Encrypt=false keeps SqlClient from requiring TLS from the local server.
            ConnectionString = "Server=127.0.0.1," + port + ";Database=tiger;User Id=sa;Password=any;Encrypt=false";
            // From here on, every DBClient call that takes no connection string goes to this
            // server.
            DBClient.strConnection = ConnectionString;
        }

        public void Dispose()
        {
            Servers.Stop(_server);
        }
    }

    /// <summary>
    /// IClassFixture makes xUnit build one SqlServerFixture before this class's tests and hand that
    /// same instance to each test's constructor.
    /// </summary>
    public class DatabaseTests : IClassFixture<SqlServerFixture>
    {
        private readonly SqlServerFixture _sql;

        public DatabaseTests(SqlServerFixture sql)
        {
            _sql = sql;
        }

        private static SqlParameter[] Id(int id)
        {
            return new[] { new SqlParameter("@id", id) };
        }

        [Fact]
        public void DBClientRunsTextProceduresAndParameters()
        {
            // Adds id 3. Together with the two seeded rows this makes the row count of 3 and the
            // id sum of 6 (1 + 2 + 3) checked below.
            DBClient.NonQuery("INSERT INTO goods (id, name) VALUES (3, N'ink')");
            Assert.Equal("ink", DBClient.GetScalar("SELECT name FROM goods WHERE id = 3"));

            DataTable all = DBClient.GetDBData("SELECT id, name, price, sold, stock FROM goods ORDER BY id").Tables[0];
            Assert.Equal(3, all.Rows.Count);
            // The seeded first row checks type mapping: price comes back as a double, sold as a
            // DateTime, and stock as a long, because 5000000000 is above the Int32 maximum of
            // 2147483647.
            Assert.Equal(new object[] { 1, "pen", 1.5, new DateTime(2024, 3, 1, 10, 30, 0), 5000000000L }, all.Rows[0].ItemArray);
            // The second seeded row has a null sold, which a DataTable holds as DBNull.Value
            // rather than null.
            Assert.Equal(DBNull.Value, all.Rows[1]["sold"]);

            // Without @extra the procedure returns its default "none". The next call passes @extra
            // and uses the overload with an explicit connection string.
            DataRow byProc = DBClient.GetDBData("goods_byid", Id(1)).Tables[0].Rows[0];
            Assert.Equal("pen", byProc["name"]);
            Assert.Equal("none", byProc["extra"]);
            SqlParameter[] both = { new SqlParameter("@id", 3), new SqlParameter("@extra", "given") };
            Assert.Equal("given", DBClient.GetDBData("goods_byid", both, _sql.ConnectionString).Tables[0].Rows[0]["extra"]);

            // CommandType.Text lets a parameterized query go through the same name-and-parameters
            // shape that otherwise runs goods_byid as a procedure.
            DataTable text = DBClient.GetDBData("SELECT name FROM goods WHERE id = @id", Id(3), CommandType.Text).Tables[0];
            Assert.Equal("ink", text.Rows[0][0]);

            // The mapping sends the adapter's default result name "Table" into the prebuilt Goods
            // table. Its id column is declared long, so the value is stored as 1L.
            DataSet typed = new DataSet();
            typed.Tables.Add("Goods").Columns.Add("id", typeof(long));
            DBClient.GetDBData("goods_byid", Id(1), new[] { new DataTableMapping("Table", "Goods") }, typed);
            Assert.Equal(1L, typed.Tables["Goods"].Rows[0]["id"]);

            DataSet filled = new DataSet();
            // FillData adds the result to the given DataSet under the table name Found.
            DBClient.FillData(filled, "goods_byid", Id(3), "Found");
            Assert.Equal("ink", filled.Tables["Found"].Rows[0]["name"]);

            // DBReader carries both the reader and its open connection; the test closes the reader
            // first and then the connection.
            DBReader reader = DBClient.GetDBReader("SELECT id FROM goods ORDER BY id");
            int sum = 0;
            while (reader.DataReader.Read())
                sum += reader.DataReader.GetInt32(0);
            reader.DataReader.Close();
            reader.Connection.Close();
            Assert.Equal(6, sum);

            // Disposing the IDataReader ends the read; only the first row is read here.
            using (IDataReader r = SysUtil.RunSql("SELECT name FROM goods WHERE id = @id", new IDataParameter[] { new SqlParameter("@id", 1) }))
            {
                Assert.True(r.Read());
                Assert.Equal("pen", r.GetString(0));
            }
        }

        [Fact]
        public void BadStatementsRaiseSqlExceptionAndFreeTheConnection()
        {
            // One pooled connection: a failed call that kept it open would starve the next call.
            string one = _sql.ConnectionString + ";Max Pool Size=1;Connect Timeout=5";
            string bad = "SELECT x FROM nosuchtable";
            SqlParameter[] none = new SqlParameter[0];
            // strConnection is static and shared by the whole class, so it is saved here and
            // restored in finally even when an assertion fails. Connect Timeout=5 makes a leaked
            // connection show up quickly as a timeout instead of a long wait.
            string saved = DBClient.strConnection;
            DBClient.strConnection = one;
            try
            {
                Assert.Throws<SqlException>(() => DBClient.NonQuery("INSERT INTO nosuchtable VALUES (1)"));
                Assert.Throws<SqlException>(() => DBClient.NonQuery(bad, one));
                // An empty parameter array leaves goods_byid without its @id, which serves as the
                // procedure-side failure.
                Assert.Throws<SqlException>(() => DBClient.NonQuery("goods_byid", none));
                Assert.Throws<SqlException>(() => DBClient.NonQuery("goods_byid", none, one));
                Assert.Throws<SqlException>(() => DBClient.GetScalar(bad));
                Assert.Throws<SqlException>(() => DBClient.GetScalar(bad, one));
                Assert.Throws<SqlException>(() => DBClient.GetScalar("goods_byid", none));
                // A null parameter array still yields SqlException, so the error comes from the
                // statement itself.
                Assert.Throws<SqlException>(() => DBClient.GetScalar(bad, null, one));
                Assert.Throws<SqlException>(() => DBClient.GetDBData(bad));
                Assert.Throws<SqlException>(() => DBClient.GetDBData(bad, one));
                Assert.Throws<SqlException>(() => DBClient.GetDBData("goods_byid", none));
                Assert.Throws<SqlException>(() => DBClient.GetDBData("goods_byid", none, one));
                Assert.Throws<SqlException>(() => DBClient.GetDBData("goods_byid", none, null, new DataSet()));
                Assert.Throws<SqlException>(() => DBClient.GetDBData(bad, null, CommandType.Text));
                Assert.Throws<SqlException>(() => DBClient.FillData(new DataSet(), "goods_byid", none, "Found"));
                Assert.Throws<SqlException>(() => DBClient.GetDBReader(bad));
                Assert.Throws<SqlException>(() => SysUtil.RunSql(bad, new IDataParameter[0]));
                // These succeed only if no earlier failure kept the one pooled connection. The
                // seed data holds two sylang rows.
                SysUtil.RunSql("SELECT 1", new IDataParameter[0]).Close();
                Assert.Equal(2, DBClient.GetScalar("SELECT COUNT(*) FROM sylang"));
            }
            finally
            {
                DBClient.strConnection = saved;
            }
        }

        /// <summary>
        /// Reads the seeded sylang and sylres rows through LangResource: text id 1 differs by
        /// language, and when no language is passed, CurrentLang picks it.
        /// </summary>
        [Fact]
        public void LangResourceGivesTextsByLanguage()
        {
            Assert.Equal("English", LangResource.LangType[0, 1]);
            Assert.Equal("2", LangResource.LangType[1, 0]);
            Assert.Equal("Hello", LangResource.GetString(1, 1));
            Assert.Equal("你好", LangResource.GetString(2, 1));
            LangResource.CurrentLang = 2;
            Assert.Equal("你好", LangResource.GetString(1));
            // CurrentLang is static, so it is set back to 1 at once; otherwise later reads would
            // get language 2.
            LangResource.CurrentLang = 1;
            // GetStringArray returns one entry per language, in order. Text 2 has no row in the
            // second language, so that slot is null.
            Assert.Equal(new[] { "Bye", null }, LangResource.GetStringArray(2));

            // A row inserted after the earlier reads is still found, so the asserts expect
            // LangResource to read sylres when called.
            DBClient.NonQuery("INSERT INTO sylres (lriden, lrlang, lrmsge) VALUES (7, 2, N'新')");
            Assert.Equal("新", LangResource.GetString(2, 7));
            Assert.Equal(new[] { null, "新" }, LangResource.GetStringArray(7));
            // An unknown id gives "??" from GetString but an array of two nulls from
            // GetStringArray.
            Assert.Equal("??", LangResource.GetString(1, 99));
            Assert.Equal(new string[2], LangResource.GetStringArray(98));
        }

        /// <summary>
        /// MakeCacheTable(2) yields two text columns and a DateTime column is added. SaveCacheTable
        /// stores every row under one new cdiden in cdfil0 to cdfil2, writing dates without leading
        /// zeros or time, in the same form as SqlDateFormat.
        /// </summary>
        [Fact]
        public void SaveCacheTableWritesRowsUnderANewId()
        {
            DataTable table = SystemFunction.MakeCacheTable(2);
            table.Columns.Add("when", typeof(DateTime));
            // The apostrophe checks that a quote inside a value is stored unchanged.
            table.Rows.Add("a", "O'Brien", new DateTime(2024, 3, 9, 13, 0, 0));
            table.Rows.Add("b", "x", new DateTime(2024, 12, 25));

            int id = SystemFunction.SaveCacheTable(table);
            DataTable saved = DBClient.GetDBData("SELECT cdfil0, cdfil1, cdfil2 FROM sycchd WHERE cdiden = " + id + " ORDER BY cdfil0").Tables[0];
            Assert.Equal(new object[] { "a", "O'Brien", "2024-3-9" }, saved.Rows[0].ItemArray);
            Assert.Equal("2024-12-25", saved.Rows[1]["cdfil2"]);

            NameValueCollection settings = ConfigurationManager.AppSettings;
            // AppSettings is read-only at run time. Clearing its internal IsReadOnly flag through
            // reflection lets the test add a CacheDB entry.
            typeof(NameObjectCollectionBase).GetProperty("IsReadOnly", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(settings, false);
            settings["CacheDB"] = _sql.ConnectionString;
            // The test passes an app-setting name and then a raw connection string, and expects
            // both calls to write to this server.
            int byName = SystemFunction.SaveCacheTable(table, "CacheDB");
            int byString = SystemFunction.SaveCacheTable(table, _sql.ConnectionString);
            // Each save takes the next id (id, then byName, then byString), so byString is two
            // past id.
            Assert.Equal(id + 2, byString);
            Assert.Equal(2, DBClient.GetScalar("SELECT COUNT(*) FROM sycchd WHERE cdiden = " + byName));
        }
    }
}
