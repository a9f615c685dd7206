<%@ Page Title="邮件设置" Language="C#" MasterPageFile="~/Vote/Admin/Admin.Master" AutoEventWireup="true" Inherits="Helpdesk.Admin.Config_Email" %>
<asp:Content ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
<asp:CheckBox ID="cb_issendmail" runat="server" Text="发送邮件通知" /><br />
SMTP 服务器 <asp:TextBox ID="txt_smtp" runat="server" /> 端口 <asp:TextBox ID="txt_port" runat="server" Width="50" /> <asp:CheckBox ID="cb_isssl" runat="server" Text="SSL" /><br />
账户 <asp:TextBox ID="txt_username" runat="server" /> 密码 <asp:TextBox ID="txt_pwd" runat="server" /><br />
发件地址 <asp:TextBox ID="txt_mail" runat="server" /> 发件人名称 <asp:TextBox ID="txt_friendlyname" runat="server" /><br />
组织者 <asp:TextBox ID="txt_organizer" runat="server" /><br />
<asp:Button ID="save" runat="server" Text="保存" OnClick="save_Click" /><br />
测试收件地址 <asp:TextBox ID="txt_testemail" runat="server" /> <asp:Button ID="test" runat="server" Text="发送测试邮件" OnClick="test_Click" />
</asp:Content>
