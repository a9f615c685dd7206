<%@ Page Language="C#" AutoEventWireup="true" Inherits="SimpleUploadFile" %>
<!DOCTYPE html>
<html><head><meta charset="utf-8" /><title>上传附件</title></head>
<body><form id="form1" runat="server">
<asp:FileUpload ID="f" runat="server" /><br />
链接文字 <asp:TextBox ID="TextBox1" runat="server" />（空则用文件名）<br />
<asp:Button ID="Button1" runat="server" Text="上传" OnClick="Button1_Click" />
</form></body></html>
