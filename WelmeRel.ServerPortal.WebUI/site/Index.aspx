<%@ Page Language="C#" AutoEventWireup="true" Inherits="WelmeRel.ServerPortal.WebUI.Index" %>
<%@ Register TagPrefix="uc" TagName="LoginControl" Src="~/WebControls/LoginControl.ascx" %>
<html>
<head runat="server"><title></title></head>
<body>
<form id="form1" runat="server">
<uc:LoginControl ID="LoginControl" runat="server" PostLoginURL="~/AppGateway.aspx" RedirectNotInAppURL="~/AppGateway.aspx" />
<asp:Label ID="LabelErrorMessage" runat="server" />
</form>
</body>
</html>
