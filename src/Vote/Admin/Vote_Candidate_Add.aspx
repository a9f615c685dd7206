<%@ Page Title="添加候选人" Language="C#" MasterPageFile="Admin.Master" AutoEventWireup="true" Inherits="Vote.Admin.Vote_Candidate_Add" %>
<%@ Register Src="~/Dotnet/Controls/HtmlEdit.ascx" TagPrefix="uc" TagName="HtmlEdit" %>
<asp:Content ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
<script>function ResetImg(small, big) { document.getElementById('<%= image_small.ClientID %>').value = small; document.getElementById('<%= image_big.ClientID %>').value = big; }</script>
分类 <asp:DropDownList ID="ddl_cat" runat="server" AutoPostBack="true" OnSelectedIndexChanged="ddl_cat_SelectedIndexChanged" />
投票 <asp:DropDownList ID="ddl_archives" runat="server" /><br />
姓名 <asp:TextBox ID="username" runat="server" /><asp:RequiredFieldValidator ID="RequiredEnName" runat="server" ControlToValidate="username" ErrorMessage="*" /><br />
员工号 <asp:TextBox ID="staffcode" runat="server" /><asp:RequiredFieldValidator ID="RequiredCnName" runat="server" ControlToValidate="staffcode" ErrorMessage="*" /><br />
部门 <asp:TextBox ID="dept" runat="server" /> <asp:Literal ID="lt_dept" runat="server" /><br />
排序 <asp:TextBox ID="orderid" runat="server" Text="0" Width="40" /><br />
小图 <asp:TextBox ID="image_small" runat="server" /> 大图 <asp:TextBox ID="image_big" runat="server" />
<a href="#" onclick="window.open('../../Dotnet/Admin/uploads.aspx','upload','width=900,height=700');return false;">上传照片</a><br />
介绍 <uc:HtmlEdit ID="intro" runat="server" HtmlModule="multiline" Width="600" Height="300" /><br />
<asp:Button ID="createBTN" runat="server" Text="添加" OnClick="createBTN_Click" />
<asp:Button ID="updateBTN" runat="server" Text="修改" OnClick="updateBTN_Click" />
<asp:Button ID="cancelBTN" runat="server" Text="删除" OnClick="cancelBTN_Click" CausesValidation="false" OnClientClick="return confirm('确定删除？');" />
</asp:Content>
