<%@ Page Title="部门管理" Language="C#" MasterPageFile="~/Vote/Admin/Admin.Master" AutoEventWireup="true" Inherits="Dotnet.Admin.Users_Dept" %>
<asp:Content ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
部门 <asp:TextBox ID="txt_catname" runat="server" /><asp:RequiredFieldValidator ID="RequiredFieldValidator1" runat="server" ControlToValidate="txt_catname" ErrorMessage="*" ValidationGroup="add" />
排序 <asp:TextBox ID="txt_orderid" runat="server" Text="0" Width="40" /> <asp:Button ID="btn_add" runat="server" Text="添加" OnClick="btn_add_Click" ValidationGroup="add" />
<a href="Users_Dept_reset.aspx">从用户重建部门</a>
<asp:GridView ID="GridView1" runat="server" DataSourceID="SqlDataSource1" AutoGenerateColumns="false">
<Columns><asp:TemplateField HeaderText="选择"><ItemTemplate><input type="checkbox" name="hf_ids" value="<%# Eval("id") %>" /><asp:HiddenField ID="hf_id" runat="server" Value='<%# Eval("id") %>' /></ItemTemplate></asp:TemplateField>
<asp:HyperLinkField DataTextField="catname" DataNavigateUrlFields="catname" DataNavigateUrlFormatString="users_query.aspx?t=dept&amp;name={0}" HeaderText="部门" />
<asp:TemplateField HeaderText="排序"><ItemTemplate><asp:TextBox ID="txt_orderid" runat="server" Text='<%# Eval("orderid") %>' Width="40" /></ItemTemplate></asp:TemplateField></Columns>
</asp:GridView>
<asp:LinkButton ID="lb_update_order" runat="server" Text="保存排序" OnClick="lb_update_order_Click" /> <asp:LinkButton ID="lb_delete" runat="server" Text="删除选中" OnClick="lb_delete_Click" OnClientClick="return confirm('确定删除？');" />
<asp:SqlDataSource ID="SqlDataSource1" runat="server" ConnectionString="<%$ ConnectionStrings:connectionString %>" SelectCommand="select id, catname, orderid from users_dept order by orderid asc, id asc" />
</asp:Content>
