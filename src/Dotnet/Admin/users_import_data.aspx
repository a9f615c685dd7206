<%@ Page Title="导入数据" Language="C#" MasterPageFile="~/Vote/Admin/Admin.Master" AutoEventWireup="true" Inherits="Dotnet.Admin.Users_Import_Data" %>
<asp:Content ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
<h3><asp:Label ID="lbl_title" runat="server" /></h3><asp:HiddenField ID="hf_tablename" runat="server" />
<p>Excel 文件第一个工作表，列同导出的文件（用户名、显示名、员工号、电话、传真、邮件、职务、部门、私人手机、性别、公司组织、自我简介、密码）。</p>
<asp:FileUpload ID="FileUpload1" runat="server" /> <asp:CheckBox ID="cb_del" runat="server" Text="先清空用户" />
<asp:Button ID="Button1" runat="server" Text="导入" OnClick="Button1_Click" />
</asp:Content>
