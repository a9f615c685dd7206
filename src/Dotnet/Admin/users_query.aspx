<%@ Page Title="用户查询" Language="C#" MasterPageFile="~/Vote/Admin/Admin.Master" AutoEventWireup="true" Inherits="Dotnet.Admin.Users_Query" %>
<asp:Content ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
<table><tr><td><asp:ListBox ID="lb_lists" runat="server" Rows="15" AutoPostBack="true" OnSelectedIndexChanged="lb_lists_SelectedIndexChanged" /></td>
<td>共 <asp:Literal ID="lt_number" runat="server" Text="0" /> 人
<asp:GridView ID="GridView1" runat="server" DataSourceID="SqlDataSource1" /></td></tr></table>
<asp:SqlDataSource ID="SqlDataSource1" runat="server" ConnectionString="<%$ ConnectionStrings:connectionString %>" OnSelected="SqlDataSource1_Selected" />
</asp:Content>
