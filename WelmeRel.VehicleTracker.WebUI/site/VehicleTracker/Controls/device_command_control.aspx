<%@ Page Language="C#" AutoEventWireup="true" Inherits="WelmeRel.VehicleTracker.WebUI.Controls.device_command_control" %>
<%@ Register TagPrefix="uc" TagName="DeviceCommandControl" Src="~/WebControls/DeviceCommandControl.ascx" %>
<html>
<body>
<form id="form1" runat="server">
<uc:DeviceCommandControl ID="DeviceCommandControl1" runat="server" />
</form>
</body>
</html>
