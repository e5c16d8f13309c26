<%@ Page Language="C#" AutoEventWireup="true" Inherits="WelmeRel.Terminal.Web.UserActionsWindow" %>
<%@ Register TagPrefix="uc" TagName="UserActions" Src="~/Resources/ScriptPlugins/com.WelmeRel/TerminalWindow/Web/UserActions.ascx" %>
<html>
<head runat="server"><title></title></head>
<body>
<form id="form1" runat="server">
<uc:UserActions ID="UserActions1" runat="server" />
</form>
</body>
</html>
