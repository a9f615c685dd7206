<%@ Page Language="C#" %>
<!DOCTYPE html>
<html><head><meta charset="utf-8" /><title>没有权限</title></head>
<body><h2>没有权限</h2><p>您没有管理员权限，请<a href="/Vote/login.aspx">用管理员账户登录</a>。</p></body></html>
