<%@ Control Language="C#" AutoEventWireup="true" Inherits="WelmeRel.SiteAdmin.WebUI.Controls.InstallDatabase" %>
<asp:Label ID="LabelError" runat="server" />
