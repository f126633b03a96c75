/*
 * Drives Login.aspx and Default.aspx over HTTP through Browser, using accounts written straight
 * into the SysAccount table of SecurityV1.mdb over ODBC. Each test makes its own randomly named
 * accounts, so no test depends on rows left by another. The tests cover how rights columns are
 * parsed and shown after login, refused logins, password change and logout's removal of the
 * session's temporary files. They also cover caption language and the error text when the security
 * database cannot be read. Tests that add or swap files in the site folder restore them in finally
 * blocks.
 */
using System;
using System.Data.Odbc;
using System.IO;
using Xunit;

///<summary>
///Description:Login.aspx and Default.aspx through the started site, on accounts the tests add to SecurityV1.mdb.
///</summary>
[Collection("Site")]
public class SecurityPagesTests
{
    private const string LOGIN_FAILED = "Wrong user name or password, or the account is out of its use dates.";

    ///<summary>
    ///Description:add an account: its name, its password, then column, value pairs; returns its name.
    ///</summary>
    private static string AddAccount(string sPassword, params string[] fields)
    {
        // A GUID-based suffix keeps the name unique across tests and runs, so the insert never
        // clashes with an existing account.
        string sUser = "u" + Guid.NewGuid().ToString("N").Substring(0, 10);
        using (OdbcConnection cn = new OdbcConnection("Driver={Microsoft Access Driver (*.mdb)};Dbq=" + Path.Combine(Site.Folder, "mdr/SecurityV1.mdb") + ";Uid=Admin;Pwd=;"))
        {
            cn.Open();
            // Parameters bind by position to the ? marks, so they are added in column order; the
            // name passed to AddWithValue plays no part.
            OdbcCommand cmd = new OdbcCommand("", cn);
            string sColumns = "[Username], [Password]";
            string sValues = "?, ?";
            cmd.Parameters.AddWithValue("u", sUser);
            cmd.Parameters.AddWithValue("p", sPassword);
            // fields holds column, value pairs: fields[i] is a bracketed column name and fields[i
            // + 1] its value.
            for (int i = 0; i < fields.Length; i += 2)
            {
                sColumns += ", [" + fields[i] + "]";
                sValues += ", ?";
                cmd.Parameters.AddWithValue(fields[i], fields[i + 1]);
            }
            cmd.CommandText = "insert into [SysAccount] (" + sColumns + ") values (" + sValues + ")";
            cmd.ExecuteNonQuery();
        }
        return sUser;
    }

    private static Browser LogIn(string sUser, string sPassword, string sLanguage = "ENG")
    {
        Browser browser = new Browser();
        // The page is fetched first so Post has its hidden form fields to send back.
        browser.Get("Login.aspx");
        browser.Post("ddlLanguage", sLanguage, "txtUserName", sUser, "txtPassword", sPassword, "btnLogin", "Log in");
        return browser;
    }

