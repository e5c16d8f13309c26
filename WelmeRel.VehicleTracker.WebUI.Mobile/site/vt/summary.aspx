<%@ Page Language="C#" AutoEventWireup="true" Inherits="WelmeRel.VehicleTracker.WebUI.Mobile.summary" %>
<html>
<head runat="server" />
<body>
<form id="form1" runat="server">
<asp:PlaceHolder ID="PlaceHolderNavigation" runat="server" />
<asp:Repeater ID="RepeaterViews" runat="server" OnItemDataBound="RepeaterViews_ItemDataBound">
<ItemTemplate><div><asp:HyperLink ID="aView" runat="server" /> <asp:Label ID="LabelOnline" runat="server" /> <asp:Label ID="LabelOffline" runat="server" /></div></ItemTemplate>
</asp:Repeater>
<asp:Label ID="LabelNoAlarms" runat="server" />
<asp:Repeater ID="RepeaterEvents" runat="server" OnItemDataBound="RepeaterEvents_ItemDataBound">
<ItemTemplate><div><asp:HyperLink ID="aEvent" runat="server" /> <asp:Label ID="LabelUsername" runat="server" /> <asp:Label ID="LabelAlarmTimeStamp" runat="server" /></div></ItemTemplate>
</asp:Repeater>
</form>
</body>
</html>
