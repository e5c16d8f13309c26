<%@ Page Language="C#" AutoEventWireup="true" Inherits="WelmeRel.VehicleTracker.WebUI.Mobile.map" %>
<html>
<head runat="server" />
<body>
<form id="form1" runat="server">
<asp:PlaceHolder ID="PlaceHolderNavigation" runat="server" />
<asp:Image ID="ImageMap" runat="server" />
<asp:HyperLink ID="aZoomIn" runat="server" Text="+" />
<asp:HyperLink ID="aZoomOut" runat="server" Text="-" />
<asp:Label ID="LabelName" runat="server" />
<asp:Label ID="LabelPositionAge" runat="server" />
<asp:HyperLink ID="aZoomToUser" runat="server" Text="Zoom to user" />
<asp:Label ID="LabelUserLocation" runat="server" />
<asp:PlaceHolder ID="PlaceHolderAlarm" runat="server">
<asp:Label ID="LabelAlarmName" runat="server" />
<asp:Label ID="LabelAlarmTime" runat="server" />
<asp:HyperLink ID="aZoomToAlarm" runat="server" Text="Zoom to alarm" />
<asp:Label ID="LabelAlarmAddress" runat="server" />
<asp:HyperLink ID="aCloseAlarm" runat="server" Text="Close" />
</asp:PlaceHolder>
</form>
</body>
</html>
