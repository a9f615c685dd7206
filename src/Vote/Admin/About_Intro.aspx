<%@ Page Title="关于" Language="C#" MasterPageFile="Admin.Master" AutoEventWireup="true" Inherits="Vote.Admin.About_Intro" %>
<asp:Content ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
<p>内部网站：在线投票、用户与部门、邮件设置、假期数据与公司地图。</p>
</asp:Content>
