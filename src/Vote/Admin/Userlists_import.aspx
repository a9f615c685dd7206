<%@ Page Language="C#" AutoEventWireup="true" Inherits="Vote.Admin.Imports_Excel_Users" %>
<!DOCTYPE html>
<html><head><meta charset="utf-8" /><title>导入账户</title></head>
<body><form id="form1" runat="server">
<p>Excel 文件（xls/xlsx）的工作表“员工模板”，列：登录名、显示名、密码、员工号、部门、邮件、电话。</p>
<asp:FileUpload ID="fudExcel" runat="server" /> <asp:CheckBox ID="cb_deletemember" runat="server" Text="先删除除当前用户外的所有账户" />
<asp:Button ID="Button1" runat="server" Text="导入" OnClick="btnUpload_Click" />
</form></body></html>
