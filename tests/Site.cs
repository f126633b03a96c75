/*
 * Starts the site under test once and gives tests a small cookie-keeping HTTP client for its
 * pages. On first use, Site.Url runs run-site.sh and waits until Login.aspx answers. Browser.Get
 * and Browser.Post both go through Site.Url, so whichever test asks first starts the site. Browser
 * keeps the last page and the address it came from, and Post rebuilds that page's form, so a Get
 * must come before the first Post.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading;

///<summary>
///Description:the started site for the tests: run-site.sh on port 18080, started once, stopped when the tests end.
///Before it starts, a file and a folder are put in tmpplay/ and tmpdownload/ (Application_Start's job).
///</summary>
public static class Site
{
    /// <summary>
    /// The repository root, four levels above the folder holding the test binary.
    /// </summary>
    public static readonly string Root = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../.."));
    public static readonly string Folder = Path.Combine(Root, "ASP");
    private static Process process;

    public static string Url(string sPage)
    {
        // Locking the shared string serializes the start across test classes running at once. The
        // wait loop's Browser.Get re-enters Url on the same thread; the lock allows that, and it
        // finds process already set.
        lock (Root)
        {
            if (process == null)
            {
                foreach (string sFolder in new string[] { "tmpplay", "tmpdownload" })
                {
                    Directory.CreateDirectory(Path.Combine(Folder, sFolder, "kept"));
                    File.WriteAllText(Path.Combine(Folder, sFolder, "before-start.tmp"), "x");
                }
                // setsid puts the site in its own process group, whose ID is process.Id, so the
                // kill on unload stops the script and everything it started.
                ProcessStartInfo info = new ProcessStartInfo("setsid", "bash -c 'PORT=18080 exec ./run-site.sh > " + Path.GetTempPath() + "site-test.log 2>&1'");
                info.UseShellExecute = false;
                info.WorkingDirectory = Root;
                process = Process.Start(info);
                AppDomain.CurrentDomain.DomainUnload += delegate { Process.Start("kill", "-TERM -- -" + process.Id).WaitForExit(); };
                // Up to 300 tries one second apart; Get returns null while the site is not yet
                // answering.
                for (int i = 0; i < 300 && new Browser().Get("Login.aspx") == null; i++)
                {
                    Thread.Sleep(1000);
                }
            }
        }
        return "http://127.0.0.1:18080/" + sPage;
    }
}

///<summary>
///Description:a browser session: its cookies, its last page, and the form of that page to post.
///</summary>
public class Browser
{
    private readonly CookieContainer cookies = new CookieContainer();
    private readonly HttpClient client;
    public string Page;
    public string Address;

    public Browser(string sAcceptLanguage = null)
    {
        HttpClientHandler handler = new HttpClientHandler();
        handler.CookieContainer = cookies;
        client = new HttpClient(handler);
        if (sAcceptLanguage != null)
        {
            client.DefaultRequestHeaders.Add("Accept-Language", sAcceptLanguage);
        }
    }

    public string SessionId
    {
        // Reads the session cookie the site set for this host; it exists only after a page has
        // been served.
        get { return cookies.GetCookies(new Uri("http://127.0.0.1:18080/"))["ASP.NET_SessionId"].Value; }
    }

    public string Get(string sPage)
    {
        string sUrl = Site.Url(sPage);
        return Read(delegate { return client.GetAsync(sUrl); });
    }

    ///<summary>
    ///Description:post the last page's form: its hidden fields, the selected language, and the given name, value pairs.
    ///</summary>
    public string Post(params string[] fields)
    {
        Dictionary<string, string> form = new Dictionary<string, string>();
        // The pattern needs type, name, id and value in that order; values are HTML-decoded before
        // being sent back.
        foreach (Match m in Regex.Matches(Page, "<input type=\"hidden\" name=\"([^\"]+)\" id=\"[^\"]+\" value=\"([^\"]*)\""))
        {
            form[m.Groups[1].Value] = WebUtility.HtmlDecode(m.Groups[2].Value);
        }
        // The first selected option found is taken as the language, so a repost keeps the language
        // already chosen.
        Match language = Regex.Match(Page, "<option selected=\"selected\" value=\"(\\w+)\"");
        if (language.Success)
        {
            form["ddlLanguage"] = language.Groups[1].Value;
        }
        for (int i = 0; i < fields.Length; i += 2)
        {
            // Given pairs are set last, so they override hidden fields and the language.
            form[fields[i]] = fields[i + 1];
        }
        // Posts to the address the last page was finally served from, after any redirect.
        return Read(delegate { return client.PostAsync(Address, new FormUrlEncodedContent(form)); });
    }

    private string Read(Func<System.Threading.Tasks.Task<HttpResponseMessage>> request)
    {
        try
        {
            HttpResponseMessage response = request().Result;
            if (!response.IsSuccessStatusCode)
            {
                // On an error status, Page and Address keep their previous values.
                return null;
            }
            // Taken from the request after redirects, so Address names the page actually shown.
            Address = response.RequestMessage.RequestUri.ToString();
            Page = response.Content.ReadAsStringAsync().Result;
            return Page;
        }
        catch (AggregateException)
        {
            // Connection failures come wrapped in AggregateException from Result and read as null,
            // which the startup wait in Site.Url relies on.
            return null;
        }
    }

    public string Message
    {
        // Gives an empty string when the page has no lblMessage span.
        get { return WebUtility.HtmlDecode(Regex.Match(Page, "<span id=\"lblMessage\">([^<]*)</span>").Groups[1].Value); }
    }
}
