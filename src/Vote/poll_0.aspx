<%@ Page Language="C#" AutoEventWireup="true" Inherits="Vote.Poll_0" %>
<!DOCTYPE html>
<html><head><meta charset="utf-8" /><title>投票</title></head>
<body><form id="form1" runat="server">
<asp:HiddenField ID="hf_voteby" runat="server" /><asp:HiddenField ID="hf_counts" runat="server" /><asp:HiddenField ID="hf_maxperson" runat="server" />
<asp:HiddenField ID="hf_cookie_times" runat="server" /><asp:HiddenField ID="hf_cookie_ulists" runat="server" />
<table runat="server">
<tr id="tr_user" runat="server"><td><asp:Label ID="lbl_label1name" runat="server" /></td><td><asp:TextBox ID="txt_label1value" runat="server" /></td></tr>
<tr id="tr_pwd" runat="server"><td><asp:Label ID="lbl_label2name" runat="server" /></td><td><asp:TextBox ID="txt_label2value" runat="server" TextMode="Password" /></td></tr>
<tr><td>候选人</td><td><asp:DropDownList ID="staffs" runat="server" /></td></tr>
</table>
<asp:Button ID="pollBtn" runat="server" Text="投票" OnClick="pollBtn_Click" />
</form></body></html>
