<%@ Page Language="C#" AutoEventWireup="true" Inherits="Dotnet.Admin.Upload" %>
<!DOCTYPE html>
<html><head><meta charset="utf-8" /><title>上传照片</title></head>
<body><form id="form1" runat="server">
<asp:FileUpload ID="f" runat="server" /> <asp:Button ID="Button1" runat="server" Text="上传" OnClick="Button1_Click" />
<p>jpg、png、gif、bmp、tif 图片</p>
</form></body></html>
