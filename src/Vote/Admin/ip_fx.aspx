<%@ Page Title="IP分析" Language="C#" MasterPageFile="Admin.Master" AutoEventWireup="true" Inherits="Vote.Admin.ip_fx" %>
<asp:Content ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
投票 <asp:DropDownList ID="ddl_votesubject" runat="server" AutoPostBack="true" OnSelectedIndexChanged="ddl_votesubject_SelectedIndexChanged" />
IP <asp:TextBox ID="txt_ip" runat="server" /> 从 <asp:TextBox ID="txt_dt1" runat="server" /> 到 <asp:TextBox ID="txt_dt2" runat="server" />
<asp:Button ID="Button1" runat="server" Text="查询" OnClick="Button1_Click" />
<asp:Button ID="btn_gen_pro" runat="server" Text="生成地区" OnClick="btn_gen_pro_Click" />
<asp:GridView ID="gv_list" runat="server" AllowPaging="true" PageSize="20" OnPageIndexChanging="gv_list_PageIndexChanging" />
</asp:Content>
