<%@ Page Language="C#" AutoEventWireup="true" Inherits="WelmeRel.Terminal.Web.TerminalContent" %>
<%@ Register TagPrefix="uc" TagName="Terminal" Src="~/Resources/ScriptPlugins/com.WelmeRel/TerminalWindow/Web/Terminal.ascx" %>
<html>
<head runat="server"><title></title></head>
<body>
<form id="form1" runat="server">
<uc:Terminal ID="Terminal1" runat="server" />
</form>
</body>
</html>
