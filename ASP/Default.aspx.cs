using System;
using System.Web.UI;
using System.Web.UI.WebControls;

///<summary>
///Description:Default.aspx, after log-in: the account's rights, change password, log out.
///</summary>
public class DefaultPage : Page
{
    protected Literal litRights;
    protected TextBox txtOldPassword;
    protected TextBox txtNewPassword;
    protected Label lblMessage;

    protected void Page_Load(object sender, EventArgs e)
    {
        // Without the session entry the cast below gives null and the first field read would
        // throw, so log out and stop here.
        if (Session["UserSecurityInfo"] == null)//the session timed out
        {
            Security.UserLogOut();
            return;
        }
        Language.SetInterfaceLanguage(this);
        Security.UserSecurityInfo usi = (Security.UserSecurityInfo)Session["UserSecurityInfo"];
        string sNone = Language.SetStringLanguage("Txt_None");
        // Pairs of language id and value: even indexes are ids translated below, odd ones are
        // shown as given, so the array length must stay even.
        string[] sRights = new string[] {
            "Cap_User", usi.UserName,
            "Cap_Channels", usi.UserChannels,
            "Cap_Exts", usi.UserExts,
            "Cap_Department", usi.UserDepartment,
            "Cap_CallIn", usi.bAllowCallin ? "Y" : "N",
            "Cap_CallOut", usi.bAllowCallout ? "Y" : "N",
            "Cap_Pickup", usi.AllowPickupRecordFile,
            "Cap_QueryUsername", usi.QueryUsername,
            "Cap_UseDates", usi.NoExpired ? sNone : DateRange(usi.StartUseDate, usi.EndUseDate),
            "Cap_RecordDates", usi.NoDateLimit ? sNone : DateRange(usi.UserDataStartDate, usi.UserDataEndDate),
            "Cap_TelNumber", usi.UserTelNumber,
            "Cap_UpdateRemark", usi.UpdateRemark,
            "Cap_WebAdmin", usi.WebAdmin,
            "Cap_RecordInDays", usi.lRcdInDays.ToString() };
        string sText = "";
        for (int i = 0; i < sRights.Length; i += 2)
        {
            // Label and value are encoded together because account fields are free text; only the
            // "<br />" separator reaches the Literal as markup.
            sText = sText + Server.HtmlEncode(Language.SetStringLanguage(sRights[i]) + ": " + sRights[i + 1]) + "<br />";
        }
        litRights.Text = sText;
    }

    private static string DateRange(DateTime dStart, DateTime dEnd)
    {
        // Both ends use the same 24-hour format, joined by " - "; HH keeps 13:00 from showing as
        // 01:00.
        return dStart.ToString("yyyy-MM-dd HH:mm:ss") + " - " + dEnd.ToString("yyyy-MM-dd HH:mm:ss");
    }

    protected void btnChangePassword_Click(object sender, EventArgs e)
    {
        try
        {
            Security.UserSecurityInfo usi = (Security.UserSecurityInfo)Session["UserSecurityInfo"];
            // Only 0 counts as changed; any other return shows the not-changed message.
            int i = Security.ChangePassword(usi.UserName, txtOldPassword.Text, txtNewPassword.Text);
            lblMessage.Text = Language.SetStringLanguage(i == 0 ? "Msg_PasswordChanged" : "Msg_PasswordNotChanged");
        }
        catch (MyException ex)
        {
            // MyException messages are shown to the user as they are; other exceptions are not
            // caught here.
            lblMessage.Text = ex.Message;
        }
    }

    protected void btnLogOut_Click(object sender, EventArgs e)
    {
        Security.UserLogOut();
    }
}
