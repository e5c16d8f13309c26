<%@ Control Language="C#" AutoEventWireup="true" Inherits="WelmeRel.SiteAdmin.WebUI.Controls.ApplicationTemplateControl" %>
<asp:PlaceHolder ID="PlaceHolderTemplate" runat="server">
<asp:Button ID="ButtonConvertToTemplate" runat="server" Text="Convert to template" OnClick="ButtonConvertToTemplate_Click" />
<asp:Button ID="ButtonSaveAsTemplate" runat="server" Text="Save as template" OnClick="ButtonSaveAsTemplate_Click" />
</asp:PlaceHolder>
<asp:PlaceHolder ID="PlaceHolderApplication" runat="server">
<asp:Button ID="ButtonConvertToApplication" runat="server" Text="Convert to application" OnClick="ButtonConvertToApplication_Click" />
<asp:Button ID="ButtonSaveAsApplication" runat="server" Text="Save as application" OnClick="ButtonSaveAsApplication_Click" />
</asp:PlaceHolder>
<div id="PlaceHolderExport" runat="server"><asp:Button ID="ButtonExport" runat="server" Text="Export" OnClick="ButtonExport_Click" /></div>
<div id="PlaceHolderImport" runat="server"><asp:DropDownList ID="DropDownListTemplates" runat="server" /><asp:Button ID="ButtonImport" runat="server" Text="Import" OnClick="ButtonImport_Click" /></div>
