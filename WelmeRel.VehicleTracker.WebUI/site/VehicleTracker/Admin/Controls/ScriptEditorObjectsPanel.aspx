<%@ Page Language="C#" AutoEventWireup="true" Inherits="WelmeRel.VehicleTracker.WebUI.Admin.Controls.ScriptEditorObjectsPanel" %>
<html>
<body>
<form id="FormManageAPINamespaces" runat="server">
<asp:DropDownList ID="DropDownListAPINamespaces" runat="server" />
</form>
</body>
</html>
