<%@ Control Language="C#" AutoEventWireup="true" Inherits="Dotnet.Controls.HtmlEdit" %>
<asp:Panel ID="pnlmodule" runat="server" Visible="false" CssClass="htmledit-tools">
<a href="#" onclick="window.open('/SimpleUpload.aspx','upload','width=500,height=300');return false;">插入图片</a>
<a href="#" onclick="window.open('/SimpleUploadFile.aspx','upload','width=500,height=300');return false;">插入附件</a>
<input type="text" id="src" style="display:none" />
</asp:Panel>
<asp:TextBox ID="content" runat="server" TextMode="MultiLine" CssClass="htmledit" />
