using System;

///<summary>
///Description:Log, the site's log file Log.txt under the site folder.
///</summary>
public class Log
{
    ///<summary>
    ///Description:Append a dated line to the log file; a failure to log never breaks the caller.
    ///</summary>
    public static void SaveLog(string sText)
    {
        try
        {
            MyFileAccess.AppendLine(MyServer.GetPath("~/") + "Log.txt", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + sText);
        }
        catch (Exception ex)
        {
            Console.WriteLine("!SaveLog " + ex.Message);
        }
    }
}
