<%@ Page Language="C#" AutoEventWireup="true" Inherits="Vote.vote.Votes_2" %>
<!DOCTYPE html>
<html><head runat="server"><meta charset="utf-8" /><title></title>
<script>
function sendVote(sid, max) {
  var ids = [], boxes = document.getElementsByName('ids');
  for (var i = 0; i < boxes.length; i++) if (boxes[i].checked) ids.push(boxes[i].value);
  if (ids.length == 0) { alert('请选择候选人'); return; }
  if (ids.length > max) { alert('最多只能选择' + max + '人'); return; }
  window.open('Multi_Poll.aspx?sid=' + sid + '&ids=' + encodeURIComponent(ids.join(';')), 'poll', 'width=500,height=400');
}
</script></head>
<body><form id="form1" runat="server">
<div class="status"><asp:Label ID="status" runat="server" /></div>
<h1><asp:Literal ID="lt_title" runat="server" /></h1>
<p>投票时间：<asp:Literal ID="lt_s" runat="server" /> 至 <asp:Literal ID="lt_e" runat="server" />，每人最多选 <%= MAX %> 人</p>
<div class="law"><asp:Label ID="lt_intro" runat="server" /></div>
<asp:PlaceHolder ID="pnl_vote2" runat="server"><p>请勾选候选人后投票</p></asp:PlaceHolder>
<asp:PlaceHolder ID="pnl_voted2" runat="server"><p class="voted">您已经投过票了</p></asp:PlaceHolder>
<div class="cards">
<asp:Repeater ID="dl_staff" runat="server"><ItemTemplate>
<div class="card"><img src="<%# Eval("image_small") %>" alt="" /><br /><label><input type="checkbox" name="ids" value="<%# Eval("id") %>" /> <%# Eval("username") %></label> <%# Eval("dept") %>
 <a href="../intro_0.aspx?sid=<%# Eval("sid") %>&amp;id=<%# Eval("id") %>">介绍</a></div>
</ItemTemplate></asp:Repeater>
</div>
<asp:PlaceHolder ID="pnl_vote" runat="server"><input type="button" id="btn_vote" value="投票" onclick="sendVote(<%= sid %>, <%= MAX %>)" /></asp:PlaceHolder>
<asp:PlaceHolder ID="pnl_voted" runat="server"><p class="voted">谢谢参与，<a href="../result_0.aspx?sid=<%= sid %>">查看结果</a></p></asp:PlaceHolder>
</form></body></html>
