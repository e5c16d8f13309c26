<%@ Page Language="C#" AutoEventWireup="true" Inherits="WelmeRel.VehicleTracker.WebUI.Windows.About" %>
<html>
<body>
<form id="form1" runat="server">
<asp:Label ID="LabelVersion" runat="server" />
<asp:Label ID="LabelApplication" runat="server" />
</form>
</body>
</html>
