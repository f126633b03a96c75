using System;
using System.IO;
using Xunit;

///<summary>
///Description:the application class (Global.asax.cs) through the started site; the tests that use the site run one at a time.
///</summary>
[Collection("Site")]
public class ApplicationTests
{
    [Fact]
    public void SiteStartEmptiesTheTemporaryFoldersAndKeepsTheirFolders()
    {
        Assert.NotNull(new Browser().Get("Login.aspx"));
        foreach (string sFolder in new string[] { "tmpplay", "tmpdownload" })
        {
            Assert.False(File.Exists(Path.Combine(Site.Folder, sFolder, "before-start.tmp")));
            Assert.True(Directory.Exists(Path.Combine(Site.Folder, sFolder, "kept")));
        }
    }

    ///<summary>
    ///Description:Session_Start sets a new session's timeout (the default would be 20 minutes). When an idle
    ///session is then dropped is Mono's cache's choice, which sweeps late, so a page that the test puts
    ///into the site reads the timeout.
    ///</summary>
    [Fact]
    public void SessionStartSetsAFiveMinuteTimeout()
    {
        string sProbe = Path.Combine(Site.Folder, "timeout-probe.aspx");
        File.WriteAllText(sProbe, "<%@ Page Language=\"C#\" %>timeout=<%= Session.Timeout %>");
        try
        {
            Assert.Equal("timeout=5", new Browser().Get("timeout-probe.aspx"));
        }
        finally
        {
            File.Delete(sProbe);
        }
    }
}
