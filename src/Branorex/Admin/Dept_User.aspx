<%@ Page Language="C#" AutoEventWireup="true" Inherits="Branorex.Admin.Dept_User" %>
<!DOCTYPE html>
<html><head><meta charset="utf-8" /><title>通讯录</title></head>
<body><form id="form1" runat="server">
<asp:RadioButtonList ID="rbl_types" runat="server" RepeatDirection="Horizontal" AutoPostBack="true" OnSelectedIndexChanged="rbl_types_SelectedIndexChanged">
<asp:ListItem Value="dept">按部门</asp:ListItem><asp:ListItem Value="office">按办公室</asp:ListItem><asp:ListItem Value="title">按职务</asp:ListItem></asp:RadioButtonList>
<table><tr><td valign="top">
<asp:Repeater ID="rpt_cat" runat="server"><ItemTemplate><asp:LinkButton ID="lb_cat" runat="server" CommandArgument='<%# Eval("name") %>' OnClick="btnFilter" Text='<%# Eval("name") %>' /><br /></ItemTemplate></asp:Repeater>
</td><td valign="top"><table id="people"><tr><th>分组</th><th>姓名</th><th>登录名</th><th>员工号</th><th>部门</th><th>邮件</th><th>电话</th></tr>
<asp:Repeater ID="rpt_lists" runat="server"><ItemTemplate><tr><td><%# Eval("keys") %></td><td><%# Eval("displayname") %></td><td><%# Eval("username") %></td><td><%# Eval("staffcode") %></td><td><%# Eval("dept") %></td><td><%# Eval("email") %></td><td><%# Eval("tel") %></td></tr></ItemTemplate></asp:Repeater>
</table></td></tr></table>
</form></body></html>
