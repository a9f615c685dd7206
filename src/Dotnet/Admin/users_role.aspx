<%@ Page Title="角色" Language="C#" MasterPageFile="~/Vote/Admin/Admin.Master" AutoEventWireup="true" Inherits="Dotnet.Admin.Users_Role" %>
<asp:Content ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
角色 <asp:TextBox ID="txt_catname" runat="server" /> <asp:Button ID="btn_add" runat="server" Text="添加" OnClick="btn_add_Click" />
<asp:GridView ID="GridView1" runat="server" DataSourceID="SqlDataSource1" AutoGenerateColumns="false">
<Columns><asp:TemplateField HeaderText="选择"><ItemTemplate><input type="checkbox" name="hf_ids" value="<%# Eval("id") %>" /></ItemTemplate></asp:TemplateField>
<asp:HyperLinkField DataTextField="rolename" DataNavigateUrlFields="rolename" DataNavigateUrlFormatString="users_query.aspx?t=role&amp;name={0}" HeaderText="角色" /></Columns>
</asp:GridView>
<asp:LinkButton ID="lb_delete" runat="server" Text="删除选中" OnClick="lb_delete_Click" OnClientClick="return confirm('确定删除？');" />
<asp:SqlDataSource ID="SqlDataSource1" runat="server" ConnectionString="<%$ ConnectionStrings:connectionString %>" SelectCommand="select id, rolename from users_roles order by rolename asc" />
</asp:Content>
