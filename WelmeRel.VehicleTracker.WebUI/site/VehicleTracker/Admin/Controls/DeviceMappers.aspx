<%@ Page Language="C#" AutoEventWireup="true" Inherits="WelmeRel.VehicleTracker.WebUI.Admin.Controls.DeviceMappers" %>
<html>
<body>
<form id="form1" runat="server">
<div id="divDevMapperAdd" runat="server"></div>
</form>
</body>
</html>
