<%@ Page Language="C#" AutoEventWireup="true" Inherits="WelmeRel.ServerPortal.WebUI.nt.Index" %>
<html>
<head id="Head1" runat="server"><title></title></head>
<body>
<form id="form1" runat="server">
<asp:Panel ID="PanelStatus" runat="server">
<asp:Label ID="LabelStatus" runat="server" />
<asp:Label ID="Label1" runat="server" />
<asp:Button ID="ButtonOK" runat="server" Text="OK" OnClick="ButtonOK_Click" />
</asp:Panel>
</form>
</body>
</html>
