<%@ Page Title="投票报告" Language="C#" MasterPageFile="Admin.Master" AutoEventWireup="true" Inherits="Vote.Admin.Vote_Reporting" %>
<asp:Content ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
投票 <asp:DropDownList ID="ddl_votesubject" runat="server" AutoPostBack="true" OnSelectedIndexChanged="ddl_votesubject_SelectedIndexChanged" /><br />
总票数 <asp:Label ID="lbl_total" runat="server" />，已投票人数 <asp:Label ID="lbl_people" runat="server" />，
有投票权人数 <asp:Label ID="lbl_totalpeople" runat="server" />，未投票人数 <asp:Label ID="lbl_unvotepeople" runat="server" />
<h3>未投票的人</h3>
<asp:GridView ID="GridView1" runat="server" DataSourceID="SqlDataSource1" AutoGenerateColumns="false">
<Columns><asp:BoundField DataField="username" HeaderText="姓名" /><asp:BoundField DataField="staffcode" HeaderText="员工号" /><asp:BoundField DataField="dept" HeaderText="部门" /></Columns>
</asp:GridView>
<asp:SqlDataSource ID="SqlDataSource1" runat="server" ConnectionString="<%$ ConnectionStrings:connectionString %>"
 SelectCommand="select vote_users.username, vote_users.staffcode, vote_users.dept from vote_users inner join vote_subjects_users on vote_users.id=vote_subjects_users.uid where vote_subjects_users.sid=@sid and vote_users.staffcode not in (select votekey from vote_votingdetail where sid=@sid) order by vote_users.dept">
<SelectParameters><asp:ControlParameter Name="sid" ControlID="ddl_votesubject" PropertyName="SelectedValue" Type="Int32" DefaultValue="0" /></SelectParameters>
</asp:SqlDataSource>
</asp:Content>
