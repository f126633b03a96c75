using System;
using System.IO;
using System.Web;

///<summary>
///Description:UserUtil, the user's temporary files in tmpplay/ and tmpdownload/ under the site folder.
///A session's files are those whose names begin with its SessionID. When a request's session is at hand
///(log out), its files are deleted. Without one (Session_End, which runs with no HttpContext), the files
///last written longer ago than the session timeout (SESSION_TIMEOUT_MINUTES, which Session_Start sets) are deleted: they are
///what an ended session leaves.
///</summary>
public class UserUtil
{
    public const int SESSION_TIMEOUT_MINUTES = 5;

    ///<summary>
    ///Description:Delete the user's temporary files.
    ///</summary>
    public static void ClearUserTmpFile()
    {
        HttpContext context = HttpContext.Current;
        foreach (string sFolder in new string[] { "tmpplay", "tmpdownload" })
        {
            string sPath = MyServer.GetPath("~/") + sFolder;
            if (Directory.Exists(sPath))
            {
                try
                {
                    foreach (FileInfo f in new DirectoryInfo(sPath).GetFiles())
                    {
                        bool bDelete;
                        if (context != null && context.Session != null)
                        {
                            bDelete = f.Name.StartsWith(context.Session.SessionID);
                        }
                        else
                        {
                            bDelete = f.LastWriteTime < DateTime.Now.AddMinutes(-SESSION_TIMEOUT_MINUTES);
                        }
                        if (bDelete)
                        {
                            MyFileAccess.MyDeleteFile(f.FullName);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Debug.Errdeal(ex, "[" + sPath + "]");
                }
            }
        }
    }
}
