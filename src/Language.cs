/*
 * Translates page text by looking up keys in one of two phrase tables cached in application state.
 * One table holds simplified Chinese, traditional Chinese and English text per key; the other
 * holds user-defined text only. Both are read from Access files beside the site root the first
 * time either table is found empty. SetInterfaceLanguage walks a page's control tree and swaps
 * each control's text for the entry keyed by its SkinID, or by its header text for grid columns.
 * SetStringLanguage translates a single key. The session's "language" value picks the column, and
 * "AUTO" falls back to the server's locale.
 */
using System;
using System.Collections;
using System.Data;
using System.Data.OleDb;
using System.IO;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

///<summary>
///Description:Language
///CreatedDate:2007/8/9
///</summary>
public class Language
{
    /// <summary>
    /// Lazily set app-root file path, shared by LoadLanguage and LoadUserLanguage: whichever of the
    /// two first finds it empty fixes its value for both. GetUserLanguageMap builds its own path
    /// and does not read it.
    /// </summary>
    private static string sLanguagePath = "";

    ///<summary>
    ///LanguageText define the language struct
    ///CHS:Chinese simple
    ///CHT:Chinese traditional
    ///ENG:English
    ///USR:user defined
    ///</summary>
    private struct LanguageText
    {
        /// <summary>
        /// One row of a phrase table: the text of a single key in each column, stored boxed as the
        /// Hashtable value.
        /// </summary>
        public string ENG;
        public string CHS;
        public string CHT;
        public string USR;

        /// <summary>
        /// The argument is not read; a struct here cannot declare a parameterless constructor, so
        /// an int overload sets every field to "".
        /// </summary>
        public LanguageText(int x)
        {
            ENG = "";
            CHS = "";
            CHT = "";
            USR = "";
        }
    }


    /// <summary>
    /// Returns the cached main table from application state, or a new empty Hashtable when nothing
    /// is cached or the cached object is not a Hashtable. Callers treat a zero Count as "not loaded
    /// yet".
    /// </summary>
    private static Hashtable GetlanguagePack()
    {
        Hashtable htResult;
        if (HttpContext.Current.Application["langpack"] != null)
        {
            try
            {
                htResult = (Hashtable)HttpContext.Current.Application["langpack"];
                return htResult;
            }
            catch (Exception ex)
            {
                Debug.Errdeal(ex);
                Log.SaveLog("Load language from application error");
                htResult = new Hashtable();
                return htResult;
            }
        }
        else
        {
            return new Hashtable();
        }
    }

    /// <summary>
    /// Same lookup for the user-defined table under the "userlangpack" key, with the same empty
    /// fallback.
    /// </summary>
    private static Hashtable GetUserLanguagePack()
    {
        Hashtable htResult;
        if (HttpContext.Current.Application["userlangpack"] != null)
        {
            try
            {
                htResult = (Hashtable)HttpContext.Current.Application["userlangpack"];
                return htResult;
            }
            catch (Exception ex)
            {
                Debug.Errdeal(ex);
                Log.SaveLog("Load user language from application error");
                htResult = new Hashtable();
                return htResult;
            }
        }
        else
        {
            return new Hashtable();
        }
    }

    ///<summary>
    ///Description:Load language data from the language database and write it to hashtable
    ///</summary>
    private static void LoadLanguage()
    {
        //get lanuage packet path 
        if (sLanguagePath == "")
        {
            // Resolved only once per process while the field stays empty.
            sLanguagePath = MyServer.GetPath("~/") + "Language.lan";
        }
        // Overwrites the cached table, so every request afterwards sees the newly read rows.
        HttpContext.Current.Application["langpack"] = GetLanguageMap(sLanguagePath);
        if (Language.GetlanguagePack().Count <= 0)
        {
            Log.SaveLog("Current language pack is empty.");
        }
    }

    ///<summary>
    ///Description:Load user defined language data from mdb and write it to hashtable
    ///</summary>
    private static void LoadUserLanguage()
    {
        // Sets the shared field only if LoadLanguage has not already set it.
        if (sLanguagePath == "")
        {
            sLanguagePath = MyServer.GetPath("~/") + "USER.lan";
        }
        // GetUserLanguageMap ignores sLanguagePath and always opens USER.lan under the app root.
        HttpContext.Current.Application["userlangpack"] = GetUserLanguageMap();
        if (Language.GetUserLanguagePack().Count <= 0)
        {
            Log.SaveLog("Current user language pack is empty.");
        }
    }

