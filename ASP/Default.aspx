<%@ Page Language="C#" Inherits="DefaultPage" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <meta charset="utf-8" />
    <title>Default</title>
</head>
<body>
    <form id="formDefault" runat="server">
        <asp:Literal ID="litRights" runat="server" />
        <asp:Label runat="server" SkinID="Lbl_OldPassword" Text="Old password" />
        <asp:TextBox ID="txtOldPassword" runat="server" TextMode="Password" /><br />
        <asp:Label runat="server" SkinID="Lbl_NewPassword" Text="New password" />
        <asp:TextBox ID="txtNewPassword" runat="server" TextMode="Password" /><br />
        <asp:Button ID="btnChangePassword" runat="server" SkinID="Btn_ChangePassword" Text="Change password" OnClick="btnChangePassword_Click" />
        <asp:Label ID="lblMessage" runat="server" /><br />
        <asp:Button ID="btnLogOut" runat="server" SkinID="Btn_LogOut" Text="Log out" OnClick="btnLogOut_Click" />
    </form>
</body>
</html>
