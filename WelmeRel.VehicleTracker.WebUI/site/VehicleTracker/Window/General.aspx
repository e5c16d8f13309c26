<%@ Page Language="C#" AutoEventWireup="true" Inherits="WelmeRel.VehicleTracker.WebUI.Window.Settings" %>
<%@ Register TagPrefix="uc" TagName="ChangePasswordControl" Src="~/WebControls/ChangePasswordControl.ascx" %>
<%@ Register TagPrefix="uc" TagName="TrackSettingsControl" Src="~/WebControls/TrackSettingsControl.ascx" %>
<%@ Register TagPrefix="uc" TagName="LocalizationSettingsControl" Src="~/WebControls/LocalizationSettingsControl.ascx" %>
<%@ Register TagPrefix="uc" TagName="StyleSettingsControl" Src="~/WebControls/StyleSettingsControl.ascx" %>
<html>
<body>
<form id="form1" runat="server">
<uc:ChangePasswordControl ID="ChangePwdCtl" runat="server" />
<uc:TrackSettingsControl ID="TrackSettingsCtl" runat="server" />
<uc:LocalizationSettingsControl ID="LocalizationSettingsControl" runat="server" />
<uc:StyleSettingsControl ID="StyleSettingsCtl" runat="server" />
</form>
</body>
</html>