    [Fact]
    public void LogInShowsTheRightsAsParsedAndRefusesOthers()
    {
        // Case 0 gives t1 as the number 36500, and the page shows use dates ending 36500 days
        // after date1; this line works out that end date the same way.
        string sDays = new DateTime(2020, 1, 1).AddDays(36500).ToString("yyyy-MM-dd");
        string[][] cases = new string[][] {
            new string[] { "S1", "1-3,5", "QueryExt", "7,9-10", "QueryDept", "a, b,,c", "QueryCallIn", "N", "QueryCallOut", "y",
                "PickupRecordFile", "y", "QueryUsername", "x,y", "date1", "2020-01-01", "t1", "36500", "QueryTime", "2021-02-01,2021-01-15",
                "QueryTelNumber", "123, 456", "UpdateRemark", "n", "WebAdmin", "", "RecordInDays", "30" },
            new string[] { "date1", "2020-01-01", "t1", "2099-12-31", "QueryTime", "2021-03-04", "PickupRecordFile", "x", "WebAdmin", "N" },
            new string[] { "date1", "2020-01-01" },
            new string[] { } };
        // Case 0: "1-3,5" becomes 01,02,03,05, and "a, b,,c" loses its spaces and empty item. "y"
        // shows as Y, empty WebAdmin as Y, and the two QueryTime dates come out earliest first.
        // Case 1: one QueryTime date ends at 2050-12-31 23:59:59, "x" shows as N, and a missing
        // UpdateRemark shows Y. Case 2: date1 alone also ends at 2050-12-31 23:59:59. Case 3: no
        // fields give empty lists, Call-in and Call-out Y, and both date ranges none.
        string[] expected = new string[] {
            "User: {0}<br />Channels: 01,02,03,05<br />Extensions: 07,09,10<br />Departments: a,b,c<br />Call-in: N<br />Call-out: Y<br />"
                + "Pick up record files: Y<br />Query users: x,y<br />Use dates: 2020-01-01 00:00:00 - " + sDays + " 00:00:00<br />"
                + "Record dates: 2021-01-15 00:00:00 - 2021-02-01 00:00:00<br />Tel numbers: 123,456<br />Update remark: N<br />Web admin: Y<br />Record days: 30<br />",
            "Pick up record files: N<br />Query users: <br />Use dates: 2020-01-01 00:00:00 - 2099-12-31 00:00:00<br />Record dates: 2021-03-04 00:00:00 - 2050-12-31 23:59:59<br />"
                + "Tel numbers: <br />Update remark: Y<br />Web admin: N<br />Record days: 0<br />",
            "Use dates: 2020-01-01 00:00:00 - 2050-12-31 23:59:59<br />Record dates: none<br />",
            "Channels: <br />Extensions: <br />Departments: <br />Call-in: Y<br />Call-out: Y<br />Pick up record files: N<br />Query users: <br />Use dates: none<br />Record dates: none<br />" };
        for (int i = 0; i < cases.Length; i++)
        {
            string sUser = AddAccount("secret", cases[i]);
            Browser browser = LogIn(sUser, "secret");
            Assert.EndsWith("/Default.aspx", browser.Address);
            // Only case 0 has a {0} placeholder for the user name; for the others Format returns
            // the text unchanged.
            Assert.Contains(string.Format(expected[i], sUser), browser.Page);
        }
        string sKnown = AddAccount("secret");
        string sOutOfDates = AddAccount("secret", "date1", "2000-01-01", "t1", "2000-12-31");
        // Four refusals: a wrong password, a name no account has, an empty name, and an account
        // whose use dates ended in 2000.
        foreach (string[] login in new string[][] { new string[] { sKnown, "wrong" }, new string[] { "nobody" + sKnown, "secret" }, new string[] { "", "secret" }, new string[] { sOutOfDates, "secret" } })
        {
            Browser browser = LogIn(login[0], login[1]);
            Assert.EndsWith("/Login.aspx", browser.Address);
            Assert.Equal(LOGIN_FAILED, browser.Message);
        }
    }

    [Fact]
    public void ChangePasswordTakesTheNewOneOnlyWithTheRightOldOne()
    {
        string sUser = AddAccount("old");
        Browser browser = LogIn(sUser, "old");
        browser.Post("txtOldPassword", "wrong", "txtNewPassword", "new", "btnChangePassword", "Change password");
        Assert.Equal("The password is not changed: check the old and the new password.", browser.Message);
        browser.Post("txtOldPassword", "old", "txtNewPassword", "", "btnChangePassword", "Change password");
        Assert.Equal("The password is not changed: check the old and the new password.", browser.Message);
        // A separate Browser shows the old password still works after both refused changes.
        Assert.EndsWith("/Default.aspx", LogIn(sUser, "old").Address);
        browser.Post("txtOldPassword", "old", "txtNewPassword", "new", "btnChangePassword", "Change password");
        Assert.Equal("The password is changed.", browser.Message);
        Assert.EndsWith("/Default.aspx", LogIn(sUser, "new").Address);
        // LogIn builds a new Browser, so this is a fresh login attempt and not the session above.
        Assert.Equal(LOGIN_FAILED, LogIn(sUser, "old").Message);
    }

