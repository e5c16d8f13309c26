<%@ Page Language="C#" AutoEventWireup="true" Inherits="WelmeRel.VehicleTracker.WebUI.VehicleTracker" %>
<html>
<head id="Head1" runat="server"><title></title></head>
<body>
<form id="form1" runat="server">
<asp:PlaceHolder ID="PlaceHolderVtLogo" runat="server" Visible="false" />
<asp:PlaceHolder ID="PlaceHolderBrandingLogo" runat="server" Visible="false"><img src="Images/Branding/logo.png" alt="" /></asp:PlaceHolder>
<asp:PlaceHolder ID="PlaceHolderBrandingSideLogo" runat="server" Visible="false"><img src="Images/Branding/sidelogo.png" alt="" /></asp:PlaceHolder>
<asp:Label ID="LabelLogedinUser" runat="server" />
<asp:Label ID="LabelLogedinApp" runat="server" />
<asp:PlaceHolder ID="PlaceHolderMenu" runat="server" Visible="false">
<a href="Admin.aspx?viewId=2">Administration</a>
<asp:PlaceHolder ID="PlaceHolderLegacyReports" runat="server" Visible="false" />
</asp:PlaceHolder>
</form>
</body>
</html>
