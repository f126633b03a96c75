/*
 * Authenticates a user against the SysAccount table in an Access file and unpacks that account's
 * row into a UserSecurityInfo value of access limits. The file path is resolved once into a static
 * field by CheckSecurityPath, which GetUserSecurity calls before it opens the database.
 * ChangePassword relies on that: it first checks the old password through GetUserSecurity, which
 * sets the path, and only then writes the new one. UserLogOut clears temporary files, the session
 * and forms authentication, then redirects to the login page.
 */
using System;
using System.Collections;
using System.Data;
using System.IO;
using System.Web;

///<summary>
///Description:Security.
///CreatedDate:2007/8/9
///</summary>
[Serializable]
public class Security
{
    /// <summary>
    /// Empty until CheckSecurityPath first resolves PATH_SECURITY; after that it keeps the resolved
    /// path for the life of the process.
    /// </summary>
    private static string sSecurityPath = "";
    /// <summary>
    /// App-relative path mapped by MyServer.GetPath.
    /// </summary>
    private const string PATH_SECURITY = @"/mdr/SecurityV1.mdb";

    ///<summary>
    ///Description:struct of user's security information.
    /// OK:means the current user's login state
    /// UserName: means the current user's name
    /// </summary>
    [Serializable]
    public struct UserSecurityInfo
    {
        /// <summary>
        /// True only when exactly one account row matched the name and password.
        /// </summary>
        public bool OK;
        public string UserName;
        public string UserChannels;//format is 01,02,03,04
        public string UserExts;
        public string UserDepartment;//format is a,b,c,d
        public bool NoExpired;// if NoExpired==false, use the user from "StartUseDate" to "EndUseDate"
        public DateTime StartUseDate;
        public DateTime EndUseDate;
        public DateTime UserDataStartDate;// if NoDateLimit==false, use the user from "UserDataStartDate" to "UserDataEndDate" , download all record data if"NoDateLimit==true"
        public DateTime UserDataEndDate;
        public string UserTelNumber;
        public string UpdateRemark;
        public bool NoDateLimit;
        public string WebAdmin;
        public string QueryUsername;
        public string AllowPickupRecordFile;
        public bool bAllowCallin;
        public bool bAllowCallout;
        /// <summary>
        /// Taken from the RecordInDays column through MyUtil.ParseToInteger.
        /// </summary>
        public int lRcdInDays;

        /// <summary>
        /// The argument is not read; it exists because the struct cannot declare a parameterless
        /// constructor. The defaults are not logged in, no date limit on data, and no pickup of
        /// record files.
        /// </summary>
        public UserSecurityInfo(int x)
        {
            OK = false;
            UserChannels = "";
            UserDepartment = "";
            NoExpired = false;
            // These far-future values stay in place when the account sets no usage dates or no
            // data range.
            StartUseDate = new DateTime(3000, 12, 12, 23, 59, 59);
            EndUseDate = new DateTime(3000, 12, 12, 23, 59, 59);
            UserDataStartDate = new DateTime(3000, 12, 12, 23, 59, 59);
            UserDataEndDate = new DateTime(3000, 12, 12, 23, 59, 59);
            UserTelNumber = "";
            NoDateLimit = true;
            UpdateRemark = "";
            UserName = "";
            UserExts = "";
            WebAdmin = "";
            QueryUsername = "";
            AllowPickupRecordFile = "N";
            bAllowCallin = false;
            bAllowCallout = false;
            lRcdInDays = 0;
        }
    }

    ///<summary>
    ///Description:check security file path.
    ///</summary>
    private static bool CheckSecurityPath()
    {
        // Resolved only on the first call; File.Exists is checked on every call, so a file removed
        // later yields false.
        if (Security.sSecurityPath == "")
        {
            Security.sSecurityPath = MyServer.GetPath(PATH_SECURITY);
        }
        return File.Exists(sSecurityPath);
    }

