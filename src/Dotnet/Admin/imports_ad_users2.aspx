<%@ Page Title="按路径导入域用户" Language="C#" MasterPageFile="~/Vote/Admin/Admin.Master" AutoEventWireup="true" Inherits="Dotnet.Admin.Imports_AD_Users2" %>
<asp:Content ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
LDAP 路径 <asp:TextBox ID="txt_ad" runat="server" Width="400" /><br />
测试用户 <asp:TextBox ID="txt_username" runat="server" /> <asp:Button ID="btn_test" runat="server" Text="测试" OnClick="btn_test_Click1" />
<asp:Button ID="btn_imports" runat="server" Text="导入数据" OnClick="btn_imports_Click" />
</asp:Content>
