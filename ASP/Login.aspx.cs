using System;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;

///<summary>
///Description:Login.aspx, Forms authentication's login page.
///</summary>
public class LoginPage : Page
{
    protected TextBox txtUserName;
    protected TextBox txtPassword;
    protected DropDownList ddlLanguage;
    protected Label lblMessage;

    protected void Page_Load(object sender, EventArgs e)
    {
        Session["language"] = ddlLanguage.SelectedValue;
        Language.SetInterfaceLanguage(this);
    }

    ///<summary>
    ///Description:log in, refused when the account is not OK or, its use dates in force, now is outside them.
    ///</summary>
    protected void btnLogin_Click(object sender, EventArgs e)
    {
        try
        {
            Security.UserSecurityInfo usi = Security.GetUserSecurity(txtUserName.Text, txtPassword.Text);
            if (usi.OK && (usi.NoExpired || (DateTime.Now >= usi.StartUseDate && DateTime.Now <= usi.EndUseDate)))
            {
                Session["UserSecurityInfo"] = usi;
                FormsAuthentication.RedirectFromLoginPage(usi.UserName, false);
            }
            else
            {
                lblMessage.Text = Language.SetStringLanguage("Msg_LoginFailed");
            }
        }
        catch (MyException ex)
        {
            lblMessage.Text = ex.Message;
        }
    }
}
