<%@ Page Language="C#" AutoEventWireup="true" Inherits="WelmeRel.VehicleTracker.WebUI.Mobile.users" %>
<html>
<head runat="server" />
<body>
<form id="form1" runat="server">
<asp:PlaceHolder ID="PlaceHolderNavigation" runat="server" />
<asp:Label ID="LabelNoUsersInView" runat="server" />
<asp:Repeater ID="RepeaterUsers" runat="server" OnItemDataBound="RepeaterUsers_ItemDataBound">
<ItemTemplate><div><asp:HyperLink ID="aUser" runat="server" /> <asp:Label ID="LabelPositionTime" runat="server" /></div></ItemTemplate>
</asp:Repeater>
</form>
</body>
</html>