    ///<summary>
    ///Description:Get user security information
    ///Input Parameters
    ///username string     current user name.
    ///password string     current user's password.
    ///Return Values:
    ///return a struct struct UserSecurityInfo.
    ///</summary>
    public static UserSecurityInfo GetUserSecurity(string username, string password)
    {
        // Starts from the defaults, so every early exit returns OK false.
        UserSecurityInfo result = new UserSecurityInfo(1);
        string un = username.Trim();
        // A blank or whitespace-only username skips the query entirely and is only logged.
        if (un != "" && Security.CheckSecurityPath())
        {
            try
            {
                // Single quotes are doubled inside the literals. A null password concatenates as
                // nothing, so it is compared with an empty string.
                string sql = "select * from SysAccount where [Username] = '" + un.Replace("'", "''") + "' and [Password] = '" + (password == null ? null : password.Replace("'", "''")) + "'";
                DataView dv = MsAccess.ExecuteQueryForDataView(MsAccess.ConnectDatabase(sSecurityPath, ""), sql);
                // Zero rows or more than one row are both treated as a failed login.
                if (dv != null && dv.Count == 1)
                {
                    result.OK = true;
                    //get username
                    result.UserName = un;
                    //channel and extension
                    ArrayList al = new ArrayList();
                    // These flags are true unless the column holds exactly "N" in any case, so an
                    // empty or null column allows the call direction.
                    result.bAllowCallin = !MyUtil.NoNullString(dv.Table.Rows[0]["QueryCallIn"]).ToUpper().Equals("N");
                    result.bAllowCallout = !MyUtil.NoNullString(dv.Table.Rows[0]["QueryCallOut"]).ToUpper().Equals("N");
                    // Each item from the S1 column is passed to MyString.FillString with -1, 2 and
                    // "0" and then joined with commas. The trailing comma is then cut by Left(len
                    // - 1); items "a" and "b" give "a,b,", then "a,b".
                    al = MyString.SplitNumberCondition(MyUtil.NoNullString(dv.Table.Rows[0]["S1"]));
                    for (int i = 0; i < al.Count; i++)
                    {
                        result.UserChannels = result.UserChannels + MyString.FillString(al[i].ToString(), -1, 2, "0") + ",";
                    }
                    if (result.UserChannels != "")
                    {
                        result.UserChannels = MyString.Left(result.UserChannels, result.UserChannels.Length - 1);
                    }
                    //extension
                    al = MyString.SplitNumberCondition(MyUtil.NoNullString(dv.Table.Rows[0]["QueryExt"]));
                    for (int i = 0; i < al.Count; i++)
                    {
                        result.UserExts = result.UserExts + MyString.FillString(al[i].ToString(), -1, 2, "0") + ",";
                    }
                    if (result.UserExts != "")
                    {
                        result.UserExts = MyString.Left(result.UserExts, result.UserExts.Length - 1);
                    }
                    //department
                    al = MyString.SplitStringCondition(MyUtil.NoNullString(dv.Table.Rows[0]["QueryDept"]));
                    for (int i = 0; i < al.Count; i++)
                    {
                        result.UserDepartment = result.UserDepartment + al[i].ToString() + ",";
                    }
                    if (result.UserDepartment != "")
                    {
                        result.UserDepartment = MyString.Left(result.UserDepartment, result.UserDepartment.Length - 1);
                    }
                    // Allow pickup Record file or not
                    result.AllowPickupRecordFile = MyUtil.NoNullString(dv.Table.Rows[0]["PickupRecordFile"]).ToUpper();
                    if (!result.AllowPickupRecordFile.Equals("Y"))
                    {
                        result.AllowPickupRecordFile = "N";
                    }

                    //QueryUsername
                    al = MyString.SplitStringCondition(MyUtil.NoNullString(dv.Table.Rows[0]["QueryUsername"]));
                    // The allowed query usernames are joined with commas in the same way as the
                    // departments.
                    for (int i = 0; i < al.Count; i++)
                    {
                        result.QueryUsername = result.QueryUsername + al[i].ToString() + ",";
                    }
                    if (result.QueryUsername != "")
                    {
                        result.QueryUsername = MyString.Left(result.QueryUsername, result.QueryUsername.Length - 1);
                    }
                    //useful
                    string sd1 = MyUtil.NoNullString(dv.Table.Rows[0]["date1"]).Trim();
                    // A missing or unparsable date1 means no usage window, and NoExpired becomes
                    // true.
                    if (sd1 != "" && MyString.IsDateTime(sd1))
                    {
                        // The t1 column is either an end date, a number of days, or some other
                        // text.
                        string expDate = MyUtil.NoNullString(dv.Table.Rows[0]["t1"]).Trim();
                        if (expDate != "")
                        {
                            result.NoExpired = false;
                            if (MyString.IsDateTime(expDate))
                            {
                                // The two dates are ordered so that the start never follows the
                                // end, even if the columns are reversed.
                                DateTime startDate = MyDateTime.Parse(sd1);
                                DateTime endDate = MyDateTime.Parse(expDate);
                                result.StartUseDate = startDate >= endDate ? endDate : startDate;
                                result.EndUseDate = startDate >= endDate ? startDate : endDate;
                            }
                            else if (MyString.IsInteger(expDate))//if it's a num, indicate this param mean the user useful days
                            {
                                // A count of days is added to the start: 30 gives start plus 30
                                // days, and -5 gives an end before the start, which the swap below
                                // turns into a window from start minus 5 days up to start.
                                DateTime startDate = MyDateTime.Parse(sd1);
                                int iDays = MyUtil.ParseToInteger(expDate);
                                DateTime endDate = startDate.AddDays(iDays);
                                result.StartUseDate = startDate >= endDate ? endDate : startDate;
                                result.EndUseDate = startDate >= endDate ? startDate : endDate;
                            }
                            else
                            {
                                // Unparsable t1 text falls back to an open-ended window from the
                                // start date.
                                DateTime startDate = MyDateTime.Parse(sd1);
                                result.StartUseDate = startDate;
                                result.EndUseDate = new DateTime(2050, 12, 31, 23, 59, 59);
                            }
                        }
                        else
                        {
                            // An empty t1 also means open-ended from date1.
                            result.NoExpired = false;
                            result.StartUseDate = MyDateTime.Parse(sd1);
                            result.EndUseDate = new DateTime(2050, 12, 31, 23, 59, 59);
                        }
                    }
                    else
                    {
                        result.NoExpired = true;
                    }
                    //record time
                    al = MyString.SplitDateCondition(MyUtil.NoNullString(dv.Table.Rows[0]["QueryTime"]).Trim());
                    // The QueryTime column splits into date items: one item limits data from that
                    // date onward, two items form an ordered range, and any other count means no
                    // limit.
                    switch (al.Count)
                    {
                        case 1:
                            {
                                result.NoDateLimit = false;
                                DateTime dBegin = MyDateTime.Parse(al[0].ToString());
                                result.UserDataStartDate = dBegin;
                                result.UserDataEndDate = new DateTime(2050, 12, 31, 23, 59, 59);
                            }
                            break;
                        case 2:
                            {
                                result.NoDateLimit = false;
                                DateTime d1 = MyDateTime.Parse(al[0].ToString());
                                DateTime d2 = MyDateTime.Parse(al[1].ToString());
                                result.UserDataStartDate = d1 >= d2 ? d2 : d1;
                                result.UserDataEndDate = d1 >= d2 ? d1 : d2;
                            }
                            break;
                        // Zero or three or more items set NoDateLimit and store a wide fixed
                        // range.
                        default:
                            result.NoDateLimit = true;
                            result.UserDataStartDate = new DateTime(1990, 1, 1);
                            result.UserDataEndDate = new DateTime(2050, 12, 31, 23, 59, 59);
                            break;
                    }

                    //telnumber security
                    al = MyString.SplitStringCondition(MyUtil.NoNullString(dv.Table.Rows[0]["QueryTelNumber"]));
                    for (int i = 0; i < al.Count; i++)
                    {
                        result.UserTelNumber = result.UserTelNumber + al[i].ToString() + ",";
                    }
                    if (result.UserTelNumber != "")
                    {
                        result.UserTelNumber = MyString.Left(result.UserTelNumber, result.UserTelNumber.Length - 1);
                    }
                    //upcate remark
                    result.UpdateRemark = MyUtil.NoNullString(dv.Table.Rows[0]["UpdateRemark"]).ToUpper().Equals("N") ? "N" : "Y";
                    //web admin
                    try
                    {
                        // The DataRow indexer throws when the column is missing, so this read has
                        // its own handler that defaults to "N" instead of failing the login. Any
                        // value other than "N" grants admin.
                        result.WebAdmin = MyUtil.NoNullString(dv.Table.Rows[0]["WebAdmin"]).ToUpper().Equals("N") ? "N" : "Y";
                    }
                    catch (Exception ex)
                    {
                        Log.SaveLog("get web administrator error:" + ex.Message);
                        result.WebAdmin = "N";
                    }
                    // An empty or non-numeric value is passed to ParseToInteger unchecked, so the
                    // stored number depends on how that helper treats such input.
                    result.lRcdInDays = MyUtil.ParseToInteger(MyUtil.NoNullString(dv.Table.Rows[0]["RecordInDays"]));
                }
                else
                {
                    // The log entry includes the row count, or "null" when no view came back, to
                    // tell no match from duplicate matches.
                    Log.SaveLog("GetUserSecurity Get Security Data Failed." + (dv == null ? "null" : dv.Count.ToString()));
                    result.OK = false;
                }
            }
            catch (MyException e)
            {
                // Only MyException is rewrapped with a localized message; other exceptions pass
                // through unchanged.
                throw new MyException(Language.SetStringLanguage("Err_GetUserSecurity"), e);
            }
        }
        else
        {
            // This branch also runs when the security file is missing, because CheckSecurityPath
            // returned false.
            Log.SaveLog("GetUserSecurity No UserName or wrong Path, UserName = " + un + ",Path = " + sSecurityPath);
            result.OK = false;
        }
        return result;
    }

