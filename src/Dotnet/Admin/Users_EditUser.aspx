<%@ Page Language="C#" AutoEventWireup="true" Inherits="Dotnet.Admin.Users_EditUser" %>
<!DOCTYPE html>
<html><head><meta charset="utf-8" /><title>用户</title>
<script>function ResetImg(small, big) { document.getElementById('image_small').value = small; document.getElementById('image_big').value = big; }</script></head>
<body><form id="form1" runat="server">
登录名 <asp:TextBox ID="username" runat="server" /><asp:RequiredFieldValidator ID="RequiredFieldValidator2" runat="server" ControlToValidate="username" ErrorMessage="*" /><br />
<asp:PlaceHolder ID="pl_pwd" runat="server">密码 <asp:TextBox ID="password" runat="server" TextMode="Password" /><asp:RequiredFieldValidator ID="RequiredFieldValidator1" runat="server" ControlToValidate="password" ErrorMessage="*" /><br /></asp:PlaceHolder>
显示名 <asp:TextBox ID="displayname" runat="server" /> 员工号 <asp:TextBox ID="staffcode" runat="server" /> 性别 <asp:DropDownList ID="sex" runat="server"><asp:ListItem>男</asp:ListItem><asp:ListItem>女</asp:ListItem></asp:DropDownList><br />
部门 <asp:TextBox ID="department" runat="server" /> 职务 <asp:TextBox ID="title" runat="server" /> 办公室 <asp:TextBox ID="office" runat="server" /><br />
邮件 <asp:TextBox ID="email" runat="server" /> 电话 <asp:TextBox ID="tel" runat="server" /> 传真 <asp:TextBox ID="fax" runat="server" /> 手机 <asp:TextBox ID="mobile" runat="server" /><br />
照片 <asp:TextBox ID="image_small" runat="server" /><asp:TextBox ID="image_big" runat="server" style="display:none" />
<a href="#" onclick="window.open('uploads.aspx','upload','width=900,height=700');return false;">上传照片</a><br />
<asp:CheckBox ID="ismgr" runat="server" Text="经理" /> <asp:CheckBox ID="issec" runat="server" Text="秘书" /> <asp:CheckBox ID="isstaff" runat="server" Text="员工" /><br />
简介 <asp:TextBox ID="intro" runat="server" TextMode="MultiLine" /><br />
<asp:Button ID="add" runat="server" Text="添加" OnClick="add_Click" />
<asp:Button ID="update" runat="server" Text="修改" OnClick="update_Click" />
<asp:Button ID="del" runat="server" Text="删除" OnClick="del_Click" CausesValidation="false" OnClientClick="return confirm('确定删除？');" />
</form></body></html>
