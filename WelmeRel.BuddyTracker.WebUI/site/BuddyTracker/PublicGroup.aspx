<%@ Page Language="C#" AutoEventWireup="true" Inherits="WelmeRel.BuddyTracker.WebUI.PublicGroup" %>
<html>
<head runat="server"><title></title></head>
<body>
<form id="form1" runat="server">
<input type="hidden" id="hfGroupName" runat="server" />
<input type="hidden" id="hfAppId" runat="server" />
<asp:Label ID="lblGroupName" runat="server" />
<asp:Label ID="LabelVersion" runat="server" />
</form>
</body>
</html>
