<%@ Page Title="添加投票" Language="C#" MasterPageFile="Admin.Master" AutoEventWireup="true" Inherits="Vote.Admin.Vote_Addnew" %>
<asp:Content ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
名称 <asp:TextBox ID="txt_votename" runat="server" Width="300" /><br />
分类 <asp:DropDownList ID="ddl_category" runat="server" /><br />
开始 <asp:TextBox ID="txt_start" runat="server" /> 结束 <asp:TextBox ID="txt_end" runat="server" />（yyyy-MM-dd，空为不限）<br />
方式 <asp:RadioButtonList ID="rbl_voteby" runat="server" RepeatDirection="Horizontal" RepeatLayout="Flow">
<asp:ListItem Value="cookie">Cookie</asp:ListItem><asp:ListItem Value="votebyip">IP</asp:ListItem><asp:ListItem Value="votebyloginname">登录名</asp:ListItem><asp:ListItem Value="votebyusername">员工号和密码</asp:ListItem><asp:ListItem Value="votebypcname">机器名</asp:ListItem>
</asp:RadioButtonList><br />
每人票数 <asp:TextBox ID="txt_counts" runat="server" Text="1" Width="40" /><br />
同一候选人最多票数 <asp:TextBox ID="txt_maxperperson" runat="server" Text="0" Width="40" />（账户方式）
间隔时间 <asp:TextBox ID="txt_timeduring" runat="server" Text="24" Width="40" />（Cookie、IP 方式）<br />
规则 <asp:TextBox ID="txt_law" runat="server" TextMode="MultiLine" Rows="5" Columns="60" /><br />
风格 <asp:RadioButtonList ID="rbl_theme" runat="server" RepeatDirection="Horizontal" RepeatLayout="Flow">
<asp:ListItem Value="0">单选列表</asp:ListItem><asp:ListItem Value="1">单选图文</asp:ListItem><asp:ListItem Value="2">多选列表</asp:ListItem><asp:ListItem Value="3">多选图文</asp:ListItem>
</asp:RadioButtonList><br />
<asp:Button ID="btn_add" runat="server" Text="添加" OnClick="Button1_Click" />
</asp:Content>
