<%@ Page Title="Exchange 邮件设置" Language="C#" MasterPageFile="~/Vote/Admin/Admin.Master" AutoEventWireup="true" Inherits="Branorex.Admin.Config_Email_EWS" %>
<asp:Content ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
<asp:CheckBox ID="cb_issendmail" runat="server" Text="发送邮件通知" /><br />
EWS 地址 <asp:TextBox ID="txt_ews_exchangewebservice" runat="server" Width="400" /><br />
版本 <asp:DropDownList ID="ddl_ews_exchangeversion" runat="server"><asp:ListItem>Exchange2007_SP1</asp:ListItem><asp:ListItem>Exchange2010</asp:ListItem><asp:ListItem>Exchange2010_SP1</asp:ListItem><asp:ListItem>Exchange2010_SP2</asp:ListItem><asp:ListItem>Exchange2013</asp:ListItem></asp:DropDownList><br />
账户 <asp:TextBox ID="txt_ews_username" runat="server" /> 密码 <asp:TextBox ID="txt_ews_password" runat="server" /> 域 <asp:TextBox ID="txt_ews_domain" runat="server" /><br />
发件地址 <asp:TextBox ID="txt_ews_mail" runat="server" /> 组织者 <asp:TextBox ID="txt_organizer" runat="server" /><br />
<asp:Button ID="Button1" runat="server" Text="保存" OnClick="Button1_Click" /><br />
测试收件地址 <asp:TextBox ID="txt_text" runat="server" /> <asp:Button ID="btn_test" runat="server" Text="发送测试邮件" OnClick="btn_test_Click" />
</asp:Content>
