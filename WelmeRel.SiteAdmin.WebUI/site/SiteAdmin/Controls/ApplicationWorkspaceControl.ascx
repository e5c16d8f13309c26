<%@ Control Language="C#" AutoEventWireup="true" Inherits="WelmeRel.SiteAdmin.WebUI.Controls.ApplicationWorkspaceControl" %>
Workspace <asp:DropDownList ID="DropDownListWorkspaces" runat="server" />
