<%@ Page Title="移动部门" Language="C#" MasterPageFile="~/Vote/Admin/Admin.Master" AutoEventWireup="true" Inherits="Dotnet.Admin.User_MoveDept" %>
<asp:Content ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
移到部门 <asp:DropDownList ID="ddl_dept" runat="server" /> <asp:Button ID="update" runat="server" Text="移动" OnClick="update_Click" />
</asp:Content>