    ///<summary>
    ///Description:Transfer systemlanguage to one of the three type
    ///Input Parameters
    ///systemlanguage    system language string  that get from server
    ///Return Values:  
    ///return LANGUAGE_CHS, LANGUAGE_CHT or LANGUAGE_ENG
    ///</summary>
    public static string GetMyLanuageType(string systemlanguage)
    {
        string s = "";
        if (systemlanguage.Contains(","))
        {
            // Only the first tag of a list is used: "zh-TW, en-US" gives "zh-TW", which lowercases
            // to "zh-tw" and maps to CHT.
            s = systemlanguage.Split(new char[] { ',' })[0].Trim();//get the main language,cut other languages
        }
        else
        {
            s = systemlanguage;
        }
        // Matching is case-insensitive; any tag besides the three listed, including an empty one,
        // yields ENG. This method never returns "USER".
        switch (s.ToLower())
        {
            case "zh-cn":
                Log.SaveLog("web language type = [LANGUAGE_CHS]");
                return "CHS";
            case "zh-tw":
                Log.SaveLog("web language type = [LANGUAGE_CHT]");
                return "CHT";
            case "en-us":
                Log.SaveLog("web language type = [LANGUAGE_ENG]");
                return "ENG";
            default:
                Log.SaveLog("web language type = [LANGUAGE_ENG]");
                return "ENG";
        }
    }

    private static string DecideInterfaceLanguage()
    {
        // The session value is used unchanged unless it trims and uppercases to "AUTO", so it must
        // already be one of the column codes CHS, CHT, ENG or USER for TransferString to pick that
        // column.
        string strIntLanguage = MyUtil.NoNullString(HttpContext.Current.Session["language"]);
        if (strIntLanguage.Trim().ToUpper() != "AUTO")
        {
            return strIntLanguage;
        }
        else
        {
            //get the language of the server
            return GetMyLanuageType(MyServer.GetLocalLanguage());
        }
    }


    /// <summary>
    /// Description: Set the language of the page's controls.
    /// </summary>
    /// <returns>void</returns>
    public static void SetInterfaceLanguage(System.Web.UI.Page page)
    {
        if (page != null)
        {
            // Either table is reloaded from disk whenever its cached copy is empty, so an empty or
            // missing file is read again on every call.
            Hashtable htLanguagePack = Language.GetlanguagePack();
            if (htLanguagePack == null || htLanguagePack.Count <= 0)
            {
                Language.LoadLanguage();
            }
            Hashtable htUserLanguagePack = Language.GetUserLanguagePack();
            if (htUserLanguagePack == null || htUserLanguagePack.Count <= 0)
            {
                Language.LoadUserLanguage();
            }
            string sLanguageType = Language.DecideInterfaceLanguage();
            int iResult = 0;
            // Translation runs only when the table for the chosen language has entries; otherwise
            // control text is left as designed.
            if (sLanguageType.Equals("USER"))
            {
                iResult = Language.GetUserLanguagePack().Count;
            }
            else
            {
                iResult = Language.GetlanguagePack().Count;
            }

            //change the controls' text
            if (iResult > 0)
            {
                // Only the page's direct children are passed to SetControlsText, which does
                // nothing for a Page argument that has children, so the page Title branch in
                // SetOneControlText is not reached from here.
                for (int i = 0; i < page.Controls.Count; i++)
                {
                    SetControlsText(page.Controls[i]);
                }
            }
        }
    }


    /// <summary>
    /// Translates one key for code-behind use. It returns "" when id is null or when the table for
    /// the current language is empty; otherwise it returns TransferString's result, which falls
    /// back to the English text and then to the key itself.
    /// </summary>
    public static string SetStringLanguage(string id)
    {
        if (id != null)
        {
            Hashtable htLanguagePack = Language.GetlanguagePack();
            if (htLanguagePack == null || htLanguagePack.Count <= 0)
            {
                Language.LoadLanguage();
            }
            Hashtable htUserLanguagePack = Language.GetUserLanguagePack();
            if (htUserLanguagePack == null || htUserLanguagePack.Count <= 0)
            {
                Language.LoadUserLanguage();
            }
            string sLanguageType = Language.DecideInterfaceLanguage();
            int iResult = 0;
            if (sLanguageType.Equals("USER"))
            {
                iResult = Language.GetUserLanguagePack().Count;
            }
            else
            {
                iResult = Language.GetlanguagePack().Count;
            }

            //change the controls' text
            if (iResult > 0)
            {
                return TransferString(id);
            }
            else
            {
                return "";
            }
        }
        else
        {
            return "";
        }
    }

