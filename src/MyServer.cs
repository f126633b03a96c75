using System;
using System.Web;

///<summary>
///Description:MyServer, the site's paths and the request's settings.
///</summary>
public class MyServer
{
    ///<summary>
    ///Description:Get the physical path of a virtual path.
    ///Input Parameters
    ///sVirtualPath string  a virtual path, such as "~/" or "/mdr/SecurityV1.mdb".
    ///Return Values:
    ///the physical path, "~/" with its trailing separator; without a request, under the application's folder.
    ///</summary>
    public static string GetPath(string sVirtualPath)
    {
        if (HttpContext.Current != null)
        {
            return HttpContext.Current.Server.MapPath(sVirtualPath);
        }
        else
        {
            return MyUtil.NoNullString(HttpRuntime.AppDomainAppPath) + sVirtualPath.TrimStart(new char[] { '~', '/' });
        }
    }

    ///<summary>
    ///Description:Get the browser's language list, such as "zh-CN,en-US;q=0.5".
    ///Return Values:
    ///the HTTP_ACCEPT_LANGUAGE server variable, "" when there is none.
    ///</summary>
    public static string GetLocalLanguage()
    {
        return MyUtil.NoNullString(HttpContext.Current.Request.ServerVariables["HTTP_ACCEPT_LANGUAGE"]);
    }
}
