<%@ Page Language="C#" AutoEventWireup="true" Inherits="Vote.Intro_0" %>
<!DOCTYPE html>
<html><head><meta charset="utf-8" /><title>候选人介绍</title></head>
<body><form id="form1" runat="server">
<asp:FormView ID="fv_detail" runat="server"><ItemTemplate>
<h1><%# Eval("username") %></h1><p><%# Eval("dept") %></p>
<img src="<%# Eval("image_big") %>" alt="" /><img src="<%# Eval("image_small") %>" alt="" />
<div class="intro"><%# Eval("intro") %></div>
</ItemTemplate></asp:FormView>
</form></body></html>
