<%@ Page Language="C#" AutoEventWireup="true" Inherits="Vote.Admin.EditUser_batch" %>
<!DOCTYPE html>
<html><head><meta charset="utf-8" /><title>批量修改部门</title></head>
<body><form id="form1" runat="server">
部门 <asp:DropDownList ID="ddl_dept" runat="server" /> <asp:Button ID="Button1" runat="server" Text="修改" OnClick="update_Click" />
</form></body></html>
