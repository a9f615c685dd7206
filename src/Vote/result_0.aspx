<%@ Page Language="C#" AutoEventWireup="true" Inherits="Vote.Result_0" %>
<!DOCTYPE html>
<html><head runat="server"><meta charset="utf-8" /><title>投票结果</title></head>
<body>
<h1><asp:Literal ID="lt_title" runat="server" /></h1>
<table class="result"><tr><th>候选人</th><th>票数</th></tr>
<asp:Repeater ID="dl_lists" runat="server"><ItemTemplate><tr><td><%# Eval("username") %></td><td><%# Eval("polling") %></td></tr></ItemTemplate></asp:Repeater>
</table>
</body></html>
