<%@ Page Title="用户管理" Language="C#" MasterPageFile="~/Vote/Admin/Admin.Master" AutoEventWireup="true" Inherits="Dotnet.Admin.Users_Lists" %>
<asp:Content ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
<script>function checkedIds() { var a = [], b = document.getElementsByName('hf_ids'); for (var i = 0; i < b.length; i++) if (b[i].checked) a.push(b[i].value); return a.join(','); }
function batch(url) { var ids = checkedIds(); if (ids == '') { alert('请先选择用户'); return false; } window.open(url + ids, 'batch', 'width=700,height=500'); return false; }</script>
部门 <asp:DropDownList ID="ddl_dept" runat="server" AutoPostBack="true" />
查找 <asp:TextBox ID="txt_key" runat="server" /> <asp:Button ID="btnsearch" runat="server" Text="查找" OnClick="btnsearch_Click" />
<a href="Users_EditUser.aspx">添加用户</a>
<asp:ListView ID="ListView1" runat="server" DataSourceID="SqlDataSource1">
<LayoutTemplate><table><tr><th>选择</th><th>登录名</th><th>显示名</th><th>部门</th><th>邮件</th><th></th></tr><tr id="itemPlaceholder" runat="server" /></table></LayoutTemplate>
<ItemTemplate><tr><td><input type="checkbox" name="hf_ids" value="<%# Eval("uid") %>" /></td><td><a href="Users_EditUser.aspx?id=<%# Eval("uid") %>"><%# Eval("username") %></a></td>
<td><%# Eval("displayname") %></td><td><%# Eval("department") %></td><td><%# Eval("email") %></td><td><a href="users_setright.aspx?id=<%# Eval("uid") %>">角色</a></td></tr></ItemTemplate>
<EmptyDataTemplate>没有用户</EmptyDataTemplate>
</asp:ListView>
<asp:Button ID="btn_del" runat="server" Text="删除选中" OnClick="btn_del_Click" OnClientClick="return confirm('确定删除？');" />
<a href="#" onclick="return batch('user_movedept.aspx?uids=');">移动部门</a> <a href="#" onclick="return batch('users_setright.aspx?uids=');">设置角色</a>
<a href="#" onclick="return batch('../../Vote/Admin/EditUser_batch.aspx?uids=');">批量修改部门</a>
<asp:SqlDataSource ID="SqlDataSource1" runat="server" ConnectionString="<%$ ConnectionStrings:connectionString %>" SelectCommand="select uid, username, displayname, department, email from users_users where (@dept = '' or department = @dept) and (username like '%' + @key + '%' or displayname like '%' + @key + '%') order by uid desc">
<SelectParameters><asp:ControlParameter Name="dept" ControlID="ddl_dept" PropertyName="SelectedValue" ConvertEmptyStringToNull="false" /><asp:ControlParameter Name="key" ControlID="txt_key" PropertyName="Text" ConvertEmptyStringToNull="false" /></SelectParameters>
</asp:SqlDataSource>
</asp:Content>
