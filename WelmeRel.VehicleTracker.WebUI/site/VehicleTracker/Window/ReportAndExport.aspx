<%@ Page Language="C#" AutoEventWireup="true" Inherits="WelmeRel.VehicleTracker.WebUI.Window.ReportAndExport" %>
<%@ Register TagPrefix="uc" TagName="TrackExporterControl" Src="~/WebControls/TrackExporterControl.ascx" %>
<html>
<body>
<form id="form1" runat="server">
<uc:TrackExporterControl ID="TrackExpCtl" runat="server" />
</form>
</body>
</html>
