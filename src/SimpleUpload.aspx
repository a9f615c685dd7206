<%@ Page Language="C#" AutoEventWireup="true" Inherits="SimpleUpload" %>
<!DOCTYPE html>
<html><head><meta charset="utf-8" /><title>上传图片</title></head>
<body><form id="form1" runat="server">
<asp:FileUpload ID="f" runat="server" /> <asp:Button ID="Button1" runat="server" Text="上传" OnClick="Button1_Click" />
</form></body></html>
