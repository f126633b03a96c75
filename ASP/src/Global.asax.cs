using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.SessionState;

namespace ASP
{
    /// <summary>
    /// ASP.NET calls these handlers by name, so renaming or changing a signature silently stops the
    /// event from firing.
    /// </summary>
    public class global_asax : System.Web.HttpApplication
    {
        void Application_Start(object sender, EventArgs e)
        {
            // The folder "tmpplay" stores processed edl files.
            // This folder is emptied every time 'Application_Start' is called,
            // including when first accessing the website, or IIS restarted, or website recompiles when updated.
            string playDirectory = MyServer.GetPath("~/") + "tmpplay";
            // Runs once per application domain start, before any request is served.
            MyFileAccess.MyDeleteDirectoryFiles(playDirectory);

            // Also, the 'tmpdownload' folder is emptied from here.
            string downloadDirectory = MyServer.GetPath("~/") + "tmpdownload";
            MyFileAccess.MyDeleteDirectoryFiles(downloadDirectory);
        }

        void Application_End(object sender, EventArgs e)
        {
            //  在应用程序关闭时运行的代码

        }

        void Application_Error(object sender, EventArgs e)
        {
            // 在出现未处理的错误时运行的代码

        }

        void Session_Start(object sender, EventArgs e)
        {
            // 在新会话启动时运行的代码
            Session.Timeout = UserUtil.SESSION_TIMEOUT_MINUTES;
        }

        void Session_End(object sender, EventArgs e)
        {
            // 在会话结束时运行的代码。 
            // 注意: 只有在 Web.config 文件中的 sessionstate 模式设置为
            // InProc 时，才会引发 Session_End 事件。如果会话模式设置为 StateServer
            // 或 SQLServer，则不会引发该事件。
            // This method is called when the session is terminated,
            // and clears the user's temporary files.
            UserUtil.ClearUserTmpFile();
        }
    }
}