    ///<summary>
    ///Description:change all languages in the controls into that point out from "LanguageType".
    ///the id that is unused will be mark as "".
    ///CreatedTime:070914
    ///</summary>
    private static void SetControlsText(System.Web.UI.Control ct)
    {
        // A control with children is handled inside the loop; a leaf control gets its own text set
        // directly.
        if (ct.Controls.Count > 0)
        {
            for (int i = 0; i < ct.Controls.Count; i++)
            {
                // The body runs once per child, so a GridView's headers and a container's own text
                // are translated again on each pass.
                if (!(ct is System.Web.UI.Page))
                {
                    // Grid columns are keyed by their HeaderText. The translated text replaces
                    // both the column definition and, when bound, the rendered header cell. An
                    // empty translation leaves the header unchanged.
                    if (ct is System.Web.UI.WebControls.GridView)
                    {
                        for (int j = 0; j < ((System.Web.UI.WebControls.GridView)ct).Columns.Count; j++)
                        {

                            string s = Language.TransferString(((System.Web.UI.WebControls.GridView)ct).Columns[j].HeaderText);
                            if (s != "")
                            {
                                // HeaderRow is null until the grid is bound with rows, so only the
                                // column definition is changed in that case.
                                if (((System.Web.UI.WebControls.GridView)ct).HeaderRow != null)//no header row when bound to no rows
                                {
                                    ((System.Web.UI.WebControls.GridView)ct).HeaderRow.Cells[j].Text = s;
                                }
                                ((System.Web.UI.WebControls.GridView)ct).Columns[j].HeaderText = s;
                            }
                        }
                        // When the build version string equals this value, column 2's header is
                        // forced to the fixed text; a grid with fewer than three columns would
                        // throw here.
                        if (MyVersion.VERSION.ToUpper().Equals("1.00A49S1"))
                        {
                            if (((System.Web.UI.WebControls.GridView)ct).HeaderRow != null)
                            {
                                ((System.Web.UI.WebControls.GridView)ct).HeaderRow.Cells[2].Text = "Line Number";
                            }
                            ((System.Web.UI.WebControls.GridView)ct).Columns[2].HeaderText = "Line Number";
                        }
                    }
                    //Mono's System.Web has no ToolZone, so the type is looked up by its name
                    else if (typeof(Page).Assembly.GetType("System.Web.UI.WebControls.WebParts.ToolZone") != null && typeof(Page).Assembly.GetType("System.Web.UI.WebControls.WebParts.ToolZone").IsInstanceOfType(ct))
                    {
                    }
                    else
                    {
                        // Recurses into child i first and then sets the container's own text from
                        // its SkinID.
                        Language.SetControlsText(ct.Controls[i]);
                        Language.SetOneControlText(ct);
                    }
                }
            }
        }
        else
        {
            // Leaf controls include those whose child collection is empty, for example a Button.
            Language.SetOneControlText(ct);
        }
    }

    private static void SetOneControlText(System.Web.UI.Control ct)
    {
        if (ct != null)
        {
            // The SkinID property is the lookup key. When no entry matches, TransferString returns
            // the key itself, so the control's Text becomes its SkinID; an empty SkinID yields ""
            // and the control is left as it is.
            string title = Language.TransferString(ct.SkinID);
            if (title != "")
            {
                if (ct is System.Web.UI.WebControls.Button)
                {
                    ((System.Web.UI.WebControls.Button)ct).Text = title;
                }
                else if (ct is System.Web.UI.WebControls.CheckBox)
                {
                    ((System.Web.UI.WebControls.CheckBox)ct).Text = title;
                }
                else if (ct is System.Web.UI.WebControls.Label)
                {
                    ((System.Web.UI.WebControls.Label)ct).Text = title;
                }
                else if (ct is System.Web.UI.WebControls.RadioButton)
                {
                    ((System.Web.UI.WebControls.RadioButton)ct).Text = title;
                }
                else if (ct is System.Web.UI.WebControls.HyperLink)
                {
                    ((System.Web.UI.WebControls.HyperLink)ct).Text = title;
                }
                else if (ct is System.Web.UI.WebControls.LinkButton)
                {
                    ((System.Web.UI.WebControls.LinkButton)ct).Text = title;
                }
                else if (ct is System.Web.UI.Page)
                {
                    ((System.Web.UI.Page)ct).Title = title;
                }
            }
        }
    }

