<%@ Page Language="C#" AutoEventWireup="true" Inherits="Dotnet.Admin.Upload2" %>
<!DOCTYPE html>
<html><head id="Head1" runat="server"><meta charset="utf-8" /><title>裁剪照片</title>
<script>
var start = null;
function pick(e) {
  var r = e.target.getBoundingClientRect(), x = Math.round(e.clientX - r.left), y = Math.round(e.clientY - r.top);
  if (start == null) { start = [x, y]; return; }
  document.getElementById('x1').value = Math.min(start[0], x); document.getElementById('x2').value = Math.max(start[0], x);
  document.getElementById('y1').value = Math.min(start[1], y); document.getElementById('y2').value = Math.max(start[1], y); start = null;
}
</script></head>
<body><form id="cropForm" runat="server">
<p>在图片上单击两次选出头像区域（左上、右下），再单击“裁剪”。</p>
<img src="<%= Session["orginFile"] %>" onclick="pick(event)" alt="" /><br />
x1 <input type="text" id="x1" name="x1" value="0" size="4" /> y1 <input type="text" id="y1" name="y1" value="0" size="4" />
x2 <input type="text" id="x2" name="x2" value="200" size="4" /> y2 <input type="text" id="y2" name="y2" value="250" size="4" />
<asp:Label ID="imgsmall" runat="server" /><asp:Label ID="imgbig" runat="server" />
<asp:Button ID="Button1" runat="server" Text="裁剪" OnClick="Button1_Click" />
</form></body></html>
