<%@ Page Title="投票用户" Language="C#" MasterPageFile="Admin.Master" AutoEventWireup="true" Inherits="Vote.Admin.Voteuserbysid" %>
<asp:Content ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
投票 <asp:Label ID="lbl_votename" runat="server" />
部门 <asp:DropDownList ID="ddl_dept" runat="server" AutoPostBack="true"><asp:ListItem Value="">全部</asp:ListItem></asp:DropDownList>
<a href="#" onclick="window.open('Vote_addvoteuser.aspx?sid=<%= Request.QueryString["sid"] %>','adduser','width=700,height=500');return false;">添加投票用户</a>
<asp:GridView ID="GridView1" runat="server" DataSourceID="SqlDataSource1" AutoGenerateColumns="false" EmptyDataText="没有投票用户">
<Columns><asp:BoundField DataField="username" HeaderText="姓名" /><asp:BoundField DataField="staffcode" HeaderText="员工号" /><asp:BoundField DataField="dept" HeaderText="部门" /></Columns>
</asp:GridView>
<asp:SqlDataSource ID="SqlDataSource1" runat="server" ConnectionString="<%$ ConnectionStrings:connectionString %>"
 SelectCommand="select vote_users.username, vote_users.staffcode, vote_users.dept from vote_users inner join vote_subjects_users on vote_users.id=vote_subjects_users.uid where vote_subjects_users.sid=@sid and (@dept = '' or vote_users.dept = @dept) order by vote_users.dept, vote_users.username">
<SelectParameters><asp:QueryStringParameter Name="sid" QueryStringField="sid" Type="Int32" DefaultValue="0" /><asp:ControlParameter Name="dept" ControlID="ddl_dept" PropertyName="SelectedValue" ConvertEmptyStringToNull="false" /></SelectParameters>
</asp:SqlDataSource>
</asp:Content>