    ///<summary>
    ///Description:translate Chinese ,English or Chinese traditional according to LanguageType
    ///Input Parameters 
    ///id     string     [LanguageID] in the language database.
    ///Return Values:
    ///the language is going to use.
    ///</summary>
    private static string TransferString(string id)
    {
        // Returns "" for a null or empty id and the id itself for an unknown key or a null entry,
        // so callers always get a non-null string.
        if (id != null && id != "")
        {
            string sLanguageType = Language.DecideInterfaceLanguage();
            Hashtable htLanguagePack;
            // "USER" reads the user table; every other code reads the main table.
            if (sLanguageType.Equals("USER"))
            {
                htLanguagePack = Language.GetUserLanguagePack();
            }
            else
            {
                htLanguagePack = Language.GetlanguagePack();
            }
            if (htLanguagePack.Contains(id))
            {
                if (htLanguagePack[id] != null)
                {
                    try
                    {
                        // A value that is not a LanguageText makes the cast throw; the handler
                        // logs it and returns the key.
                        LanguageText lTxt = (LanguageText)htLanguagePack[id];
                        string strReturn = "";
                        switch (sLanguageType)
                        {
                            case ("CHS"):
                                strReturn = MyUtil.NoNullString(lTxt.CHS);
                                break;
                            case ("CHT"):
                                strReturn = MyUtil.NoNullString(lTxt.CHT);
                                break;
                            case ("ENG"):
                                strReturn = MyUtil.NoNullString(lTxt.ENG);
                                break;
                            case ("USER"):
                                strReturn = MyUtil.NoNullString(lTxt.USR);
                                break;
                            default:
                                strReturn = MyUtil.NoNullString(lTxt.ENG);
                                break;
                        }
                        // The fallback order is the chosen column, then English, then the key. A
                        // CHS entry with empty CHS text and ENG "OK" returns "OK". Entries from
                        // the user table carry empty ENG, so an empty USR value returns the key.
                        string strDefaultEng = MyUtil.NoNullString(lTxt.ENG);
                        if (strReturn != "")
                        {
                            return strReturn;

                        }
                        else if (strDefaultEng != "")
                        {
                            return strDefaultEng;
                        }
                        else
                        {
                            return id;
                        }
                    }
                    catch (Exception ex)
                    {
                        Debug.Errdeal(ex);
                        return id;
                    }
                }
                else
                {
                    return id;
                }
            }
            else
            {
                return id;
            }
        }
        else
        {
            return "";
        }
    }


    private static Hashtable GetUserLanguageMap()
    {
        // Builds a fresh table on each call. A missing file or a failed query yields an empty
        // table, which makes the next request try to load it again.
        Hashtable htLanguage = new Hashtable();
        string sPath = MyServer.GetPath("~/") + "USER.lan";
        if (File.Exists(sPath))
        {
            try
            {
                string sql = "select * from [Language]";
                DataView dv = MsAccess.ExecuteQueryForDataView(MsAccess.ConnectDatabase(sPath, ""), sql);
                if (dv != null && dv.Count > 0)
                {
                    for (int i = 0; i < dv.Count; i++)
                    {
                        // Only the LanguageID and USR columns are read. The Chinese and English
                        // fields stay "" in the user table.
                        string sT_ID = MyUtil.NoNullString(dv.Table.Rows[i]["LanguageID"]);
                        LanguageText lTxt;
                        lTxt.CHS = "";
                        lTxt.CHT = "";
                        lTxt.ENG = "";
                        lTxt.USR = MyUtil.NoNullString(dv.Table.Rows[i]["USR"]);
                        // Hashtable.Add throws ArgumentException on a duplicate LanguageID, and
                        // the MyException handler below does not catch it.
                        htLanguage.Add(sT_ID, lTxt);
                    }

                }

            }
            catch (MyException ex)
            {
                Console.WriteLine(ex.Message);
                Log.SaveLog("Can not get user language data");
            }
        }
        else
        {
            Log.SaveLog("Can not find user language packet");
        }
        return htLanguage;
    }

    private static Hashtable GetLanguageMap(string langpath)
    {
        Hashtable htLanguage = new Hashtable();
        if (File.Exists(langpath))
        {
            try
            {
                string sql = "select * from [Language]";
                DataView dv = MsAccess.ExecuteQueryForDataView(MsAccess.ConnectDatabase(langpath, ""), sql);
                string sLanguageType = Language.DecideInterfaceLanguage();
                if (dv != null && dv.Count > 0)
                {
                    for (int i = 0; i < dv.Count; i++)
                    {
                        // Each row becomes one entry keyed by LanguageID, with its CHS, CHT and
                        // ENG text. USR stays empty in the main table.
                        string sT_ID = MyUtil.NoNullString(dv.Table.Rows[i]["LanguageID"]);
                        LanguageText lTxt;
                        lTxt.CHS = MyUtil.NoNullString(dv.Table.Rows[i]["CHS"]);
                        lTxt.CHT = MyUtil.NoNullString(dv.Table.Rows[i]["CHT"]);
                        lTxt.ENG = MyUtil.NoNullString(dv.Table.Rows[i]["ENG"]);
                        lTxt.USR = "";
                        // A duplicate LanguageID throws here, as it does in the user map.
                        htLanguage.Add(sT_ID, lTxt);
                    }

                }

            }
            catch (MyException ex)
            {
                Console.WriteLine(ex.Message);
                Log.SaveLog("Can not get language data");
            }
        }
        else
        {
            Log.SaveLog("Can not find language packet");
        }
        return htLanguage;
    }
}
