<%@ Page Title="公司地图标注" Language="C#" MasterPageFile="~/Vote/Admin/Admin.Master" AutoEventWireup="true" Inherits="Car.admin.Map_CompanySet" %>
<asp:Content ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
公司名称 <asp:TextBox ID="company" runat="server" /><br />
纬度 <asp:TextBox ID="lat" runat="server" /> 经度 <asp:TextBox ID="lng" runat="server" /><br />
缩放 <asp:DropDownList ID="zoom" runat="server"><asp:ListItem>3</asp:ListItem><asp:ListItem>5</asp:ListItem><asp:ListItem>8</asp:ListItem><asp:ListItem>10</asp:ListItem><asp:ListItem>12</asp:ListItem><asp:ListItem>13</asp:ListItem><asp:ListItem>14</asp:ListItem><asp:ListItem>15</asp:ListItem><asp:ListItem>16</asp:ListItem><asp:ListItem>17</asp:ListItem><asp:ListItem>18</asp:ListItem></asp:DropDownList>
<asp:Button ID="save" runat="server" Text="保存" OnClick="Unnamed1_Click" />
</asp:Content>
