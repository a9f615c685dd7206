<%@ Page Title="设置角色" Language="C#" MasterPageFile="~/Vote/Admin/Admin.Master" AutoEventWireup="true" Inherits="Dotnet.Admin.Users_SetRight" %>
<%@ Register TagPrefix="cc" Namespace="Dotnetcms.Controls" Assembly="Site" %>
<asp:Content ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
用户 <asp:Label ID="lbl_username" runat="server" /><br />
<cc:xMover ID="ctlRoles" runat="server" />
<asp:Button ID="Button1" runat="server" Text="更新角色" OnClick="Button1_Click" />
<asp:Button ID="reset" runat="server" Text="重置角色" OnClick="reset_Click" Visible="false" />
</asp:Content>