    ///<summary>
    ///Description:log out
    ///</summary>
    public static void UserLogOut()
    {
        // Temporary files are cleared before the session is emptied.
        UserUtil.ClearUserTmpFile();
        HttpContext.Current.Session.RemoveAll();
        System.Web.Security.FormsAuthentication.SignOut();
        // Response.Redirect(string) ends the response, so no code placed after this call runs.
        HttpContext.Current.Response.Redirect("Login.aspx");
    }

    ///<summary>
    ///Description:change current user password.
    ///Input Parameters
    ///username   string user name
    ///oldpassword the old password
    ///newpassword the new password
    ///Return Values:
    ///0 for change succcess, -1 for failure.
    ///</summary>
    public static int ChangePassword(string username, string oldpassword, string newpassword)
    {
        // The result is 0 or -1 from the flow below, or whatever MsAccess.ExecuteUpdate returns.
        int i;
        try
        {
            string un = username.Trim();
            // A null newpassword passes this check and would store an empty password.
            if (un != "" && newpassword != "")
            {
                // The old password is verified first; this call also sets sSecurityPath, which the
                // update below depends on.
                if (GetUserSecurity(un, oldpassword).OK == true)
                {
                    string sql = "update [SysAccount] set [Password] = '" + (newpassword == null ? null : newpassword.Replace("'", "''")) + "' where [username] = '" + un.Replace("'", "''") + "'";
                    // The update matches by username only, so every row with that name is changed.
                    i = MsAccess.ExecuteUpdate(MsAccess.ConnectDatabase(sSecurityPath, ""), sql);
                }
                else//oldpassword no correct
                {
                    i = -1;
                }
            }
            else
            {
                i = -1;
            }
        }
        catch (MyException ex)
        {
            throw new MyException(Language.SetStringLanguage("Err_ChangePas"), ex);
        }
        catch (Exception ex)
        {
            // Any other failure, such as a null username, is wrapped with the same localized
            // message.
            throw new MyException(Language.SetStringLanguage("Err_ChangePas"), ex);
        }
        return i;
    }
}
