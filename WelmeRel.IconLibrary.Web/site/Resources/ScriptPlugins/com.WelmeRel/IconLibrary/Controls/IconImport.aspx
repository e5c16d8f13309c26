<%@ Page Language="C#" AutoEventWireup="true" Inherits="WelmeRel.IconLibrary.Controls.IconImport" %>
<%@ Register TagPrefix="uc" TagName="ImportControl" Src="~/Resources/ScriptPlugins/com.WelmeRel/IconLibrary/Import/ImportControl.ascx" %>
<html>
<head runat="server"><title></title></head>
<body>
<form id="IconImport_form1" runat="server">
<uc:ImportControl ID="IconImport_ImportControl1" runat="server" />
<asp:Panel ID="IconImport_PanelStatus" runat="server"><asp:Label ID="IconImport_LabelStatus" runat="server" /></asp:Panel>
</form>
</body>
</html>
