<%@ Page Language="C#" AutoEventWireup="true" Inherits="Vote.Admin.Imports_AD_Dept" %>
<!DOCTYPE html>
<html><head><meta charset="utf-8" /><title>导入域部门</title></head>
<body><form id="form1" runat="server">
<p>按域用户的部门建立部门。</p><asp:Button ID="btn_import" runat="server" Text="导入部门" OnClick="btn_import_Click" />
</form></body></html>
