<%@ Page Language="C#" AutoEventWireup="true" Inherits="Vote.vote.Multi_Poll" %>
<!DOCTYPE html>
<html><head><meta charset="utf-8" /><title>投票</title></head>
<body><form id="form1" runat="server">
<asp:HiddenField ID="hf_voteby" runat="server" /><asp:HiddenField ID="hf_counts" runat="server" /><asp:HiddenField ID="hf_maxperson" runat="server" />
<asp:HiddenField ID="hf_cookie_times" runat="server" /><asp:HiddenField ID="hf_cookie_ulists" runat="server" />
<table runat="server">
<tr id="tr_user" runat="server" visible="false"><td><asp:Label ID="lbl_label1name" runat="server" /></td><td><asp:TextBox ID="txt_label1value" runat="server" /></td></tr>
<tr id="tr_pwd" runat="server" visible="false"><td><asp:Label ID="lbl_label2name" runat="server" /></td><td><asp:TextBox ID="txt_label2value" runat="server" TextMode="Password" /><asp:Label ID="passwordLab" runat="server" /></td></tr>
</table>
<asp:Label ID="staffList" runat="server" />
验证码 <input type="text" id="VerifyCode" runat="server" size="6" />
<img src="GetCode.ashx" alt="验证码" title="看不清，换一张" onclick="this.src='GetCode.ashx?'+Math.random()" />
<asp:TextBox ID="txt_ip" runat="server" ReadOnly="true" />
<asp:LinkButton ID="pollBtn" runat="server" Text="投票" OnClick="pollBtn_Click" />
</form></body></html>
