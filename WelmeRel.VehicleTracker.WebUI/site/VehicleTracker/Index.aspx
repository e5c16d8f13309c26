<%@ Page Language="C#" AutoEventWireup="true" Inherits="WelmeRel.VehicleTracker.WebUI.Index" %>
<%@ Register TagPrefix="uc" TagName="LoginControl" Src="~/WebControls/LoginControl.ascx" %>
<html>
<head id="Head1" runat="server"><title></title></head>
<body>
<form id="form1" runat="server">
<asp:Label ID="LabelMainErrorMessage" runat="server" />
<uc:LoginControl ID="LoginControl" runat="server" PostLoginURL="VehicleTracker.aspx" />
<asp:Label ID="LabelLoginError" runat="server" />
</form>
</body>
</html>
