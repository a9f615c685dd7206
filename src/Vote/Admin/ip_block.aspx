<%@ Page Title="IP屏蔽" Language="C#" MasterPageFile="Admin.Master" AutoEventWireup="true" Inherits="Vote.Admin.ip_block" %>
<asp:Content ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
IP <asp:TextBox ID="txt_ip" runat="server" /><asp:RequiredFieldValidator ID="RequiredFieldValidator1" runat="server" ControlToValidate="txt_ip" ErrorMessage="*" />
<asp:Button ID="Button1" runat="server" Text="屏蔽" OnClick="Button1_Click" />
<asp:GridView ID="GridView1" runat="server" DataSourceID="SqlDataSource1" AutoGenerateColumns="false"><Columns><asp:BoundField DataField="ip" HeaderText="已屏蔽的IP" /></Columns></asp:GridView>
<asp:SqlDataSource ID="SqlDataSource1" runat="server" ConnectionString="<%$ ConnectionStrings:connectionString %>" SelectCommand="select id, ip from vote_ip_block order by id desc" />
</asp:Content>
