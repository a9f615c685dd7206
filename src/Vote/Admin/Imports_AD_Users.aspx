<%@ Page Language="C#" AutoEventWireup="true" Inherits="Vote.Admin.Imports_AD_Users" %>
<!DOCTYPE html>
<html><head id="Head1" runat="server"><meta charset="utf-8" /><title>导入域用户</title></head>
<body><form id="form1" runat="server">
<p>从域（web.config 的 adpath）导入全部用户，已有的用户会被更新。</p><asp:Button ID="btn_import" runat="server" Text="导入用户" OnClick="btn_imports_Click" />
</form></body></html>
