<%@ Page Title="系统工具" Language="C#" MasterPageFile="~/Vote/Admin/Admin.Master" AutoEventWireup="true" Inherits="Helpdesk.Admin.Setting_Tool" %>
<asp:Content ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
<asp:Button ID="btn_clear" runat="server" Text="清空临时文件夹" OnClick="btn_clear_ext_Click" /><br />
<asp:Button ID="btn_del" runat="server" Text="清空数据（保留 keep_db.txt 中的表）" OnClick="btn_del_ext_Click" OnClientClick="return confirm('确定清空数据？');" /><br />
<asp:Button ID="btn_back" runat="server" Text="备份数据库" OnClick="btn_back_ext_Click" /><br />
<asp:Button ID="btn_install" runat="server" Text="安装数据库" OnClick="btn_install_ext_Click" />
</asp:Content>
