<%@ Page Language="C#" AutoEventWireup="true" Inherits="WelmeRel.BuddyTracker.WebUI.PasswordRecover" %>
<html>
<head runat="server"><title></title></head>
<body>
<form id="form1" runat="server">
<asp:TextBox ID="TextBoxEmail" runat="server" />
<asp:Button ID="ButtonRecover" runat="server" OnClick="ButtonRecover_Click" />
<asp:Label ID="LabelMessage" runat="server" />
</form>
</body>
</html>
