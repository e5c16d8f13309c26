<%@ Control Language="C#" AutoEventWireup="true" Inherits="WelmeRel.WebControls.GoogleSettingsControl" %>
<asp:Panel ID="ErrorMessagePanel" runat="server">Deprecated Google Maps v2 settings: install the Google Maps plugin.</asp:Panel>
