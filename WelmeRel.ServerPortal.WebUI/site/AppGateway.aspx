<%@ Page Language="C#" AutoEventWireup="true" Inherits="WelmeRel.ServerPortal.WebUI.AppGateway" %>
<html>
<head runat="server"><title></title></head>
<body>
<form id="form1" runat="server">
<asp:DropDownList ID="ddlApplications" runat="server" />
<asp:Button ID="btnGoToApp" runat="server" OnClick="btnGoToApp_Click" />
</form>
</body>
</html>
