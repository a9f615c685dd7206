<%@ Page Language="C#" AutoEventWireup="true" Inherits="Vote.Admin.Vote_Users_Imports" %>
<!DOCTYPE html>
<html><head><meta charset="utf-8" /><title>导入投票用户</title></head>
<body><form id="form1" runat="server">
<p>Excel 文件第一个工作表，列：姓名、员工号、部门、密码。</p>
<asp:FileUpload ID="fudExcel" runat="server" /> <asp:CheckBox ID="cb_del" runat="server" Text="先清空投票用户" />
<asp:Button ID="Button1" runat="server" Text="导入" OnClick="btnUpload_Click" />
</form></body></html>
