/*
 * Runs MSSQLServer's helpers over real SqlClient connections to a TDS server process on port
 * 14330. TdsServerFixture starts that process and waits for its first output line. It then creates
 * table calls with three rows before any test runs, and Dispose kills the process. IClassFixture
 * shares one fixture, so every test sees the same table, including the change the update test
 * makes. Each test's constructor gives the thread an HttpContext with a session before any helper
 * is called.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Web;
using System.Web.SessionState;
using Xunit;

///<summary>
///Description:starts the SQL Server stand-in (stubs/TdsServer.cs) on port 14330, user "tester", with an empty database "calls".
///</summary>
public class TdsServerFixture : IDisposable
{
    private readonly Process server;

    public TdsServerFixture()
    {
        // The folder is new for each run, named with a GUID, so the server never opens a database
        // file left by an earlier run.
        string sFolder = Path.Combine(Path.GetTempPath(), "tds-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(sFolder);
        File.WriteAllBytes(Path.Combine(sFolder, "calls.db"), new byte[0]);
        ProcessStartInfo info = new ProcessStartInfo("mono", Path.Combine(Site.Root, "stubs/build/TdsServer.exe") + " 14330 tester s3cret " + sFolder);
        info.UseShellExecute = false;
        info.RedirectStandardOutput = true;
        server = Process.Start(info);
        // Blocks until the server writes its first line, so the connection below is not tried
        // before the process has written anything.
        server.StandardOutput.ReadLine();
        using (SqlConnection cn = new SqlConnection(MSSQLServer.GetSQLServerConnectionString("127.0.0.1,14330", "calls", "tester", "s3cret")))
        {
            cn.Open();
            new SqlCommand("create table calls (id int, caller nvarchar(50), seconds float)", cn).ExecuteNonQuery();
            // Row i holds caller "caller" + i and seconds 1.5 * i, giving 1.5, 3.0 and 4.5; the
            // tests' expected values come from these rows.
            for (int i = 1; i <= 3; i++)
            {
                SqlCommand cmd = new SqlCommand("insert into calls values (@id, @caller, @seconds)", cn);
                cmd.Parameters.AddWithValue("@id", i);
                cmd.Parameters.AddWithValue("@caller", "caller" + i);
                cmd.Parameters.AddWithValue("@seconds", 1.5 * i);
                cmd.ExecuteNonQuery();
            }
        }
    }

    public void Dispose()
    {
        server.Kill();
    }
}

///<summary>
///Description:MSSQLServer against the stand-in; its error paths take their message from Language, so each test has a request with a session.
///</summary>
public class MSSQLServerTests : IClassFixture<TdsServerFixture>
{
    private const string SERVER = "127.0.0.1,14330";

    /// <summary>
    /// xunit builds a new instance for each test, so each test sets HttpContext.Current afresh with
    /// an empty in-process session.
    /// </summary>
    public MSSQLServerTests(TdsServerFixture fixture)
    {
        HttpContext context = new HttpContext(new HttpRequest("", "http://127.0.0.1/", ""), new HttpResponse(new StringWriter()));
        SessionStateUtility.AddHttpSessionStateToContext(context, new HttpSessionStateContainer("test", new SessionStateItemCollection(),
            new HttpStaticObjectsCollection(), 5, true, HttpCookieMode.UseCookies, SessionStateMode.InProc, false));
        HttpContext.Current = context;
    }

    [Fact]
    public void ConnectionStringIsFullOrEmpty()
    {
        // The test expects trimmed names: " srv" becomes srv and "db " becomes db, with User
        // Instance=False appended.
        Assert.Equal("Data Source=srv;Initial Catalog=db;User ID=me;Password=pw;User Instance=False;", MSSQLServer.GetSQLServerConnectionString(" srv", "db ", "me", "pw"));
        // A blank server, an empty database or an empty user name yields an empty string rather
        // than a partial connection string.
        Assert.Equal("", MSSQLServer.GetSQLServerConnectionString(" ", "db", "me", "pw"));
        Assert.Equal("", MSSQLServer.GetSQLServerConnectionString("srv", "", "me", "pw"));
        Assert.Equal("", MSSQLServer.GetSQLServerConnectionString("srv", "db", "", "pw"));
    }

    [Fact]
    public void ConnectOpensAndCloseCloses()
    {
        SqlConnection cn = MSSQLServer.ConnectDatabase(SERVER, "calls", "tester", "s3cret");
        Assert.True(MSSQLServer.IsConnect(cn));
        Assert.Equal(0, MSSQLServer.CloseConnection(cn));
        Assert.False(MSSQLServer.IsConnect(cn));
        // An empty database name gives null, while a refused login and a missing database both
        // surface as MyException.
        Assert.Null(MSSQLServer.ConnectDatabase(SERVER, "", "tester", "s3cret"));
        Assert.Throws<MyException>(delegate { MSSQLServer.ConnectDatabase(SERVER, "calls", "tester", "wrong"); });
        Assert.Throws<MyException>(delegate { MSSQLServer.ConnectDatabase(SERVER, "nodatabase", "tester", "s3cret"); });
    }

    [Fact]
    public void QueriesReturnTheRowsAndCloseTheConnection()
    {
        SqlConnection cn = MSSQLServer.ConnectDatabase(SERVER, "calls", "tester", "s3cret");
        DataSet ds = MSSQLServer.ExecuteQueryForDataSet(cn, "select id, caller, seconds from calls where id <= 2 order by id");
        // The query helper closes the connection it was handed even on success, so each later call
        // opens a new one.
        Assert.False(MSSQLServer.IsConnect(cn));
        // Results land in a table named tbl; row 1 is id 2, whose seconds is 1.5 * 2 = 3.0.
        Assert.Equal(2, ds.Tables["tbl"].Rows.Count);
        Assert.Equal("caller2", ds.Tables["tbl"].Rows[1]["caller"]);
        Assert.Equal(3.0, Convert.ToDouble(ds.Tables["tbl"].Rows[1]["seconds"]));
        DataView dv = MSSQLServer.ExecuteQueryForDataView(MSSQLServer.ConnectDatabase(SERVER, "calls", "tester", "s3cret"), "select * from calls where caller = 'caller3'");
        Assert.Single(dv);
        Assert.Equal(3L, Convert.ToInt64(dv[0]["id"]));
        cn = MSSQLServer.ConnectDatabase(SERVER, "calls", "tester", "s3cret");
        Assert.Throws<MyException>(delegate { MSSQLServer.ExecuteQueryForDataView(cn, "select * from nosuchtable"); });
        // When the query fails, the connection is closed too before MyException reaches the test.
        Assert.False(MSSQLServer.IsConnect(cn));
        Assert.Throws<MyException>(delegate { MSSQLServer.ExecuteQueryForDataSet(MSSQLServer.ConnectDatabase(SERVER, "calls", "tester", "s3cret"), "selec nothing"); });
    }

    [Fact]
    public void UpdateChangesRowsSeenByTheNextQuery()
    {
        // Success returns 0, not a row count, although one row changes. The other tests never
        // check row 1's caller, so this change does not disturb them in any order.
        Assert.Equal(0, MSSQLServer.ExecuteUpdate(MSSQLServer.ConnectDatabase(SERVER, "calls", "tester", "s3cret"), "update calls set caller = 'changed' where id = 1"));
        DataView dv = MSSQLServer.ExecuteQueryForDataView(MSSQLServer.ConnectDatabase(SERVER, "calls", "tester", "s3cret"), "select caller from calls where id = 1");
        Assert.Equal("changed", dv[0]["caller"]);
        Assert.Throws<MyException>(delegate { MSSQLServer.ExecuteUpdate(MSSQLServer.ConnectDatabase(SERVER, "calls", "tester", "s3cret"), "update nosuchtable set x = 1"); });
    }

    [Fact]
    public void TestSQLServerTellsTheSettingsApart()
    {
        // 0 for working settings. -2 for an empty user name, for which no connection string can be
        // built. -1 when the server refuses the login.
        Assert.Equal(0, MSSQLServer.TestSQLServer(SERVER, "calls", "tester", "s3cret"));
        Assert.Equal(-2, MSSQLServer.TestSQLServer(SERVER, "calls", "", "s3cret"));
        Assert.Equal(-1, MSSQLServer.TestSQLServer(SERVER, "calls", "tester", "wrong"));
    }
}
