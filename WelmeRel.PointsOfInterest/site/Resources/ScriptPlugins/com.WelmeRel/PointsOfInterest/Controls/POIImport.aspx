<%@ Page Language="C#" AutoEventWireup="true" Inherits="WelmeRel.PointsOfInterest.Controls.POIImport" %>
<%@ Register TagPrefix="uc" TagName="ImportControl" Src="~/Resources/ScriptPlugins/com.WelmeRel/PointsOfInterest/Import/ImportControl.ascx" %>
<html>
<head runat="server"><title></title></head>
<body>
<form id="form1" runat="server">
<uc:ImportControl ID="ImportControl1" runat="server" />
<asp:Panel ID="PanelStatus" runat="server"><asp:Label ID="LabelStatus" runat="server" /></asp:Panel>
</form>
</body>
</html>
