<%@ Page Title="管理首页" Language="C#" MasterPageFile="Admin.Master" AutoEventWireup="true" Inherits="Vote.Admin.Default" %>
<asp:Content ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
版本 <asp:Label ID="lt_copyright" runat="server" /><br />
网站路径 <asp:Label ID="lb_path" runat="server" />
</asp:Content>
