<%@ Page Language="C#" AutoEventWireup="true" Inherits="Vote.Login" %>
<!DOCTYPE html>
<html><head><meta charset="utf-8" /><title>登录</title></head>
<body>
<form id="form1" runat="server">
<h2>登录</h2>
用户名 <asp:TextBox ID="txt_username" runat="server" /><br />
密码 <asp:TextBox ID="txt_password" runat="server" TextMode="Password" /><br />
<asp:Button ID="btn_login" runat="server" Text="登录" OnClick="btn_login_Click" />
</form>
</body></html>
