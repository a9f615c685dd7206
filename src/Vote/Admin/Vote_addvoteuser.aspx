<%@ Page Language="C#" AutoEventWireup="true" Inherits="Vote.Admin.Vote_addvoteuser" %>
<%@ Register TagPrefix="cc" Namespace="Dotnetcms.Controls" Assembly="Site" %>
<!DOCTYPE html>
<html><head id="Head1" runat="server"><meta charset="utf-8" /><title>添加投票用户</title></head>
<body><form id="form1" runat="server">
<asp:HiddenField ID="hf_types" runat="server" />
部门 <asp:DropDownList ID="ddl_dept" runat="server" AutoPostBack="true" OnSelectedIndexChanged="ddl_dept_SelectedIndexChanged"><asp:ListItem Value="">全部</asp:ListItem></asp:DropDownList>
姓名 <asp:TextBox ID="txt_username" runat="server" /> <asp:Button ID="Search" runat="server" Text="查找" OnClick="Search_Click" />
<cc:xMover ID="BhMover1" runat="server" />
<asp:Button ID="Close" runat="server" Text="保存并关闭" OnClick="Add_Click" />
</form></body></html>
