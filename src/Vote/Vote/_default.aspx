<%@ Page Language="C#" AutoEventWireup="true" Inherits="Vote.vote._default" %>
<!DOCTYPE html>
<html><head runat="server"><meta charset="utf-8" /><title>投票</title></head>
<body><form id="form1" runat="server">暂无投票</form></body></html>
