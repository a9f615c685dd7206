<%@ Control Language="C#" AutoEventWireup="true" Inherits="Dotnet.Controls.HtmlEdit" %>
<asp:Panel ID="pnlmodule" runat="server" Visible="false" CssClass="htmledit-tools">
<script src="/js/tinymce/tinymce.min.js"></script>
<script>tinymce.init({ selector: '#<%= content.ClientID %>', menubar: false, promotion: false, convert_urls: false, plugins: 'link image lists table code', toolbar: 'bold italic | bullist numlist | link image table | code' });
function insertSrc() { var s = document.getElementById('src').value; if (s) tinyMCE.execCommand('mceInsertContent', false, '<img src="' + s + '" />'); }</script>
<a href="#" onclick="window.open('/SimpleUpload.aspx','upload','width=500,height=300');return false;">上传图片</a>
图片地址 <input type="text" id="src" /> <input type="button" value="插入图片" onclick="insertSrc()" />
<a href="#" onclick="window.open('/SimpleUploadFile.aspx','upload','width=500,height=300');return false;">插入附件</a>
<a href="#" onclick="window.open('/SimpleUploadFile.aspx?t=insertimg','upload','width=500,height=300');return false;">插入图片文件</a>
</asp:Panel>
<asp:TextBox ID="content" runat="server" TextMode="MultiLine" CssClass="htmledit" />
