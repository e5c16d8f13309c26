<%@ Page Language="C#" AutoEventWireup="true" Inherits="WelmeRel.VehicleTracker.WebUI.controls.alarms_control" %>
<html>
<body>
<form id="form1" runat="server">
</form>
</body>
</html>
