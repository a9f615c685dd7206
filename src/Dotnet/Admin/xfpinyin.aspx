<%@ Page Title="拼音首字母" Language="C#" MasterPageFile="~/Vote/Admin/Admin.Master" AutoEventWireup="true" Inherits="Dotnet.Admin.Users_Xfpinyin" %>
<asp:Content ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
<asp:Button ID="btn_fix_pin" runat="server" Text="按显示名生成拼音首字母" OnClick="btn_fix_pin_Click" />
<asp:GridView ID="GridView1" runat="server" DataSourceID="SqlDataSource1" AutoGenerateColumns="false" EnableViewState="false">
<Columns><asp:BoundField DataField="displayname" HeaderText="显示名" /><asp:BoundField DataField="pinyin" HeaderText="拼音" /></Columns></asp:GridView>
<asp:SqlDataSource ID="SqlDataSource1" runat="server" ConnectionString="<%$ ConnectionStrings:connectionString %>" SelectCommand="select displayname, pinyin from users_users order by uid asc" />
</asp:Content>
