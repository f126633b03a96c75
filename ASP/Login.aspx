<%@ Page Language="C#" Inherits="LoginPage" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <meta charset="utf-8" />
    <title>Login</title>
</head>
<body>
    <form id="formLogin" runat="server">
        <asp:Label runat="server" SkinID="Lbl_UserName" Text="User name" />
        <asp:TextBox ID="txtUserName" runat="server" /><br />
        <asp:Label runat="server" SkinID="Lbl_Password" Text="Password" />
        <asp:TextBox ID="txtPassword" runat="server" TextMode="Password" /><br />
        <asp:Label runat="server" SkinID="Lbl_Language" Text="Language" />
        <asp:DropDownList ID="ddlLanguage" runat="server" AutoPostBack="true">
            <asp:ListItem Value="AUTO">Auto</asp:ListItem>
            <asp:ListItem Value="ENG">English</asp:ListItem>
            <asp:ListItem Value="CHS">简体中文</asp:ListItem>
            <asp:ListItem Value="CHT">繁體中文</asp:ListItem>
            <asp:ListItem Value="USER">User</asp:ListItem>
        </asp:DropDownList><br />
        <asp:Button ID="btnLogin" runat="server" SkinID="Btn_Login" Text="Log in" OnClick="btnLogin_Click" />
        <asp:Label ID="lblMessage" runat="server" />
    </form>
</body>
</html>
