<%@ Page Language="C#" AutoEventWireup="true" Inherits="Dotnet.Admin.User_Export_Data" %>
<!DOCTYPE html>
<html><head><meta charset="utf-8" /><title>导出</title></head>
<body><form id="form1" runat="server">
<h2><asp:Label ID="lbl_title" runat="server" /></h2><asp:HiddenField ID="hf_sql" runat="server" />
<asp:Button ID="Button1" runat="server" Text="导出 Excel" OnClick="Button1_Click" />
<asp:Button ID="Button2" runat="server" Text="返回" PostBackUrl="users_lists.aspx" />
</form></body></html>
