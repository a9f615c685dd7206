<%@ Page Language="C#" AutoEventWireup="true" Inherits="Vote.vote.Votes_0" %>
<!DOCTYPE html>
<html><head runat="server"><meta charset="utf-8" /><title></title></head>
<body>
<div class="status"><asp:Label ID="status" runat="server" /></div>
<h1><asp:Literal ID="lt_title" runat="server" /></h1>
<p>投票时间：<asp:Literal ID="lt_s" runat="server" /> 至 <asp:Literal ID="lt_e" runat="server" /></p>
<div class="law"><asp:Label ID="lt_intro" runat="server" /></div>
<div class="cards">
<asp:Repeater ID="dl_staff" runat="server"><ItemTemplate>
<div class="card"><img src="<%# Eval("image_small") %>" alt="" /><br /><a href="../intro_0.aspx?sid=<%# Eval("sid") %>&amp;id=<%# Eval("id") %>"><%# Eval("username") %></a> <%# Eval("dept") %>
 <a class="poll" href="../poll_0.aspx?sid=<%# Eval("sid") %>&amp;id=<%# Eval("id") %>">投票</a></div>
</ItemTemplate></asp:Repeater>
</div>
<p><a href="../result_0.aspx?sid=<%= sid %>">查看结果</a></p>
</body></html>
