<%@ Control Language="C#" AutoEventWireup="true" Inherits="WelmeRel.SiteAdmin.WebUI.Controls.AutoLogoutControl" %>
<asp:CheckBox ID="cbUpdateAutoLogout" runat="server" Text="Update" Visible="false" />
<asp:CheckBox ID="CheckBoxEnableAutoLogout" runat="server" Text="Log out after idle minutes" AutoPostBack="true" OnCheckedChanged="Value_Changed" />
<asp:TextBox ID="TextBoxAutoLogoutInterval" runat="server" AutoPostBack="true" OnTextChanged="Value_Changed" />
<asp:Label ID="LabelAutoLogoutError" runat="server" />
