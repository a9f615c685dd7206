<%@ Page Title="投票列表" Language="C#" MasterPageFile="Admin.Master" AutoEventWireup="true" Inherits="Vote.Admin.Vote_Lists" %>
<asp:Content ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
分类 <asp:DropDownList ID="DropDownList1" runat="server" DataSourceID="SqlDataSource2" DataTextField="name" DataValueField="id" AppendDataBoundItems="true" AutoPostBack="true"><asp:ListItem Value="0">全部</asp:ListItem></asp:DropDownList>
名称 <asp:TextBox ID="txt_key" runat="server" /> <asp:Button ID="btn_search" runat="server" Text="搜索" />
<asp:GridView ID="GridView1" runat="server" DataSourceID="SqlDataSource1" AutoGenerateColumns="false" DataKeyNames="id" OnRowDataBound="GridView1_RowDataBound" OnRowCommand="GridView1_RowCommand">
<Columns>
<asp:TemplateField HeaderText="选择"><ItemTemplate><input type="checkbox" name="hf_ids" value="<%# Eval("id") %>" /></ItemTemplate></asp:TemplateField>
<asp:TemplateField HeaderText="当前"><ItemTemplate><asp:ImageButton ID="ImageButton1" runat="server" CommandName="setcurrent" CommandArgument='<%# Eval("id") %>' AlternateText="设为当前" /></ItemTemplate></asp:TemplateField>
<asp:HyperLinkField DataTextField="votename" DataNavigateUrlFields="id" DataNavigateUrlFormatString="vote_addnew.aspx?id={0}" HeaderText="投票" />
<asp:BoundField DataField="voteby" HeaderText="方式" />
<asp:HyperLinkField Text="候选人" DataNavigateUrlFields="id" DataNavigateUrlFormatString="../Vote/_default.aspx?sid={0}" />
<asp:HyperLinkField Text="投票用户" DataNavigateUrlFields="id" DataNavigateUrlFormatString="voteuserbysid.aspx?sid={0}" />
</Columns>
</asp:GridView>
<asp:LinkButton ID="lb_delete" runat="server" Text="删除选中" OnClick="lb_delete_Click" OnClientClick="return confirm('确定删除？');" />
<asp:SqlDataSource ID="SqlDataSource1" runat="server" ConnectionString="<%$ ConnectionStrings:connectionString %>" SelectCommand="select id, votename, voteby, catid, iscurrent from vote_subject where (@catid = 0 or catid = @catid) and votename like '%' + @key + '%' order by id desc">
<SelectParameters><asp:ControlParameter Name="catid" ControlID="DropDownList1" PropertyName="SelectedValue" Type="Int32" DefaultValue="0" /><asp:ControlParameter Name="key" ControlID="txt_key" PropertyName="Text" ConvertEmptyStringToNull="false" /></SelectParameters>
</asp:SqlDataSource>
<asp:SqlDataSource ID="SqlDataSource2" runat="server" ConnectionString="<%$ ConnectionStrings:connectionString %>" SelectCommand="select id, name from vote_category order by orderid asc" />
</asp:Content>
