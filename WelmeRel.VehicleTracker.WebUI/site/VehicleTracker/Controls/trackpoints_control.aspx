<%@ Page Language="C#" AutoEventWireup="true" Inherits="WelmeRel.VehicleTracker.WebUI.Controls.trackpoints_control" %>
<html>
<body>
<form id="form1" runat="server">
</form>
</body>
</html>
