<%@ Page Title="候选人" Language="C#" MasterPageFile="Admin.Master" AutoEventWireup="true" Inherits="Vote.Admin.Vote_Candidate_Lists" %>
<asp:Content ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
分类 <asp:DropDownList ID="ddl_cat" runat="server" AutoPostBack="true" OnSelectedIndexChanged="ddl_cat_SelectedIndexChanged" />
投票 <asp:DropDownList ID="ddl_archives" runat="server" AutoPostBack="true" OnSelectedIndexChanged="ddl_archives_SelectedIndexChanged" />
<a href="Vote_Candidate_Add.aspx">添加候选人</a>
<table>
<tr><th>选择</th><th>姓名</th><th>部门</th><th>排序</th><th>票数</th></tr>
<asp:Repeater ID="dl_lists" runat="server"><ItemTemplate>
<tr><td><input type="checkbox" name="hf_ids" value="<%# Eval("id") %>" /><asp:HiddenField ID="hf_id" runat="server" Value='<%# Eval("id") %>' /></td>
<td><a href="Vote_Candidate_Add.aspx?id=<%# Eval("id") %>"><%# Eval("username") %></a></td><td><%# Eval("dept") %></td>
<td><asp:TextBox ID="txt_orderid" runat="server" Text='<%# Eval("orderid") %>' Width="40" /></td>
<td><asp:TextBox ID="txt_polling" runat="server" Text='<%# Eval("polling") %>' Width="60" /></td></tr>
</ItemTemplate></asp:Repeater>
</table>
<asp:LinkButton ID="lb_update_order" runat="server" Text="保存排序" OnClick="lb_update_order_Click" />
<asp:LinkButton ID="lb_polling" runat="server" Text="保存票数" OnClick="lb_update_polling_Click" />
<asp:LinkButton ID="lb_delete" runat="server" Text="删除选中" OnClick="lb_delete_Click" OnClientClick="return confirm('确定删除？');" />
</asp:Content>
