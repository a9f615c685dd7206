<%@ Page Title="投票数据" Language="C#" MasterPageFile="Admin.Master" AutoEventWireup="true" Inherits="Vote.Admin.Vote_Data" %>
<asp:Content ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
投票 <asp:DropDownList ID="ddl_votesubject" runat="server" AutoPostBack="true" OnSelectedIndexChanged="ddl_votesubject_SelectedIndexChanged" />
从 <asp:TextBox ID="txt_dt1" runat="server" /> 到 <asp:TextBox ID="txt_dt2" runat="server" /> <asp:Button ID="Button1" runat="server" Text="统计" OnClick="Button1_Click" /><br />
总票数 <asp:Label ID="lbl_total" runat="server" />，投票人数 <asp:Label ID="lbl_people" runat="server" />
<h3>投票最多的 IP</h3>
<asp:GridView ID="GridView1" runat="server" />
</asp:Content>
