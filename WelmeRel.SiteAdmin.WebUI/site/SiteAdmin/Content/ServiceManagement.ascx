<%@ Control Language="C#" AutoEventWireup="true" Inherits="WelmeRel.SiteAdmin.WebUI.Content.ServiceManagement" %>
Privitix NMEA Service: <asp:Label ID="lblServiceStatus" runat="server" />
<asp:Label ID="LabelErrorMsg" runat="server" />
<asp:Button ID="btnStartStopButton" runat="server" OnClick="btnStartStop_Click" />
<asp:Label ID="LabelError" runat="server" />
