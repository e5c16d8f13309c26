<%@ Page Language="C#" AutoEventWireup="true" Inherits="WelmeRel.VehicleTracker.WebUI.Controls.geofence_control" %>
<%@ Register TagPrefix="uc" TagName="GeofenceManagerControl" Src="~/WebControls/GeofenceManagerControl.ascx" %>
<html>
<body>
<form id="form1" runat="server">
<uc:GeofenceManagerControl ID="GeofenceManagerControl" runat="server" />
</form>
</body>
</html>