    [Fact]
    public void LogOutClearsTheSessionsTemporaryFiles()
    {
        Browser browser = LogIn(AddAccount("secret"), "secret");
        // Files named after the session ID belong to this session; sOther stands for a file of
        // another session.
        string sMine = Path.Combine(Site.Folder, "tmpplay", browser.SessionId + "_1.edl");
        string sMineToo = Path.Combine(Site.Folder, "tmpdownload", browser.SessionId + ".wav");
        string sOther = Path.Combine(Site.Folder, "tmpplay", "ANOTHERSESSION_1.edl");
        foreach (string sFile in new string[] { sMine, sMineToo, sOther })
        {
            File.WriteAllText(sFile, "x");
        }
        browser.Post("btnLogOut", "Log out");
        Assert.EndsWith("/Login.aspx", browser.Address);
        Assert.False(File.Exists(sMine) || File.Exists(sMineToo));
        // Logout removes only this session's files, so the test deletes sOther itself.
        Assert.True(File.Exists(sOther));
        File.Delete(sOther);
        browser.Get("Default.aspx");
        // Checked with Contains rather than EndsWith, so anything after the page name in the
        // address does not matter.
        Assert.Contains("/Login.aspx", browser.Address);
    }

    [Fact]
    public void CaptionsFollowTheChosenLanguage()
    {
        Browser browser = new Browser();
        browser.Get("Login.aspx");
        // Pairs of a language code and a caption the page must show once that code is posted;
        // posting only ddlLanguage redraws the page.
        string[] languages = new string[] { "CHS", ">用户名<", "ENG", ">User name<", "CHT", ">用戶名<", "USER", ">Account<" };
        for (int i = 0; i < languages.Length; i += 2)
        {
            browser.Post("ddlLanguage", languages[i]);
            Assert.Contains(languages[i + 1], browser.Page);
        }
        // Without a chosen language the Accept-Language header decides: zh-TW gives the CHT
        // captions, including the button text, and en-US the English ones.
        Browser traditional = new Browser("zh-TW,en;q=0.5");
        traditional.Get("Login.aspx");
        Assert.Contains(">用戶名<", traditional.Page);
        Assert.Contains("value=\"登入\"", traditional.Page);
        browser = new Browser("en-US");
        browser.Get("Login.aspx");
        Assert.Contains(">User name<", browser.Page);
        string sProbe = Path.Combine(Site.Folder, "grid-probe.aspx");
        // A temporary page binds an empty GridView and calls SetInterfaceLanguage on it; the test
        // checks that the empty-data text still renders.
        File.WriteAllText(sProbe, "<%@ Page Language=\"C#\" %><script runat=\"server\">void Page_Load(object o, EventArgs e) { grid.DataSource = new string[0]; grid.DataBind(); "
            + "Language.SetInterfaceLanguage(this); }</script><form runat=\"server\"><asp:GridView ID=\"grid\" runat=\"server\" AutoGenerateColumns=\"false\" "
            + "EmptyDataText=\"no rows\"><Columns><asp:BoundField HeaderText=\"Lbl_UserName\" /></Columns></asp:GridView></form>");
        // finally removes the probe page even when the assert fails, so the site folder is left as
        // it was.
        try
        {
            Assert.Contains(">no rows<", new Browser().Get("grid-probe.aspx"));
        }
        finally
        {
            File.Delete(sProbe);
        }
    }

    [Fact]
    public void ErrorMessageReachesThePageInTheSessionsLanguage()
    {
        string sSecurity = Path.Combine(Site.Folder, "mdr/SecurityV1.mdb");
        Browser browser = new Browser();
        // The page is loaded before the database is swapped, so the later post has its form
        // fields.
        browser.Get("Login.aspx");
        File.Move(sSecurity, sSecurity + ".kept");
        try
        {
            // A text file under the database's name makes reading the user's rights fail.
            File.WriteAllText(sSecurity, "this is no database");
            browser.Post("ddlLanguage", "CHS", "txtUserName", "anyone", "txtPassword", "secret", "btnLogin", "x");
            // The message comes in Simplified Chinese because CHS is posted in the same request as
            // the login.
            Assert.Equal("无法取得用户权限。", browser.Message);
        }
        finally
        {
            File.Delete(sSecurity);
            // Puts back the real database for the tests that follow.
            File.Move(sSecurity + ".kept", sSecurity);
        }
    }
}
