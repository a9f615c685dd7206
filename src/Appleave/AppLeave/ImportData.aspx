<%@ Page Language="C#" AutoEventWireup="true" Inherits="Appleave.AppLeave.ImportData" %>
<!DOCTYPE html>
<html><head id="Head1" runat="server"><meta charset="utf-8" /><title>导入假期</title></head>
<body><form id="Form1" runat="server">
<p>Excel 文件（xls/xlsx）的工作表“员工年休假病假”，列：登录名、员工号、年休假天数、病假天数、所属年份。</p>
<asp:FileUpload ID="fudExcel" runat="server" /> <asp:Button ID="Button1" runat="server" Text="导入" OnClick="btnUpload_Click" />
</form></body></html>
