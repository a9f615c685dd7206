<%@ Page Language="C#" AutoEventWireup="true" Inherits="Branorex.Admin.Reset_Dept" %>
<!DOCTYPE html>
<html><head><meta charset="utf-8" /><title>重建部门</title></head>
<body><form id="form1" runat="server">
<p>清空部门表，按用户的部门重新建立。</p><asp:Button ID="Button1" runat="server" Text="重建部门" OnClick="Button1_Click" />
</form></body></html>
