<%@ Page Language="C#" AutoEventWireup="true" Inherits="WelmeRel.VehicleTracker.WebUI.Admin.Controls.Overview" %>
<html>
<body>
<form id="form1" runat="server">
<asp:PlaceHolder ID="placeholderOverviews" runat="server" />
</form>
</body>
</html>
