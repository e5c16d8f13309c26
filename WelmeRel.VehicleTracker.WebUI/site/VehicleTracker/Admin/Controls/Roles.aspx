<%@ Page Language="C#" AutoEventWireup="true" Inherits="WelmeRel.VehicleTracker.WebUI.Admin.Controls.Roles" %>
<html>
<body>
<form id="form1" runat="server">
</form>
</body>
</html>
